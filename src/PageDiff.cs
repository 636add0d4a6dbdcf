/*
 * Builds HTML line and character diffs between two revisions of an article and wraps them for the
 * skin. DiffMaker walks the diff library's hunks, printing lines of the second text with trimmed
 * context and the first text's deleted lines into a per-thread StringBuilder shared with its
 * static helpers. PageDiff fetches both revisions, asks DiffMaker for the body and adds links to
 * neighbouring revisions inside a pagediff element, which PageEdit also reuses. PageCharacterDiff
 * does the same per character with no context trimming.
 */
namespace Wikiexe
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Security;
    using my.utils;
    using Wikiexe;

    public class DiffMaker
    {
        /// <summary>
        /// Each thread gets its own builder; MakeDiff replaces it on every call, so the static
        /// WriteLine always appends to the diff currently being built on that thread.
        /// </summary>
        [ThreadStatic]
        static StringBuilder sb;

        /// <summary>
        /// Output follows b: unchanged b lines are printed with trimmed context, then each hunk's
        /// deleted lines from a, then its inserted b lines; k is the index of the next b line to
        /// print.
        /// </summary>
        public string MakeDiff(string a, string b)
        {
            sb = new StringBuilder();
            Diff.Item[] diffs = Diff.DiffText(a, b, true, true, false);

            // Splitting on '\n' leaves any '\r' at the end of each line; WriteLine strips it.
            string[] targetlines = a.Split('\n');
            string[] sourcelines = b.Split('\n');
            int k = 0;

            for (int i = 0; i < diffs.Length; i++)
            {
                Diff.Item item = diffs[i];
                int s = k;
                int e = Math.Min(item.StartB, sourcelines.Length);
                while (k < e)
                {
                    if (k > s + 3 && k < e - 3)
                    {
                        sb.Append(separate());
                        k = e - 3;
                    }
                    else WriteLine(k, null, sourcelines[k]);
                    k++;
                }
                    
                // Deleted lines come from a and have no b position, so k does not advance.
                for(int j=0; j<item.deletedA; j++)
                {
                    WriteLine(-1, "d", targetlines[item.StartA + j]);
                }

                // Inserted lines are the b lines from StartB up to StartB + insertedB; k ends just
                // past them, ready for the next unchanged run.
                while (k < item.StartB + item.insertedB)
                {
                    WriteLine(k, "i", sourcelines[k]);
                    k++;
                }
            }
            // After the last hunk at most four more unchanged lines are shown, t to t + 3; if more
            // remain, one separator ends the output.
            int t = k;
            while (k < sourcelines.Length)
            {
                if (k > t + 3)
                {
                    sb.Append(separate());
                    break;
                }
                WriteLine(k, null, sourcelines[k]);
                k++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Marks a stretch of elided unchanged lines.
        /// </summary>
        static string separate()
        {
            return "<hr/><font size=\"5\" bgcolor=\"blue\">(...)</font><hr/><br/>";
        }
        /// <summary>
        /// nr is not used in the markup. type selects the span: "d" for deleted, "i" for inserted,
        /// null for unchanged; any other value throws.
        /// </summary>
        static void WriteLine(int nr, string type, string aText)
        {
            string pre;
            if (type == "d")
            {
                pre = "<span class=\"diffdel\">";
            }
            else if (type == "i")
            {
                pre = "<span class=\"diffins\">";
            }
            else if (type == null) // nochanged
            {
                pre = "<span>";
            }
            else throw new Exception();
            sb.Append(pre);
            // Text is XML-escaped, '\r' is dropped and spaces become non-breaking entities so HTML
            // keeps indentation; each line ends with a line break.
            sb.Append(SecurityElement.Escape(aText).Replace("\r", "").Replace(" ", "&#160;") + "</span>\n<br/>");
        }
    }

    public class PageDiff
    {
        [Inject]
        public WikiSkinXml skin { get; set; }
        [Inject]
        public IWikiDb db { get; set; }
        [Inject]
        public DiffMaker diffmaker { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }

        public string Render(string article, int? oldid_, int? diff_)
        {
            WikiSkinData r = new WikiSkinData();
            r.currentaction = WikiAction.View;

            // a is the text at revision diff_ and b the text at oldid_, so the diff prints
            // oldid_'s lines and diff_'s deleted lines.
            string a = db.GetPageText(article, diff_);
            string b = db.GetPageText(article, oldid_);

            string diffhtml = MakePageDiffTag(article, oldid_, diff_, a, b);

            r.ContentSpecial = diffhtml;
            return skin.Render(article, r);
        }

        // create pagediff xml tag with data, oldid, diffid and some navigation links
        public string MakePageDiffTag(string article, int? oldid_, int? diff_, string a, string b)
        {
            // Navigation data is added only when both ids are given; PageEdit passes nulls and
            // gets just the data element.
            string x = "<pagediff>";
            x = x + "<data>" + diffmaker.MakeDiff(a, b) + "</data>";
            if (oldid_.HasValue && diff_.HasValue)
            {
                RevisionInfo newinfo = db.GetRevisionInfo(diff_.Value);
                RevisionInfo oldinfo = db.GetRevisionInfo(oldid_.Value);

                int compareLeft = diff_.Value; //newer
                int compareRight = oldid_.Value; //older

                List<int> revisions = new List<int>(db.GetPageRevisions(article));

                // Neighbours are found by position in the GetPageRevisions list: newerrev is the
                // entry after diff_, null when diff_ is last; olderrev is the entry before oldid_,
                // null when oldid_ is first. With [9, 7, 4], diff_ 7 and oldid_ 4, newerrev is 4
                // and olderrev is 7.
                int? newerrev = (revisions.IndexOf(compareLeft) == revisions.Count - 1) ? (int?)null : revisions[revisions.IndexOf(compareLeft) + 1];

                int? olderrev = (revisions.IndexOf(compareRight) == 0) ? (int?)null : revisions[revisions.IndexOf(compareRight) - 1];

                // The old* elements describe the diff_ revision and the new* elements the oldid_
                // revision; every URL and date is XML-escaped first.
                x += XmlTool.X("oldlink", SecurityElement.Escape(urls.ArticleUrlOld(article, compareLeft)));
                x += XmlTool.X("olddate", SecurityElement.Escape(newinfo.timestamp.ToString()));
                x += XmlTool.X("oldsourcelink", SecurityElement.Escape(urls.EditUrl(article, compareLeft)));

                if (newerrev.HasValue)
                {
                    // previouslink compares diff_ with the entry after it.
                    x += XmlTool.X("previouslink", SecurityElement.Escape(urls.ArticleUrlCompare(article, compareLeft, newerrev.Value)));
                }

                x += XmlTool.X("newlink", SecurityElement.Escape(urls.ArticleUrlOld(article, compareRight)));
                x += XmlTool.X("newdate", SecurityElement.Escape(oldinfo.timestamp.ToString()));
                x += XmlTool.X("newsourcelink", SecurityElement.Escape(urls.EditUrl(article, compareRight)));

                if (olderrev.HasValue)
                {
                    // nextlink compares the entry before oldid_ with oldid_ itself.
                    x += XmlTool.X("nextlink", SecurityElement.Escape(urls.ArticleUrlCompare(article, olderrev.Value, compareRight)));
                }
            }
            x += "</pagediff>"; // /pagediff
            return x;
        }
    }

    public class PageCharacterDiff
    {
        [Inject]
        public WikiSkinXml skin { get; set; }
        [Inject]
        public IWikiDb db { get; set; }

        public string Render(string article, int? oldid_, int? diff_)
        {
            WikiSkinData r = new WikiSkinData();
            r.currentaction = WikiAction.View;

            // fine grained diff
            string a = SecurityElement.Escape(db.GetPageText(article, diff_));
            // Both texts are XML-escaped before diffing, so entities are compared and emitted
            // character by character and the output needs no further escaping.
            string b = SecurityElement.Escape(db.GetPageText(article, oldid_));

            // Each character becomes its UTF-16 code so the integer diff works per character.
            int[] a_code = DiffCharCodes(a, false);
            int[] b_code = DiffCharCodes(b, false);

            Diff.Item[] diffs = Diff.DiffInt(a_code, b_code);
            // The pre element keeps the whitespace and line breaks of the character output.
            r.ContentSpecial = "<pagediff><data><pre>" + MakeDiff(diffs, a_code, b_code) + "</pre></data></pagediff>";
            return skin.Render(article, r);
        }

        /// <summary>
        /// Rebuilds b's text. Characters before each hunk are copied plainly, the hunk's deleted
        /// characters from a go in a diffdel span and its inserted b characters in a diffins span,
        /// then the rest of b follows; b counts the characters already copied.
        /// </summary>
        private string MakeDiff(Diff.Item[] diffs, int[] a_line, int[] b_line)
        {
            StringBuilder text = new StringBuilder();

            int b = 0;
            for (int i = 0; i < diffs.Length; i++)
            {
                Diff.Item item = diffs[i];
                // The length check keeps b inside b_line when a hunk starts past its end.
                while (b < item.StartB && b < b_line.Length)
                {
                    text.Append((char)b_line[b]);
                    b++;
                }

                // No empty span is written when a hunk only inserts or only deletes.
                if (item.deletedA > 0)
                {
                    text.Append("<span class=\"diffdel\">");
                    for (int k = 0; k < item.deletedA; k++)
                    {
                        text.Append((char)a_line[item.StartA + k]);
                    }
                    text.Append("</span>");
                }

                if (b < item.StartB + item.insertedB)
                {
                    text.Append("<span class=\"diffins\">");
                    while (b < item.StartB + item.insertedB)
                    {
                        text.Append((char)b_line[b]);
                        b++;
                    }
                    text.Append("</span>");
                }

            }

            while (b < b_line.Length)
            {
                text.Append((char)b_line[b]);
                b++;
            }

            return text.ToString();
            
        }

        /// <summary>
        /// Case-sensitive shorthand for the overload below.
        /// </summary>
        static int[] DiffCharCodes(string aText)
        {
            return DiffCharCodes(aText, false);
        }

        /// <summary>
        /// With ignoreCase the text is upper-cased invariantly first, so 'a' and 'A' get equal
        /// codes.
        /// </summary>
        static int[] DiffCharCodes(string aText, bool ignoreCase)
        {
            if (ignoreCase)
                aText = aText.ToUpperInvariant();
            int[] values = new int[aText.Length];
            for (int n = 0; n < aText.Length; n++)
                values[n] = aText[n];
            return values;
        }
    }
}
