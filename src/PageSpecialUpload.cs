/*
 * Special page that accepts a file upload and stores it as a wiki page. With a content type on the
 * current request, Render parses the multipart body and takes the wpUploadFile part. It commits
 * that part's bytes as base64 text to a page in the localized FileData namespace, named after the
 * file. Without a content type it shows the upload form. The outcome is an uploaderror, uploadok
 * or uploadform element in ContentSpecial.
 */
namespace Wikiexe
{
    using System;
    using System.Text;
    using Wikiexe;
    using static WikiDbSqlite;

    public class PageSpecialUpload : ISpecialPage
    {
        [Inject]
        public WikiSkinXml wikiskin { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }
        [Inject]
        public Langs langs { get; set; }
        [Inject]
        public IWikiDb db { get; set; }
        [Inject]
        public ICurrentHttpListenerRequest currentrequest { get; set; }

        /// <summary>
        /// Reads the whole stream from position 0 and restores the original position afterwards,
        /// even on error. The buffer starts at 4096 bytes; when full, one byte is peeked and, if
        /// present, the buffer doubles and keeps it. For 5000 bytes, 4096 fill it, the peek grows
        /// it to 8192 with 4097 read, 903 more follow, and the result is trimmed to 5000.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = stream.Position;
            stream.Position = 0;
            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        // If the peek returns -1, the next Read asks for zero bytes, returns 0 and
                        // ends the loop.
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }
                byte[] result = readBuffer;
                if (readBuffer.Length != totalBytesRead)
                {
                    result = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, result, 0, totalBytesRead);
                }
                return result;
            }
            finally
            {
                stream.Position = originalPosition;
            }
        }

        public string Render()
        {
            var request = currentrequest.CurrentHttpListenerRequest;
            string error = null;
            // A request with a content type is treated as an upload post; the body is read by its
            // declared length and split into parts using the Content-Type header.
            if (request.ContentType != null)
            {
                System.IO.BinaryReader br = new System.IO.BinaryReader(request.InputStream);
                byte[] buff = br.ReadBytes((int)request.ContentLength64);
                var parts = MultipartParser.MyParseMultipartParts(buff, request.Headers["Content-Type"]);
                var partData = parts["wpUploadFile"];
                // An empty file part yields the error element.
                if (partData.data.Length == 0)
                {
                    error = UploadError();
                }
                else
                {
                    string pageName = langs.last.NamespaceFileData + ":" + partData.FileName;
                    var content = System.Convert.ToBase64String(partData.data);
                    var summary = "";

                    // A revision is committed only when the page is new or its text differs, so
                    // uploading identical bytes again adds no revision; the client IP address is
                    // passed with it.
                    if (!db.PageExists(pageName) || db.GetPageText(pageName) != content)
                    {
                        db.CommitPageText(new DbRevision(pageName, content, request.RemoteEndPoint.Address.ToString(), summary, null, false));
                    }

                    error = UploadOk();
                }
            }

            WikiSkinData r = new WikiSkinData();
            r.SpecialPage = true;
            r.Content = "";
            // error holds whichever result element was produced; when none was, as for a request
            // without content type, the form is shown instead.
            if (error == null) error = UploadForm();
            r.ContentSpecial = error;

            return wikiskin.Render("Upload file", r);
        }

        private string UploadError()
        {
            return "<uploaderror></uploaderror>";
        }

        private string UploadOk()
        {
            return "<uploadok></uploadok>";
        }

        private string UploadForm()
        {
            string t;
            t = "<uploadform>";
            t += XmlTool.X("uploadlink", System.Security.SecurityElement.Escape(urls.ArticleUrl(langs.last.NamespaceSpecial + ":" + langs.last.SpecialUpload)));
            t += "</uploadform>";
            return t;
        }

        public string ShortName(Lang l)
        {
            return l.SpecialUpload;
        }

        public string LongName(Lang l)
        {
            return l.SpecialUploadCaption;
        }
    }
}
