/*
 * Builds and parses site-relative URLs under "/wiki/" for articles, old revisions, diffs, editing,
 * history, talk pages and file endpoints, encoding page names through PageName. A talk page is
 * recognised by the fixed "Dyskusja" prefix. File links are mapped through the namespaces of the
 * languages from Langs.
 */
using System;
using System.Windows.Forms;

namespace Wikiexe
{
    public class SiteUrls
    {
        private string LinkPrefix = "/wiki/";
		string talk = "Dyskusja";

		[Inject]
		public Langs langs { get;set;}

        /// <summary>
        /// Returns null for any URL outside the "/wiki/" prefix. Otherwise it returns the rest of
        /// the URL decoded by PageName.DecodePageName.
        /// </summary>
        public string UrlToArticle(string url)
        {
            string prefix = LinkPrefix;
            if (url.StartsWith(prefix))
            { url = url.Substring(prefix.Length, url.Length - prefix.Length); }
            else
            { return null; }
            url = PageName.DecodePageName(url);
            return url;
        }

        public string ArticleUrl(string pagename)
        { return String.Format("{0}{1}", LinkPrefix, PageName.EncodePageName(pagename)); }

        public string ArticleUrlOld(string pagename, int oldid)
        { return String.Format("{0}{1}?oldid={2}", LinkPrefix, PageName.EncodePageName(pagename), oldid); }

        /// <summary>
        /// The query puts diff before oldid, the reverse of the parameter order.
        /// </summary>
        public string ArticleUrlCompare(string pagename, int oldid, int diff)
        {
			return String.Format("{0}{1}?diff={2}&oldid={3}", LinkPrefix, PageName.EncodePageName(pagename), diff, oldid);
        }

        public string EditUrl(string pagename, int? editOldidLink)
        {
            if (editOldidLink != null)
                return String.Format("{0}{1}?action=edit&oldid={2}", LinkPrefix, PageName.EncodePageName(pagename), editOldidLink);
            else return String.Format("{0}{1}?action=edit", LinkPrefix, PageName.EncodePageName(pagename));
        }

        public string EditUrlSection(string pagename, int sectionId)
        {
            return String.Format("{0}{1}?action=edit&section={2}", LinkPrefix, PageName.EncodePageName(pagename), sectionId);
        }

        internal string HistoryUrl(string pagename)
        { return String.Format("{0}{1}?action=history", LinkPrefix, PageName.EncodePageName(pagename)); }

        public string EditSubmitUrl(string pagename)
        {
            return String.Format("{0}{1}?action=submit", LinkPrefix, PageName.EncodePageName(pagename));
        }

        public string TalkUrl(string articlename)
        {
            return String.Format("{0}{1}", LinkPrefix, PageName.EncodePageName(TalkPageName(articlename)));
        }

        public string ArticleUrlMain(string articlename)
        {
            // Only names starting with the talk prefix are changed, and then every "Dyskusja:" in
            // the name is removed, not just the leading one.
            if (articlename.StartsWith(talk))
                articlename = articlename.Replace(talk + ":", "");
            return ArticleUrl(articlename);
        }

        /// <summary>
        /// The check is on the prefix without the colon, so any name that merely begins with
        /// "Dyskusja" counts.
        /// </summary>
        public bool Discuss(string article)
        { return article.StartsWith(talk); }

        public string MainPageLink()
        { return ArticleUrl(MainPageName()); }

        public string MainPageName()
        {
            // Uses langs.last, which is langen, the first language in langsLocalFirst.
            return langs.last.MainPageName;
        }

        /// <summary>
        /// Adds the prefix only when it is missing: "Foo" becomes "Dyskusja:Foo", and applying it
        /// again changes nothing.
        /// </summary>
        public string TalkPageName(string articlename)
        {
            if (!articlename.StartsWith(talk))
                articlename = talk + ":" + articlename;
            return articlename;
        }

        internal string IndexPhpPath
        {
            get { return "/index.php"; }
        }

        internal string FileUrl(string celLinka)
        {
            return "/file?title=" + PageName.EncodePageName(celLinka);
        }

        /// <summary>
        /// With no width the plain file URL is returned. Otherwise width and enlarge (as 0 or 1)
        /// are added for FileServer.Resize, for example "&amp;width=182&amp;enlarge=1".
        /// </summary>
        internal string FileUrl(string celLinka, int? width, bool enlarge)
        {
            if (width == null)
                return FileUrl(celLinka);
            else
                return String.Format("/file?title={0}&width={1}&enlarge={2}", PageName.EncodePageName(celLinka), width, (enlarge ? 1 : 0));
        }

        internal string FilePageUrl(string celLinka)
        {
            return ArticleUrl(FileDataLink(celLinka));
        }

        /// <summary>
        /// The first language whose File or Image namespace matches, ignoring case, wins. Its
        /// FileData namespace then replaces the original namespace. Any other namespace gives null.
        /// </summary>
        public string FileDataLink(string originalLink)
        {
            foreach (Lang l in langs.langsLocalFirst)
            {
                if (l.NamespaceFile.Equals(PageName.GetNamespace(originalLink), StringComparison.CurrentCultureIgnoreCase) || l.NamespaceImage.Equals(PageName.GetNamespace(originalLink), StringComparison.CurrentCultureIgnoreCase))
                {
                    return l.NamespaceFileData + ":" + PageName.StripNamespace(originalLink);
                }
            }
            return null;
        }
    }
}
