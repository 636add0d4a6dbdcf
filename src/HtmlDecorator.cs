using System;


namespace Wikiexe
{
    /// <summary>
    /// Defines CSS for the site (custom style definitions).
    /// </summary>
    public class HtmlDecorator
    {
        /// <summary>
        /// Wraps the markup s in a complete HTML document with a UTF-8 meta tag and the shared link
        /// style; s goes in as is, so it must already be HTML.
        /// </summary>
        public static string Decorate(string s)
        {
            string head1 = "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />";
            return string.Format("<html><head>{0}{1}</head><body>{2}</body></html>", head1, style, s);
        }
        /// <summary>
        /// These links will be used for browser servers in which no resource can be loaded because the URL
        /// is not the same as it was at startup.
        /// </summary>
        static string style = "<style>a{color: #002bb8;background: none;}a:visited{color: #5a3696;}a:active{color: #faa700;}a.new, #p-personal a.new{color: #bb0000;}a.new:visited, #p-personal a.new:visited{color: #bb4444;}</style>";
    }
}
