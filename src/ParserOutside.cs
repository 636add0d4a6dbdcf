/*
 * Looks a page up in the injected store and returns a plain "not found" message if it is absent.
 * Otherwise it fetches the given revision, or passes null when no revision is given, and renders
 * that text through Parser along with the page name.
 */
namespace Wikiexe
{
	//Parsuje tekst w imieniu serwera wiki
	public class ParserOutside
	{
		[Inject]
		public IWikiDb source { get; set; }

		[Inject]
		public Parser parser { get;set;}

		public string Render(string pagename, int? revision_id)
		{
         	if (!source.PageExists(pagename))
				return string.Format("Page {0} not found.", pagename);
            string s = source.GetPageText(pagename, revision_id);
            return parser.Render(s, pagename);
        }
	}
}
