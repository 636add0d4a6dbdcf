/*
 * Rewrites delimited spans of text by putting new start and end markers in place of the old ones,
 * and can pass the enclosed text through a callback first. The four-argument overload uses one
 * marker for both ends and no callback. Spans are matched left to right without nesting: the first
 * end marker after a start closes that span.
 */
using System;
using System.Linq;
using System.Text;

namespace Wikiexe
{
	public class DoubleMarkupParser
	{
		public static string ParseDoubleMarkup(string input, string markup, string start, string end)
		{
			return ParseDoubleMarkup(input, markup, markup, start, end, null);
		}

        public static string ParseDoubleMarkup(string input, string origStart, string origEnd, string newStart, string newEnd, RenderDelegate render)
		{
			StringBuilder ret = new StringBuilder();
			int ptr = 0;
			while (true)
			{
				int start1 = input.IndexOf(origStart, ptr);
				if (start1 == -1)
				{
					//koniec
					ret.Append(input.Substring(ptr));
					break;
				}
				// The end search begins after the whole start marker, so with markup "''" the same
				// two quotes cannot serve as both start and end.
				int end1 = input.IndexOf(origEnd, start1 + origStart.Length);
				if (end1 == -1)
				{
					//no end marker: the rest stays as it was
					ret.Append(input.Substring(ptr));
					break;
				}
				ret.Append(input.Substring(ptr, start1 - ptr));
				ret.Append(newStart);
				string wnutrze = input.Substring(start1 + origStart.Length, end1 - (start1 + origStart.Length));
                if (render != null)
                    wnutrze = render(wnutrze);
				ret.Append(wnutrze);
				ret.Append(newEnd);
				// Scanning resumes after the end marker. For example, "a''b''c" with <i> and </i>
				// gives "a<i>b</i>c", and the next search starts at "c".
				ptr = end1 + origEnd.Length;
			}
			return ret.ToString();
		}

        public delegate string RenderDelegate(string input);
	}
}
