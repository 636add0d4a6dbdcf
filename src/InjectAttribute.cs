namespace Wikiexe
{
    /// <summary>
    /// Marks a property that the container fills.
    /// </summary>
    public class InjectAttribute : Ninject.InjectAttribute
    {
    }
}
