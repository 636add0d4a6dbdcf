/*
 * Runs a browser's jobs over HTTP against the shared server; WikiServer is imported statically, so
 * Get, Request, Seed, Submit, Post and Db read as local calls. Each test seeds pages under titles
 * of its own straight into the database, fetches or posts through the server, and checks fragments
 * of the HTML or the database afterwards. Because the server and its wiki are shared, tests that
 * change site-wide pages such as MediaWiki:Xslt or MediaWiki:Logo set them back in finally blocks.
 * Two tests send requests in parallel to check that answers stay the same under concurrent use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Wikiexe;
using Xunit;
using static Wiki.Tests.WikiServer;

namespace Wiki.Tests
{
    /// <summary>
    /// The jobs, as a browser does them against the running server.
    /// </summary>
    public class PageTests
    {
        [Fact]
        public void StartServesTheNewWikiAndRedirectsTheRoot()
        {
            // The root answers with a redirect to /wiki/ instead of a page; for this status to be
            // seen, Request must return the redirect itself rather than follow it.
            using (var response = Request("/"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/wiki/", response.Headers["Location"]);
            }
            // A new wiki file gets a starter Main Page, and /wiki/ shows its text.
            Assert.Contains("<p>A new wiki. Click edit and insert content here.</p>", Get("/wiki/"));
        }

        [Fact]
        public void RequestFromAnotherAddressGetsNoPage()
        {
            // Both clients connect from loopback addresses; the server is expected to answer only
            // the first with a page.
            Assert.Contains("<html>", RawGet("127.0.0.1"));
            Assert.DoesNotContain("<html>", RawGet("127.0.0.2"));
        }

        static string RawGet(string fromAddress)
        {
            // Binding the client's local end to a chosen address lets one machine act as two
            // callers; port 0 lets the system pick the port.
            using (var client = new TcpClient(new IPEndPoint(IPAddress.Parse(fromAddress), 0)))
            {
                client.Connect(new Uri(Url).Host, new Uri(Url).Port);
                var stream = client.GetStream();
                // Connection: close makes the server end the stream, so the read loop stops on a
                // zero-byte read.
                var request = Encoding.ASCII.GetBytes("GET /wiki/ HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                // A 10-second timeout ends the wait when a connection is neither answered nor
                // closed; the IOException it raises is swallowed, and whatever arrived is
                // returned.
                stream.ReadTimeout = 10000;
                var response = new StringBuilder();
                var buffer = new byte[4096];
                int read;
                try
                {
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        response.Append(Encoding.UTF8.GetString(buffer, 0, read));
                }
                catch (IOException) { }
                return response.ToString();
            }
        }

        [Fact]
        public void ViewShowsThePageAndAnOldRevision()
        {
            // Seed returns the new revision's id; the test expects the revision seeded with the
            // larger number to be the older one.
            int old = Seed("View Page", "old '''text'''", 10);
            Seed("View Page", "new ''text''", 5);
            string page = Get("/wiki/View_Page");
            Assert.Contains("<p>new <i>text</i></p>", page);
            // No talk page exists, so the talk tab has class new and links to the
            // Dyskusja-prefixed title, with the colon sent as %3a.
            Assert.Contains("<li id=\"ca-talk\" class=\"new\"><a href=\"/wiki/Dyskusja%3aView_Page\"", page);
            string oldpage = Get("/wiki/View_Page?oldid=" + old);
            Assert.Contains("<p>old <b>text</b></p>", oldpage);
            // Viewing an old id points the edit tab at that same revision, with & escaped as &amp;
            // in the attribute.
            Assert.Contains("/wiki/View_Page?action=edit&amp;oldid=" + old, oldpage);
        }

        [Fact]
        public void MissingPageSaysSo()
        {
            Assert.Contains("Page No Such Page not found.", Get("/wiki/No_Such_Page"));
        }

        [Fact]
        public void TalkPageIsAPageWithTheDiscussionTabSelected()
        {
            // A title under the talk prefix is itself a talk page: the talk tab is selected, and
            // the article tab links to the title without the prefix.
            Seed("Dyskusja:Talk Subject", "a remark", 5);
            string page = Get("/wiki/Dyskusja%3aTalk_Subject");
            Assert.Contains("<p>a remark</p>", page);
            Assert.Contains("<li id=\"ca-talk\" class=\"selected\">", page);
            Assert.Contains("<li id=\"ca-nstab-main\" class=\"\"><a href=\"/wiki/Talk_Subject\"", page);
        }

        [Fact]
        public void EditFormShowsThePageASectionOrAnOldRevision()
        {
            int old = Seed("Edit Page", "first", 10);
            // The text is stored with \r\n line ends and comes back in the textarea with \n only.
            Seed("Edit Page", "Intro\r\n== Part ==\r\nbody\r\n", 5);

            string whole = Get("/wiki/Edit_Page?action=edit");
            Assert.Contains("<form id=\"editform\" method=\"post\" action=\"/wiki/Edit_Page?action=submit\" enctype=\"multipart/form-data\">", whole);
            Assert.Contains(">Intro\n== Part ==\nbody\n</textarea>", whole);
            // An empty wpSection means the whole page is sent back on save.
            Assert.Contains("<input type=\"hidden\" name=\"wpSection\" value=\"\">", whole);

            string section = Get("/wiki/Edit_Page?action=edit&section=1");
            Assert.Contains(">== Part ==\nbody\n</textarea>", section);
            Assert.Contains("name=\"wpSummary\" value=\"/* Part */\"", section);
            Assert.Contains("<input type=\"hidden\" name=\"wpSection\" value=\"1\">", section);

            string oldform = Get("/wiki/Edit_Page?action=edit&oldid=" + old);
            Assert.Contains(">first</textarea>", oldform);
            // Editing an old id loads that revision's text and warns that it is not the current
            // one.
            Assert.Contains("Warning! Editing an old version of the page (revision id: " + old + ").", oldform);
        }

        [Fact]
        public void SaveStoresThePageOnceWithItsSummary()
        {
            string page = Submit("Save_Page", "saved '''text'''", "wpSave", summary: "my summary");
            Assert.Contains("<p>saved <b>text</b></p>", page);
            var revisions = Revisions("Save Page");
            Assert.Single(revisions);
            Assert.Equal("my summary", Db.GetRevisionInfo(revisions[0]).summary);
            // No user name is sent, so the contributor is recorded as the client's address.
            Assert.Equal("127.0.0.1", Db.GetRevisionInfo(revisions[0]).contributor_name);

            // Saving unchanged text adds no revision.
            Submit("Save_Page", "saved '''text'''", "wpSave");
            Assert.Single(Revisions("Save Page"));
        }

        [Fact]
        public void SaveOfASectionReplacesOnlyThatSection()
        {
            Seed("Section Page", "Intro\r\n== A ==\r\na\r\n== B ==\r\nb\r\n", 10);
            // Only section 1 is posted, with no final line end; ReplaceSection appends \r\n, so
            // the following == B == heading stays on a line of its own.
            Submit("Section_Page", "== A ==\r\nchanged", "wpSave", section: "1");
            Assert.Equal("Intro\r\n== A ==\r\nchanged\r\n== B ==\r\nb\r\n", Db.GetPageText("Section Page"));
            // One revision from Seed and one from the save.
            Assert.Equal(2, Revisions("Section Page").Count);
        }

        [Fact]
        public void PreviewRendersTheTextWithoutSavingIt()
        {
            string page = Submit("Preview_Page", "some ''preview''", "wpPreview");
            // The preview's rendering sits in wikiPreview, while the textarea keeps the typed
            // markup.
            Assert.Contains("<div id=\"wikiPreview\"><p>some <i>preview</i></p></div>", page);
            Assert.Contains(">some ''preview''</textarea>", page);
            // A preview stores nothing, so the page does not exist afterwards.
            Assert.False(Db.PageExists("Preview Page"));
        }

        [Fact]
        public void ShowChangesDiffsTheEditAgainstTheStoredText()
        {
            Seed("Changes Page", "one\r\ntwo", 10);
            // Show changes compares the posted text with the stored text line by line: kept lines
            // are plain, removed ones are diffdel and added ones are diffins.
            string page = Submit("Changes_Page", "one\r\nthree", "wpDiff");
            Assert.Contains("<span>one</span>", page);
            Assert.Contains("<span class=\"diffdel\">two</span>", page);
            Assert.Contains("<span class=\"diffins\">three</span>", page);
            Assert.Contains(">one\nthree</textarea>", page);
            // Showing changes stores no revision.
            Assert.Single(Revisions("Changes Page"));
        }

        [Fact]
        public void HistoryListsTheRevisionsNewestFirst()
        {
            // The revision seeded with 20 is the older one, so history must list the second author
            // before the first.
            int first = Seed("History Page", "1", 20, "alice", "first edit");
            int second = Seed("History Page", "2", 10, "bob", "second edit");
            string page = Get("/wiki/History_Page?action=history");
            Assert.True(page.IndexOf("bob") < page.IndexOf("alice"));
            Assert.Contains("<span class=\"comment\">first edit</span>", page);
            Assert.Contains("<a href=\"/wiki/History_Page?oldid=" + second + "\">", page);
            // With only two revisions, prev and cur both compare the first with the second, so
            // both links carry the same ids.
            Assert.Contains("<a href=\"/wiki/History_Page?diff=" + first + "&amp;oldid=" + second + "\">prev</a>", page);
            Assert.Contains("<a href=\"/wiki/History_Page?diff=" + first + "&amp;oldid=" + second + "\">cur</a>", page);
        }

        [Fact]
        public void DiffComparesTwoRevisionsWithLinksToTheNeighbouringDiffs()
        {
            int r1 = Seed("Diff Page", "a\nb", 40);
            int r2 = Seed("Diff Page", "a\nc", 30);
            int r3 = Seed("Diff Page", "a\nd", 20);
            int r4 = Seed("Diff Page", "a\ne", 10);
            // Compares r2 with r3. The page must link to r2 itself and to the neighbouring pairs
            // r1 with r2 and r3 with r4.
            string page = Get("/wiki/Diff_Page?diff=" + r2 + "&oldid=" + r3);
            Assert.Contains("<span class=\"diffdel\">c</span>", page);
            Assert.Contains("<span class=\"diffins\">d</span>", page);
            Assert.Contains("<a href=\"/wiki/Diff_Page?oldid=" + r2 + "\">", page);
            Assert.Contains("<a href=\"/wiki/Diff_Page?diff=" + r1 + "&amp;oldid=" + r2 + "\">", page);
            Assert.Contains("<a href=\"/wiki/Diff_Page?diff=" + r3 + "&amp;oldid=" + r4 + "\">", page);

            int long1 = Seed("Long Diff", string.Join("\n", Enumerable.Range(0, 400)), 20);
            int long2 = Seed("Long Diff", string.Join("\n", Enumerable.Range(1, 400)), 10);
            var paths = new[] { "/wiki/Long_Diff?diff=" + long1 + "&oldid=" + long2, "/wiki/Diff_Page?diff=" + r2 + "&oldid=" + r3 };
            var pages = paths.Select(Get).ToList();
            // Forty parallel requests, alternating between the two diffs, must each return exactly
            // the page fetched alone, so diffs computed at once must not mix results.
            Parallel.For(0, 40, i => Assert.Equal(pages[i % 2], Get(paths[i % 2])));
        }

        [Fact]
        public void AllPagesListsEveryPageSorted()
        {
            Seed("Zulu Page", "z", 5);
            Seed("Alpha Page", "a", 5);
            string page = Get("/wiki/Special:AllPages");
            // Sorted by title, the seeded Alpha and Zulu pages fall on either side of the built-in
            // Main Page.
            int alpha = page.IndexOf("<li><a href=\"/wiki/Alpha_Page\">Alpha Page</a></li>");
            int main = page.IndexOf(">Main Page</a></li>");
            int zulu = page.IndexOf(">Zulu Page</a></li>");
            Assert.True(alpha >= 0 && alpha < main && main < zulu);
        }

        [Fact]
        public void SpecialPagesAreSortedByCaption()
        {
            string page = Get("/wiki/Special:SpecialPages");
            var captions = new[] { ">All pages<", ">RecentChanges<", ">Special pages</a></li></ul>", ">Upload file</a></li></ul>" };
            for (int i = 1; i < captions.Length; i++)
                Assert.True(page.IndexOf(captions[i - 1]) >= 0 && page.IndexOf(captions[i - 1]) < page.IndexOf(captions[i]), captions[i]);
        }

        [Fact]
        public void SearchShowsThePageOrTheSpecialPageOfThatName()
        {
            Seed("Search Target", "found it", 5);
            string form = Get("/wiki/Search_Target");
            // Every page carries a search form that submits title=Special:Search with the typed
            // term.
            Assert.Contains("<form id=\"searchform\" action=\"/index.php\" method=\"get\"><input type=\"hidden\" name=\"title\" value=\"Special:Search\"><input type=\"text\" name=\"search\">", form);
            // A term naming an existing page shows that page, and a term naming a special page
            // shows the special page.
            Assert.Contains("<p>found it</p>", Get("/index.php?title=Special:Search&search=Search+Target"));
            Assert.Contains("<li><a href=\"/wiki/Main_Page\">Main Page</a></li>", Get("/index.php?title=Special:Search&search=Special:AllPages"));
        }

        [Fact]
        public void UploadStoresTheFileAndAnEmptyFileGivesTheError()
        {
            Assert.Contains("<form id=\"upload\" method=\"post\" action=\"/wiki/Special%3aUpload\" enctype=\"multipart/form-data\"><input type=\"file\" name=\"wpUploadFile\">", Get("/wiki/Special:Upload"));
            // The upload is stored base64-encoded as the text of a FileData: page with the file's
            // name.
            byte[] png = Png(30, 10);
            string ok = Post("/wiki/Special%3aUpload", new Dictionary<string, string>(), "wpUploadFile", "Uploaded.png", png);
            Assert.Contains("<p class=\"uploadok\">", ok);
            Assert.Equal(Convert.ToBase64String(png), Db.GetPageText("FileData:Uploaded.png"));

            // An empty file gets an error paragraph and creates no page.
            string error = Post("/wiki/Special%3aUpload", new Dictionary<string, string>(), "wpUploadFile", "Empty.png", new byte[0]);
            Assert.Contains("<p class=\"error\">", error);
            Assert.False(Db.PageExists("FileData:Empty.png"));

            // Forty uploads sent at once must each succeed and each be stored intact under its own
            // name.
            Parallel.For(0, 40, i => Assert.Contains("<p class=\"uploadok\">", Post("/wiki/Special%3aUpload", new Dictionary<string, string>(), "wpUploadFile", "Parallel" + i + ".png", png)));
            for (int i = 0; i < 40; i++)
                Assert.Equal(Convert.ToBase64String(png), Db.GetPageText("FileData:Parallel" + i + ".png"));
        }

        [Fact]
        public void FileIsServedResizedAndAMissingOneIs404()
        {
            Seed("FileData:Served.png", Convert.ToBase64String(Png(40, 20)), 5);
            // Served with no size, the image keeps its stored 40x20.
            using (var image = new Bitmap(new MemoryStream(GetBytes("/file?title=FileData%3aServed.png"))))
                Assert.Equal(new Size(40, 20), image.Size);
            // width=20 keeps the aspect ratio: 40x20 becomes 20x10.
            using (var image = new Bitmap(new MemoryStream(GetBytes("/file?title=FileData%3aServed.png&width=20"))))
                Assert.Equal(new Size(20, 10), image.Size);
            // With enlarge=0, a width of 80 does not grow the image past its stored 40x20.
            using (var image = new Bitmap(new MemoryStream(GetBytes("/file?title=FileData%3aServed.png&width=80&enlarge=0"))))
                Assert.Equal(new Size(40, 20), image.Size);
            // With enlarge=1 and both width and height given, the image is stretched to exactly
            // 80x30, ignoring its 2:1 ratio.
            using (var image = new Bitmap(new MemoryStream(GetBytes("/file?title=FileData%3aServed.png&width=80&height=30&enlarge=1"))))
                Assert.Equal(new Size(80, 30), image.Size);
            // A title with no stored file answers 404.
            using (var response = Request("/file?title=FileData%3aNo.png"))
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        [Fact]
        public void FileDataPageShowsTheImage()
        {
            Seed("FileData:Shown.png", Convert.ToBase64String(Png(4, 4)), 5);
            // A FileData page shows the image at most 500 wide without enlarging it, linked to the
            // full-size file.
            Assert.Contains("<a href=\"/file?title=FileData%3aShown.png\"><img src=\"/file?title=FileData%3aShown.png&amp;width=500&amp;enlarge=0\"></a>", Get("/wiki/FileData:Shown.png"));
        }

        [Fact]
        public void MathIsServedFromTheLatexCache()
        {
            Seed("Math Page", "<math>a+b^2</math>", 5);
            // The content of <math> becomes an img whose query is the URL-encoded formula, with
            // the formula itself as alt text.
            Assert.Contains("<p><img src=\"/math?a%2Bb%5E2\" alt=\"a+b^2\"></p>", Get("/wiki/Math_Page"));
            byte[] png = Png(7, 3);
            // After a PNG is put in LatexCache under the formula, /math returns those bytes
            // exactly.
            Kernel.Get<LatexCache>().Add("a+b^2", png);
            Assert.Equal(png, GetBytes("/math?a%2Bb%5E2"));
        }

        [Fact]
        public void SkinFilesAreServed()
        {
            Assert.Contains("<xsl:stylesheet", Get("/skin/wiki.xsl"));
            // Skin files are read from under AppPath and must come back byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Kernel.Get<Paths>().AppPath, "skin/skins/common/images/wiki.png")), GetBytes("/skin/skins/common/images/wiki.png"));
            // This test expects a missing skin file to answer 500.
            using (var response = Request("/skin/missing.css"))
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        [Fact]
        public void XsltPageReplacesTheSkin()
        {
            // MediaWiki:Xslt holds a stylesheet that takes the place of the skin and is applied to
            // the page's wikipage XML.
            Seed("MediaWiki:Xslt", "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/\"><html><body>Own skin: <xsl:value-of select=\"wikipage/title\"/></body></html></xsl:template></xsl:stylesheet>", 60);
            try
            {
                Assert.Contains("Own skin: Main Page", Get("/wiki/Main_Page"));
            }
            finally
            {
                // Reset to empty text in finally, so other tests on the shared server get the
                // normal skin back; the heading check below confirms this.
                Seed("MediaWiki:Xslt", "", 0);
            }
            Assert.Contains("<h1 class=\"firstHeading\">Main Page</h1>", Get("/wiki/Main_Page"));
        }

        [Fact]
        public void LogoPageSetsTheLogo()
        {
            Assert.Contains("<img src=\"/skin/skins/common/images/wiki.png\"", Get("/wiki/Main_Page"));
            // MediaWiki:Logo names a File: page, and the logo then points at the FileData: page
            // with the same name.
            Seed("MediaWiki:Logo", "File:Logo.png", 60);
            try
            {
                Assert.Contains("<a href=\"/wiki/Main_Page\"><img src=\"/file?title=FileData%3aLogo.png\"", Get("/wiki/Main_Page"));
            }
            finally
            {
                // Reset in finally so the default logo returns for other tests.
                Seed("MediaWiki:Logo", "", 0);
            }
        }

        static int Edit(string page, string author, string summary, DateTime at)
        {
            // Commits straight to the database with an explicit time, so a test controls the exact
            // day and hour; returns the page's newest revision id.
            Db.CommitPageText(new WikiDbSqlite.DbRevision(page, "text", author, summary, at, false));
            return Revisions(page)[0];
        }

        [Fact]
        public void RecentChangesListsTheNewestEditsUnderTheirDay()
        {
            // The two edits fall on the same day, an hour and a half apart.
            int one = Edit("Recent One", "ann", "one & more", new DateTime(2100, 1, 1, 10, 0, 0));
            int two = Edit("Recent Two", "ben", "two", new DateTime(2100, 1, 1, 11, 30, 0));
            string page = Get("/wiki/Special:RecentChanges");
            int day = page.IndexOf("<h4>2100-01-01</h4>");
            int first = page.IndexOf("11:30 <a href=\"/wiki/Recent_Two?oldid=" + two + "\">Recent Two</a>");
            int second = page.IndexOf("10:00 <a href=\"/wiki/Recent_One?oldid=" + one + "\">Recent One</a>");
            // The day heading comes first, then the later edit, then the earlier one.
            Assert.True(day >= 0 && day < first && first < second);
            int nextday = page.IndexOf("<h4>", day + 1);
            // No other day heading may come between this one and the older edit, so both edits are
            // grouped under one day.
            Assert.True(nextday < 0 || nextday > second);
            Assert.Contains("<span class=\"history-user\">ann</span>", page);
            // Summaries are HTML-escaped: & becomes &amp;.
            Assert.Contains("<span class=\"comment\">one &amp; more</span>", page);
        }

        [Fact]
        public void RecentChangesOnTwoDaysMakeTwoDaysNewestFirst()
        {
            // Two edits to one page on consecutive days: each day gets its own heading with its
            // edit, the newer day first.
            Edit("Recent Days", "cid", "earlier", new DateTime(2100, 1, 2, 9, 0, 0));
            Edit("Recent Days", "cid", "later", new DateTime(2100, 1, 3, 9, 0, 0));
            string page = Get("/wiki/Special:RecentChanges");
            int laterday = page.IndexOf("<h4>2100-01-03</h4>");
            int later = page.IndexOf(">later<");
            int earlierday = page.IndexOf("<h4>2100-01-02</h4>");
            int earlier = page.IndexOf(">earlier<");
            Assert.True(laterday >= 0 && laterday < later && later < earlierday && earlierday < earlier);
        }
    }
}
