using System.Text;
using System.Web;


namespace Wikiexe
{
    /// <summary>
    /// Implements searching.
    /// </summary>
    public class PageSpecialSearch
    {
        #region inject
        [Inject]
        public PageArticle pagearticle { get; set; }
        #endregion
        #region functions
        /// <summary>
        /// Renders the article named by the search term.
        /// </summary>
        /// <param name="article"></param>
        /// <param name="r"></param>
        public string Render(string article, MyWebRequest r)
        {
            // Goes straight to the article whose title is exactly the "search" query value; that
            // value is null when the parameter is absent.
            string searchterm = r.QueryString["search"];
            return pagearticle.Render(searchterm);
        }
        #endregion
    }
}
