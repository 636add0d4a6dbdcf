/*
 * Supplies the wiki's interface and namespace strings as virtual read-only properties: English in
 * Lang, and Polish in LangPl, which overrides only some of them. Any property LangPl leaves alone,
 * such as SpecialSearch, NamespaceFileData or ProgramNamePlain, keeps its English value. Several
 * of these strings are more than labels. The request handler builds titles like NamespaceSpecial +
 * ":" + ShortName and compares them with the requested page, so changing a value changes which URL
 * reaches a special page.
 */
using System.IO;
using System.Security.Cryptography;
using System.Web;



namespace Wikiexe
{
    /// <summary>
    /// Should contain all language options.
    /// </summary>
    public class Lang
    {
        public virtual string ProgramNamePlain { get { return "Wikiexe"; } }
        /// <summary>
        /// Format string whose {0} takes a page title. It reads the virtual ProgramNamePlain, so an
        /// override of that name also changes the caption; "Main Page" gives "Main Page - Wikiexe".
        /// </summary>
        public virtual string FormCaption { get { return "{0} - " + ProgramNamePlain; } }
        public virtual string NamespaceCategory { get { return "Category"; } }
        public virtual string NamespaceSpecial { get { return "Special"; } }
        /// <summary>
        /// Joined with NamespaceSpecial to recognise the search page. LangPl does not override it,
        /// so the Polish form is "Specjalna:Search".
        /// </summary>
        public virtual string SpecialSearch { get { return "Search"; } }
        public virtual string NamespaceTemplate { get { return "Template"; } }
        public virtual string Toolbox { get { return "toolbox"; } }
        /// <summary>
        /// The name used in the URL, as opposed to the Caption variant shown as the heading. In
        /// English the two differ only by a space: "SpecialPages" versus "Special pages".
        /// </summary>
        public virtual string SpecialSpecialPages { get { return "SpecialPages"; } }
        public virtual string SpecialSpecialPagesCaption { get { return "Special pages"; } }
        public virtual string SpecialAllPages { get { return "AllPages"; } }
        public virtual string SpecialAllPagesCaption { get { return "All pages"; } }
        public virtual string SpecialUpload { get { return "Upload"; } }
        public virtual string SpecialUploadCaption { get { return "Upload file"; } }
        public virtual string NamespaceFile { get { return "File"; } }
        public virtual string NamespaceFileData { get { return "FileData"; } }
        public virtual string NamespaceImage { get { return "Image"; } }
        public virtual string MainPageName { get { return "Main Page"; } }
        public virtual string SpecialRecentChanges { get { return "RecentChanges"; } }
        public virtual string SpecialRecentChangesCaption { get { return "RecentChanges"; } }
        
        // Short (Polish in Polish) will display in the tab at wiktionary.org
        // Long the page heading
        public virtual string ActionArticleLong { get { return ""; } }
        /// <summary>
        /// The Long texts are empty in English, so a consumer showing them gets an empty string
        /// unless a subclass supplies one.
        /// </summary>
        public virtual string ActionArticle { get { return "Article"; } }
        public virtual string ActionDiscussionLong { get { return ""; } }
        public virtual string ActionDiscussion { get { return "Discussion"; } }
        public virtual string ActionEditLong { get { return ""; } }
        public virtual string ActionEdit { get { return "Edit this page"; } }
        public virtual string ActionHistoryLong { get { return ""; } }
        public virtual string ActionHistory { get { return "History"; } }
    }
    /// <summary>
    /// In the Polish URL names the words are separated by a space, so the titles look like
    /// "Specjalna:Strony specjalne".
    /// </summary>
    public class LangPl : Lang
    {
        public override string NamespaceCategory { get { return "Kategoria"; } }
        public override string NamespaceTemplate { get { return "Szablon"; } }
        public override string NamespaceSpecial { get { return "Specjalna"; } }
        public override string Toolbox { get { return "narzędzia"; } }
        public override string SpecialSpecialPages { get { return "Strony specjalne"; } }
        public override string SpecialSpecialPagesCaption { get { return "Strony specjalne"; } }
        public override string SpecialAllPages { get { return "Wszystkie strony"; } }
        public override string SpecialAllPagesCaption { get { return "Wszystkie strony"; } }
        public override string SpecialUpload { get { return "Prześlij"; } }
        public override string SpecialUploadCaption { get { return "Prześlij plik"; } }
        public override string NamespaceFile { get { return "Plik"; } }
        public override string NamespaceImage { get { return "Grafika"; } }
        public override string MainPageName { get { return "Strona główna"; } }
        /// <summary>
        /// PageSpecialRecentChanges uses this as its URL name, so the Polish page is reached as
        /// "Specjalna:Ostatnie zmiany".
        /// </summary>
        public override string SpecialRecentChanges { get { return "Ostatnie zmiany"; } }
        public override string SpecialRecentChangesCaption { get { return "Ostatnie zmiany"; } }
        // Article
        public override string ActionArticleLong { get { return "Zobacz stronę treści"; } }
        public override string ActionArticle { get { return "Strona"; } }
        // Discussion
        public override string ActionDiscussionLong { get { return "Dyskusja o zawartości tej strony."; } }
        public override string ActionDiscussion { get { return "Dyskusja"; } }
        // Edit
        public override string ActionEditLong { get { return "Możesz edytować tą stronę. Przed zapisaniem zmian użyj przycisku podgląd."; } }
        public override string ActionEdit { get { return "Edytuj"; } }
        // History
        public override string ActionHistoryLong { get { return "Starsze wersje tej strony."; } }
        public override string ActionHistory { get { return "Historia i autorzy"; } }
    }
}
