/*
 * Stores wiki pages and their revision history in a SQLite file, and converts them to and from
 * MediaWiki-style XML dumps. OpenDatabase must run first: it opens the shared connection, then
 * either creates the pages and revisions tables with a starter page for a new file or upgrades an
 * existing one. Writes go through CommitPageText, which normalizes titles, inserts missing pages
 * and appends revision rows inside one transaction. Reads find pages by normalized title and
 * revisions by id, newest first by timestamp text. ArticleListChange listeners are told when the
 * set of pages may have changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Security;
using System.Xml;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Threading;
using System.Globalization;

namespace Wikiexe
{
	public class WikiDbSqlite : IWikiDb, IArticleListChange
	{
		/// <summary>
		/// Shared connection assigned by OpenDatabase; the query methods create their commands on
		/// it, so they fail until it is opened, and CommitPageText locks on it.
		/// </summary>
		SQLiteConnection sqliteConn;

		// create a table on a new sqlite file
		void CreateTables()
		{
			// Runs only for a file that did not exist before opening; pages holds one row per
			// title, and revisions points to it through page_id while keeping text, author,
			// timestamp and the minor flag.
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "CREATE TABLE pages (id integer PRIMARY KEY, title varchar(100));";
			cmd.ExecuteNonQuery();

			cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "CREATE TABLE revisions (comment TEXT, contributor_id NUMERIC, contributor_name TEXT, id INTEGER PRIMARY KEY, page_id NUMERIC, text TEXT, timestamp TEXT, minor NUMERIC);";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Backing delegate for ArticleListChange; the accessors are synchronized so that
		/// subscribing from several threads does not lose handlers.
		/// </summary>
		EventHandler articleListChange;

		public event System.EventHandler ArticleListChange
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { articleListChange += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { articleListChange -= value; }
		}

		void ArticleListChangeInvoke()
		{
			// The delegate is null while nobody has subscribed, and the check avoids a
			// NullReferenceException.
			if (articleListChange != null)
				articleListChange(this, new EventArgs());
		}

		public IEnumerable<string> AllPages
		{
			get
			{
				// Streams titles lazily; the reader stays open until enumeration finishes or the
				// enumerator is disposed.
				var cmd = sqliteConn.CreateCommand();
				cmd.CommandText = "SELECT title FROM pages";
				using (var reader = cmd.ExecuteReader())
				{
					while (reader.Read())
					{
						var pagename = reader["title"];
						yield return pagename.ToString();
					}
				}
			}
		}

		public string GetPageText(string pagename)
		{
			// A null revision id makes the overload pick the newest revision of the page.
			return GetPageText(pagename, null);
		}

		public void CloseDatabase()
		{
			sqliteConn.Close();
		}

		public void OpenDatabase(string filename)
		{
			// create new wiki file if it does not exists
			bool newwiki = false;
			// Checked before Open, because opening the connection creates the file and a new wiki
			// could no longer be told apart afterwards.
			if (!System.IO.File.Exists(filename))
			{
				newwiki = true;
			}

			// AppendKeyValuePair quotes values as needed, so a path with spaces or semicolons
			// stays a single value.
			var sb = new System.Text.StringBuilder();
			DbConnectionStringBuilder.AppendKeyValuePair(sb, "Data Source", filename);
			DbConnectionStringBuilder.AppendKeyValuePair(sb, "Version", "3");
			DbConnectionStringBuilder.AppendKeyValuePair(sb, "New", "True");
			DbConnectionStringBuilder.AppendKeyValuePair(sb, "Compress", "True");

			sqliteConn = new SQLiteConnection(sb.ToString());
			sqliteConn.Open();

			if (newwiki)
			{
				// A new file gets the schema and one Main Page revision; CommitPageText stamps it
				// with the current UTC time because no time is given.
				CreateTables();

				// put the first page
				CommitPageText(new DbRevision(
					"Main Page",
					"A new wiki. Click edit and insert content here.",
					"none",
					"",
					null,
					false // minor
					));
			}

			if (!newwiki)
			{
				// An existing file is upgraded in place: titles are renormalized first, then the
				// minor column is added if absent.
				ToCaseFirstLetter(); // upgrade database
				AddMinorColumn();
			}

			// Raised in both cases so that listeners reload the page list from the newly opened
			// file.
			ArticleListChangeInvoke();
		}

		void AddMinorColumn() // Compatibility for databases created without the minor column
		{
			// ALTER TABLE fails with a duplicate-column error when the column already exists. That
			// case returns without committing, so disposing the transaction rolls it back; any
			// other error is rethrown.
			using(var transaction = sqliteConn.BeginTransaction())
			{
				var cmd = sqliteConn.CreateCommand();
				cmd.CommandText = "ALTER TABLE revisions ADD minor INTEGER;";
				try
				{
					cmd.ExecuteNonQuery();
				}
				catch(Exception ex)
				{
					if (!ex.Message.Contains("duplicate")) throw ex;
					return; // Column has already been added
				}
				transaction.Commit();
			}
		}

		/// <summary>
		/// Rewrites stored titles into the form NormalizePageName produces, so lookups by
		/// normalized title find pages saved under older rules, e.g. "help:intro" becomes
		/// "Help:Intro". The warning box appears at most once per call.
		/// </summary>
		void ToCaseFirstLetter()
		{
			bool warning = false;
			using (var transaction = sqliteConn.BeginTransaction())
			{
				var cmd = sqliteConn.CreateCommand();
				cmd.CommandText = "SELECT id, title FROM pages";
				using (var reader = cmd.ExecuteReader())
				while (reader.Read())
				{
					var id = reader["id"];
					// SQLite returns integer columns as Int64, hence the double cast.
					int page_id = (int)(Int64)id;
					var rawpagename = (string)reader["title"];
					string normname = NormalizePageName(rawpagename);
					if (normname != rawpagename)
						if (!warning)
						{
							MessageBox.Show("Warning! Changing first letter of all article names to uppercase");
							warning = true;
						}
					if (normname != rawpagename)
					{
						var cmd2 = sqliteConn.CreateCommand();
						cmd2.CommandText = "UPDATE pages SET title=? WHERE id=?";
						cmd2.Parameters.Add(CreateParameter("title", DbType.String, normname, cmd2));
						cmd2.Parameters.Add(CreateParameter("id", DbType.Int32, id, cmd2));
						cmd2.ExecuteNonQuery();
					}
				}
				transaction.Commit();
			}
		}

		public void Clear()
		{
		}

		/// <summary>
		/// VACUUM INTO writes a compacted copy of the open database to destfilename while the
		/// connection stays open.
		/// </summary>
		public void CopyDatabase(string destfilename)
		{
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "VACUUM INTO ?";
			cmd.Parameters.Add(CreateParameter("file", DbType.String, destfilename, cmd));
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// One revision to commit; a null datetime is replaced by the current UTC time at commit.
		/// </summary>
		public struct DbRevision
		{
			public DbRevision(string pagename, string pagetext, string author, string comment, DateTime? datetime, bool minor)
			{
				this.pagename = pagename;
				this.pagetext = pagetext;
				this.author = author;
				this.comment = comment;
				this.datetime = datetime;
				this.minor = minor;
			}
			public string pagename, pagetext, author, comment;
			public DateTime? datetime;
			public bool minor;
		}
		/// <summary>
		/// Consumes the whole sequence inside one transaction, so a failure before Commit leaves no
		/// partial import. The sequence may be lazy, as it is from ImportXml.
		/// </summary>
		public void CommitPageText(IEnumerable<DbRevision> dbrev)
		{
			bool newfirstpage = false;
			lock (sqliteConn) // one transaction at a time on the shared connection
			using (var transaction = sqliteConn.BeginTransaction())
			{
				foreach (DbRevision c in dbrev)
				{
					var datetime = c.datetime;
					var pagename = c.pagename;
					var comment = c.comment;
					var author = c.author;
					var pagetext = c.pagetext;
					var minor = c.minor;
					if (datetime == null)
						datetime = DateTime.UtcNow;
					// Normalized once here so that the existence check, the insert and the id
					// lookup all agree on the title.
					pagename = NormalizePageName(pagename);
					var cmd = sqliteConn.CreateCommand();
					// insert if it does not exist...
					if (!PageExists(pagename))
					{
						InsertPage(pagename, cmd);
						// Set when any page row is inserted; the event then fires once after
						// commit, not once per page.
						newfirstpage = true;
					}

					// The new row id is read back by title, because InsertPage does not return it.
					int pageid = GetPageId(pagename);
					// insert the new revision
					InsertRevision(comment, 0, author, pageid, pagetext, datetime.Value, minor ? 1 : 0);
				}
				transaction.Commit();
			}

			if (newfirstpage)
			{
				ArticleListChangeInvoke();
			}
		}

		public void CommitPageText(DbRevision dbrev)
		{
			CommitPageText(new DbRevision[] { dbrev });
		}

		public void InsertRevision(string comment, int contributor_id, string contributor_name, int page_id, string text, DateTime timestamp, int minor)
		{
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "INSERT INTO revisions (comment, contributor_id, contributor_name, page_id, text, timestamp, minor) VALUES (?,?,?,?,?,?,?)";
			// Values are added in the order of the ? placeholders, which bind them by position.
			cmd.Parameters.Add(CreateParameter("comment", DbType.String, comment, cmd));
			cmd.Parameters.Add(CreateParameter("contributor_id", DbType.Int32, contributor_id, cmd));
			cmd.Parameters.Add(CreateParameter("contributor_name", DbType.String, contributor_name, cmd));
			cmd.Parameters.Add(CreateParameter("page_id", DbType.Int32, page_id, cmd));
			cmd.Parameters.Add(CreateParameter("text", DbType.String, text, cmd));
			// The "s" pattern (yyyy-MM-ddTHH:mm:ss) has no zone and sorts as text in time order,
			// which the ORDER BY timestamp queries rely on.
			cmd.Parameters.Add(CreateParameter("timestamp", DbType.String, timestamp.ToString("s"), cmd));
			cmd.Parameters.Add(CreateParameter("minor", DbType.Int32, minor, cmd));
			cmd.ExecuteNonQuery();
		}

		DbParameter CreateParameter(string parameterName, DbType dbType, object value, DbCommand command)
		{
			var p = command.CreateParameter();
			p.ParameterName = parameterName;
			p.DbType = dbType;
			p.Value = value;
			return p;
		}

		/// <summary>
		/// Returns the id of the first row with the normalized title, and throws a plain Exception
		/// when no such page exists.
		/// </summary>
		public int GetPageId(string pagename)
		{
			pagename = NormalizePageName(pagename);
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "SELECT id FROM pages WHERE title=?";
			cmd.Parameters.Add(CreateParameter("title", DbType.String, pagename, cmd));
			using (var reader = cmd.ExecuteReader())
			while (reader.Read())
			{
				var id = reader["id"];
				return (Int32)(Int64)id;
			}
			// should not occur..
			throw new Exception();
		}

		/// <summary>
		/// Adds its title parameter to the caller's command, so the command must be fresh;
		/// CommitPageText passes a newly created one.
		/// </summary>
		public void InsertPage(string title, DbCommand cmd)
		{
			title = NormalizePageName(title);
			cmd.CommandText = "INSERT INTO pages (title) VALUES (?)";
			cmd.Parameters.Add(CreateParameter("title", DbType.String, title, cmd));
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// True as soon as one row matches the normalized title.
		/// </summary>
		public bool PageExists(string pagename)
		{
			pagename = NormalizePageName(pagename);
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "SELECT title FROM pages WHERE title=?";
			cmd.Parameters.Add(CreateParameter("title", DbType.String, pagename, cmd));

			using (var reader = cmd.ExecuteReader())
			while (reader.Read())
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Revision ids of a page, newest first by stored timestamp text; an unknown title yields
		/// an empty sequence.
		/// </summary>
		public IEnumerable<int> GetPageRevisions(string article)
		{
			article = NormalizePageName(article);
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "SELECT revisions.id FROM revisions, pages WHERE (pages.id=revisions.page_id AND pages.title=?) ORDER BY timestamp DESC";
			cmd.Parameters.Add(CreateParameter("title", DbType.String, article, cmd));
			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
				{
					var id = reader["id"];
					yield return (Int32)(Int64)id;
				}
			}
		}

		/// <summary>
		/// Reads one revision row, then runs a second query for its page title; an unknown id
		/// throws.
		/// </summary>
		public RevisionInfo GetRevisionInfo(int revisionId)
		{
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "SELECT timestamp, contributor_name, comment, minor " +
														  "FROM revisions WHERE id=?";
			cmd.Parameters.Add(CreateParameter("id", DbType.Int32, revisionId, cmd));

			using (var reader = cmd.ExecuteReader())
			while (reader.Read())
			{
				var timestamp = reader["timestamp"];
				var contributor_name = reader["contributor_name"];
				var comment = reader["comment"];
				var minor = reader["minor"];

				var rev = new RevisionInfo();
				// Parses the stored "s" text back; it has no zone, so the resulting Kind is
				// Unspecified.
				rev.timestamp = DateTime.Parse(timestamp.ToString());
				rev.contributor_name = (string)contributor_name;
				rev.summary = comment as string;
				// minor is NULL in rows written before the column was added, and counts as not
				// minor; any non-zero value counts as minor.
				rev.minor=(minor.GetType() != typeof(System.DBNull) && Convert.ToInt32(minor)!=0) ? true : false;
				rev.pagename = GetRevisionPageName(revisionId);

				return rev;
			}
			throw new Exception();
		}

		string GetRevisionPageName(int revisionId)
		{
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "SELECT pages.title FROM pages, revisions WHERE pages.id=revisions.page_id AND revisions.id=?";
			cmd.Parameters.Add(CreateParameter("id", DbType.Int32, revisionId, cmd));
			// ExecuteScalar gives null when no page matches, and the cast passes that null
			// through.
			return (string)cmd.ExecuteScalar();
		}

		/// <summary>
		/// Each of these three accessors loads the whole revision through GetRevisionInfo and
		/// returns one field of it.
		/// </summary>
		public DateTime RevisionGetTime(string article, int revisionId)
		{
			return GetRevisionInfo(revisionId).timestamp;
		}

		public string RevisionGetContributorName(string article, int revisionId)
		{
			return GetRevisionInfo(revisionId).contributor_name;
		}

		public string RevisionGetSummary(string article, int revisionId)
		{
			return GetRevisionInfo(revisionId).summary;
		}

		/// <summary>
		/// Without a revision id, the newest revision of the page is used. For a page with no
		/// revisions the id stays null, no row matches, and the exception below is thrown.
		/// </summary>
		public string GetPageText(string pageName, int? revisionId)
		{
			pageName = NormalizePageName(pageName);
			if (revisionId == null)
				revisionId = GetLatestRevisionId(pageName);
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "SELECT text FROM revisions WHERE id=?";
			cmd.Parameters.Add(CreateParameter("id", DbType.String, revisionId, cmd));

			using (var reader = cmd.ExecuteReader())
			while (reader.Read())
			{
				var id = reader["text"];
				return id.ToString();
			}
			// not found? this should not happen...
			throw new Exception();
		}

		/// <summary>
		/// Takes the first row of the newest-first ordering, or null when the page is missing or
		/// has no revisions; the caller has already normalized the title.
		/// </summary>
		private int? GetLatestRevisionId(string pageName)
		{
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText =
				"SELECT revisions.id FROM revisions, pages WHERE (pages.id=revisions.page_id AND pages.title=?) " +
				"ORDER BY timestamp DESC";
			cmd.Parameters.Add(CreateParameter("title", DbType.String, pageName, cmd));

			using (var reader = cmd.ExecuteReader())
			while (reader.Read())
			{
				var id = reader["id"];
				return (Int32)(Int64)id;
			}
			return null;
		}

		/// <summary>
		/// Uppercases the first character and, if the name has a colon, the first character after
		/// the first colon, leaving everything else as is: "help:intro page" becomes "Help:Intro
		/// page", "a:b:c" becomes "A:B:c", and "talk:" becomes "Talk:". Lookups and inserts by
		/// title go through it, so titles that differ only in those letters map to one page.
		/// </summary>
		string NormalizePageName(string pagename)
		{
			pagename = CapitalizeFirstLetter(pagename);
			if (pagename.Contains(":"))
			{
				int i = pagename.IndexOf(":");
				string namespacename = pagename.Substring(0, i);
				string articlename = pagename.Substring(i+1);
				if (articlename.Length > 0)
				{
					pagename = namespacename + ":" + CapitalizeFirstLetter(articlename);
				}
			}
			return pagename;
		}


		/// <summary>
		/// Requires a non-empty string, since pagename[0] throws IndexOutOfRangeException on an
		/// empty one; Char.ToUpper uses the current culture.
		/// </summary>
		static string CapitalizeFirstLetter(string pagename)
		{
			return Char.ToUpper(pagename[0]) + pagename.Substring(1);
		}


		/// <summary>
		/// With XmlResolver set to null, DTDs and external entities in the dump are not fetched.
		/// The event is raised after the import whether or not CommitPageText has already raised
		/// it.
		/// </summary>
		public void ImportXml(StreamReader sr)
		{
			var d = new XmlDocument();
			d.XmlResolver = null;
			d.Load(sr);
			CommitPageText(ReadAllXmlRevisions(d));
			ArticleListChangeInvoke();
		}

		/// <summary>
		/// Lazy: each revision is yielded with the title and id read so far, so the title element
		/// must come before the revision elements of its page. DoEvents runs for every child node
		/// so that Windows Forms messages keep being processed while CommitPageText consumes this
		/// inside its transaction.
		/// </summary>
		IEnumerable<DbRevision> ReadAllXmlRevisions(XmlDocument d)
		{
			var pages = d.GetElementsByTagName("page");
			foreach (XmlNode n in pages)
			{
				string ptitle = null;
				int pid = int.MinValue;
				foreach (XmlNode c in n.ChildNodes)
				{
					if (c.Name == "title")
					{
						ptitle = c.InnerText;
					}
					if (c.Name == "id")
					{
						pid = Int32.Parse(c.InnerText);
					}
					if (c.Name == "revision")
					{
						yield return ReadXmlRevision(c, ptitle, pid);
					}
					Application.DoEvents(); Thread.Sleep(0);
				}
				// A page with no title element fails the import after its revisions were yielded,
				// and the exception ends CommitPageText before Commit.
				if (ptitle == null) throw new Exception("Can't load wiki. (no page title)");
			}
		}

		/// <summary>
		/// Child elements that are missing leave their defaults: null text, author and comment, and
		/// minor false.
		/// </summary>
		DbRevision ReadXmlRevision(XmlNode n, string ptitle, int pid)
		{
			DateTime timestamp = default(DateTime);
			int? revid = null;
			string username = null;
			string ip = null;
			string text = null;
			string comment = null;
			bool minor = false;

			foreach (XmlNode rv in n.ChildNodes)
			{
				if (rv.Name == "timestamp")
				{
					// RoundtripKind reads a trailing Z as UTC, so timestamps written by ExportXml
					// come back with Kind Utc.
					timestamp = DateTime.Parse(rv.InnerText,
						Thread.CurrentThread.CurrentCulture,
						DateTimeStyles.RoundtripKind);
				}
				if (rv.Name == "id")
				{
					revid = int.Parse(rv.InnerText);
				}
				if (rv.Name == "minor")
				{
					// The minor element marks the revision as minor whatever its content.
					minor = true;
				}
				if (rv.Name == "contributor")
				{
					// Only username, id and ip are accepted inside contributor, and any other
					// child node, such as an XML comment, throws.
					foreach (XmlNode cn in rv.ChildNodes)
					{
						if (cn.Name == "username")
						{
							username = cn.InnerText;
						}
						else if (cn.Name == "id")
						{
							int conid = int.Parse(cn.InnerText);
						}
						else if (cn.Name == "ip")
						{
							ip = cn.InnerText;
						}
						else
							throw new Exception();
					}
				}
				if (rv.Name == "text")
				{
					text = rv.InnerText;
				}
				if (rv.Name == "comment")
				{
					comment = rv.InnerText;
				}
			}

			string author = null;
			if (username != null)
			{
				author = username;
			}
			// When both are present the ip wins, because it is assigned last.
			if (ip != null)
			{
				author = ip;
			}

			// default(DateTime) serves as the "not seen" marker, so a revision without a timestamp
			// element is rejected.
			if (timestamp == default(DateTime))
				throw new Exception("no revision timestamp");

			return new DbRevision(ptitle, text, author, comment, timestamp, minor);
		}

		// exports a page as wikidump xml
		public string ExportXml(IEnumerable<string> pagenames)
		{
			// Revisions are written newest first with their stored ids. Titles, comments, names
			// and text pass through SecurityElement.Escape because XmlTool.X does not escape.
			var doc = new StringBuilder();
			doc.Append("<mediawiki>");
			foreach (string pagetitle in pagenames)
			{
				doc.Append("<page>");
				doc.Append(XmlTool.X("title", SecurityElement.Escape(pagetitle)));
				foreach (int revisionid in GetPageRevisions(pagetitle))
				{
					RevisionInfo revinfo = GetRevisionInfo(revisionid);
					doc.Append("<revision>");
					doc.Append(XmlTool.X("id", revisionid.ToString()));
					// The stored time has no zone; the appended Z marks it as UTC, matching what
					// CommitPageText stores when no time is given.
					doc.Append(XmlTool.X("timestamp", revinfo.timestamp.ToString("s") + "Z"));
					doc.Append(XmlTool.X("comment", SecurityElement.Escape(revinfo.summary)));
					doc.Append("<contributor>");
					// Names that parse as an IPv4 or IPv6 address are written as ip, mirroring how
					// ReadXmlRevision chooses the author.
					if (IsIp(revinfo.contributor_name))
					{
						// Escaping must leave an address unchanged; if it would change it,
						// AssertException is thrown.
						if (SecurityElement.Escape(revinfo.contributor_name) != revinfo.contributor_name) throw new AssertException();
						doc.Append(XmlTool.X("ip", SecurityElement.Escape(revinfo.contributor_name)));
					}
					else
					{
						doc.Append(XmlTool.X("username", SecurityElement.Escape(revinfo.contributor_name)));
					}
					doc.Append("</contributor>");
					if (revinfo.minor)
					{
						doc.Append("<minor/>");
					}
					doc.Append("<text xml:space=\"preserve\">");
					// GetPageText runs once per revision, so each revision costs one more query.
					doc.Append(SecurityElement.Escape(GetPageText(pagetitle, revisionid)));
					doc.Append("</text>");
					doc.Append("</revision>");
				}
				doc.Append("</page>");
			}
			doc.Append("</mediawiki>");
			return doc.ToString();
		}

		bool IsIp(string s)
		{
			IPAddress dummy;
			return IPAddress.TryParse(s, out dummy);
		}

		/// <summary>
		/// Ids of the count newest revisions across all pages, ordered by timestamp text.
		/// </summary>
		public IEnumerable<int> GetRecentRevisions(int count)
		{
			var cmd = sqliteConn.CreateCommand();
			cmd.CommandText = "SELECT id FROM revisions ORDER BY timestamp DESC LIMIT ?";
			cmd.Parameters.Add(CreateParameter("limit", DbType.Int32, count, cmd));
			using (var reader = cmd.ExecuteReader())
			{
				while (reader.Read())
					yield return (Int32)(Int64)reader["id"];
			}
		}

	}


}
