/*
 * Renders up to 100 recent revisions as an XML fragment grouped by day. Each entry holds the time,
 * title, a link to that revision, the author and the summary. The fragment goes to the skin as
 * special-page content, titled in the language held by langs.last.
 */
using System.Collections.Generic;
using System.Security;

namespace Wikiexe
{
    /// <summary>
    /// Renders the Special:RecentChanges page.
    /// </summary>
    public class PageSpecialRecentChanges : ISpecialPage
    {
        #region inject
        [Inject]
        public Langs langs { get; set; }
        [Inject]
        public WikiSkinXml skin { get; set; }
        [Inject]
        public IWikiDb db { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }
        #endregion
        #region functions
        /// <summary>
        /// Perform the rendering.
        /// </summary>
        public string Render()
        {
            WikiSkinData skindata = new WikiSkinData();
            skindata.SpecialPage = true;
            string pagetitle = langs.last.SpecialRecentChangesCaption;
            string s = "";
            s += "<recentchanges><rcdays>";
            IEnumerable<int> revs = db.GetRecentRevisions(100);
            string day = null;
            foreach (int rev in revs)
            {
                var revinfo = db.GetRevisionInfo(rev);
                string date = revinfo.timestamp.ToString("yyyy-MM-dd");
                // A new rcday opens whenever the date differs from the previous revision's, so
                // grouping follows the order GetRecentRevisions returns; dates A, A, B give two
                // rcday elements.
                if (date != day)
                {
                    if (day != null)
                        s += "</rcday>";
                    s += "<rcday>" + XmlTool.X("date", date);
                    day = date;
                }
                // Text fields are XML-escaped so a < or & in a title or summary does not break the
                // markup.
                s += "<rcitem>" + XmlTool.X("time", revinfo.timestamp.ToString("HH:mm"))
                    + XmlTool.X("title", SecurityElement.Escape(revinfo.pagename))
                    + XmlTool.X("link", SecurityElement.Escape(urls.ArticleUrlOld(revinfo.pagename, rev)))
                    + XmlTool.X("author", SecurityElement.Escape(revinfo.contributor_name))
                    + XmlTool.X("summary", SecurityElement.Escape(revinfo.summary)) + "</rcitem>";
            }
            // Closes the last open day; with no revisions, no rcday is written at all.
            if (day != null)
                s += "</rcday>";
            s += "</rcdays></recentchanges>";
            skindata.ContentSpecial = s;
            return skin.Render(pagetitle, skindata);
        }
        #endregion
        #region interfaces
        #region ISpecialPage Members
        /// <summary>
        /// /name of the page for accessing via url
        /// </summary>
        public string ShortName(Lang l)
        {
            // The request handler compares NamespaceSpecial + ":" + this value with the title to
            // route here.
            return l.SpecialRecentChanges;
        }
        /// <summary>
        /// Displayed name on the page itself.
        /// </summary>
        public string LongName(Lang l)
        {
            return l.SpecialRecentChangesCaption;
        }
        #endregion
        #endregion
    }
}
