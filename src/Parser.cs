/*
 * Turns wiki markup into an XHTML fragment in passes. Templates are expanded first, hook spans are
 * swapped for numbered placeholders, and lines are grouped into paragraph, list and heading
 * blocks. The hook output is put back at the end. SectionList splits and rejoins page text by the
 * same heading pattern that Render counts for its edit links.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Wikiexe
{
    /// <summary>
    /// Renders wiki markup to an XHTML fragment.
    /// </summary>
    public class Parser
    {
        #region inject
        /// <summary>
        /// All five are set by the container after construction and are used without null checks,
        /// so a Parser built with new fails on its first Render.
        /// </summary>
        [Inject]
        public ILineParser lineparser { get; set; }
        [Inject]
        public IHook hook { get; set; }
        [Inject]
        public TemplateCache templates { get; set; }
        [Inject]
        public SiteUrls urls { get; set; }
        [Inject]
        public Langs langs { get; set; }
        #endregion

        /// <summary>
        /// A heading line: = Title = to ====== Title ======.
        /// </summary>
        static readonly Regex Heading = new Regex(@"^(={1,6})(.+)\1\s*$");

        /// <summary>
        /// Renders the text of a page; pagename is null for a preview, which gets no edit links.
        /// </summary>
        public string Render(string text, string pagename)
        {
            var hooked = new List<string>();
            // Templates are expanded before hooks run, so hook spans inside a template's text are
            // hooked too.
            text = DoubleMarkupParser.ParseDoubleMarkup(ExpandTemplates(text), hook.OrigStart, hook.OrigEnd, "", "",
                delegate(string input)
                {
                    hooked.Add(hook.Render(input));
                    return "\u0001" + (hooked.Count - 1) + "\u0001";
                });

            var html = new StringBuilder();
            string block = null; // the open block: p, ul or ol
            // Counts headings from 1 in text order and is passed to EditUrlSection; in
            // SectionList, section 0 is the text before the first heading.
            int section = 0;
            // A line starting with * is a ul item and one starting with # an ol item. Any other
            // non-blank line that is not a heading is paragraph text. Headings and blank lines
            // have no block and close any open one.
            foreach (string rawline in text.Split('\n'))
            {
                string line = rawline.TrimEnd('\r');
                Match heading = Heading.Match(line);
                string tag = null;
                if (line.StartsWith("*"))
                    tag = "ul";
                else if (line.StartsWith("#"))
                    tag = "ol";
                else if (!heading.Success && line.Trim() != "")
                    tag = "p";

                // A block opens or closes only when the tag changes, so consecutive list lines
                // share one ul and consecutive text lines share one p, joined by a newline. If the
                // line parser leaves plain text as is, lines 'a', 'b', '', '* c' give
                // <p>a\nb</p><ul><li>c</li></ul>.
                if (tag != block)
                {
                    if (block != null)
                        html.Append("</" + block + ">");
                    if (tag != null)
                        html.Append("<" + tag + ">");
                    block = tag;
                }
                else if (tag == "p")
                    html.Append("\n");

                // The level is the length of the leading = run: '== Part ==' gives h2 containing
                // 'Part'.
                if (heading.Success)
                {
                    section++;
                    string h = "h" + heading.Groups[1].Length;
                    html.Append("<" + h + ">" + ParseLine(heading.Groups[2].Value.Trim()));
                    // A null pagename, as in a preview, gets no edit link; otherwise the section
                    // URL is XML-escaped before it goes into the href attribute.
                    if (pagename != null)
                        html.Append(string.Format("<span class=\"editsection\">[<a href=\"{0}\">edit</a>]</span>", SecurityElement.Escape(urls.EditUrlSection(pagename, section))));
                    html.Append("</" + h + ">");
                }
                else if (tag == "p")
                    html.Append(ParseLine(line));
                else if (tag != null)
                    html.Append("<li>" + ParseLine(line.Substring(1).Trim()) + "</li>");
            }
            // Closes a block that is still open when the text ends.
            if (block != null)
                html.Append("</" + block + ">");

            // Puts each hook's output back by index after the escaping, so it goes out exactly as
            // the hook wrote it.
            return Regex.Replace(html.ToString(), "\u0001(\\d+)\u0001", m => hooked[int.Parse(m.Groups[1].Value)]);
        }

        private string ParseLine(string line)
        {
            // & is replaced first so that the entities added by the later replaces are not escaped
            // again; '<b>' becomes '&lt;b&gt;'.
            line = line.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
            return lineparser.ParseLine(line);
        }

        /// <summary>
        /// Replaces {{Name}} by the text of the page Template:Name, or by a link to it when it is missing.
        /// </summary>
        private string ExpandTemplates(string text)
        {
            // The non-greedy match stops at the first }}, so {{A}}{{B}} is two templates. Text
            // taken from a template is not scanned again for further {{...}}.
            return Regex.Replace(text, @"\{\{(.+?)\}\}", m =>
            {
                string name = m.Groups[1].Value.Trim();
                // Each language's template namespace is tried in langsLocalFirst order, and the
                // first page found wins. If none has the name, the result is a [[...]] link into
                // the template namespace of langs.last.
                foreach (Lang l in langs.langsLocalFirst)
                {
                    if (templates.PageExists(l.NamespaceTemplate + ":" + name))
                        return templates.GetPageText(l.NamespaceTemplate + ":" + name);
                }
                return "[[" + langs.last.NamespaceTemplate + ":" + name + "]]";
            });
        }

        /// <summary>
        /// A page's text cut into sections: section 0 is the text before the first heading,
        /// section n starts with the n-th heading and ends before the next one.
        /// </summary>
        public class SectionList
        {
            /// <summary>
            /// name is the heading's trimmed text, empty for section 0; code is the raw text of the
            /// section, including its heading line and line ends.
            /// </summary>
            public class Section
            {
                public string name;
                public string code;
            }

            /// <summary>
            /// Section 0 always comes first; when the text starts with a heading, its code is
            /// empty.
            /// </summary>
            public List<Section> sections = new List<Section>();

            public SectionList(string text)
            {
                var current = new Section { name = "", code = "" };
                sections.Add(current);
                // Splitting after each \n keeps the line ends, so joining the codes rebuilds the
                // text exactly. '\r' and '\n' are trimmed only for the heading test.
                foreach (string line in Regex.Split(text, "(?<=\n)"))
                {
                    Match heading = Heading.Match(line.TrimEnd('\r', '\n'));
                    if (heading.Success)
                    {
                        current = new Section { name = heading.Groups[2].Value.Trim(), code = "" };
                        sections.Add(current);
                    }
                    current.code += line;
                }
            }

            /// <summary>
            /// n is not range-checked here; an n past the last section throws from the list
            /// indexer.
            /// </summary>
            public string GetSectionCode(int n)
            {
                return sections[n].code;
            }

            /// <summary>
            /// Each section but the last gets \r\n appended if it lacks a final \n. Replacing
            /// section 1 of 'Intro\r\n== A ==\r\na\r\n== B ==\r\nb\r\n' with '== A ==\r\nchanged'
            /// gives 'Intro\r\n== A ==\r\nchanged\r\n== B ==\r\nb\r\n'.
            /// </summary>
            public void ReplaceSection(int n, string code)
            {
                // keep the next heading on a line of its own
                if (n < sections.Count - 1 && !code.EndsWith("\n"))
                    code += "\r\n";
                sections[n].code = code;
            }

            public string GetAllSectionsCode()
            {
                return string.Concat(sections.Select(s => s.code));
            }
        }
    }
}
