/*
 * Special page listing all registered special pages in the language langs.last. Each is linked by
 * its short name and labelled with its long name. Entries are sorted by long name, each in its own
 * list element.
 */
namespace Wikiexe
{
    using System;
    using System.Collections.Generic;
    using Wikiexe;

    public class PageSpecialSpecialPages : ISpecialPage
    {
        [Inject]
        public WikiSkinXml skin { get; set; }
        [Inject]
        public Langs langs { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }
        [Inject]
        public AllSpecialPages allspecialpages { get; set; }

        public string Render()
        {
            WikiSkinData r = new WikiSkinData();
            r.SpecialPage = true;
            string title = langs.last.SpecialSpecialPagesCaption;
            string html = "";

            // sort allspecialpages by title
            var l = new List<ISpecialPage>(allspecialpages);
            // Ordering uses string.CompareTo on the long names, which is culture-sensitive.
            l.Sort((a, b) => a.LongName(langs.last).CompareTo(b.LongName(langs.last)));
            foreach (var x in l)
            {
                html += EntryHtml(x.ShortName(langs.last), x.LongName(langs.last));
            }
            r.Content = html;
            return skin.Render(title, r);
        }

        private string EntryHtml(string shortname, string longname)
        {
            // The link target is the special namespace, a colon and the short name, the same title
            // form the special pages render under.
            string url = langs.last.NamespaceSpecial + ":" + shortname;
            string e = "<ul>";
            e += string.Format("<li><a href=\"{0}\">{1}</a></li>", urls.ArticleUrl(url), longname);
            e += "</ul>";
            return e;
        }

        public string ShortName(Lang l)
        {
            return l.SpecialSpecialPages;
        }

        public string LongName(Lang l)
        {
            return l.SpecialSpecialPagesCaption;
        }
    }
}
