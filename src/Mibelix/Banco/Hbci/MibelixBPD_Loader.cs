/*
 * Defines load and save per BLZ and HBCI version. The file implementation reads and writes
 * BLZ_version.bpd in a directory kept in a static field. It parses into Global.bpd with TAN and
 * PPD parsing on, and saves Global.bpd's ToString output.
 */
using System.IO;

namespace Mibelix.Banco.Hbci {
	public abstract class MibelixBPDLoaderBase {
		public abstract void Load(string BLZ, int HbciVersion);
		public abstract void Save(string BLZ, int HbciVersion);
	}
	public class MibelixBPDLoaderFile:MibelixBPDLoaderBase {
		/// <summary>
		/// Static, so SetBpdPath on any instance changes the path for all instances.
		/// </summary>
		public static string m_Bpd_Path = "";
		public void SetBpdPath(string path) {
			m_Bpd_Path = path;
		}
		public string GetBpdPath() {
			return m_Bpd_Path;
		}
		public override void Load(string BLZ, int HbciVersion) {
			try {
				if (string.IsNullOrEmpty(m_Bpd_Path)) {
					// Load falls back to Global.mAppPath when no path is set. Save has no such
					// fallback and combines whatever is stored.
					m_Bpd_Path = Global.mAppPath;
				}
				string exePath = m_Bpd_Path;
				string hbciLog = Path.Combine(exePath, BLZ + "_" + HbciVersion + ".bpd");
				if (File.Exists(hbciLog)) {
					Log.Add("BPD File exists. Lese BPD: "+hbciLog);
					string bpd = File.ReadAllText(hbciLog);
					Global.bpd.Parse(bpd, true, true);
				}
				else {
					Log.Add("Die Bankparameterdaten wurden nicht gefunden.");
				}
			}
			catch(System.Exception ex) {
				Log.Error("LoadBPD: "+ex.StackTrace);
				Log.Error("LoadBPD: "+ex.ToString());
			}
		}
		public override void Save(string BLZ, int HbciVersion) {
			try {
				string exePath = m_Bpd_Path;

				string hbciLog = Path.Combine(exePath, BLZ + "_" + HbciVersion + ".bpd");
				File.WriteAllText(hbciLog, Global.bpd.ToString());
			}
			catch(System.Exception ex) {
				Log.Error(ex.ToString());
			}

		}
	}
}
