/*
 * Contracts that the server's parts are wired through: page storage and revision queries, request
 * handling and URL registration, link colouring, the current request, the response type, special
 * pages, markup hooks and line parsing. Program.CreateKernel binds most of them, several to
 * WebServerRequestHandler, and Parser receives ILineParser and IHook through injected properties.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Wikiexe
{
    public interface IWikiDb
    {
        IEnumerable<string> AllPages { get; }
        bool PageExists(string pagename);
        string GetPageText(string pagename);
        string GetPageText(string pageName, int? revisionId);
        void CommitPageText(WikiDbSqlite.DbRevision dbrev);
        /// <summary>
        /// Yields ids newest first; DumpTests reverses the sequence to list revisions oldest first.
        /// </summary>
        IEnumerable<int> GetPageRevisions(string article);
        RevisionInfo GetRevisionInfo(int revisionId);
        DateTime RevisionGetTime(string article, int revisionId);
        string RevisionGetContributorName(string article, int revisionId);
        string RevisionGetSummary(string article, int revisionId);
        IEnumerable<int> GetRecentRevisions(int count);
    }

    public interface IArticleListChange
    {
        event EventHandler ArticleListChange;
    }

    public interface ILocalhostOnly
    {
        bool LocalhostOnly { get; }
    }

    public interface IWebServerRequestHandler
    {
        void ProcessRequest(HttpListenerContext context);
    }

    public interface IRegisterUrl
    {
        void RegisterUrl(string url, LatexServer.RequestHandler f);
    }

    public interface IPageExistsBlueLink
    {
        bool PageExistsBlueLink(string page);
    }

    public interface ICurrentHttpListenerRequest
    {
        HttpListenerRequest CurrentHttpListenerRequest { get; }
    }

    public interface IServerResponseMimetype
    {
        bool responsemimetypexml { get; set; }
    }

    public interface ISpecialPage
    {
        string Render();
        string ShortName(Lang l);
        string LongName(Lang l);
    }

    public interface IHook
    {
        /// <summary>
        /// Parser cuts out each span between OrigStart and OrigEnd, after templates are expanded,
        /// and puts Render's output in its place after all line parsing.
        /// </summary>
        string OrigStart { get; }
        string OrigEnd { get; }
        string Render(string input);
    }

    public interface ILineParser
    {
        /// <summary>
        /// Parser passes lines whose &amp;, &lt;, &gt; and double quotes are already escaped, so
        /// implementations see entities, not raw characters.
        /// </summary>
        string ParseLine(string s);
    }
}
