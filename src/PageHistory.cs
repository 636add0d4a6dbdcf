/*
 * Lists every revision of an article as pagehistoryitem elements inside a pagehistory element for
 * the skin. Render walks the ids from GetPageRevisions in order, pairing each with the next entry
 * as its previous revision and with the first entry as the newest. MakeVersionItem looks up each
 * revision's time, author and summary and adds view and compare links.
 */
namespace Wikiexe
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Security;

    public class PageHistory
    {
        [Inject]
        public WikiSkinXml wikiskin { get; set; }
        [Inject]
        public IWikiDb source { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }

        public string Render(string article)
        {
            WikiSkinData ro = new WikiSkinData();
            ro.currentaction = WikiAction.History;

            // A missing page gets a plain escaped message in Content; the history element is still
            // built from the revisions the store returns.
            if (!source.PageExists(article))
            {
                ro.Content = string.Format("No history. Page {0} not found.", SecurityElement.Escape(article));
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("<pagehistory>");
            sb.Append(XmlTool.X("comparelink", SecurityElement.Escape(urls.ArticleUrl(article))));
            sb.Append("<pagehistorylist>");
            // revs[0] is read only inside the loop, so an empty list yields an empty history list.
            List<int> revs = new List<int>(source.GetPageRevisions(article));
            for (int i = 0; i < revs.Count; i++)
            {
                int? previousRevId = null;
                if (i + 1 < revs.Count) previousRevId = revs[i + 1];
                // Each item compares against revs[0] as current and the following entry as
                // previous.
                sb.Append(MakeVersionItem(article, revs[i], previousRevId, revs[0]));
            }
            sb.Append("</pagehistorylist>");
            sb.Append("</pagehistory>");
            ro.ContentSpecial = sb.ToString();

            return wikiskin.Render(article, ro);
        }

        private string MakeVersionItem(string article, int revisionId, int? previousRevId, int newestRevId)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<pagehistoryitem>");
            sb.Append("<revisionid>" + revisionId + "</revisionid>");
            string dt = source.RevisionGetTime(article, revisionId).ToString();
            sb.Append("<editdatetime>" + dt + "</editdatetime>");
            sb.Append("<revisionlink>" + SecurityElement.Escape(urls.ArticleUrlOld(article, revisionId)) + "</revisionlink>");

            // The last entry has no following revision, so its compare-previous link compares the
            // revision with itself.
            if (!previousRevId.HasValue) previousRevId = revisionId;
            sb.Append("<comparecurrentlink>" + SecurityElement.Escape(urls.ArticleUrlCompare(article, newestRevId, revisionId)) + "</comparecurrentlink>");
            sb.Append("<comparepreviouslink>" + SecurityElement.Escape(urls.ArticleUrlCompare(article, revisionId, previousRevId.Value)) + "</comparepreviouslink>");
            sb.Append("<author>" + SecurityElement.Escape(source.RevisionGetContributorName(article, revisionId)) + "</author>");
            sb.Append("<summary>" + SecurityElement.Escape(source.RevisionGetSummary(article, revisionId)) + "</summary>");

            sb.Append("</pagehistoryitem>");
            return sb.ToString();
        }
    }
}
