/*
 * Holds one mobile provider entry filled by the BPD's HIPPDS parsing, with its zero-based
 * position.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Hbci {
	public class MibelixMobilFunkprovider {
		public string Name { get; set; }
		public string TechID { get; set; }
		public List<string> AufladeBetraege { get; set; }
		public int SegmentVersion { get; set; }
		public int Position { get; set; }
	}
}
