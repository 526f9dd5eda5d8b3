using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mibelix.Banco.Db;
using Mibelix.Banco.Secure;

namespace MibelixConvert8
{
    /// <summary>
    /// Hilfsfunktionen des Umstiegs auf Version 8 (023 ConvertTo8, über abCrypt): Datenbank alter Versionen in das
    /// Format 8 übertragen, Saldo und Auftragsstatus in eine Datenbank schreiben.
    /// </summary>
    public class MibelixConvert
    {
        /// <summary>
        /// Op 17: Hex-Text in Text. Die übrigen Ops (36274, 94172, 718293, 18) sind die Verschlüsselung alter Versionen
        /// und ihrer Lizenzdatei; sie werden hier nicht nachgebaut und liefern "" (nichts entschlüsselt, keine Lizenz übernommen).
        /// </summary>
        public string ConvertEbics(int op, ref string sText, bool stdKey)
        {
            if (op != 17 || string.IsNullOrEmpty(sText)) return "";
            var b = new byte[sText.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(sText.Substring(2 * i, 2), 16);
            return Encoding.Default.GetString(b);
        }

        /// <summary>
        /// Legt NewDb aus der Vorlage HbLeer an (Optionen.Version 800) und überträgt jede Tabelle der alten Datenbank,
        /// soweit Tabelle und Spalten im neuen Format vorkommen; Optionen.Version bleibt die der Vorlage.
        /// Alte Datenbanken ".dat" werden über ADO gelesen, alle anderen als SQLite.
        /// </summary>
        public bool ConvertDb(ref string OldDb, ref string NewDb, ref string HbLeer, ref string LogFile, ref string PathFixData, ref string userName)
        {
            Connection dbAlt = null, dbNeu = null;
            string sAlt = OldDb;
            try
            {
                // ConvertTo8 übergibt dieselbe Datei als alt und neu: dann wird die alte erst beiseitegelegt
                if (string.Equals(Path.GetFullPath(OldDb), Path.GetFullPath(NewDb), StringComparison.OrdinalIgnoreCase))
                {
                    sAlt = OldDb + ".old";
                    File.Copy(OldDb, sAlt, true);
                }
                dbAlt = sAlt.EndsWith(".dat", StringComparison.OrdinalIgnoreCase) ? clsSecure.OpenADOConnection(sAlt) : clsSecure.OpenConnection(sAlt);
                if (dbAlt.State() != 1) return Log(LogFile, "Alte Datenbank kann nicht geöffnet werden: " + sAlt + " " + dbAlt.LastError);
                File.Copy(HbLeer, NewDb, true);
                dbNeu = clsSecure.OpenConnection(NewDb);
                if (dbNeu.State() != 1) return Log(LogFile, "Neue Datenbank kann nicht angelegt werden: " + NewDb + " " + dbNeu.LastError);

                var rsT = new RecordSet("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", dbNeu);
                var tabellen = new List<string>();
                for (; !rsT.EOF; rsT.MoveNext()) tabellen.Add(rsT.GetValue("name"));
                rsT.Close();
                dbNeu.BeginTrans();
                foreach (string sTab in tabellen)
                {
                    var rsAlt = new RecordSet("SELECT * FROM [" + sTab + "]", dbAlt);
                    if (rsAlt.State() != 1) { Log(LogFile, "Tabelle " + sTab + " fehlt in der alten Datenbank"); continue; }
                    var rsNeu = new RecordSet("SELECT * FROM [" + sTab + "]", dbNeu);
                    List<string> neu = dbNeu.Columns(sTab);
                    var spalten = rsAlt.DataSource().Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName)
                        .Where(c => neu.Contains(c, StringComparer.OrdinalIgnoreCase) && !(sTab == "Optionen" && c == "Version")).ToList();
                    int n = 0;
                    for (; !rsAlt.EOF; rsAlt.MoveNext(), n++)
                    {
                        // Optionen hat genau eine Zeile (aus der Vorlage): sie wird ergänzt
                        if (sTab != "Optionen" || rsNeu.EOF) rsNeu.AddNew();
                        foreach (string c in spalten) if (rsAlt.GetValue(c) != "") rsNeu.SetValue(c, rsAlt.GetValue(c));
                        rsNeu.Update();
                    }
                    Log(LogFile, sTab + ": " + n + " Zeilen");
                }
                dbNeu.CommitTrans();
                Log(LogFile, "Datenbank von " + userName + " konvertiert: " + NewDb);
                return true;
            }
            catch (Exception ex)
            {
                return Log(LogFile, "ConvertDb: " + ex.Message);
            }
            finally
            {
                if (dbAlt != null) dbAlt.Close();
                if (dbNeu != null) dbNeu.Close();
            }
        }

        public bool SaveSaldo(int KontoID, ref string DbPath, ref string Saldo, ref string SaldoDatum)
        {
            Connection db = clsSecure.OpenConnection(DbPath);
            var rs = new RecordSet("SELECT * FROM Konten WHERE ID = @p0", db, KontoID);
            bool bRet = !rs.EOF;
            if (bRet)
            {
                rs.SetValue("Saldo", Saldo);
                rs.SetValue("SaldoDatum", SaldoDatum);
                rs.Update();
            }
            db.Close();
            return bRet;
        }

        public bool SetAuftragStatus(int ID, ref string DbPath, int status, ref string ErrText)
        {
            Connection db = clsSecure.OpenConnection(DbPath);
            var rs = new RecordSet("SELECT * FROM Aufträge WHERE ID = @p0", db, ID);
            bool bRet = !rs.EOF;
            if (bRet)
            {
                rs.SetLong("Status", status);
                rs.SetValue("ErrText", ErrText);
                rs.Update();
            }
            db.Close();
            return bRet;
        }

        private static bool Log(string LogFile, string sText)
        {
            if (!string.IsNullOrEmpty(LogFile)) File.AppendAllText(LogFile, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss ") + sText + Environment.NewLine);
            return false;
        }
    }
}
