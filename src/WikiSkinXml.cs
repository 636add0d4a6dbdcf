/*
 * Builds a "wikipage" XML document for one article and returns it either as server-side XSLT
 * output or as raw XML that names a stylesheet for the browser. Render stores the caller's
 * WikiSkinData in a thread-static field, then PrepareWikipageXml fills the document, calling
 * MakeActions and MakeTools, which read that field. The transform comes from the wiki page
 * "MediaWiki:Xslt" when enabled and non-empty, otherwise from a file under the application's skin
 * folder, kept in t_. Render also sets the webserver's responsemimetypexml flag to match the kind
 * of output it returns.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Wikiexe
{
    /// <summary>
    /// Xml content generator for wiki web pages
    /// </summary>
    public class WikiSkinXml
    {
        /// <summary>
        /// When false, GetXslTransform reloads the stylesheet file on every call instead of reusing
        /// t_.
        /// </summary>
        private bool CacheXsl = true;
        /// <summary>
        /// True transforms on the server and returns the result; false returns the raw XML with a
        /// processing instruction pointing the browser at the stylesheet under /skin/.
        /// </summary>
        private bool ServerXsl = true;

        [Inject]
        public Parser parser {get;set;}
        [Inject]
        public Paths paths {get;set;}
        [Inject]
        public IWikiDb db {get;set;}
        [Inject]
        public Configuration conf {get; set;}

        /// <summary>
        /// Each thread holds its own copy, so renders on different threads keep separate metadata,
        /// while all instances on one thread share it; MakeActions called outside Render sees
        /// whatever the last Render on that thread stored.
        /// </summary>
        [ThreadStatic]
        private static WikiSkinData data;

        /// <summary>
        /// Renders HTML document
        /// </summary>
        /// <param name="article">wiki article content</param>
        /// <param name="data">metadata</param>
        /// <returns>generated xml document</returns>
        public string Render(string article, WikiSkinData data)
        {
            // Must happen before PrepareWikipageXml, which reads Content, ContentSub, SpecialPage
            // and the action fields from this field.
            WikiSkinXml.data = data;

            string siteXslFile = conf.XsltFile;

            XmlDocument xml = new XmlDocument();

            // add xslt stylesheet for client
            if(!ServerXsl)
            {
                // For an XsltFile of "site.xsl" this gives type='text/xsl' href="/skin/site.xsl".
                string s = string.Format("type='text/xsl' href=\"{0}\"", "/skin/" + siteXslFile );
                XmlProcessingInstruction pi = xml.CreateProcessingInstruction("xml-stylesheet", s);
                // The document is still empty, so FirstChild is null and InsertAfter puts the
                // instruction at the start, ahead of the root element appended later.
                xml.InsertAfter(pi, xml.FirstChild);
            }


            PrepareWikipageXml(article, xml);

            // Builds AppPath/skin/XsltFile; used only when no stylesheet is loaded from the wiki
            // page.
            string serverSideXslt = System.IO.Path.Combine( System.IO.Path.Combine(paths.AppPath, "skin"), siteXslFile);

            if(ServerXsl)
            {
                XslCompiledTransform tr = null;
                
                if(conf.EnableWikiXslt)
                {
                     // A wiki-supplied stylesheet is compiled anew on each request; a missing page
                     // or empty text falls through to the file stylesheet.
                     if(db.PageExists("MediaWiki:Xslt"))
                    {
                        string wikiXslt = db.GetPageText("MediaWiki:Xslt");
                        if(wikiXslt != "")
                        {       
                            tr = new XslCompiledTransform();
                            XmlDocument xsldocument = new XmlDocument();
                            // With no resolver, loading the stylesheet text does not fetch
                            // external resources it references.
                            xsldocument.XmlResolver = null;
                            xsldocument.LoadXml(wikiXslt);
                            tr.Load(xsldocument);
                        }
                    }
                }

                if(tr == null)
                {
                    tr = GetXslTransform(serverSideXslt);
                }

                var stm = new System.IO.MemoryStream();
                // Creating the writer from the stylesheet's output settings lets its xsl:output
                // options, such as method and indentation, shape the result.
                var settings = tr.OutputSettings;
                XmlWriter wr = XmlWriter.Create(stm,settings);
                tr.Transform(xml, wr);

                webserver.responsemimetypexml = false;

                // The buffered output bytes are decoded as UTF-8 into the returned string.
                return Encoding.UTF8.GetString(stm.ToArray());
            }
            else
            {
                // xml output
                var d = new System.IO.StringWriter();
                var x = new XmlTextWriter(d);
                xml.WriteTo(x);

                webserver.responsemimetypexml = true;

                return d.ToString();
            }

        }

        /// <summary>
        /// Adds one root element, wikipage, whose children come in a fixed order: title, pagename,
        /// content, optional contentspecial, contentsub, actions, toolsname, tools, IndexPhpPath,
        /// SpecialSearch, wikilogo.
        /// </summary>
        private void PrepareWikipageXml(string article, XmlDocument d)
        {
            XmlNode _wikipage = d.CreateNode(XmlNodeType.Element, "", "wikipage", "");

            // title
            XmlNode title = d.CreateNode(XmlNodeType.Element, "", "title", "");
            title.InnerText = article;
            _wikipage.AppendChild(title);

            // pagename
            XmlNode pagename = d.CreateNode(XmlNodeType.Element, "", "pagename", "");
            pagename.InnerText = article;
            _wikipage.AppendChild(pagename);

            // content
            XmlNode content = d.CreateNode(XmlNodeType.Element, "", "content", "");
            // InnerXml parses the value as markup, so Content must be a well-formed XML fragment
            // or an XmlException is thrown; plain text values elsewhere pass through Xesc first.
            content.InnerXml = data.Content;
            _wikipage.AppendChild(content);

            // The element is present only when ContentSpecial is non-null, so the stylesheet can
            // test for its existence.
            if(data.ContentSpecial != null)
            {
                XmlNode contentspecial = d.CreateNode(XmlNodeType.Element, "", "contentspecial", "");
                contentspecial.InnerXml = data.ContentSpecial;
                _wikipage.AppendChild(contentspecial);
            }

            // contentsub
            XmlNode contentsub = d.CreateNode(XmlNodeType.Element, "", "contentsub", "");
            contentsub.InnerXml = data.ContentSub;
            _wikipage.AppendChild(contentsub);

            // actions
            XmlNode actions = d.CreateNode(XmlNodeType.Element, "", "actions", "");
            actions.InnerXml = MakeActions(article, data.SpecialPage);
            _wikipage.AppendChild(actions);

            // toolsname
            XmlNode toolsname = d.CreateNode(XmlNodeType.Element, "", "toolsname", "");
            // Assigned as markup without escaping, so the Toolbox string is parsed as XML.
            toolsname.InnerXml = langs.last.Toolbox;
            _wikipage.AppendChild(toolsname);

            // tools
            XmlNode tools = d.CreateNode(XmlNodeType.Element, "", "tools", "");
            tools.InnerXml = MakeTools(article);
            _wikipage.AppendChild(tools);

            // index.php path
            XmlNode indexphppath = d.CreateNode(XmlNodeType.Element, "", "IndexPhpPath", "");
            indexphppath.InnerXml = Xesc(urls.IndexPhpPath);
            _wikipage.AppendChild(indexphppath);

            // specialsearch
            XmlNode specialSearch = d.CreateNode(XmlNodeType.Element, "", "SpecialSearch", "");
            // Namespace "Special" and page "Search" give "Special:Search", escaped for XML.
            specialSearch.InnerXml = Xesc(langs.last.NamespaceSpecial + ":" + langs.last.SpecialSearch);
            _wikipage.AppendChild(specialSearch);
            
            // wikilogo - logo menu element
            XmlNode wikilogo = d.CreateNode(XmlNodeType.Element, "", "wikilogo", "");
            string imgsrc = null;
            // A logo page whose text is non-blank becomes a file URL; a missing or blank page
            // leaves imgsrc null so the built-in image is used.
            if(wikisource.PageExists("MediaWiki:Logo"))
            {
                string logo = wikisource.GetPageText("MediaWiki:Logo");
                if(logo.Trim().Length != 0)
                {
                    imgsrc = urls.FileUrl(urls.FileDataLink(logo));
                }
            }
            if(imgsrc == null)
            {
                imgsrc = "/skin/skins/common/images/wiki.png";
            }
            // Produces two child elements, the escaped image source and the escaped main page
            // link.
            wikilogo.InnerXml = string.Format("<imgsrc>{0}</imgsrc><href>{1}</href>", Xesc(imgsrc), Xesc(urls.MainPageLink()));
            _wikipage.AppendChild(wikilogo);

            d.AppendChild(_wikipage);
        }

        [Inject]
        public Configuration configuration {get;set;}

        /// <summary>
        /// Always returns the special pages menu item, followed by the upload item only when
        /// uploads are enabled.
        /// </summary>
        private string MakeTools(string article)
        {
            var m = "";
            m += MakeMenuItem(
                langs.last.SpecialSpecialPagesCaption, "", 
                urls.ArticleUrl(langs.last.NamespaceSpecial + ":" + langs.last.SpecialSpecialPages), 
                langs.last.SpecialSpecialPagesCaption, "", "t-specialpages");

            if(configuration.EnableUploads)
            {
                m += MakeMenuItem(
                    langs.last.SpecialUploadCaption, "", 
                    urls.ArticleUrl(langs.last.NamespaceSpecial + ":" + langs.last.SpecialUpload), 
                    langs.last.SpecialUploadCaption, "", "t-upload");
            }
            return m;
        }

        [Inject]
        public Langs langs {get;set;}

        [Inject]
        public SiteUrls urls {get;set;}

        [Inject]
        public IWikiDb wikisource {get;set;}

        /// <summary>
        /// With noActions true it returns one selected tab linking to the page; otherwise it
        /// returns four tabs in order article, discussion, edit, history, one of them selected by
        /// data.currentaction. It reads data, so Render must have set it on this thread.
        /// </summary>
        public string MakeActions(string pagename, bool noActions)
        {
            if(noActions)
            {
                // pagename - e.g. Dodawanie gry
                
                Action defaultAction = new Action {
                    id = "ca-nstab-main",
                    link = urls.ArticleUrlMain(pagename),
                    title = "",
                    value = "strona specjalna",
                };

                return MakeMenuItem(defaultAction.value, "selected", 
                    defaultAction.link, defaultAction.title, "", defaultAction.id);
            }
            else
            {

                var actionArticle = new Action {
                    id = "ca-nstab-main",
                    link = urls.ArticleUrlMain(pagename),
                    title = langs.last.ActionArticleLong,
                    value = langs.last.ActionArticle
                };

                var actionDiscussion = new Action {
                    id = "ca-talk",
                    link = urls.TalkUrl(pagename),
                    title = langs.last.ActionDiscussionLong,
                    value = langs.last.ActionDiscussion
                };
                // A missing talk page marks the discussion tab as new.
                if(! wikisource.PageExists(urls.TalkPageName(pagename)))
                {
                    actionDiscussion.new_ = true;
                }

                var actionEdit = new Action {
                    id = "ca-edit",
                    link = urls.EditUrl(pagename, data.editOldidLink),
                    title = langs.last.ActionEditLong,
                    value = langs.last.ActionEdit
                };

                var actionHistory = new Action {
                    id = "ca-history",
                    link = urls.HistoryUrl(pagename),
                    title = langs.last.ActionHistoryLong,
                    value = langs.last.ActionHistory
                };

                // Any action other than the four listed throws, so a page rendered with another
                // action must go through the noActions branch.
                switch(data.currentaction)
                {
                    case WikiAction.View:
                        actionArticle.selected = true;
                        break;

                    case WikiAction.Discuss:
                        actionDiscussion.selected = true;
                        break;

                    case WikiAction.Edit:
                        actionEdit.selected = true;
                        break;

                    case WikiAction.History:
                        actionHistory.selected = true;
                        break;
                    default:
                        throw new Exception();
                }

                var items = new List<Action>();

                items.Add(actionArticle);
                items.Add(actionDiscussion);
                items.Add(actionEdit);
                items.Add(actionHistory);

                var m = "";

                foreach(var i in items)
                {
                    // Neither flag gives "", selected alone "selected", new alone "new", both
                    // "selected new"; viewing the discussion of a page with no talk page yields
                    // "selected new".
                    var class_ = "";

                    if(i.selected)
                        class_ = "selected";

                    if(i.new_)
                        class_ = "new";

                    if(i.selected && i.new_)
                        class_ = "selected new";

                    m += MakeMenuItem(
                        i.value, class_, i.link, i.title, "", i.id);
                }

                return m;
            }
        }

        /// <summary>
        /// Every value is escaped, so names, links and titles can hold characters such as &amp; or
        /// &lt; without breaking the fragment.
        /// </summary>
        private string MakeMenuItem(string name, string class_, string href, string title, string accesskey, string id)
        {
            return string.Format("<menuitem><name>{0}</name><class>{1}</class><href>{2}</href><title>{3}</title><accesskey>{4}</accesskey><id>{5}</id></menuitem>",
                        Xesc(name), Xesc(class_), Xesc(href), Xesc(title), Xesc(accesskey), Xesc(id));
        }


        private string Xesc(string s)
        {
            // Replaces <, >, &, quote and apostrophe with XML entities.
            return System.Security.SecurityElement.Escape(s);
        }

        /// <summary>
        /// Tab description used only inside MakeActions; selected and new_ default to false.
        /// </summary>
        private struct Action
        {
            public string id;
            public bool selected;
            public bool new_;
            public string link;
            public string title;
            public string value;
        }

        [Inject]
        public IServerResponseMimetype webserver {get;set;}

        /// <summary>
        /// Caches the compiled file stylesheet per instance; while CacheXsl is true, the first path
        /// loaded is reused even if a later call passes a different path.
        /// </summary>
        private System.Xml.Xsl.XslCompiledTransform t_;
        private System.Xml.Xsl.XslCompiledTransform GetXslTransform(string xslpath)
        {
            if(! CacheXsl || t_ == null)
            {
                t_ = new System.Xml.Xsl.XslCompiledTransform(false);
                t_.Load(xslpath);
            }
            return t_;
        }

        public string MakeContentSub() {
            return "";
        }
    }
}
