/*
 * Starts one wiki web server over a fresh SQLite file for the whole test run, and gives tests
 * helpers to seed revisions and to send GET, raw and multipart POST requests to it. The static
 * constructor runs before any member is first used, so the database, the kernel and the listening
 * port are ready before a test reaches them. Tests share this server and database, which is why
 * the assembly attribute below turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using ConsoleProgram;
using Ninject;
using Wikiexe;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wiki.Tests
{
    /// <summary>
    /// One server for all tests, wired by Program on a temporary wiki file.
    /// </summary>
    public static class WikiServer
    {
        /// <summary>
        /// A new GUID per run keeps each run on its own database file.
        /// </summary>
        public static readonly string WikiFile = Path.Combine(Path.GetTempPath(), "wikitest-" + Guid.NewGuid() + ".db");
        public static readonly WikiDbSqlite Db = new WikiDbSqlite();
        public static readonly StandardKernel Kernel;
        public static string Url;

        static WikiServer()
        {
            Db.OpenDatabase(WikiFile);
            // Opening the database before building the kernel lets Program wire its services to
            // this instance, and tests that read Db see what the server wrote.
            Kernel = Program.CreateKernel(Db);
            var server = Kernel.Get<WebServer>();
            var started = new ManualResetEvent(false);
            int serverport = 0;
            // Start blocks while serving, so it runs on its own thread and reports the port it
            // bound through the callback; the event lets the constructor wait for that.
            var thread = new Thread(() => server.Start(port => { serverport = port; started.Set(); }));
            // A background thread does not keep the test process alive once the tests finish.
            thread.IsBackground = true;
            thread.Start();
            // The wait is capped at thirty seconds so a server that never starts fails instead of
            // hanging the run.
            Assert.True(started.WaitOne(30000), "the server did not start");
            Url = "http://127.0.0.1:" + serverport;
            // tests that send requests at once get a connection and a thread for each
            ServicePointManager.DefaultConnectionLimit = 50;
            ThreadPool.SetMinThreads(50, 50);
        }

        /// <summary>
        /// Stores a revision made some minutes ago, so that revisions of one page never share a second.
        /// </summary>
        public static int Seed(string page, string text, int minutesAgo, string author = "tester", string summary = "")
        {
            // Backdating by a different number of minutes for each call keeps the timestamps of
            // one page's revisions apart.
            Db.CommitPageText(new WikiDbSqlite.DbRevision(page, text, author, summary, DateTime.UtcNow.AddMinutes(-minutesAgo), false));
            // The id returned is whichever the database lists first for the page.
            return Revisions(page)[0];
        }

        public static List<int> Revisions(string page)
        {
            // Copying the result into a list lets callers index into it and count it.
            return new List<int>(Db.GetPageRevisions(page));
        }

        public static string Get(string path)
        {
            using (var client = new WebClient())
            {
                // Without UTF-8 the page text would be decoded with the client's default encoding,
                // garbling non-ASCII characters.
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(Url + path);
            }
        }

        public static byte[] GetBytes(string path)
        {
            using (var client = new WebClient())
                return client.DownloadData(Url + path);
        }

        public static HttpWebResponse Request(string path)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            // Redirects are not followed, so tests can see the redirect status and its Location
            // header.
            request.AllowAutoRedirect = false;
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // Error statuses raise WebException; returning its response lets tests check 404s
                // and similar, and the result is null when no response came back at all.
                return (HttpWebResponse)ex.Response;
            }
        }

        /// <summary>
        /// Posts a multipart form as a browser does, with a file field when fileField is given.
        /// </summary>
        public static string Post(string path, Dictionary<string, string> fields, string fileField = null, string fileName = null, byte[] file = null)
        {
            string boundary = "----WebKitFormBoundary" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            Action<string> write = s => { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
            foreach (var field in fields)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            if (fileField != null)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                // The file bytes are written as they are, not through the UTF-8 string writer.
                body.Write(file, 0, file.Length);
                write("\r\n");
            }
            // The trailing "--" marks the last boundary, which ends the body.
            write("--" + boundary + "--\r\n");
            using (var client = new WebClient())
            {
                client.Headers["Content-Type"] = "multipart/form-data; boundary=" + boundary;
                return Encoding.UTF8.GetString(client.UploadData(Url + path, "POST", body.ToArray()));
            }
        }

        public static string Submit(string page, string text, string button, string section = "", string summary = "")
        {
            // Only the pressed button's field is sent, with value "1"; the page name goes into the
            // path as it is, so callers pass it already encoded.
            var fields = new Dictionary<string, string> { { "wpTextbox1", text }, { "wpSummary", summary }, { "wpSection", section }, { button, "1" } };
            return Post("/wiki/" + page + "?action=submit", fields);
        }

        public static byte[] Png(int width, int height)
        {
            // A new bitmap of the given size is saved as PNG bytes, giving upload tests a valid
            // image file of known dimensions.
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
