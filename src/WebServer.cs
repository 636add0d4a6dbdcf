/*
 * Opens an HttpListener on the first free port from baseport upward, starts the optional file
 * server and reports the chosen port through the ServerStarted callback. It then blocks in an
 * accept loop for as long as the listener runs. The loop and ListenerCallback share an
 * AutoResetEvent: the loop posts one asynchronous accept and waits, and the callback signals as
 * soon as the connection is taken. The next accept can therefore start while the injected
 * IWebServerRequestHandler is still handling the current request on a pool thread.
 */
using System;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace Wikiexe
{
    /// <summary>
    /// Starts HTTP server and handles HTTP requests.
    /// </summary>
    public class WebServer
    {
        #region inject
        [Inject]
        public FileServer fileserver { get; set; }
        [Inject]
        public ILocalhostOnly configuration { get; set; }
        #endregion
        /// <summary>
        /// Start the HTTP server.
        /// </summary>
        public void Start(ServerStarted onstart)
        {
            if (!HttpListener.IsSupported)
            {
                Console.WriteLine(
                    "Windows XP SP2 or Server 2003 is required to use the HttpListener class.");
                return;
            }
            HttpListener listener = null;
            // Up to 10 ports are tried; with baseport 1234, that is 1234 to 1243.
            int numtries = 10;
            int usedport = -1;
            for (int num = 0; num < numtries; num++)
            {
                try
                {
                    usedport = (baseport + num);

                    string[] prefixes;
                    if (configuration.LocalhostOnly)
                        prefixes = new string[] { "http://127.0.0.1:" + usedport + "/" };
                    else
                        prefixes = new string[] { "http://*:" + usedport + "/" };

                    if (prefixes == null || prefixes.Length == 0)
                        throw new ArgumentException("prefixes");

                    listener = new HttpListener();
                    foreach (string s in prefixes)
                    {
                        listener.Prefixes.Add(s);
                    }

                    listener.Start();
                }
                catch (Exception ex)
                {
                    // A start failure is rethrown on the last attempt, or on the first one when
                    // ForcePort is set; otherwise the next port is tried.
                    if ((num == numtries - 1) || ForcePort)
                        throw ex;

                    continue;   // try again
                }
                break;
            }
            if (fileserver != null)
                fileserver.Start("file");
            if (onstart != null)
                onstart(usedport);
            // DoEvents keeps Windows Forms messages flowing on this thread between accepts, and
            // WaitOne blocks until the callback has finished EndGetContext.
            while (listener.IsListening)
            {
                //  Pass control to other threads and process
                //+ windows messages.
                Thread.Sleep(0);
                Application.DoEvents();
                listener.BeginGetContext(ListenerCallback, listener);
                listenForNextRequest.WaitOne();
            }
        }
        #region delegates
        /// <summary>
        /// Called when web server started
        /// </summary>
        /// <param name="port"></param>
        public delegate void ServerStarted(int port);
        #endregion
        /// <summary>
        /// Whether to terminate when our chosen port number is already used.
        /// </summary>
        public bool ForcePort = false;
        /// <summary>
        /// The port to listen on.
        /// </summary>
        public int baseport = 1234;
        /// <summary>
        /// Synchronization with async threads.
        /// </summary>
        private AutoResetEvent listenForNextRequest = new AutoResetEvent(false);
        int requestCounter = 0;
        /// <summary>
        /// Handles async requests from Internet.
        /// </summary>
        private void ListenerCallback(IAsyncResult ar)
        {
            HttpListener listener = ar.AsyncState as HttpListener;
            HttpListenerContext context = null;

            // Interlocked because callbacks run at the same time on pool threads; the number only
            // labels the debug trace lines.
            int thisrequest = Interlocked.Increment(ref requestCounter);
            if (listener == null)
            {
                return;
            }
            // The finally releases the accept loop whether EndGetContext succeeds or throws, so a
            // failed accept does not stall it.
            try
            {
                try
                {
                    context = listener.EndGetContext(ar);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.ToString());
                    return;
                }
            }
            finally
            {
                // Workstream ready to accept another async GetContext.
                listenForNextRequest.Set();
            }
            if (context == null) return;
            System.Diagnostics.Debug.WriteLine("Start: " + thisrequest.ToString() + " at " + System.DateTime.Now.ToString());

            try
            {
                // Any exception from the handler becomes a 500 response; if the response can no
                // longer be closed, the connection is aborted instead.
                requesthandler.ProcessRequest(context);
            }
            catch (Exception)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
                catch (Exception)
                {
                    context.Response.Abort();
                }
            }
            System.Diagnostics.Debug.WriteLine("End: " + thisrequest.ToString() + " at " + System.DateTime.Now.ToString());
        }
        [Inject]
        public IWebServerRequestHandler requesthandler { get; set; }
    }
}
