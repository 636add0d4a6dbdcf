/*
 * Builds the edit page for an article or one of its sections. The stored text, empty for a missing
 * page, fills a pageedit element with the submit URL, summary and section id. For Preview or Diff
 * requests, the submitted text is first rendered or diffed against the stored text. It then
 * replaces the stored text in the form, so the user keeps editing their own text.
 */
namespace Wikiexe
{
    using System.Security;
    using Wikiexe;

    public class PageEdit
    {
        [Inject]
        public SiteUrls urls { get; set; }
        [Inject]
        public IWikiDb source { get; set; }
        [Inject]
        public WikiSkinXml wikiskin { get; set; }
        [Inject]
        public Parser parser { get; set; }
        [Inject]
        public PageDiff pagediff { get; set; }

        // simple: normal edit form
        // Preview: show preview work of submittedtext
        // Diff: show diff of submittedtext vs artice version
        public enum PageEditType { Simple, Preview, Diff }
        /// <summary>
        /// Preview or diff output is added before the pageedit element, so it comes ahead of the
        /// form in ContentSpecial.
        /// </summary>
        public string Render(string article, int? oldid, int? sectionid, PageEditType type, string submittedtext = null, string submittedsummary = null)
        {
            WikiSkinData ro = new WikiSkinData();
            ro.currentaction = WikiAction.Edit;

            string submitUrl = urls.EditSubmitUrl(article);

            string pagetext = source.PageExists(article) ? source.GetPageText(article, oldid) : "";
            string summary = "";

            // cut out part of section for editing
            if (sectionid.HasValue)
            {
                // With a section id only that section's code is edited, and the summary is
                // prefilled from the section's name.
                Parser.SectionList sl = new Parser.SectionList(pagetext);
                pagetext = sl.GetSectionCode(sectionid.Value);
                summary = string.Format("/* {0} */", sl.sections[sectionid.Value].name);
            }

            // Editing an older revision shows a red warning naming its id.
            ro.ContentSub = oldid.HasValue ? OldVersionEditWarning(oldid.Value) : "";

            string editinfo = "";
            if (type == PageEditType.Preview)
            {
                editinfo += "<article>";
                editinfo += XmlTool.X("content", parser.Render(submittedtext, null));
                editinfo += "</article>";
                pagetext = submittedtext;
                summary = submittedsummary;
            }
            if (type == PageEditType.Diff)
            {
                // The diff runs against the stored or section text before pagetext is replaced;
                // with null ids MakePageDiffTag emits only the data element.
                editinfo += pagediff.MakePageDiffTag(article, null, null, pagetext, submittedtext);
                pagetext = submittedtext;
                summary = submittedsummary;
            }

            editinfo += "<pageedit>";
            editinfo += XmlTool.X("submiturl", SecurityElement.Escape(submitUrl));
            // All form values are XML-escaped; an empty sectionid means the whole page is being
            // edited.
            editinfo += XmlTool.X("pagetext", SecurityElement.Escape(pagetext));
            editinfo += XmlTool.X("summarytext", SecurityElement.Escape(summary));
            editinfo += XmlTool.X("sectionid", (sectionid.HasValue ? sectionid.Value.ToString() : ""));
            editinfo += "</pageedit>";

            ro.ContentSpecial = editinfo;

            return wikiskin.Render(article, ro);
        }

        private static string OldVersionEditWarning(int oldid)
        {
            return string.Format("<font color=\"red\">Warning! Editing an old version of the page (revision id: {0}).</font>", oldid);
        }
    }
}
