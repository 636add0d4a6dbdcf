/*
 * Answers every HTTP request. After an optional local-only check it serves files under /skin/,
 * then URLs registered through RegisterUrl, and otherwise picks a wiki page from the path and
 * query string and writes it as UTF-8. SelectPage dispatches on the action parameter to the edit,
 * submit, history, search, special, diff or article renderers, saving submitted text to the
 * IWikiDb before rendering. The current request sits in a thread-static field, so code rendering
 * on the same thread can read it through CurrentHttpListenerRequest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Wikiexe
{
    /// <summary>
    /// Handles all web requests and provides delegates for page creation and editing.
    /// </summary>
    public class WebServerRequestHandler : IWebServerRequestHandler, IRegisterUrl, IPageExistsBlueLink, ICurrentHttpListenerRequest, IServerResponseMimetype
    {
        #region inject
        [Inject]
        public Paths paths { get; set; }
        [Inject]
        public Configuration configuration { get; set; }
        #endregion
        #region classmembers
        /// <summary>
        /// One slot per thread: HttpListener callbacks run on pool threads, so each sees only the
        /// request it set in ProcessRequest, and a thread keeps its last request after finishing.
        /// </summary>
        [ThreadStatic]
        private static HttpListenerRequest currentHttpListenerRequest;
        /// <summary>
        /// Contains the actual mapping of url to function that handles the url.
        /// New mappings are added via RegisterUrl().
        /// </summary>
        Dictionary<string, LatexServer.RequestHandler> handlers = new Dictionary<string, LatexServer.RequestHandler>();
        Dictionary<string, byte[]> filecache = new Dictionary<string, byte[]>();
        #endregion
        #region variables
        /// <summary>
        /// Produce the response by either serving a disk file, calling the callback routine
        /// specified with RegisterUrl() or rendering a wiki page.
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpListenerContext context)
        {
            if (configuration.LocalhostOnly)
            {
                if (!context.Request.RemoteEndPoint.Address.Equals(context.Request.LocalEndPoint.Address))
                {
                    context.Response.Abort();
                    return;
                }
            }

            var r = context.Request;
            currentHttpListenerRequest = r;
            if (r.Url.AbsolutePath == "/" || r.Url.AbsolutePath == "/wiki")
            {
                context.Response.Redirect("/wiki/");
            }

            if (HandleDiskFile(context))
                return;

            // Registered keys have no leading slash, so /foo looks up "foo"; the handler writes
            // its own response.
            if (handlers.ContainsKey(r.Url.AbsolutePath.Substring(1)))
            {
                handlers[r.Url.AbsolutePath.Substring(1)](r, context.Response);
                return;
            }

            var response = context.Response;
            string s;
            try
            {
                s = SelectPage(r);
            }
            catch (Exception ex)
            {
                // With IsDebug set, the exception text is wrapped in SpecialStrings.prestart and
                // preend and sent as the page body.
                if (RethrowErrors)
                    throw;
                if (IsDebug)
                    s = SpecialStrings.prestart + ex.ToString() + SpecialStrings.preend;
                else
                    s = "error";
            }
            // responsemimetypexml starts as true, so pages go out as text/xml unless something
            // sets it to false.
            if (!responsemimetypexml)
                response.ContentType = "text/html; charset=\"utf-8\"";
            else
                response.ContentType = "text/xml; charset=\"utf-8\"";
            response.ContentEncoding = System.Text.Encoding.UTF8;
            byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
            // This is the length of the UTF-8 bytes, not of the string; "ó" is one char but two
            // bytes.
            response.ContentLength64 = b.Length;
            System.IO.Stream output = response.OutputStream;
            output.Write(b, 0, b.Length);
            output.Close();
        }
        #endregion
        #region inject
        [Inject]
        public PageDiff diff_page { get; set; }
        [Inject]
        public PageArticle article_page { get; set; }
        [Inject]
        public PageEdit edit_page { get; set; }
        [Inject]
        public PageHistory history_page { get; set; }
        [Inject]
        public IWikiDb db { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }
        #endregion
        #region functions
        /// <summary>
        /// Selects a page based on the url to display to the user.
        /// </summary>
        private string SelectPage(HttpListenerRequest r)
        {
            string page;
            // The page comes from the URL path, then from the title parameter. An empty or missing
            // name falls back to the literal "Main Page", not the language's MainPageName.
            page = urls.UrlToArticle(r.Url.AbsolutePath);
            var qscoll = MyQueryStringParser.MyParseQueryString(r.RawUrl);
            if (page == null)
                page = qscoll["title"];
            if (page == "" || page == null)
                page = "Main Page";


            string returnstring = null;
            string mwAction = qscoll["action"];
            MyWebRequest mwr = new MyWebRequest();
            mwr.headers = r.Headers;
            mwr.QueryString = qscoll;
            // action=edit opens the editor; oldid selects a revision and section limits the editor
            // to one section.
            if (mwAction == "edit")
            {
                int? oldid = NullIntParse(qscoll["oldid"]);
                int? section = NullIntParse(qscoll["section"]);
                returnstring = edit_page.Render(page, oldid, section, PageEdit.PageEditType.Simple);
            }
            else
                if (mwAction == "submit")
                {
                    // The form fields come from the multipart body. wpPreview or wpDiff show the
                    // editor again with the submitted text, and any other submit saves. Reading
                    // the fields needs wpTextbox1 present, plus wpSection and wpSummary for
                    // preview or diff.
                    Dictionary<string, string> mp = GetMultipart(r);
                    string contents = mp["wpTextbox1"];
                    if (mp.ContainsKey("wpPreview"))
                    {
                        int? oldid = NullIntParse(qscoll["oldid"]);
                        int? section = NullIntParse(mp["wpSection"]);
                        string summary = mp["wpSummary"];
                        returnstring = edit_page.Render(page, oldid, section, PageEdit.PageEditType.Preview, contents, summary);
                    }
                    else if (mp.ContainsKey("wpDiff"))
                    {
                        int? oldid = NullIntParse(qscoll["oldid"]);
                        int? section = NullIntParse(mp["wpSection"]);
                        string summary = mp["wpSummary"];
                        returnstring = edit_page.Render(page, oldid, section, PageEdit.PageEditType.Diff, contents, summary);
                    }
                    else
                    {
                        string summary = "";

                        int section;
                        // When wpSection is a number, only that section of the stored text is
                        // replaced, so contents holds the full page text before it is compared and
                        // saved.
                        if (int.TryParse(mp["wpSection"], out section))
                        {
                            int sectionnum = int.Parse(mp["wpSection"]);
                            Parser.SectionList sl = new Wikiexe.Parser.SectionList(db.GetPageText(page));
                            sl.ReplaceSection(sectionnum, contents);
                            contents = sl.GetAllSectionsCode();
                        }

                        if (mp.ContainsKey("wpSummary"))
                            summary = mp["wpSummary"];
                        // A revision is written only for a new page or changed text, with the
                        // client IP as contributor; resubmitting identical text creates nothing.
                        if (!db.PageExists(page) || db.GetPageText(page) != contents)
                            db.CommitPageText(new WikiDbSqlite.DbRevision(page, contents, r.RemoteEndPoint.Address.ToString(), summary, null, false));
                        returnstring = article_page.Render(page);
                    }
                }
                else if (mwAction == "history")
                {
                    returnstring = history_page.Render(page);
                }
                else if (IsSpecialSearchPage(page))
                {
                    // A search term that names a special page, such as Special:RecentChanges,
                    // renders it directly; otherwise the article of that name is rendered.
                    returnstring = TryGetPage(r.QueryString["search"], r);
                    if (returnstring == null)
                        returnstring = pagesearch.Render(page, mwr);
                }
                else
                {
                    // Other titles are tried as special pages first. If none matches, a diff
                    // parameter shows the difference between oldid and diff; otherwise the article
                    // is shown at oldid or as its current text.
                    returnstring = TryGetPage(page, r);
                    if (returnstring == null)
                    {
                        int? oldid = NullIntParse(qscoll["oldid"]);
                        int? diff = NullIntParse(qscoll["diff"]);
                        if (diff != null)
                        {
                            returnstring = diff_page.Render(page, oldid, diff);
                        }
                        else
                        {
                            returnstring = article_page.Render(page, oldid);
                        }
                    }
                }
            return returnstring;
        }
        /// <summary>
        /// Returns whether the page is the search page in any of the languages.
        /// </summary>
        private bool IsSpecialSearchPage(string page)
        {
            // Checks each language, so "Special:Search" and "Specjalna:Search" both match.
            foreach (Lang l in langs.langsLocalFirst)
            {
                if (page == l.NamespaceSpecial + ":" + l.SpecialSearch)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Converts MIME multipart to a dictionary: the keys are the field names of
        /// the multipart and values the field values in the MIME multipart.
        /// </summary>
        private static Dictionary<string, string> GetMultipart(HttpListenerRequest r)
        {
            String multipart;
            // The body is read as text through StreamReader's default UTF-8 decoding, before
            // Content-Type is checked.
            using (var strm = new StreamReader(r.InputStream))
            {
                multipart = strm.ReadToEnd();
            }
            if (r.Headers["Content-Type"] == null)
                return new Dictionary<string, string>();
            return MultipartParser.MyParseMultipart(multipart, r.Headers["Content-Type"]);
        }
        #endregion
        #region inject
        [Inject]
        public Langs langs { get; set; }
        #endregion
        #region functions
        /// <summary>
        /// Fetches some pages not present in the database.
        /// Caveat: you could create a page with the same title as the special page.
        /// </summary>
        /// <returns>Rendered special page or null if not special page.</returns>
        private string TryGetPage(string page, HttpListenerRequest r)
        {
            // Every language is tried against every special page, local language first, and the
            // first match renders; "Specjalna:Ostatnie zmiany" reaches the recent changes page.
            foreach (Lang l in langs.langsLocalFirst)
            {
                foreach (ISpecialPage p in specialpages)
                {
                    if (page == l.NamespaceSpecial + ":" + p.ShortName(l))
                    {
                        return p.Render();
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Null-safe int parse.
        /// </summary>
        private int? NullIntParse(string s)
        {
            int? oldid;
            oldid = null;
            // Null or empty gives null. Other text goes to int.Parse, so "abc" throws
            // FormatException, which ProcessRequest's error handling turns into the error page.
            if (s != null && s != "")
                oldid = int.Parse(s);
            return oldid;
        }
        #endregion
        #region functions
        /// <summary>
        /// Returns whether page exists or is a special page in HTML mode.
        /// </summary>
        public bool PageExistsBlueLink(string page)
        {
            // These two English titles count as existing without a database lookup, so links to
            // them render as existing pages.
            if (page == "Special:AllPages")
                return true;
            if (page == "Special:Upload")
                return true;
            return db.PageExists(page);
        }
        #endregion
        #region inject
        [Inject]
        public PageSpecialSearch pagesearch{ get; set; }
        [Inject]
        public AllSpecialPages specialpages { get; set; }
        #endregion
        #region functions
        /// <summary>
        /// Registers url as function delegate to do the response.
        /// </summary>
        public void RegisterUrl(string url, LatexServer.RequestHandler f)
        {
            // Registering the same url again replaces the earlier handler.
            handlers[url] = f;
        }
        #endregion

        #region interfaces
        #region ICurrentHttpListenerRequest Members
        public HttpListenerRequest CurrentHttpListenerRequest
        {
            get { return currentHttpListenerRequest; }
        }
        #endregion
        #endregion

        #region functions
        /// <summary>
        /// Handles disk files by sending them back to the client.
        /// </summary>
        private bool HandleDiskFile(HttpListenerContext context)
        {
            string route = "/skin/";
            string skinpath = Path.Combine(paths.AppPath, "skin");
            string filename = context.Request.Url.AbsolutePath;
            // For example, /skin/main.css is read from the skin folder under paths.AppPath.
            if (filename.StartsWith(route))
            {
                filename = filename.Substring(route.Length);

                string filepath = Path.Combine(skinpath, filename);
                // Path.Combine returns the second part unchanged when it is rooted. A resulting
                // path outside the skin folder throws, and WebServer answers that with status 500.
                if (!filepath.StartsWith(skinpath))
                    throw new Exception("Trying to get out of shared disk directory!");

                byte[] data;
                data = File.ReadAllBytes(filepath);

                // Only XSL stylesheets get a content type; other files are sent without one.
                if (filepath.EndsWith(".xsl") || filepath.EndsWith(".xslt"))
                    context.Response.ContentType = "text/xml";
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);

                context.Response.Close();
                return true;
            }
            return false;
        }
        #endregion

        #region interfaces
        #region IServerResponseMimetype Members
        /// <summary>
        /// Whether responses are sent as text/xml instead of text/html.
        /// </summary>
        public bool responsemimetypexml { get { return responsemimetypexml_; } set { responsemimetypexml_ = value; } }
        bool responsemimetypexml_ = true;
        #endregion
        #endregion

        /// <summary>
        /// IsDebug sends exception text to the browser; RethrowErrors, if set, lets the exception
        /// reach WebServer, which answers with status 500.
        /// </summary>
        bool IsDebug = true;
        bool RethrowErrors = false;
    }
}
