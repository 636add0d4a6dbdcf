/*
 * Small string helpers. SeeText tests whether p occurs at index i without reading past the end of
 * s. SubstringUntil returns the text from i through the end of the first "to" found after it.
 */
using System;

namespace Wikiexe
{
	public class TextUtils
	{
		public static bool SeeText(string s, int i, string p)
		{
			return i + p.Length <= s.Length && s.Substring(i, p.Length) == p;
		}

		public static string SubstringUntil(string s, int i, string to)
		{
			int end = s.IndexOf(to, i);
			return s.Substring(i, end - i + to.Length);
		}
	}
}
