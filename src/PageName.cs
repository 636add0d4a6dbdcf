using System.Web;

namespace Wikiexe {
    /// <summary>
    /// Page name manipulation methods
    /// </summary>
    public class PageName
    {
        /// <summary>
        /// Decodes pagename from url
        /// </summary>
        public static string DecodePageName(string pagename)
        {
            // UrlDecode turns both "%xx" escapes and "+" into characters, so "Main+Page" and
            // "Main%20Page" both become "Main Page".
            pagename = HttpUtility.UrlDecode(pagename); // change db _,+ to space 
            // Underscores stand for spaces, so "Main_Page" decodes to "Main Page".
            return pagename.Replace("_", " ");  // database:_ to html:space
        }

        /// <summary>
        /// We don't support _ in names so we are safe
        /// </summary>
        /// <param name="pagename"></param>
        /// <returns></returns>
        public static string EncodePageName(string pagename)
        {
            // UrlEncode turns a space into "+" and a literal "+" into "%2b", so only spaces
            // produce "+" here. "a/b c" becomes "a%2fb+c".
            pagename = HttpUtility.UrlEncode(pagename); // change db '/' to '%2f'
            // "a%2fb+c" becomes "a%2fb_c", which DecodePageName maps back to "a/b c".
            return pagename.Replace("+", "_");  // space is represented as '_' in db backend               
        }

        /// <summary>
        /// Gets namespace from page name
        /// e.g. "File" from "File:Index.png"
        /// </summary>
        public static string GetNamespace(string celLinka)
        {
            if (!celLinka.Contains(":"))
                return "";

            // Splits at the first colon only, so "File:Index.png" gives "File" and "A:B:C" gives
            // "A".
            return celLinka.Substring(0, celLinka.IndexOf(":"));
        }

        /// <summary>
        /// Strips namespace from article
        /// </summary>
        public static string StripNamespace(string pagename)
        {
            if (!pagename.Contains(":"))
                return pagename;
            // "A:B:C" gives "B:C", and a leading colon gives the whole rest.
            return pagename.Substring(pagename.IndexOf(":")+1); 
        }
    }  
}
