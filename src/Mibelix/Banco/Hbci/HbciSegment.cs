using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci {
	/// <summary>Data elements of a segment by name; the syntax (Xml.HbciSyntax) gives each its position.</summary>
	public enum Elements { Segmentkopf, BPDVersion, Kreditinstitutskennung, Kreditinstitutbezeichnung, AnzahlGVs, UnterstuetzteSprachen,
		UnterstuetzteHBCIVersionen, MaxAnzahlAuftraege, MinAnzahlSignaturen, Sicherheitsklasse, Parameter, CamtFormat,
		GVs, HIBPA_, HIBPA_2_1, HIPINS, PinTanKenn, DepotAuftragsparameter, SicherheitsverfahrenListe }

	/// <summary>
	/// One segment (e.g. of the BPD): "Kennung:Position:Version[:Bezug]+Element+Element…'" with the escape '?' and
	/// binary parts "@length@…". Elemente[0] is the segment head.
	/// </summary>
	public class HbciSegment {
		public string Kennung { get; set; } = "";
		public int Position { get; set; }
		public int Version { get; set; }
		public List<MibelixElement> Elemente { get; } = new List<MibelixElement>();
		public Xml.HbciSyntax GVSyntax => Xml.HbciSyntax.Fuer(Kennung);

		public HbciSegment(string segment, bool bParse) {
			// One trailing terminator is dropped unless it is escaped. "A'" becomes "A", while
			// "A?'" stays as it is because that quote is data.
			if (segment.EndsWith("'") && !segment.EndsWith("?'")) segment = segment.Substring(0, segment.Length - 1);
			int start = 0;
			// The loop runs up to i == Length so the last element is added without a trailing '+'.
			// An empty input still yields one empty element, so Elemente[0] always exists.
			for (int i = 0; i <= segment.Length; i++) {
				// Elements are cut at each unescaped '+'. A '?' makes the loop skip the next
				// character, so an escaped '+' does not split.
				if (i == segment.Length || segment[i] == '+') { Elemente.Add(new MibelixElement(segment.Substring(start, i - start))); start = i + 1; }
				else if (segment[i] == '?') i++;
				else if (segment[i] == '@') {
					// A binary part "@len@data" is skipped whole, so a '+' inside it does not
					// split. For "@3@a+b" at i=0: e=2, len=3, i=5. An overlong length is clamped
					// to the last index, and a non-numeric length leaves i where it is.
					int e = segment.IndexOf('@', i + 1);
					if (e > i && int.TryParse(segment.Substring(i + 1, e - i - 1), out int len)) i = Math.Min(segment.Length - 1, e + len);
				}
			}
			MibelixElement kopf = Elemente[0];
			Kennung = kopf.SubElemente.Count > 0 ? kopf.SubElemente[0].Value : "";
			Position = kopf.SubElemente.Count > 1 ? kopf.SubElemente[1].IntValue : 0;
			Version = kopf.SubElemente.Count > 2 ? kopf.SubElemente[2].IntValue : 0;
		}

		/// <summary>
		/// Positions are 1-based. A position outside the element list returns a new empty element
		/// instead of throwing, so absent data reads as an empty string.
		/// </summary>
		public MibelixElement GetElement(Elements element) {
			int pos = GVSyntax.ElementPosition(element);
			return pos >= 1 && pos <= Elemente.Count ? Elemente[pos - 1] : new MibelixElement("");
		}
		public string GetValue(Elements element) => GetElement(element).Value ?? "";
		/// <summary>
		/// The sub-element is found by its Position property, not by list index, so a missing
		/// sub-element gives an empty string.
		/// </summary>
		public string GetValue(Elements element, SubElements sub) {
			MibelixElement el = GetElement(element);
			int pos = GVSyntax.SubElementPosition(Version, sub);
			MibelixSubElement s = el.SubElemente.FirstOrDefault(x => x.Position == pos);
			return s == null ? "" : System.Text.RegularExpressions.Regex.Replace(s.Value ?? "", @"\?(.)", "$1");	// '?' escapes the next character (e.g. "GDAY?:GTMO")
		}
		/// <summary>
		/// This adds back the terminator that the constructor strips, so a parsed segment
		/// regenerates with one trailing quote.
		/// </summary>
		public string Generate() => string.Join("+", Elemente.Select(e => e.Generate())) + "'";
	}

	public class MibelixSubElement : ElementBase {
		public MibelixSubElement() { }
		public MibelixSubElement(string value) { Value = value; }
	}

	/// <summary>A binary part "@length@data" starting at Start of a text or byte sequence.</summary>
	public class BinaryElement {
		public int Length { get; }
		public string BinString { get; }
		public byte[] BinByte { get; }
		public BinaryElement(string msg, int Start) {
			int e = msg.IndexOf('@', Start + 1);
			int len = int.Parse(msg.Substring(Start + 1, e - Start - 1));
			BinString = msg.Substring(e + 1, len);
			// Code page 28591 maps each character 0-255 to one byte, so BinByte has as many bytes
			// as BinString has characters.
			BinByte = Encoding.GetEncoding(28591).GetBytes(BinString);
			Length = e - Start + len;
		}
		/// <summary>
		/// The bytes are decoded with the same code page, so byte offsets and character offsets
		/// agree.
		/// </summary>
		public BinaryElement(byte[] msg, int Start) : this(Encoding.GetEncoding(28591).GetString(msg), Start) { }
	}

	/// <summary>A two-step TAN method of the bank (from HITANS).</summary>
	public class MibelixTANVerfahren {
		public int SegmentVersion { get; set; }
		public string Verfahren { get; set; } = "";
		public int Prozess { get; set; }
		public string TechID { get; set; } = "";
		public string ZKAVerfahren { get; set; } = "";
		public int TANMaxLen { get; set; }
		public bool TANAlphaNum { get; set; }
		public string Name { get; set; } = "";
		public int RetMaxLen { get; set; }
		public string Text { get; set; } = "";
		public bool ChClassErf { get; set; }
		public bool ChBetragErf { get; set; }
		public bool BezTANMediumErf { get; set; }
		public int AnzAktTANMedien { get; set; }
		public bool AuftragKontoErf { get; set; }
	}

	/// <summary>The security methods the bank offers (HISHV: "J/N+RDH:1:2:10+DDV:1…").</summary>
	public class MibelixSicherheitsverfahren {
		public string VerfahrenString { get; private set; } = "";
		public void ParseVerfahren(HbciSegment seg) {
			// Skip(2) drops the segment head and the first data element. The remaining method
			// groups are joined with ','.
			VerfahrenString = string.Join(",", seg.Elemente.Skip(2).Select(e => e.Generate()));
		}
		/// <summary>RDH profiles 1/2/3/5/7/9/10, RAH 7/9/10 and DDV against the listed methods and profiles.</summary>
		public bool IsSupported(HbSecModus modus) {
			string art = "RDH", nr;
			switch (modus) {
				case HbSecModus.Rdh1: nr = "1"; break;
				case HbSecModus.Rdh2: nr = "2"; break;
				case HbSecModus.Rdh3: nr = "3"; break;
				case HbSecModus.Rdh5: nr = "5"; break;
				case HbSecModus.Rdh7: nr = "7"; break;
				case HbSecModus.Rdh9: nr = "9"; break;
				case HbSecModus.Rdh10: nr = "10"; break;
				case HbSecModus.Rah7: art = "RAH"; nr = "7"; break;
				case HbSecModus.Rah9: art = "RAH"; nr = "9"; break;
				case HbSecModus.Rah10: art = "RAH"; nr = "10"; break;
				case HbSecModus.Ddv: art = "DDV"; nr = ""; break;
				default: return false;
			}
			// Each entry is split at ':' into the method name and its profile numbers, and DDV
			// matches on the name alone. An empty list splits into one empty entry and gives
			// false.
			foreach (string v in VerfahrenString.Split(',')) {
				string[] t = v.Split(':');
				if (t[0] == art && (nr == "" || t.Skip(1).Contains(nr))) return true;
			}
			return false;
		}
	}

	/// <summary>The security method chosen for the current dialog.</summary>
	public class MibelixVerfahren { }
}

namespace Mibelix.Banco.Hbci.Xml {
	/// <summary>Syntax of the segments the program reads: position of each data element and of the sub-elements in it.</summary>
	public class HbciSyntax {
		readonly string kennung;
		HbciSyntax(string k) { kennung = k; }
		/// <summary>
		/// A new instance is made on every call. A null identifier becomes "", which falls through
		/// to the generic positions.
		/// </summary>
		public static HbciSyntax Fuer(string kennung) => new HbciSyntax(kennung ?? "");

		public int ElementPosition(Elements el) {
			if (kennung == "HIBPA") {
				switch (el) {
					case Elements.BPDVersion: return 2;
					case Elements.Kreditinstitutskennung: return 3;
					case Elements.Kreditinstitutbezeichnung: return 4;
					case Elements.AnzahlGVs: return 5;
					case Elements.UnterstuetzteSprachen: return 6;
					case Elements.UnterstuetzteHBCIVersionen:
					// Both names map to position 7 in HIBPA.
					case Elements.HIBPA_2_1: return 7;
				}
			}
			switch (el) {
				case Elements.Segmentkopf: return 1;
				case Elements.MaxAnzahlAuftraege: return 2;
				case Elements.MinAnzahlSignaturen: return 3;
				case Elements.Sicherheitsklasse: return 4;
				case Elements.SicherheitsverfahrenListe: return 3;
				default: return 5;	// Parameter of a parameter segment (…S), also HIPINS, PinTanKenn, GVs, CamtFormat
			}
		}

		/// <summary>1-based sub-element position inside the parameter element.</summary>
		public int SubElementPosition(int version, SubElements sub) {
			switch (sub) {
				case SubElements.HIPINSv1RBKBez: return 4;
				case SubElements.HIPINSv1KBN: return 5;
				case SubElements.MinimaleVorlaufzeitOhneListeRCUR: return 1;
				case SubElements.MaximaleVorlaufzeitOhneListeRCUR: return 2;
				case SubElements.MinimaleVorlaufzeitOhneListeFRST: return 3;
				case SubElements.Einschritt: return 1;
				case SubElements.Hashalgorithmus: return 3;
				case SubElements.MaximaleVorlaufzeit: return 2;
				case SubElements.DatumSignierteAuftragsdatenZulaessig: return kennung == "HICCSS" ? 3 : 1;
				// HIWPOS: validities (':'), special conditions (':'), exchanges (';'); Limittypen is the first
				case SubElements.Sonderbedingungen: return 2;
				case SubElements.Handelsplätze: return 3;
				default: return 1;
			}
		}

		public HbciSyntaxElement GetHbciSyntaxElement(int version, string elementName) {
			var el = new HbciSyntaxElement { ElementName = elementName };
			// HITANS: three leading fields, then one block per TAN method; HIPPDS: one block per provider
			int[] tanBlock = { 0, 11, 15, 18, 22, 22, 21, 23 };
			// The version is clamped to 1..7 before indexing. Version 6 gives 21, version 9 is
			// read as 7 and gives 23, and version 0 is read as 1 and gives 11.
			if (kennung == "HITANS") el.HbciSyntaxSubElements.Add(new HbciSyntaxSubElement { ElementName = "ZweiSchrittVerfahren", ElementNumber = 4, MinLength = tanBlock[Math.Min(Math.Max(version, 1), 7)] });
			// Provider blocks take 22 sub-elements from version 4 on and 20 before that.
			if (kennung == "HIPPDS") el.HbciSyntaxSubElements.Add(new HbciSyntaxSubElement { ElementName = "Providermerkmale", ElementNumber = 1, MinLength = version > 3 ? 22 : 20 });
			return el;
		}
	}

	public class HbciSyntaxElement {
		public string ElementName { get; set; } = "";
		public List<HbciSyntaxSubElement> HbciSyntaxSubElements { get; } = new List<HbciSyntaxSubElement>();
	}

	public class HbciSyntaxSubElement {
		public string ElementName { get; set; } = "";
		public int ElementNumber { get; set; }
		public int MinLength { get; set; }
	}
}
