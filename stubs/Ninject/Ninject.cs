// Stand-in for the Ninject container, which NuGet does not serve here: only what the start
// calls. Each class is made once per kernel; its [Inject] properties are filled after it is
// kept, so classes may inject each other. An unbound class resolves to itself.
using System;
using System.Collections.Generic;

namespace Ninject
{
    [AttributeUsage(AttributeTargets.Property)]
    public class InjectAttribute : Attribute
    {
    }

    public class BindingTo<T>
    {
        private readonly StandardKernel kernel;

        public BindingTo(StandardKernel kernel)
        {
            this.kernel = kernel;
        }

        public void To<TImplementation>() where TImplementation : T
        {
            kernel.bindings[typeof(T)] = typeof(TImplementation);
        }

        public void ToConstant(T value)
        {
            kernel.instances[typeof(T)] = value;
        }
    }

    public class StandardKernel
    {
        internal readonly Dictionary<Type, Type> bindings = new Dictionary<Type, Type>();
        internal readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public BindingTo<T> Bind<T>()
        {
            return new BindingTo<T>(this);
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        private object Get(Type type)
        {
            object instance;
            if (instances.TryGetValue(type, out instance))
                return instance;
            Type implementation;
            if (bindings.TryGetValue(type, out implementation))
                return instances[type] = Get(implementation);
            instance = Activator.CreateInstance(type);
            instances[type] = instance;
            foreach (var property in type.GetProperties())
            {
                if (property.CanWrite && property.IsDefined(typeof(InjectAttribute), true))
                    property.SetValue(instance, Get(property.PropertyType));
            }
            return instance;
        }
    }
}
