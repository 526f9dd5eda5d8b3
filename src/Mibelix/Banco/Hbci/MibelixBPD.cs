/*
 * Holds a BPD as a list of HBCI segments and derives bank settings from them. The text format has
 * one segment per CRLF-separated line. Load builds the file path from the BLZ and HBCI version and
 * hands the file text to Parse. Parse clears earlier state, builds the segments and calls Refresh.
 * Refresh walks the segments once, filling properties from known segment identifiers, optionally
 * reading TAN methods and mobile providers, and registering HI/DI segment versions in the GV list.
 * ToString writes the segments back in the same line format, so its output can be parsed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Linq;

using Mibelix.Banco.Procs; 

namespace Mibelix.Banco.Hbci {
	public class MibelixBPD {
		public string BankName { get;  set; }
		public string BLZ { get; set; }
		public int BPDVersion { get; set; }
		public string HbciVersion { get; set; }
		public string HbciVersionen { get; set; }	// die von der Bank unterstützten Hbci-Versionen, mit Kommas getrennt!
		public string NationaleKontoVerbindungErlaubt { get; set; }
		public string Camt { get; set; }
		public string MaxAnzahlAuftr { get; set; }
		public string MinAnzahlSig { get; set; }
		public string SicherheitsKlasse { get; set; }
		public string SepaPainDescriptor { get; set; }

		public List<HbciSegment> Segmente { get { return m_Segmente; } }
		public List<MibelixTANVerfahren> TANVerfahren { get { return m_TANVerf; } }

		public MibelixSicherheitsverfahren SicherheitsVerfahren { get { return m_SicherheitsVerfahren; } }
		public List<MibelixMobilFunkprovider> MobilfunkProvider { get { return m_MobilfunkProvider; } }
		public GVListe GVs { get { return m_GVs; } }

		/// <summary>
		/// Resets only the segments, GV list, TAN methods and pain descriptor before a reparse.
		/// Mobile providers, the security procedure object and scalar properties such as BankName
		/// keep their values until Refresh overwrites them.
		/// </summary>
		public void Clear() {
			m_Segmente.Clear();
			m_GVs.GVs.Clear();
			m_TANVerf.Clear();
			SepaPainDescriptor = "";
		}
		/// <summary>
		/// Scans every segment with the given identifier and keeps the value of the last match, so
		/// a later segment overrides an earlier one. Returns "" when nothing matches.
		/// </summary>
		public string GetValue(string kennung, Elements element, SubElements subelement) {
			string bg = "";
			HbciSegment seg=null;
			foreach(HbciSegment s in m_Segmente) {
				if (s.Kennung == kennung) { seg = s; bg = seg.GetValue(element, subelement); }
			}
			return bg;
		}
		public string GetValue(string kennung, Elements element) {
			string bg = "";
			HbciSegment seg = null;
			foreach (HbciSegment s in m_Segmente) {
				if (s.Kennung == kennung) { seg = s; bg = seg.GetValue(element); }
			}
			return bg;
		}

		/// <summary>
		/// Fills properties in one pass over the segments, in segment order. Later segments with
		/// the same identifier overwrite earlier values. Any exception is logged and ends the pass
		/// early, leaving m_NeedRefresh unchanged.
		/// </summary>
		public void Refresh(bool NeedToParseTAN, bool NeedToParsePPD) {
			try {
				foreach (HbciSegment seg in m_Segmente) {
					switch (seg.Kennung) {
						case "HIBPA":
							BPDVersion = MibelixProcs.StringToInt(seg.GetValue(Elements.BPDVersion));
							HbciVersionen = seg.GetValue(Elements.UnterstuetzteHBCIVersionen);

							BankName = seg.GetValue(Elements.Kreditinstitutbezeichnung);
							break;
						case "HISHV":
							m_SicherheitsVerfahren.ParseVerfahren(seg);
							break;
						case "HISPAS":     // Kontoverbindungen
							if (seg != null) {
								NationaleKontoVerbindungErlaubt = seg.GetValue(Elements.Parameter, SubElements.NationaleKontoverbindungErlaubt);
								if (seg.Elemente != null && seg.Elemente.Count > 1) {
									// Looks for a known pain.001 descriptor in the subelements of
									// the segment's last element. The value is compared in lower
									// case but stored as written. Within a pass the last matching
									// subelement wins. The first pass matches the "xsd?:pain..."
									// form, with the escape '?' kept as MibelixElement.Parse
									// leaves it.
									foreach (MibelixSubElement subEl in seg.Elemente[seg.Elemente.Count - 1].SubElemente) {
										if (!string.IsNullOrEmpty(subEl.Value)) {
											if (subEl.Value.ToLower().Contains("xsd?:pain.001.001.02")) {
												SepaPainDescriptor = subEl.Value;
											}
											if (subEl.Value.ToLower().Contains("xsd?:pain.001.002.02")) {
												SepaPainDescriptor = subEl.Value;
											}
											if (subEl.Value.ToLower().Contains("xsd?:pain.001.002.03")) {
												SepaPainDescriptor = subEl.Value;
											}
											if (subEl.Value.ToLower().Contains("xsd?:pain.001.003.03")) {
												SepaPainDescriptor = subEl.Value;
											}
											if (subEl.Value.ToLower().Contains("xsd?:pain.001.001.03")) {
												SepaPainDescriptor = subEl.Value;
											}
										}
									}
									// The second pass matches the "...:pain.001....xsd" form and
									// runs only when the first pass found nothing. It relies on
									// Clear, via Parse, having reset SepaPainDescriptor.
									if (string.IsNullOrEmpty(SepaPainDescriptor)) {
										foreach (MibelixSubElement subEl in seg.Elemente[seg.Elemente.Count - 1].SubElemente) {
											if (!string.IsNullOrEmpty(subEl.Value)) {
												if (subEl.Value.ToLower().Contains(":pain.001.001.02.xsd")) {
													SepaPainDescriptor = subEl.Value;
												}
												if (subEl.Value.ToLower().Contains(":pain.001.002.02.xsd")) {
													SepaPainDescriptor = subEl.Value;
												}
												if (subEl.Value.ToLower().Contains(":pain.001.002.03.xsd")) {
													SepaPainDescriptor = subEl.Value;
												}
												if (subEl.Value.ToLower().Contains(":pain.001.003.03.xsd")) {
													SepaPainDescriptor = subEl.Value;
												}
												if (subEl.Value.ToLower().Contains(":pain.001.001.03.xsd")) {
													SepaPainDescriptor = subEl.Value;
												}
											}
										}
									}
								}
							}
							break;
						case "HICAZS":
							MaxAnzahlAuftr = seg.GetValue(Elements.MaxAnzahlAuftraege);
							MinAnzahlSig = seg.GetValue(Elements.MinAnzahlSignaturen);
							SicherheitsKlasse = seg.GetValue(Elements.Sicherheitsklasse);
							Camt = seg.GetValue(Elements.CamtFormat);
							break;
						case "HITANS":
							if (NeedToParseTAN)
								WerteAusHITANS(seg);
							break;
						case "HIPPDS":
							if (NeedToParsePPD) 
								WerteAusHIPPDS(seg);
							break;
					}
					// Registers a six-character HI or DI segment as a transaction by putting K in
					// second place and dropping the last letter. For example, "HICAZS" at version
					// 1 is added as "HKCAZ" with version 1. Exceptions from Add are swallowed so
					// one entry cannot stop the loop.
					if (seg.Kennung.Length == 6) {
						if (seg.Kennung.StartsWith("HI") || seg.Kennung.StartsWith("DI")) {
							string bg = seg.Kennung.Substring(0, 1) + "K" + seg.Kennung.Substring(2, 3);
							try {
								m_GVs.Add(bg, seg.Version);
							} catch (Exception ex) {

							}
						}
					}
				}
				m_NeedRefresh = false;
			}
			catch(Exception ex) {
				Log.Error(ex.ToString());
			}
		}

		/// <summary>
		/// Set by AddSegment and cleared only when a Refresh pass completes without an exception.
		/// </summary>
		bool m_NeedRefresh = false;

		readonly List<HbciSegment> m_Segmente = new List<HbciSegment>();
		readonly List<MibelixTANVerfahren> m_TANVerf = new List<MibelixTANVerfahren>();
		readonly List<MibelixMobilFunkprovider> m_MobilfunkProvider = new List<MibelixMobilFunkprovider>();
		MibelixSicherheitsverfahren m_SicherheitsVerfahren = new MibelixSicherheitsverfahren();
		GVListe m_GVs = new GVListe();

		/// <summary>
		/// Appends a segment without refreshing, so the derived properties stay stale until Refresh
		/// runs.
		/// </summary>
		public void AddSegment(HbciSegment seg) {
			m_NeedRefresh = true;
			m_Segmente.Add(seg);
		}

		/// <summary>
		/// Generates each segment and ends it with CRLF, the separator Parse splits on.
		/// </summary>
		public string ToString() {
			System.Text.StringBuilder sb = new StringBuilder();
			foreach(HbciSegment sg in m_Segmente) {
				sb.Append(sg.Generate() + "\r\n");
			}
			return sb.ToString();
		}

		public bool Load(string BLZ, int HbciVersion, string AppPath, bool NeedToParseTAN, bool NeedToParsePPD) {
			return Load(BLZ, HbciVersion.ToString(), AppPath, NeedToParseTAN, NeedToParsePPD);

		}
		/// <summary>
		/// Reads AppPath/BLZ_HbciVersion.bpd; BLZ "12345678" with version "300" gives
		/// "12345678_300.bpd". BLZ and HbciVersion are stored even when the file is missing.
		/// Returns true only if the file exists and reading it does not throw. A missing file or an
		/// exception returns false.
		/// </summary>
		public bool Load(string BLZ, string HbciVersion, string AppPath, bool NeedToParseTAN, bool NeedToParsePPD) {
			try {
				this.HbciVersion = HbciVersion;
				this.BLZ = BLZ;
				string exePath = AppPath;


				string hbciLog = Path.Combine(exePath, BLZ + "_" + HbciVersion + ".bpd");
				if (File.Exists(hbciLog)) {
					Log.Add("BPD File exists. Lese BPD: " + hbciLog);
					string bpd = File.ReadAllText(hbciLog);
					Parse(bpd, NeedToParseTAN, NeedToParsePPD);
					return true;
				}
				else {
					Log.Add("Die Bankparameterdaten wurden nicht gefunden.");
				}
				return false;
			}
			catch(Exception ex) {
				Log.Error("LoadBPD: " + ex.StackTrace);
				Log.Error("LoadBPD: " + ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Splits only on CRLF, so text with bare LF line ends becomes a single line. Empty lines
		/// and lines starting with "KSID" are skipped.
		/// </summary>
		public void Parse(string BPD, bool NeedToParseTAN, bool NeedToParsePPD) {
			Clear();
			string[] seps = { "\r\n" };
			string[] values = BPD.Split(seps, StringSplitOptions.None);
			foreach(string s in values) {
				if (!string.IsNullOrEmpty(s)) {
                    if (!s.StartsWith("KSID")) {
						HbciSegment seg = new HbciSegment(s, true);
						m_Segmente.Add(seg);
					}
				}
			}
			Refresh(NeedToParseTAN, NeedToParsePPD);
		}


		/// <summary>
		/// Gives the highest version the GV list holds for this identifier; Refresh fills that list
		/// from HI/DI segments.
		/// </summary>
		public int SegVersion(string Kennung) {
			return GVs.MaxVersion(Kennung);
		}

		/// <summary>
		/// Returns the first TAN method whose Verfahren equals nr, or null.
		/// </summary>
		public MibelixTANVerfahren TANVerfByNumber(string nr) {
			for(int i=0;i<TANVerfahren.Count;i++) { 
				if(TANVerfahren[i].Verfahren==nr) {
					return TANVerfahren[i];
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the name of the first TAN method whose Verfahren equals nr, or "" when none
		/// matches.
		/// </summary>
		public string TANVerfName(string nr) {
			for (int i = 0; i < TANVerfahren.Count; i++) {
				if (TANVerfahren[i].Verfahren == nr) {
					return TANVerfahren[i].Name;
				}
			}
			return "";
		}
		/// <summary>
		/// Reads provider blocks from the Parameter element. The block start and stride come from
		/// the Providermerkmale subelement of the syntax definition. The list is cleared first so a
		/// repeated Refresh does not duplicate entries. Any exception, such as a missing syntax
		/// entry or an index past the end, silently ends parsing and keeps the providers already
		/// added.
		/// </summary>
		void WerteAusHIPPDS(HbciSegment seg) {
			try {
				if (m_MobilfunkProvider != null) {
					m_MobilfunkProvider.Clear();
				}
				MibelixElement el = seg.GetElement(Elements.Parameter);
				Xml.HbciSyntaxElement SyntaxMeta = seg.GVSyntax.GetHbciSyntaxElement(seg.Version, Elements.Parameter.ToString());
				Xml.HbciSyntaxSubElement SyntaxFunkProvider = SyntaxMeta.HbciSyntaxSubElements.FirstOrDefault(se => se.ElementName == SubElements.Providermerkmale.ToString());
				int deltaMobilProvider = SyntaxFunkProvider.MinLength;
				// Blocks start at ElementNumber-1 and step by MinLength. With ElementNumber 3 and
				// MinLength 10, reads begin at indices 2, 12, 22 and continue while begin stays
				// below the subelement count. Because this is a do-while, one block is attempted
				// even when the first start is already past the end.
				int begin = SyntaxFunkProvider.ElementNumber - 1;
				int count = 0;
				do {
					int it = begin;
					MibelixMobilFunkprovider Prov = new MibelixMobilFunkprovider();
					Prov.SegmentVersion = seg.Version;
					Prov.Name = el.SubElemente[it + 1].Value;
					Prov.TechID = el.SubElemente[it + 2].Value;
					if (seg.Version > 3) {
						it--;
					}
					string AuflbetragsParameterQuelle = el.SubElemente[it + 3].Value;
					int minBetrag = el.SubElemente[it + 4].IntValue;
					string betreage = el.SubElemente[it + 6].Value;
					// Top-up amounts come as one ';'-separated value.
					Prov.AufladeBetraege = betreage.Split(';').ToList();
					int maxBetrag = el.SubElemente[it + 3].IntValue;
					if (seg.Version > 3) {
						it++;
					}
					if (seg.Version > 3) it++;
					if (seg.Version > 4) it++;
					if (seg.Version > 2) {
						int accStatusTriplets = el.SubElemente[it + 17].IntValue;
					}
					Console.WriteLine("stop");
					Prov.Position = count;
					count++;
					AddMobilFunk(Prov);
					begin += deltaMobilProvider;
				} while (begin < el.SubElemente.Count);
			}
			catch {

			}
		}

		/// <summary>
		/// Reads two-step TAN methods from the Parameter element, one block per
		/// ZweiSchrittVerfahren stride, in the same way as WerteAusHIPPDS. A non-numeric Prozess
		/// makes int.Parse throw, which ends parsing; methods already added are kept.
		/// </summary>
		void WerteAusHITANS(HbciSegment seg) {
			try {
				MibelixElement el = seg.GetElement(Elements.Parameter);
				Xml.HbciSyntaxElement SyntaxMeta = seg.GVSyntax.GetHbciSyntaxElement(seg.Version, Elements.Parameter.ToString());
				Xml.HbciSyntaxSubElement SyntaxZSV = SyntaxMeta.HbciSyntaxSubElements.FirstOrDefault(se => se.ElementName == SubElements.ZweiSchrittVerfahren.ToString());
				int deltaTANVerfahren = SyntaxZSV.MinLength;
				int begin = SyntaxZSV.ElementNumber - 1;
				do {
					int it = begin;
					MibelixTANVerfahren TANVrf = new MibelixTANVerfahren();
					TANVrf.SegmentVersion = seg.Version;
					TANVrf.Verfahren = el.SubElemente[it].Value;
					TANVrf.Prozess = int.Parse(el.SubElemente[it + 1].Value);
					TANVrf.TechID = el.SubElemente[it + 2].Value;
					// Offsets shift with the segment version. For version 6, it is begin-1 for the
					// fields at +3 to +10, then begin for +13 and +14. After two more increments
					// it is begin+2, so +16 to +18 are read at begin+18 to begin+20.
					if (seg.Version > 3) {
						it--;
					}
					TANVrf.ZKAVerfahren = el.SubElemente[it + 3].Value;
					TANVrf.TANMaxLen = el.SubElemente[it + 4].IntValue;
					// TANAlphaNum is set only for the value 2 and otherwise keeps its default.
					if (el.SubElemente[it + 5].IntValue == 2) TANVrf.TANAlphaNum = true;
					TANVrf.Name = el.SubElemente[it + 6].Value;
					TANVrf.RetMaxLen = el.SubElemente[it + 10].IntValue;
					TANVrf.Text = el.SubElemente[it + 9].Value;
					if(seg.Version > 3) {
                        it++;
                    }
					if (seg.Version > 1) {
						if (el.SubElemente[it + 13].Value == "J") TANVrf.ChClassErf = true;
						if (el.SubElemente[it + 14].Value == "J") TANVrf.ChBetragErf = true;

					}
					if (seg.Version > 3) it++;
					if (seg.Version > 4) it++;
					if (seg.Version > 2) {
						if (el.SubElemente[it + 16].Value == "2") TANVrf.BezTANMediumErf = true;
						TANVrf.AnzAktTANMedien = el.SubElemente[it + 17].IntValue;
					}
					if (seg.Version > 4) {
						// Only this last optional field is bounds-checked. A shorter block makes
						// the earlier reads throw instead.
						if (el.SubElemente.Count > it + 18) {
							if (el.SubElemente[it + 18].Value == "J") TANVrf.AuftragKontoErf = true;
						}
					}
					AddTANVerf(TANVrf);
					begin += deltaTANVerfahren;
				} while (begin < el.SubElemente.Count);

			}
			catch(Exception ex) {

			}
		}
		/// <summary>
		/// Deduplicates by Verfahren. A stored entry with a lower segment version is removed. A
		/// stored entry with an equal or higher version keeps the new one out.
		/// </summary>
		void AddTANVerf(MibelixTANVerfahren Verf) {
			bool add = true;
			for(int i=0;i<m_TANVerf.Count;i++) {
				if(m_TANVerf[i].Verfahren==Verf.Verfahren)
				if (m_TANVerf[i].SegmentVersion < Verf.SegmentVersion) {
					m_TANVerf.RemoveAt(i);
				}
				else {
					add=false;
				}
			}
			if(add) {
				m_TANVerf.Add(Verf);
			}
		}
		void AddMobilFunk(MibelixMobilFunkprovider MobilFunk) {
			m_MobilfunkProvider.Add(MobilFunk);
		}
	}
}
