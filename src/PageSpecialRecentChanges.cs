using System.Collections.Generic;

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
            foreach (int rev in revs)
            {
                var revinfo = db.GetRevisionInfo(rev);
            }
            s += "<rcday><date>date</date></rcday>";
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
