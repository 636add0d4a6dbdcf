using System.Collections.Specialized;

namespace Wikiexe
{
    /// <summary>
    /// A source-level replacement for HttpListenerRequest to allow easier rendering of special pages
    /// as some of them need to know the current page being looked at.
    /// Contains request query string.
    /// </summary>
    public class MyWebRequest
    {
        /// <summary>
        /// SelectPage fills these: headers from the listener request, QueryString from parsing the
        /// raw URL.
        /// </summary>
        public NameValueCollection headers;
        public NameValueCollection QueryString;
    }
}
