/*
 * Wraps a value between an opening and a closing tag, without escaping.
 */
using System.Web;

namespace Wikiexe
{
	public static class XmlTool
	{
		public static string X(string tag, string value)
		{
			return "<" + tag + ">" + value + "</" + tag + ">";
		}
	}
}
