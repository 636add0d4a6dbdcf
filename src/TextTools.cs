using System;

namespace Wikiexe
{
    public class AssertException : Exception
    {
    }
    public class TextTools
    {
        /// <summary>
        /// Returns the first substring in html string s between a and b, from left to right.
        /// E.g.:
        /// TextTools.SubstringBetween("foobarbaz", "bar", "z");		// "ba"
        /// </summary>
        public static string SubstringBetween(string s, string a, string b)
        {
            // A missing start marker gives null, but a missing end marker throws
            // ArgumentException.
            int i = s.IndexOf(a);
            if (i == -1)
                return null;
            i += a.Length;
            // The end marker is searched only after the start marker, e.g. "name=\"x\"" with
            // "name=\"" and "\"" gives "x".
            int j = s.IndexOf(b, i);
            if (j == -1)
            {
                // Because in multipart parsing we know boundary always exists.
                throw new ArgumentException();
            }
            return s.Substring(i, j - i);
        }
    }
}
