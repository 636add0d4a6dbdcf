/*
 * Parses everything after the first '?' with HttpUtility.ParseQueryString. "/wiki/X" and
 * "/wiki/X?" both give an empty collection.
 */
using System;
using System.Collections.Specialized;
using System.Web;

namespace Wikiexe
{
    public class MyQueryStringParser
    {
        /// <summary>
        /// Parses URI query string ?key=value&amp;key2=value2 and returns a NameValueCollection.
        /// </summary>
        public static NameValueCollection MyParseQueryString(string rawUrl)
        {
            int qmark_index = rawUrl.IndexOf("?");
            if (qmark_index == -1 || qmark_index == rawUrl.Length - 1)
                return new NameValueCollection();
            string qs = rawUrl.Substring(qmark_index + 1);
            return System.Web.HttpUtility.ParseQueryString(qs);
        }
    }
}
