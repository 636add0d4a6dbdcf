/*
 * Turns the text between math tags into an img whose src is an external LaTeX-rendering web URL
 * with the raw TeX appended. The whole URL is HTML-attribute-encoded, and the TeX is HTML-encoded
 * as the alt text.
 */
using System.Windows.Forms;

namespace Wikiexe
{
    public class MathHook : IHook
    {
		public string OrigStart { get { return "<math>"; } }

		public string OrigEnd { get { return "</math>"; } }

        public string Render(string input)
        {
            string url = @"http://www.codecogs.com/eq.latex?" + input;
            return string.Format("<img src=\"{0}\" alt=\"{1}\"/>", System.Web.HttpUtility.HtmlAttributeEncode(url), System.Web.HttpUtility.HtmlEncode(input));
        }
    }
}
