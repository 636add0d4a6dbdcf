/*
 * Exposes the four properties marked for injection as one ISpecialPage sequence, so callers can
 * loop over the special pages with foreach.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using HtmlAgilityPack;


namespace Wikiexe
{
    public class AllSpecialPages : IEnumerable<ISpecialPage>
    {
        [Inject]
        public PageSpecialUpload pageupload { get; set; }
        [Inject]
        public PageSpecialAllPages pageallpages { get; set; }
        [Inject]
        public PageSpecialSpecialPages pagespecialpages { get; set; }
        [Inject]
        public PageSpecialRecentChanges recentchanges { get; set; }
        /// <summary>
        /// Yields in a fixed order; an unset property comes out as null rather than being skipped.
        /// </summary>
        public IEnumerator<ISpecialPage> GetEnumerator() {
		    yield return pageupload;
            yield return pageallpages;
            yield return pagespecialpages;
            yield return recentchanges;
	    }

		/// <summary>
		/// Forwards to the generic iterator so both forms give the same sequence.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
