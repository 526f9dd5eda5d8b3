/*
 * Splits an HBCI data element into subelements at ':' and numbers them from 1, for both string and
 * byte input; Generate joins them back. A '?' skips the next character, so an escaped ':' does not
 * split. A '@' starts a binary run, whose length BinaryElement reports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mibelix.Banco.Hbci {
	public class MibelixElement:ElementBase {
		readonly List<MibelixSubElement> m_SubElemente = new List<MibelixSubElement>();
		public MibelixElement() {
		}

		public MibelixElement(byte[] element)
		{
			ValueBytes = element;
			Parse(element);
		}

		public MibelixElement(string element)
		{
			Value = element;
			Parse(element);
		}
		
		public List<MibelixSubElement> SubElemente {
			get {
				return m_SubElemente;
			}
		}

		public Elements ElementTyp { get; set; }

		/// <summary>
		/// Sorts by Position and writes one ':' for each step up to the next position, so gaps
		/// become empty fields. Positions 1 and 3 with "a" and "c" give "a::c".
		/// </summary>
		public string Generate() {
			string bg;
			if (m_SubElemente.Count == 0) {
				bg = Value;
			}
			else {
				List<MibelixSubElement> sortSubs = m_SubElemente.OrderBy(e => e.Position).ToList();
				StringBuilder sb = new StringBuilder();
				int pos = 1;
				foreach (MibelixSubElement sub in sortSubs) {
					if (pos < sub.Position) {
						do {
							sb.Append(":");
							pos++;
						} while (pos < sub.Position);
					}
					sb.Append(sub.Value);
				}
				bg = sb.ToString();
			}
			return bg;
		}

		/// <summary>
		/// For example, "a:b?:c" yields "a" at 1 and "b?:c" at 2, with the escape kept in the
		/// value. The remainder is added only when non-empty, so "a:" yields just "a".
		/// </summary>
		public void Parse(string element) {
			int start=0;
			int pos=1;
			for(int i=0;i<element.Length;i++) {
				if(element[i]==':') {
					MibelixSubElement subEl=new MibelixSubElement(element.Substring(start, i-start));
					subEl.Position=pos;
					m_SubElemente.Add(subEl);
					pos++;
					start=i+1;
				}
				else if(element[i]=='@') {	// HBCI started eine bin‰res Element mit @bytecount@
					try {
						// If BinaryElement throws, the '@' is left as ordinary text in the current
						// field.
						BinaryElement binEl=new BinaryElement(element, i);
						m_SubElemente.Add(new MibelixSubElement { Position=pos, Value=binEl.BinString });
						i += binEl.Length + 1;
						start = i;
						pos++;
					}
					catch {

					}
				}
				else if(element[i]=='?') {
					i++;
				}
			}
			if(start<element.Length) {
				m_SubElemente.Add(new MibelixSubElement { Position=pos, Value=element.Substring(start, element.Length - start) });

			}
		}

		/// <summary>
		/// Mirrors the string version byte for byte, storing ValueBytes instead of Value.
		/// </summary>
		public void Parse(byte[] element) {
			int start = 0;
			int pos = 1;
			for (int i = 0; i < element.Length; i++) {
				if (element[i] == ':') {
					List<byte> sb = new List<byte>();
					for (int n = 0; n < i - start; n++) {
						sb.Add(element[n + start]);
					}
					m_SubElemente.Add(new MibelixSubElement { Position=pos, ValueBytes=sb.ToArray() });
					pos++;
					start = i + 1;
				}
				else if (element[i] == '@') {	// HBCI started eine bin‰res Element mit @bytecount@
					try {
						BinaryElement binEl = new BinaryElement(element, i);
						m_SubElemente.Add(new MibelixSubElement { Position=pos, ValueBytes=binEl.BinByte });
						i += binEl.Length + 1;
						start = i;
						pos++;
					}
					catch {

					}
				}
				else if (element[i] == '?') {
					i++;
				}
			}
			if (start < element.Length) {
				byte[] bg = new byte[element.Length - start];
				for (int i = 0; i < element.Length - start; i++) {
					bg[i]=element[i+start];
                }
				m_SubElemente.Add(new MibelixSubElement { Position=pos, ValueBytes=bg });

			}
		}
	}
}
