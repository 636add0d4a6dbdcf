/*
 * Starts the wiki. With a file name and a command, it imports, exports or copies that wiki file
 * and then closes it; otherwise it builds the kernel around the opened database and runs the web
 * server. CreateKernel lists the bindings: the open database is given as a constant, and five
 * request-related interfaces map to WebServerRequestHandler.
 */
using System;
using System.IO;
using Ninject;
using Wikiexe;

namespace ConsoleProgram
{
    public class Program
    {
        /// <summary>
        /// Wiki.exe [wikifile]: opens (or creates) the wiki file and serves it.
        /// Wiki.exe wikifile import|export|copy file: imports or exports an XML dump, or copies the wiki.
        /// </summary>
        public static void Main(string[] args)
        {
            var db = new WikiDbSqlite();
            // A path that does not exist yet is accepted; the tests import into fresh temporary
            // files this way.
            db.OpenDatabase(args.Length > 0 ? args[0] : "wiki.db");
            // Only three or more arguments run a command; with two, args[1] is ignored and the
            // wiki is served, and arguments past the third are never read.
            if (args.Length > 2)
            {
                if (args[1] == "import")
                    using (var reader = new StreamReader(args[2]))
                        db.ImportXml(reader);
                else if (args[1] == "export")
                    File.WriteAllText(args[2], db.ExportXml(db.AllPages));
                else if (args[1] == "copy")
                    db.CopyDatabase(args[2]);
                else
                    Console.WriteLine("Usage: Wiki.exe wikifile [import|export|copy file]");
                // Reached after every command, the usage branch included; the serving path keeps
                // the database open for the kernel.
                db.CloseDatabase();
                return;
            }
            var server = CreateKernel(db).Get<WebServer>();
            // The callback receives the port the server listens on and prints the wiki's base URL
            // with it.
            server.Start(port => Console.WriteLine("http://127.0.0.1:" + port + "/wiki/"));
        }

        /// <summary>
        /// Wires the server's parts around an open wiki.
        /// </summary>
        public static StandardKernel CreateKernel(WikiDbSqlite db)
        {
            var kernel = new StandardKernel();
            // ToConstant makes every IWikiDb request return this already opened database instead
            // of constructing a new one.
            kernel.Bind<IWikiDb>().ToConstant(db);
            kernel.Bind<IWebServerRequestHandler>().To<WebServerRequestHandler>();
            kernel.Bind<IRegisterUrl>().To<WebServerRequestHandler>();
            kernel.Bind<IPageExistsBlueLink>().To<WebServerRequestHandler>();
            kernel.Bind<ICurrentHttpListenerRequest>().To<WebServerRequestHandler>();
            kernel.Bind<IServerResponseMimetype>().To<WebServerRequestHandler>();
            kernel.Bind<ILocalhostOnly>().To<Configuration>();
            kernel.Bind<ILineParser>().To<LineParser>();
            kernel.Bind<IHook>().To<MathHookMiktex>();
            return kernel;
        }
    }
}
