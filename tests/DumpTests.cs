/*
 * Drives Program.Main with the import, export and copy commands on fresh temporary wiki files. It
 * then reads every revision back through WikiDbSqlite as one pipe-joined string and compares the
 * result with an expected list. One test imports into the file the shared server runs on and
 * checks that the page is served. Others check that a failing import stores nothing and that a
 * table layout without a minor column still reads.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ConsoleProgram;
using Wikiexe;
using Xunit;

namespace Wiki.Tests
{
    /// <summary>
    /// Import, export and copy, through the start's commands, on wiki files of their own.
    /// </summary>
    public class DumpTests
    {
        /// <summary>
        /// Covers entities in comments and text, a contributor given only by an IP, a minor flag, a
        /// revision with no id, and a title starting in lowercase, which Imported expects stored
        /// with a capital first letter.
        /// </summary>
        const string Dump = @"<mediawiki>
  <page>
    <title>Imported Page</title>
    <id>1</id>
    <revision>
      <id>1</id>
      <timestamp>2020-01-01T10:00:00Z</timestamp>
      <contributor><username>Alice</username><id>7</id></contributor>
      <comment>created &amp; filled</comment>
      <text xml:space=""preserve"">first text</text>
    </revision>
    <revision>
      <id>2</id>
      <timestamp>2020-01-02T10:00:00Z</timestamp>
      <contributor><ip>127.0.0.1</ip></contributor>
      <minor/>
      <text xml:space=""preserve"">second &lt;text&gt;</text>
    </revision>
  </page>
  <page>
    <title>lower page</title>
    <id>2</id>
    <revision>
      <timestamp>2020-01-03T10:00:00Z</timestamp>
      <contributor><username>Bob</username></contributor>
      <text>lower</text>
    </revision>
  </page>
</mediawiki>";

        static string TempFile(string extension)
        {
            // A GUID in the name keeps every call's file apart, so no two tests share a wiki.
            return Path.Combine(Path.GetTempPath(), "wikidump-" + Guid.NewGuid() + extension);
        }

        static void Run(params string[] args)
        {
            Program.Main(args);
        }

        /// <summary>
        /// Imports the dump through the command line into a new file and returns the path; Main has
        /// closed the file again by then.
        /// </summary>
        static string NewWiki(string dump)
        {
            string wiki = TempFile(".db");
            string file = TempFile(".xml");
            File.WriteAllText(file, dump);
            Run(wiki, "import", file);
            return wiki;
        }

        /// <summary>
        /// Each page but the Main Page, with its revisions oldest first: text, author, summary and minor flag.
        /// </summary>
        static List<string> Pages(string wiki)
        {
            // Opens its own connection, separate from any server, so it reads what the commands
            // left on disk.
            var db = new WikiDbSqlite();
            db.OpenDatabase(wiki);
            try
            {
                var pages = new List<string>();
                // Main Page is left out, so the list holds only what the dump put in; sorting by
                // title gives a stable order.
                foreach (string page in db.AllPages.Where(p => p != "Main Page").OrderBy(p => p).ToList())
                {
                    // GetPageRevisions yields newest first; Reverse makes the list oldest first,
                    // as in Imported.
                    foreach (int id in db.GetPageRevisions(page).Reverse())
                    {
                        RevisionInfo info = db.GetRevisionInfo(id);
                        // The 's' format drops the zone, so the dump's trailing Z takes no part in
                        // the comparison. A missing summary shows as an empty field.
                        pages.Add(page + "|" + db.GetPageText(page, id) + "|" + info.contributor_name + "|" + info.summary + "|" + info.minor + "|" + info.timestamp.ToString("s"));
                    }
                }
                return pages;
            }
            finally
            {
                // Closed in finally, so a failed read still releases the file.
                db.CloseDatabase();
            }
        }

        static readonly List<string> Imported = new List<string>
        {
            "Imported Page|first text|Alice|created & filled|False|2020-01-01T10:00:00",
            "Imported Page|second <text>|127.0.0.1||True|2020-01-02T10:00:00",
            "Lower page|lower|Bob||False|2020-01-03T10:00:00",
        };

        [Fact]
        public void ImportStoresEachRevisionWithItsAuthorSummaryAndMinorFlag()
        {
            // The second revision's empty summary and True flag come from a dump revision that has
            // no comment and a <minor/> tag.
            Assert.Equal(Imported, Pages(NewWiki(Dump)));
        }

        [Fact]
        public void ImportGoesIntoTheWikiThatIsBeingServed()
        {
            // The server is asked for a page first, so it is running on WikiFile before Main opens
            // the same file again to import into it.
            Assert.Contains("Main Page", WikiServer.Get("/wiki/Main_Page"));
            string file = TempFile(".xml");
            File.WriteAllText(file, Dump);
            Run(WikiServer.WikiFile, "import", file);
            // The < and > that the dump holds as entities are escaped once in the served
            // paragraph.
            Assert.Contains("<p>second &lt;text&gt;</p>", WikiServer.Get("/wiki/Imported_Page"));
        }

        [Fact]
        public void ExportedDumpImportsIntoANewWikiTheSame()
        {
            string dump = TempFile(".xml");
            // Round trip: export an imported wiki, import the dump into a new file, and expect
            // identical text, authors, summaries, minor flags and times.
            Run(NewWiki(Dump), "export", dump);
            string copy = TempFile(".db");
            Run(copy, "import", dump);
            Assert.Equal(Imported, Pages(copy));
        }

        [Fact]
        public void CopyOpensAsTheSameWiki()
        {
            string copy = TempFile(".db");
            // The copy is opened as a separate file and must hold every revision unchanged.
            Run(NewWiki(Dump), "copy", copy);
            Assert.Equal(Imported, Pages(copy));
        }

        [Fact]
        public void RevisionWithoutTimestampAbortsTheWholeImport()
        {
            string wiki = TempFile(".db");
            string file = TempFile(".xml");
            // Removing the only timestamp of the last page's revision makes the import throw, and
            // the earlier page must not be kept either: the import stores all or nothing.
            File.WriteAllText(file, Dump.Replace("<timestamp>2020-01-03T10:00:00Z</timestamp>", ""));
            Assert.ThrowsAny<Exception>(() => Run(wiki, "import", file));
            // Pages opens the file that the failed import left behind.
            Assert.Empty(Pages(wiki));
        }

        [Fact]
        public void WikiWithoutTheMinorColumnStaysReadable()
        {
            string wiki = TempFile(".db");
            // Builds a layout by hand with no minor column in revisions, before WikiDbSqlite ever
            // opens the file.
            using (var connection = new SQLiteConnection("Data Source=" + wiki))
            {
                connection.Open();
                var cmd = connection.CreateCommand();
                cmd.CommandText = "CREATE TABLE pages (id integer PRIMARY KEY, title varchar(100));"
                    + "CREATE TABLE revisions (comment TEXT, contributor_id NUMERIC, contributor_name TEXT, id INTEGER PRIMARY KEY, page_id NUMERIC, text TEXT, timestamp TEXT);"
                    + "INSERT INTO pages (id, title) VALUES (1, 'Old Page');"
                    + "INSERT INTO revisions (comment, contributor_id, contributor_name, id, page_id, text, timestamp) VALUES ('old', 0, 'Carl', 1, 1, 'old text', '2010-05-06T07:08:09');";
                cmd.ExecuteNonQuery();
            }
            // With the column missing, minor reads as False, and the other fields come through
            // unchanged.
            Assert.Equal(new List<string> { "Old Page|old text|Carl|old|False|2010-05-06T07:08:09" }, Pages(wiki));
        }
    }
}
