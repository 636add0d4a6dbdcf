using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Wikiexe
{
	public class LineParser : ILineParser
	{
		[Inject]
		public SiteUrls urls { get; set; }

		[Inject]
		public Langs langs { get; set; }

        [Inject]
        public IPageExistsBlueLink pageexists { get; set; }

		public string ParseLine(string s)
		{
			s = ParseHttpLinks(s);
			s = ParseLinks(s);
			s = DoubleMarkupParser.ParseDoubleMarkup(s, "'''", "<b>", "</b>");
			s = DoubleMarkupParser.ParseDoubleMarkup(s, "''", "<i>", "</i>");
			return s;
		}

		private string ParseHttpLinks(string s)
		{
			StringBuilder ret = new StringBuilder();
			for (int i = 0; i < s.Length;)
			{
				string p = "http://";
				if (TextUtils.SeeText(s, i, p))
				{
					List<int> positions = new List<int>();
					positions.Add(s.IndexOf(" ", i));
					positions.Add(s.IndexOf("&quot;", i));
					positions.Add(s.IndexOf("]", i));
					positions.Add(s.Length);
					// Searches that found nothing are dropped so the smallest remaining index is
					// the real end. s.Length keeps the list from ever being empty.
					while (positions.Contains(-1))
						positions.Remove(-1);
					positions.Sort();
					int linkEnd = positions[0];
					string link = s.Substring(i, linkEnd - i);
					string repl = string.Format("<a href=\"{0}\">{0}</a>", link);
					ret.Append(repl);
					i += link.Length;
				}
				else
				{
					ret.Append(s[i]);
					i++;
				}
			}
			return ret.ToString();
		}

		private string ParseLinks(string input)
		{
			StringBuilder ret = new StringBuilder();
			for (int i = 0; i < input.Length; i++)
			{
				if (i + 2 <= input.Length && input.Substring(i, 2) == "[[")
				{
					// An unterminated "[[" copies the rest of the input unchanged and ends the
					// scan.
					int end = input.IndexOf("]]", i);
					if (end == -1)
					{
						ret.Append(input.Substring(i));
						break;
					}
					string wnutrze = input.Substring(i + 2, end - i - 2);
					string celLinka;
					string tekst;
					// The target and the displayed text split at the first pipe, so in "A|b|c" the
					// target is "A" and the text is "b|c".
					if (!wnutrze.Contains("|"))
					{
						celLinka = wnutrze;
						tekst = wnutrze;
					}
					else
					{
						int przecinek = wnutrze.IndexOf("|");
						celLinka = wnutrze.Substring(0, przecinek);
						tekst = wnutrze.Substring(przecinek + 1);
					}

                    //jezeli link to link do kategori
					bool category = false;
					// A link whose namespace matches either language's category namespace appends
					// nothing, so the whole [[...]] disappears from the output.
					foreach (Lang l in langs.langsLocalFirst)
					{
						if (l.NamespaceCategory.Equals(PageName.GetNamespace(celLinka), StringComparison.CurrentCultureIgnoreCase))
						{
							category = true;
							break;
						}
					}

					if (!category)
					{
						// A non-null result means the target is in a file or image namespace, and
						// the link is rendered as an image.
						string fileDataLink = urls.FileDataLink(celLinka);
						if (fileDataLink != null)
						{
							//obrazek
							//weź rozmiary
							string[] pp = tekst.Split(new char[] { '|' });
							int? width = null;
							bool thumb = false;
							bool enlarge = false;
							string extra = null;

							List<string> uzyjakopolerozmiar = new List<string>();
							foreach (string p in pp)
							{
								//rozmiar
								if (p.Trim().EndsWith("px"))
								{
									try
									{
										// An option ending in "px" sets the width when it parses
										// as a number. Options that do not parse are ignored.
										width = int.Parse(p.ToLowerInvariant().Replace("px", "").Trim());
										uzyjakopolerozmiar.Add(p);
									}
									catch { }
								}
								if (p.Trim() == "thumb")
								{
									thumb = true;
									uzyjakopolerozmiar.Add(p);
								}
							}
							// The last option becomes the caption unless it was used as a size or
							// as thumb. For example, [[File:a.png|thumb|200px|Cat]] gives the
							// caption "Cat".
							if (pp.Length > 0 && !uzyjakopolerozmiar.Contains(pp[pp.Length - 1]))
							{
								extra = pp[pp.Length - 1];
							}

							string CSSclass = "";
							if (thumb)
							{
								// thumb overrides any px width with 182.
								width = 182;
								CSSclass = "thumbimage";
							}

							string replace = string.Format("<img src=\"{0}\" class=\"{1}\"/>", System.Security.SecurityElement.Escape(urls.FileUrl(fileDataLink, width, true)), CSSclass);
							if (config.ImageLinks)
							{
								replace = string.Format("<a href=\"{0}\" >{1}</a>", System.Security.SecurityElement.Escape(urls.FilePageUrl(celLinka)), replace);
							}
							// enlarge stays false in this method, so only thumb adds the framed
							// caption block.
							if (thumb || enlarge)
							{
								string szablon = "<div class=\"thumb tright\"><div class=\"thumbinner\" style=\"width:{0}px;\">{1}</div><div class=\"thumbcaption\">{2}</div></div>";
								replace = string.Format(szablon, width, replace, extra);
							}
							ret.Append(replace);
						}
						else
						{
							//to bedzie chyba link do wiki
							string styl = "<a href=\"{0}\" title=\"{2}\">{1}</a>";
	                        // Targets that IPageExistsBlueLink reports as missing get the "new"
	                        // class.
	                        if(!pageexists.PageExistsBlueLink(celLinka))
	                            styl = "<a href=\"{0}\" title=\"{2}\" class=\"new\">{1}</a>";
							ret.Append(string.Format(styl, System.Security.SecurityElement.Escape(urls.ArticleUrl(celLinka)), tekst, System.Security.SecurityElement.Escape(celLinka)));
						}
					}
					// Together with the loop's i++, this skips the whole link. For [[Ab]], wnutrze
					// has length 2, i += 5, and the i++ lands just past "]]".
					i += 4 + wnutrze.Length - 1; //+1 bo jeszce z przodu dochodzi
				}
				else
				{
					ret.Append(input[i]);
				}
			}
			return ret.ToString();
		}

		[Inject]
		public Configuration config { get; set; }
	}
}
