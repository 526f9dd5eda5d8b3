/*
 * Turns a scraped HTML fragment into an HtmlResult whose Data, and for tables also Header, hold
 * JSON arrays of strings. ParseResult loads the fragment into the shared document and then picks a
 * path by data type. Balances come from a regex search of the whole page text. Sales come from the
 * first table, one array per row with the header row kept apart, or, when the page has no table,
 * from div rows recognised by their CSS classes. Extracted strings are cleaned by TrimHtmlValue,
 * and every private helper reads the document loaded by the latest ParseResult call.
 */
using Mibelix.WebScraping.App;
using Mibelix.WebScraping.ControlFile;
using HtmlAgilityPack;
using NLog;
using Newtonsoft.Json.Linq;
using Mibelix.WebScraping.Scraping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mibelix.WebScraping.Scraping
{
	class HtmlParser
	{
		/// <summary>
		/// Reused across calls and reloaded by each ParseResult, so one instance works on one page
		/// at a time.
		/// </summary>
		readonly HtmlDocument _htmlDoc = new HtmlDocument();

		public HtmlResult ParseResult(string htmlSource) => ParseResult(htmlSource, ResultDataType.Sales);

		/// <summary>
		/// A data type other than Sales or Balance still loads the HTML but returns an empty
		/// HtmlResult.
		/// </summary>
		public HtmlResult ParseResult(string htmlSource, ResultDataType dataType)
		{
			var result = new HtmlResult();

			_htmlDoc.LoadHtml(htmlSource);

			if (dataType == ResultDataType.Sales)
			{
				result = ParseSales();
			}

			if (dataType == ResultDataType.Balance)
			{
				result = ParseBalance();
			}

			return result;
		}

		/// <summary>
		/// The table path is chosen if a table exists anywhere in the document, and only the first
		/// table is parsed; the div parser runs only when there is no table at all.
		/// </summary>
		private HtmlResult ParseSales()
		{
			var result = new HtmlResult();

			if (IsTable())
			{
				var table = GetTable();
				if (table != null)
				{
					result = ParseHtmlTable(table);
				}
			}
			else
			{
				result = ParseHtmlDiv2();
			}

			return result;
		}

		/// <summary>
		/// Data becomes a JSON array with zero or one string: for example ["1.234,56 EUR"] when
		/// both a balance term and an amount are found, or an empty array otherwise.
		/// </summary>
		private HtmlResult ParseBalance()
		{
			var result = new HtmlResult();

			var ja = new JArray();

			var str = _htmlDoc.DocumentNode.InnerText;
			str = TrimHtmlValue(str);

			var balance = "";

			if (HasBalanceTerm(str))
			{
				balance = GetAmount(str);
				if (balance != "")
				{
					ja.Add(new JValue(balance));
				}
			}

			result.Data = ja.ToString();

			return result;
		}

		/// <summary>
		/// A case-insensitive match anywhere in the text is enough; the amount found later does not
		/// have to follow the term.
		/// </summary>
		private bool HasBalanceTerm(string str)
		{
			bool result = false;
			var terms = new List<string>();
			terms.Add("(Saldo|Kontostand|Guthaben|verbraucht)");
			var options = RegexOptions.IgnoreCase;

			foreach (var pattern in terms)
			{
				var m = Regex.Match(str, pattern, options);
				if (m.Success)
				{
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Patterns are tried in order and the first match wins; the amount group keeps its unit.
		/// Example: "Guthaben 1.234,56 EUR" yields "1.234,56 EUR", and "verbraucht 20,00 €" yields
		/// "-20,00 €".
		/// </summary>
		private string GetAmount(string str)
		{
			string result = "";
			var patterns = new List<string>();
			patterns.Add(@"(Guthaben |verbraucht )(?<amount>(?:[-+]?[0-9]{1,10}(?:\.[0-9]{3})*(?:,[0-9]{2})?)[ ]?(?:EUR|Euro|€|&euro;|H|S))");
			// The fallback takes the first amount with a unit anywhere in the text; its match
			// never includes the word before it, so the negation below applies only to matches of
			// the first pattern.
			patterns.Add(@"(?<amount>(?:[-+]?[0-9]{1,10}(?:\.[0-9]{3})*(?:,[0-9]{2})?)[ ]?(?:EUR|Euro|€|&euro;|H|S))");
			var options = RegexOptions.IgnoreCase;

			foreach (var pattern in patterns)
			{
				var m = Regex.Match(str, pattern, options);
				if (m.Success)
				{
					result = m.Groups["amount"].Value;

					// An amount matched right after "verbraucht" is negated unless it already
					// carries a minus sign.
					if (m.Value.ContainsIgnoreCase("verbraucht") && !result.StartsWith("-"))
					{
						// A leading plus is removed first, so "verbraucht +5 EUR" becomes "-5
						// EUR".
						result = "-" + result.TrimStart('+');

					}
					
					break;
				}
			}

			return result;
		}

		private HtmlResult ParseHtmlTable(HtmlNode table)
		{
			var result = new HtmlResult();

			result.Header = ParseTableHeader(table);
			result.Data = ParseTableData(table);

			return result;
		}

		/// <summary>
		/// Returns an empty string rather than an empty array when the table has no thead row or
		/// that row has fewer than three cells.
		/// </summary>
		private string ParseTableHeader(HtmlNode table)
		{
			var result = "";

			var row = GetTableHeaderRow(table);
			if (row != null)
			{
				var tds = ParseHtmlRow(row);

				if (tds.Count > 0)
				{
					var rowResult = new JArray();
					foreach (var str in tds)
					{
						rowResult.Add(new JValue(str));
					}

					result = rowResult.ToString();
				}
			}

			return result;
		}

		private string ParseTableData(HtmlNode table)
		{
			var result = "";

			var results = new JArray();

			// Matches rows one level below the table, inside a section element such as thead or
			// tbody; a row placed directly under the table element is not selected.
			var rows = table.SelectNodes("./*/tr");
			if (rows != null)
			{
				for (var i = 0; i < rows.Count; i++)
				{
					var tr = rows[i];
					// Header rows are skipped here because ParseTableHeader already reads them.
					if (tr.ParentNode.Name == "thead")
					{
						continue;
					}
					var tds = ParseHtmlRow(tr);

					// A row that ParseHtmlRow rejects is left out instead of being added as an
					// empty array.
					if (tds.Count > 0)
					{
						var rowResult = new JArray();
						foreach (var str in tds)
						{
							rowResult.Add(new JValue(str));
						}

						results.Add(rowResult);
					}
				}
			}

			result = results.ToString();

			return result;
		}

		private List<string> ParseHtmlRow(HtmlNode tr)
		{
			var results = new List<string>();

			var tds = tr.SelectNodes("td|th");
			if (tds != null)
			{
				// A row with fewer than three cells returns an empty list, which callers treat as
				// no row.
				if (tds.Count < 3)
				{
					return results;
				}

				for (var j = 0; j < tds.Count; j++)
				{
					var td = tds[j];

					// A cell with children adds one string for each non-blank leaf node, so one
					// cell can yield several values and the output length can differ from the cell
					// count.
					if (td.HasChildNodes)
					{
						var childNodes = GetContentNodes(td);
						for (var k = 0; k < childNodes.Count; k++)
						{
							var str = TrimHtmlValue(childNodes[k].InnerText.Trim());
							// In a document that IsDkb recognises, blank texts, the literal
							// Details and any longer text containing Betrag are dropped; other
							// documents keep every string, blanks included.
							if (IsDkb())
							{
								if (str == "")
								{
									continue;
								}
								if (str == "Details")
								{
									continue;
								}
								if (str.Contains("Betrag") && str != "Betrag")
								{
									continue;
								}
							}
							results.Add(str);
						}
					}
					else
					{
						var str = TrimHtmlValue(td.InnerText.Trim());
						if (IsDkb() && str == "")
						{
							continue;
						}
						results.Add(str);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Works like the generic path of ParseHtmlDiv2, with signs carried into the next value.
		/// For rows that IsLbb accepts, values containing € are moved to the front, a two-value row
		/// gets an empty third value, and the date label is then inserted before everything else.
		/// </summary>
		private HtmlResult ParseHtmlDiv()
		{
			var result = new HtmlResult();
			var results = new JArray();

			var txt = _htmlDoc.DocumentNode.InnerText;

			var divs = _htmlDoc.DocumentNode.Descendants("div");

			foreach (var div in divs)
			{
				if (div.HasChildNodes)
				{
					if (IsDivRow(div))
					{
						var dataList = new JArray();
						var childNodes = GetContentNodes(div);
						string curStr = "";

						for (var i = 0; i < childNodes.Count; i++)
						{
							var str = childNodes[i].InnerText.Trim();
							if (str == "-" || str == "+")
							{
								curStr = str;
							}
							else
							{
								if (IsLbb(div))
								{
									if (str.Contains("€"))
									{
										dataList.Insert(0, new JValue(TrimHtmlValue(curStr + str)));
									}
									else
									{
										dataList.Add(new JValue(TrimHtmlValue(curStr + str)));
									}
								}
								else
								{
									dataList.Add(new JValue(TrimHtmlValue(curStr + str)));
								}

								curStr = "";
							}
						}

						if (IsLbb(div))
						{
							if (dataList.Count == 2)
							{
								dataList.Add(new JValue(""));
							}
							HtmlNode? parent0 = div.Ancestors("kkb-transaction-list").FirstOrDefault();
							if (parent0 != null)
							{
								var label = parent0.Element("label");
								if (label != null)
								{
									var date = label.InnerText.Trim();
									if (date?.ToLower() == "heute")
									{
										date = DateTime.Now.ToShortDateString();
									}
									if (date?.ToLower() == "gestern")
									{
										date = DateTime.Now.AddDays(-1).ToShortDateString();
									}

									dataList.Insert(0, new JValue(date));
								}
							}
						}

						results.Add(dataList);
					}
				}
			}

			result.Data = results.ToString();

			return result;
		}

		private HtmlResult ParseHtmlDiv2()
		{
			var result = new HtmlResult();
			var results = new JArray();

			var divs = _htmlDoc.DocumentNode.Descendants("div");

			// Descendants returns every div in the tree, so each div that IsDivRow accepts becomes
			// its own array, even when it is nested inside another row.
			foreach (var div in divs)
			{
				if (div.HasChildNodes)
				{
					if (IsDivRow(div))
					{
						var row = div;
						var dataList = new JArray();

						// These rows are read by CSS class in a fixed order: date label, amount,
						// name, then bonus points, state text or an empty string.
						if (IsLbb(row))
						{
							var kkb = row.Ancestors("kkb-transaction-list").FirstOrDefault();
							if (kkb != null)
							{
								var label = kkb.Element("label");
								if (label != null)
								{
									// The label of the enclosing kkb-transaction-list element is
									// the date; heute and gestern become today's and yesterday's
									// short date in the current culture, and other labels pass
									// through unchanged.
									var date = label.InnerText.Trim();
									if (date?.ToLower() == "heute")
									{
										date = DateTime.Now.ToShortDateString();
									}
									if (date?.ToLower() == "gestern")
									{
										date = DateTime.Now.AddDays(-1).ToShortDateString();
									}

									dataList.Add(new JValue(date));
								}
							}

							var balance = row.Descendants("div").Where(x => x.HasClass("transaction-list__item__balance-info-container__amount")).FirstOrDefault();
							if (balance != null)
							{
								dataList.Add(new JValue(TrimHtmlValue(balance.InnerText.Trim())));
							}
							else
							{
								// A row without an amount element is skipped entirely and never
								// reaches the results.
								continue;
							}

							var name = row.Descendants("div").Where(x => x.HasClass("transaction-list__item__details__name")).FirstOrDefault();
							if (name != null)
							{
								dataList.Add(new JValue(TrimHtmlValue(name.InnerText.Trim())));
							}

							var state = row.Descendants("div").Where(x => x.HasClass("transaction-list__item__balance-info-container__state")).FirstOrDefault();

							// The bonus list wins over the state text, and the empty string keeps
							// a trailing value present when neither exists.
							var benefits = row.Descendants("ul").Where(x => x.HasClass("bonus-points-list")).FirstOrDefault();
							if (benefits != null)
							{
								dataList.Add(new JValue(TrimHtmlValue(benefits.InnerText.Trim())));
							}
							else if (state != null && state.InnerText.Trim() != "")
							{
								dataList.Add(new JValue(TrimHtmlValue(state.InnerText.Trim())));
							}
							else
							{
								dataList.Add(new JValue(""));
							}
						}
						else
						{
							var childNodes = GetContentNodes(row);
							string curStr = "";

							// A lone - or + leaf is held and put in front of the next value, so
							// the leaves "-" and "12,50 €" yield "-12,50 €"; a sign at the end of
							// a row is dropped.
							for (var i = 0; i < childNodes.Count; i++)
							{
								var str = childNodes[i].InnerText.Trim();
								if (str == "-" || str == "+")
								{
									curStr = str;
								}
								else
								{
									dataList.Add(new JValue(TrimHtmlValue(curStr + str)));
									curStr = "";
								}
							}
						}

						results.Add(dataList);
					}
				}
			}

			result.Data = results.ToString();

			return result;
		}

		/// <summary>
		/// 1st level check
		/// </summary>
		/// <returns></returns>
		private bool IsTable()
		{
			HtmlNode? table = _htmlDoc.DocumentNode.Descendants("table").FirstOrDefault();
			return table != null;
		}

		/// <summary>
		/// 1st level check
		/// </summary>
		/// <returns></returns>
		private bool HasTableHead()
		{
			HtmlNode? thead = _htmlDoc.DocumentNode.Descendants("thead").FirstOrDefault();
			return thead != null;
		}

		private HtmlNode? GetTable()
		{
			var result = _htmlDoc.DocumentNode.Descendants("table").FirstOrDefault();
			return result;
		}

		private HtmlNode? GetTableHeaderRow(HtmlNode table)
		{
			// Searches only the header section of the given table.
			var result = table.SelectSingleNode("./thead/tr");
			return result;
		}

		/// <summary>
		/// True for a div with any of the classes row, button-box-container or
		/// transaction-list__item__container; IsLbb tests for the last of these.
		/// </summary>
		private bool IsDivRow(HtmlNode divNode)
		{
			bool result = false;

			if (divNode.HasClass("row"))
			{
				return true;
			}

			if (divNode.HasClass("button-box-container"))
			{
				return true;
			}

			if (divNode.HasClass("transaction-list__item__container"))
			{
				return true;
			}

			return result;
		}

		private List<HtmlNode> GetContentNodes(HtmlNode row)
		{
			List<HtmlNode> result = null!;

			// Leaf nodes with non-blank text, in document order, so nested markup flattens into
			// the list of its visible text pieces.
			result = row.Descendants().Where(x => !x.HasChildNodes && x.InnerText.Trim() != "").ToList();

			return result;
		}

		private bool IsCurrency(string text)
		{
			bool result = false;
			bool hasEuro = false;

			var m = Regex.Match(text, "EUR|Euro|€|&euro;");
			if (m.Success)
			{
				hasEuro = true;
			}

			if (hasEuro)
			{
				m = Regex.Match(text, "([0-9, ]*)(?:EUR|Euro|€|&euro;)");
				if (m.Success)
				{
					result = true;
				}
			}

			return result;
		}

		private bool HasEuro(string text)
		{
			bool result = false;

			// Case-sensitive, so a lower-case eur does not count.
			var m = Regex.Match(text, "EUR|Euro|€|&euro;");
			if (m.Success)
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// Collapses line breaks, tabs and a few named space entities into single spaces. Example:
		/// "  12,50&amp;nbsp;&amp;nbsp;€  " becomes "12,50 €".
		/// </summary>
		private string TrimHtmlValue(string value)
		{
			var trimChars = new char[] { '\n', '\t', ' ' };
			value = value.Trim(trimChars);
			value = value.Replace("\n", " ");
			value = value.Replace("\t", " ");
			value = value.Replace('\n', ' ');
			value = value.Replace('\r', ' ');
			value = value.Replace("&nbsp;", " ");
			value = value.Replace("&emsp;", " ");
			value = value.Replace("&ensp;", " ");
			value = value.Replace("&thinsp;", " ");

			// Each pass turns a run of n spaces into ceil(n/2), so ten passes reduce runs of up to
			// 1024 spaces to one.
			for (var i = 1; i <= 10; i++)
			{
				value = value.Replace("  ", " ");
			}

			value = value.Trim(trimChars);

			return value;
		}

		/// <summary>
		/// check for LBB
		/// </summary>
		private bool IsLbb(HtmlNode? node)
		{
			bool result = false;

			// A null node counts as not matching.
			if (node != null)
			{
				if (node.HasClass("transaction-list__item__container"))
				{
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// DKB Kreditkarte
		/// </summary>
		private bool IsDkb()
		{
			bool result = false;

			try
			{
				// Only the first top-level node is checked, so leading whitespace or another
				// element before the table makes this false; an empty document has no first child,
				// and the exception this causes also yields false.
				var node = _htmlDoc.DocumentNode.FirstChild;
				if (node.Name.ToLower() == "table" && node.HasClass("creditcardtransactionsTable"))
				{
					result = true;
				}
			}
			catch (Exception)
			{
				// do nothing
			}

			return result;
		}
	}
}
