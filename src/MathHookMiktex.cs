/*
 * Renders math tags as an img pointing at the local /math endpoint that LatexServer serves. The
 * server is started lazily on the first render. The TeX travels in the query string and is decoded
 * again by LatexServer's handler.
 */
using System;
using System.Windows.Forms;

namespace Wikiexe
{
    public class MathHookMiktex : IHook
    {
		public string OrigStart { get { return "<math>"; } }

		public string OrigEnd { get { return "</math>"; } }

        [Inject]
        public LatexServer latexserver { get; set; }

        public string Render(string input)
        {
            if (!latexserver.started) latexserver.Start("math");
            string encoded = MyUrlEncode(input);
            string src = "/math?" + encoded;
            return string.Format("<img src=\"{0}\" alt=\"{1}\"/>", src, System.Web.HttpUtility.HtmlEncode(input));
        }

        /// <summary>
        /// Percent-escapes only the listed characters, and "%" goes first so the escapes added
        /// later are not escaped again. "a+b" becomes "a%2Bb". Spaces and other characters are left
        /// as they are.
        /// </summary>
        static string MyUrlEncode(string input)
        {
            input = input.Replace("%", "%25");
            input = input.Replace("$", "%24");
            input = input.Replace("&", "%26");
            input = input.Replace("+", "%2B");
            input = input.Replace("\"", "%22");
            input = input.Replace("<", "%3C");
            input = input.Replace(">", "%3E");
            input = input.Replace("#", "%23");
            input = input.Replace("\\", "%5C");
            input = input.Replace("^", "%5E");
            input = input.Replace("~", "%7E");
            input = input.Replace("[", "%5B");
            input = input.Replace("]", "%5D");
            return input;
        }
    }
}
