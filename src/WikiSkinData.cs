/*
 * Carries page content, sub-content, special markup and the current action from pages to the skin
 * renderer.
 */
namespace Wikiexe
{
    public class WikiSkinData
    {
        public string Content = "";
        public string ContentSub = "";
        public int? editOldidLink = null;
        public bool SpecialPage = false;
        public string ContentSpecial = null;
        public WikiAction currentaction = WikiAction.View;
    }
}
