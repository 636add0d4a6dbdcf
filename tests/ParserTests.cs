/*
 * Checks the wiki's markup rules by rendering sample text through the parser and line parser that
 * the shared test server's kernel resolves, then comparing the exact HTML. Render also loads each
 * result as XML, so a test fails on malformed markup as well as on wrong output. Tests that need
 * existing pages seed them first through the same database the server uses, so their results
 * depend on that shared state.
 */
using System.Xml;
using Ninject;
using Wikiexe;
using Xunit;
using static Wiki.Tests.WikiServer;

namespace Wiki.Tests
{
    /// <summary>
    /// The rules that the pages rest on: the parser, its sections, the line parser and page names.
    /// </summary>
    public class ParserTests
    {
        static string Render(string text, string pagename = null)
        {
            // A page name is passed only by the heading test, and only that output carries edit
            // links.
            string html = Kernel.Get<Parser>().Render(text, pagename);
            // The wrapper gives the fragment a single root, since the parser can emit several
            // sibling elements; LoadXml throws on unbalanced or unescaped markup, which fails the
            // calling test.
            new XmlDocument().LoadXml("<div>" + html + "</div>");
            return html;
        }

        [Fact]
        public void TextIsEscapedButApostrophesMakeBoldAndItalic()
        {
            // Markup characters and quotes are escaped, while a lone apostrophe as in "it's" stays
            // literal.
            Assert.Equal("<p>a &lt;b&gt; &amp; &quot;c&quot; <b>d</b> <i>e</i> it's</p>", Render("a <b> & \"c\" '''d''' ''e'' it's"));
            // The ''b has no closing pair, so it is left as plain text instead of opening an
            // italic span.
            Assert.Equal("<p><b>a</b> ''b</p>", Render("'''a''' ''b"));
        }

        [Fact]
        public void HeadingsGetEditLinksToTheirSectionsOnlyOnAPage()
        {
            // Sections are numbered by heading order: "One" gets section=1 and "Two" section=2,
            // the space in the page name becomes an underscore, and the ampersand is escaped.
            Assert.Equal("<p>intro</p><h2>One<span class=\"editsection\">[<a href=\"/wiki/Some_Page?action=edit&amp;section=1\">edit</a>]</span></h2>"
                + "<h3>Two<span class=\"editsection\">[<a href=\"/wiki/Some_Page?action=edit&amp;section=2\">edit</a>]</span></h3>",
                Render("intro\r\n== One ==\r\n=== Two ===", "Some Page"));
            // Without a page name no edit span is added; one to six equals signs give h1 to h6.
            Assert.Equal("<h1>A</h1><h6>B</h6>", Render("=A=\n======B======"));
        }

        [Fact]
        public void BlankLinesPartParagraphsAndListLinesMakeOneList()
        {
            // A lone line break stays inside the paragraph as "\n" while a blank line starts a new
            // one; "*y" is still an item, and switching from * to # closes the ul and opens an ol.
            Assert.Equal("<p>a\nb</p><p>c</p><ul><li>x</li><li>y</li></ul><ol><li>z</li></ol><p>d</p>",
                Render("a\r\nb\r\n\r\nc\r\n* x\r\n*y\r\n# z\r\nd"));
        }

        [Fact]
        public void TemplatesAreReplacedByTheirPageOrALinkToIt()
        {
            // The template page must exist before rendering, and its own markup is rendered in
            // place.
            Seed("Template:Greeting", "Hello '''you'''", 5);
            Assert.Equal("<p>Hello <b>you</b>!</p>", Render("{{Greeting}}!"));
            // A missing template yields a link with class "new", its colon percent-encoded as %3a.
            Assert.Equal("<p><a href=\"/wiki/Template%3aNo_Template\" title=\"Template:No Template\" class=\"new\">Template:No Template</a></p>", Render("{{No Template}}"));
        }

        [Fact]
        public void TheHookRendersItsSpanRaw()
        {
            // The hook's content is URL-escaped in src and HTML-escaped in alt, and the stray "<"
            // after it is escaped like any other text.
            Assert.Equal("<p>f: <img src=\"/math?x%3Cy\" alt=\"x&lt;y\"/> &lt;</p>", Render("f: <math>x<y</math> <"));
            // An unclosed tag is not treated as a hook and is escaped as text.
            Assert.Equal("<p>g: <img src=\"/math?z\" alt=\"z\"/> &lt;math&gt;open</p>", Render("g: <math>z</math> <math>open"));
        }

        [Fact]
        public void SectionsRoundTripAndReplaceOneSection()
        {
            string text = "intro\r\n== A ==\r\na\r\n\r\n== B ==\r\nb";
            var sections = new Parser.SectionList(text);
            // Parsing into sections and joining them again must give back the exact input, line
            // breaks included.
            Assert.Equal(text, sections.GetAllSectionsCode());
            // Section 0 holds the intro, so the first heading is at index 1.
            Assert.Equal("A", sections.sections[1].name);
            Assert.Equal("== B ==\r\nb", sections.GetSectionCode(2));
            sections.ReplaceSection(1, "== New ==\r\nn");
            // The blank line that ended section 1 goes with it: the new text is joined to "== B
            // ==" by a single "\r\n".
            Assert.Equal("intro\r\n== New ==\r\nn\r\n== B ==\r\nb", sections.GetAllSectionsCode());
        }

        [Fact]
        public void WikiLinksAreBlueOrRedAndCategoriesAreHidden()
        {
            var parser = Kernel.Get<ILineParser>();
            // An existing page gets no "new" class, while the category link is dropped from the
            // output altogether.
            Assert.Equal("<a href=\"/wiki/Main_Page\" title=\"Main Page\">home</a> <a href=\"/wiki/Nowhere\" title=\"Nowhere\" class=\"new\">Nowhere</a>.",
                parser.ParseLine("[[Main Page|home]] [[Nowhere]][[Category:Hidden]]."));
            // The second namespace is hidden as well, and an unclosed "[[" is left as plain text.
            Assert.Equal("polish. [[open", parser.ParseLine("polish[[Kategoria:Ukryta]]. [[open"));
            Assert.Equal("see <a href=\"http://example.com/x\">http://example.com/x</a> now", parser.ParseLine("see http://example.com/x now"));
            // Even a scheme with nothing after it becomes a link.
            Assert.Equal("bare <a href=\"http://\">http://</a>", parser.ParseLine("bare http://"));
        }

        [Fact]
        public void ImagesTakeTheirSizeOrBecomeThumbnails()
        {
            var parser = Kernel.Get<ILineParser>();
            // The File prefix is mapped to FileData in both the link and the image source, and a
            // "120px" option sets width=120.
            Assert.Equal("<a href=\"/wiki/FileData%3aA.png\" ><img src=\"/file?title=FileData%3aA.png&amp;width=120&amp;enlarge=1\" class=\"\"/></a>",
                parser.ParseLine("[[File:A.png|120px]]"));
            // With thumb and no size, the width is 182, and the last option becomes the caption.
            Assert.Equal("<div class=\"thumb tright\"><div class=\"thumbinner\" style=\"width:182px;\"><a href=\"/wiki/FileData%3aB.png\" >"
                + "<img src=\"/file?title=FileData%3aB.png&amp;width=182&amp;enlarge=1\" class=\"thumbimage\"/></a></div><div class=\"thumbcaption\">Caption</div></div>",
                parser.ParseLine("[[Image:B.png|thumb|Caption]]"));
        }

        [Fact]
        public void PageNamesGetCapitalFirstLetters()
        {
            Seed("lower case:name of page", "x", 5);
            // The namespace and the name each get a capital first letter when stored.
            Assert.Contains("Lower case:Name of page", Db.AllPages);
            // Lookup applies the same capitalizing, so the lower-case spelling still finds the
            // page.
            Assert.True(Db.PageExists("lower case:name of page"));
            Assert.Equal("Some page", PageName.DecodePageName(PageName.EncodePageName("Some page")));
            // Spaces become underscores and "/" is percent-encoded, which DecodePageName undoes.
            Assert.Equal("Some_page%2fsub", PageName.EncodePageName("Some page/sub"));
        }
    }
}
