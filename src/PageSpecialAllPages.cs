/*
 * Special page that lists every page name from the wiki store as a sorted, ordered list of links,
 * shown under the localized special-namespace title. ShortName and LongName supply the localized
 * names the special-pages list uses to link here.
 */
namespace Wikiexe
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Web;
    using Wikiexe;

    public class PageSpecialAllPages : ISpecialPage
    {
        [Inject]
        public WikiSkinXml wikiskin { get; set; }
        [Inject]
        public IWikiDb wikidb { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }
        [Inject]
        public Langs langs { get; set; }

        public string Render()
        {
            WikiSkinData r = new WikiSkinData();
            r.SpecialPage = true;
            StringBuilder html = new StringBuilder("<ol>");

            var pages = new List<string>(wikidb.AllPages);
            // Sort uses the default culture-sensitive string comparison.
            pages.Sort();
            foreach (string p in pages)
            {
                // Names are HTML-encoded for the link text; the href is used as ArticleUrl returns
                // it.
                html.Append(string.Format("<li><a href=\"{0}\">{1}</a></li>", urls.ArticleUrl(p), HttpUtility.HtmlEncode(p)));
            }

            html.Append("</ol>");
            r.Content = html.ToString();
            return wikiskin.Render(langs.last.NamespaceSpecial + ":" + langs.last.SpecialAllPages, r);
        }

        public string ShortName(Lang l)
        {
            return l.SpecialAllPages;
        }

        public string LongName(Lang l)
        {
            return l.SpecialAllPagesCaption;
        }
    }
}
