/*
 * Renders an article page. The renderer turns the article text, optionally at revision oldid, into
 * content. That content is placed with the current action into a WikiSkinData and passed to the
 * skin for the final page.
 */
namespace Wikiexe
{
    using System;
    using System.Security;

    public class PageArticle
    {
        [Inject]
        public ParserOutside renderer { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }
        [Inject]
        public WikiSkinXml wikiskin { get; set; }

        public string Render(string article, int? oldid = null)
        {
            string a = renderer.Render(article, oldid);

            // For FileData pages the rendered text is discarded and replaced by an image of the
            // file wrapped in a link to the file URL.
            if (article.StartsWith("FileData:"))
            {
                a = string.Format("<img src=\"{0}\"/>", SecurityElement.Escape(urls.FileUrl(article, 500, false)));
                a = string.Format("<a href=\"{0}\">{1}</a>", SecurityElement.Escape(urls.FileUrl(article)), a);
            }

            WikiSkinData ro = new WikiSkinData();
            ro.Content = a;
            // The action is Discuss when SiteUrls reports the article as a discussion page,
            // otherwise View.
            ro.currentaction = urls.Discuss(article) ? WikiAction.Discuss : WikiAction.View;
            ro.editOldidLink = oldid;
            return wikiskin.Render(article, ro);
        }

        private string viewcount = "This page has been accessed {0} times.";
    }
}
