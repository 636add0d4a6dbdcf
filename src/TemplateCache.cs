/*
 * Caches page texts in memory and empties the whole cache once more than a minute has passed since
 * the last clear. lastUpdate starts at DateTime's default value, so the first call clears the
 * cache. A missing page is stored as null so that PageExists can answer from the cache.
 * GetPageText caches whatever the store returns.
 */
using System;
using System.Collections.Generic;

namespace Wikiexe
{
	public class TemplateCache
	{
		[Inject]
		public IWikiDb db { get; set; }

		DateTime lastUpdate = new DateTime();
		Dictionary<string, string> pagescache = new Dictionary<string, string>();

		public bool PageExists(string fulltemplatepagename)
		{
			//popraw czy stare
			Update();
			if (pagescache.ContainsKey(fulltemplatepagename))
			{
				return pagescache[fulltemplatepagename] != null;
			}
			bool bd = db.PageExists(fulltemplatepagename);
			if (!bd)
			{
				pagescache[fulltemplatepagename] = null;
			}
			else
			{
				// The text of an existing page is loaded now, so a later GetPageText call is
				// served from the cache.
				pagescache[fulltemplatepagename] = GetPageText(fulltemplatepagename);
			}
			return bd;
		}

		private void Update()
		{
			if ((DateTime.Now - lastUpdate).TotalMinutes > 1)
			{
				pagescache.Clear();
				lastUpdate = DateTime.Now;
			}
		}
		public string GetPageText(string fulltemplatepagename)
		{
			Update();
			if (pagescache.ContainsKey(fulltemplatepagename))
			{
				return pagescache[fulltemplatepagename];
			}
			string retVal = db.GetPageText(fulltemplatepagename);
			pagescache[fulltemplatepagename] = retVal;
			return retVal;
		}
	}
}
