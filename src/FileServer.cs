/*
 * Serves binary content over local HTTP. FileServer returns files kept as base64 page text in the
 * wiki store, resized on request. LatexServer renders TeX to PNG with external processes and keeps
 * the results in LatexCache. Each server hands its requestHandler to the injected registrar in
 * Start, so Start must run before any request reaches it.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Collections.Specialized;

namespace Wikiexe
{
    //obsługuje galerię i inne miejsca gdzie występuje współdzielenie do htmlki plików.
    public class FileServer
    {
        [Inject]
        public IRegisterUrl registerUrl { get; set; }

        [Inject]
        public IWikiDb wikidb { get; set; }

        public void Start(string url)
        {
            registerUrl.RegisterUrl(url, requestHandler);
        }

        private void requestHandler(HttpListenerRequest request, HttpListenerResponse response)
        {
            // The title is taken from the raw URL query and decoded once more here before the
            // store is looked up.
            NameValueCollection query = MyQueryStringParser.MyParseQueryString(request.RawUrl);
            string title = query["title"];
            title = HttpUtility.UrlDecode(title);
            // An unknown title gets a plain-text 404 response and no image.
            if (!wikidb.PageExists(title))
            {
                response.ContentType = "text";
                Byte[] fnf = System.Text.Encoding.UTF8.GetBytes("File not found.");
                response.StatusCode = 404;
                response.ContentLength64 = fnf.Length;
                response.OutputStream.Write(fnf, 0, fnf.Length);
                response.OutputStream.Close();
                return;
            }
            // The page text holds the file bytes as base64, and Convert.FromBase64String throws if
            // it is not valid base64.
            byte[] data = Convert.FromBase64String(wikidb.GetPageText(title));
            data = Resize(query, data);
            // The type is image/png even when Resize hands back the stored bytes unchanged.
            response.ContentType = "image/png";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.OutputStream.Close();
        }

        /// <summary>
        /// Scaling happens only when width or height is in the query. A missing width keeps the
        /// original width, and a missing height follows the aspect ratio: a 400x300 image with
        /// width=200 gets h = (int)(300 * 200/400f) = 150.
        /// </summary>
        private byte[] Resize(NameValueCollection query, byte[] b)
        {
            //parametry rozmiarów
            if (query["width"] != null || query["height"] != null)
            {
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(new MemoryStream(b));

                int w = bitmap.Width;
                if (query["width"] != null)
                    w = int.Parse(query["width"]);
                int h;
                if (query["height"] != null)
                    h = int.Parse(query["height"]);
                else
                {
                    h = (int)(bitmap.Height * ((float)w / bitmap.Width));
                }

                // enlarge defaults to true. Only 0 or 1 are accepted, and any other number throws.
                bool enlarge = true;
                if (query["enlarge"] != null)
                {
                    int x = int.Parse(query["enlarge"]);
                    if (x == 0)
                        enlarge = false;
                    else if (x == 1)
                        enlarge = true;
                    else
                        throw new Exception();
                }

                // With enlarge=0, if either requested dimension is larger than the original, the
                // stored bytes are returned without any scaling.
                if (!enlarge && (h > bitmap.Height || w > bitmap.Width))
                {
                    //nie powiększa obrazka
                    bitmap.Dispose();
                    return b;
                }
                else
                {
                    // The scaled result is always encoded as PNG, whatever format the stored bytes
                    // had.
                    System.Drawing.Bitmap scaled = ResizeBitmap(bitmap, w, h);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        scaled.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        b = ms.ToArray();
                    }
                    scaled.Dispose();
                    bitmap.Dispose();
                }
            }
            return b;
        }

        /// <summary>
        /// Draws the source stretched onto a new bitmap of exactly nWidth by nHeight, so the aspect
        /// ratio is not kept. The caller owns the result and must dispose it.
        /// </summary>
        public System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap b, int nWidth, int nHeight)
		{
			System.Drawing.Bitmap result = new System.Drawing.Bitmap(nWidth, nHeight);
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
				g.DrawImage(b, 0, 0, nWidth, nHeight);
			return result;
		}
    }

    //Jako lokalny serwer http obsługuje rendering tex do png aby obrazki latex mogły być wyświetlane na kililkunastu instancjach oglądarki.
    public class LatexServer
    {
        /// <summary>
        /// Set by Start. MathHookMiktex reads it to start the server only once.
        /// </summary>
        public bool started = false;
        public delegate void RequestHandler(HttpListenerRequest request, HttpListenerResponse response);
        private string url;

        [Inject]
        public LatexCache latexcache { get; set; }

        [Inject]
        public IRegisterUrl registerUrl { get; set; }

        public void Start(string url)
        {
            this.url = url;
            started = true;
            registerUrl.RegisterUrl(url, requestHandler);
        }

        /// <summary>
        /// Everything after the first '?' in the raw URL is the TeX source. With no '?' the TeX is
        /// the empty string.
        /// </summary>
        private void requestHandler(HttpListenerRequest request, HttpListenerResponse response)
        {
            string tex = "";
            if (request.RawUrl.Contains("?"))
                tex = request.RawUrl.Substring(request.RawUrl.IndexOf("?") + 1);
            // A cached zero-length entry, which is what MathPng returns on a timeout, is treated
            // as missing, so that TeX is rendered again on the next request.
            tex = System.Web.HttpUtility.UrlDecode(tex);
            //W nazwie pliku tex może być #.
            if (!latexcache.ContainsKey(tex) || latexcache.Get(tex).Length == 0)
                latexcache.Add(tex, MathPng(tex));
            byte[] mathpng = latexcache.Get(tex);
            response.ContentType = "image/png";
            response.ContentLength64 = mathpng.Length;
            response.OutputStream.Write(mathpng, 0, mathpng.Length);
            response.OutputStream.Close();
        }

        private object texlock = new object();

        /// <summary>
        /// Runs under texlock because every render uses the same math.tex, .dvi and .png names in
        /// the temp folder. Parallel renders would overwrite each other's files.
        /// </summary>
        private byte[] MathPng(string tex)
        {
            byte[] retVal = new byte[] { };
            lock (texlock)
            {
                //wygenerowanie tymczasowych plików.
                string p = System.IO.Path.GetTempPath();
                // The trailing backslash is removed so the quoted -output-directory argument does
                // not end in a backslash right before its closing quote, which Windows argument
                // parsing reads as an escaped quote.
                if (p.EndsWith("\\"))
                    p = p.Substring(0, p.Length - 1);
                string temptexfile = System.IO.Path.Combine(p, "math");
                string temptexdata = LatexTemplate(tex);
                System.IO.File.WriteAllText(temptexfile + ".tex", temptexdata);
                string cmd = string.Format("\"{0}\\miktex\\bin\\latex.exe\"", miktexpath);
                string args = string.Format("\"{0}.tex\" -output-directory=\"{1}\"", temptexfile, p);
                ProcessStartInfo info = new ProcessStartInfo(cmd, args);
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                var proc = Process.Start(info);
                // Standard output is redirected, so it is drained asynchronously to keep the child
                // from blocking on a full pipe.
                proc.BeginOutputReadLine();
                // latex gets TexTimeout milliseconds. Past that it is killed and the empty array
                // is returned, and the handler caches that array and retries on a later request.
                bool exited = proc.WaitForExit(TexTimeout);
                if (!exited)
                {
                    proc.Kill();
                    return retVal;
                }
                delete(temptexfile, ".log");
                // dvipng turns the .dvi into a tightly cropped PNG. Unlike latex, it is waited on
                // without a timeout.
                string cmd2 = string.Format("{0}\\miktex\\bin\\dvipng.exe", miktexpath);
                string args2 = string.Format("\"{0}.dvi\" -T tight -o \"{0}.png\"", temptexfile);
                info = new ProcessStartInfo(cmd2, args2);
                info.RedirectStandardOutput = true;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                var proc2 = Process.Start(info);
                proc2.WaitForExit();
                // ReadAllBytes throws if dvipng produced no PNG, and in that case the temporary
                // files are not removed.
                retVal = System.IO.File.ReadAllBytes(temptexfile + ".png");
                delete(temptexfile, ".png");
                delete(temptexfile, ".dvi");
                delete(temptexfile, ".tex");
                delete(temptexfile, ".log");
                delete(temptexfile, ".aux");
            }
            return retVal;
        }

        private static void delete(string temptexfile, string ext)
        {
            if (System.IO.File.Exists(temptexfile + ext))
                System.IO.File.Delete(temptexfile + ext);
        }

        private string LatexTemplate(string tex)
        {
            // The TeX is pasted verbatim into a display-math block. nonstopmode keeps latex from
            // stopping to wait for input on errors.
            string template = "\\nonstopmode\r\n\\documentclass[12pt]{article}\r\n\\usepackage{cancel}\r\n\\usepackage{amsmath}\r\n\\usepackage{amssymb}\r\n\\usepackage{amsthm}\r\n\\pagestyle{empty}\r\n\\begin{document}\r\n$$\r\n!!!TEX!!!\r\n$$\r\n\\end{document}";
            return template.Replace("!!!TEX!!!", tex);
        }
        string miktexpath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\miktexportable";
        /// <summary>
        /// Timeout in milliseconds for the latex step, here 10 seconds.
        /// </summary>
        static int TexTimeout = 10000;
    }
}
