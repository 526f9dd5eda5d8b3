using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Wendet die Umsatzregeln (Tabelle Regeln) an. Eine Regel besteht aus Bedingungen, getrennt
    /// durch '~', jede als Ort, Bedingung, '*', Text: Ort E = Name, V = Verwendungszweck,
    /// T = Buchungstext, K = Konto/IBAN, C = BLZ/BIC, A = irgendwo, B = Betrag; Bedingung '=' enthält,
    /// 'N' enthält nicht; beim Betrag 'G' genau, '&lt;' kleiner, '&gt;' größer. Alle Bedingungen müssen
    /// zutreffen. Typ 0 setzt die Kategorie KatID, Typ 2 nimmt die Verwendungszweck-Zeile KatID als Namen,
    /// Typ 3 setzt die Farbmarkierung KatID (Flags), Typ 4 teilt einen neuen Umsatz nach einer
    /// Splitbuchungsvorlage. Eine Regel mit KontoID gilt nur für Umsätze dieses Kontos; die erste
    /// zutreffende Regel je Typ gewinnt. Gegenbuchungen (Typ 1) legt dieser Lauf nicht an.
    /// </summary>
    public class MibelixRegeln
    {
        private List<MibelixRegel> mRegeln = new List<MibelixRegel>();
        private Connection mDB;
        private bool mLog;

        /// <summary>
        /// Was angewendet wurde, je Umsatz eine Zeile.
        /// </summary>
        public string Log { get; private set; } = "";

        /// <summary>
        /// Liest die Regeln aus rs (in dessen Reihenfolge); bLog schreibt jede Anwendung auch ins Parser-Protokoll.
        /// </summary>
        public MibelixRegeln(RecordSet rs, bool bLog)
        {
            mLog = bLog;
            mDB = rs.Conn;
            rs.MoveFirst();
            while (!rs.EOF)
            {
                mRegeln.Add(new MibelixRegel
                {
                    ID = rs.GetLong("ID"),
                    Nr = rs.GetLong("Nr"),
                    KontoID = rs.GetLong("KontoID"),
                    KatID = rs.GetLong("KatID"),
                    Typ = rs.GetLong("Typ"),
                    Regel = rs.GetValue("Regel"),
                    Daten = rs.GetValue("Daten")
                });
                rs.MoveNext();
            }
        }

        /// <summary>
        /// Wendet alle Regeln auf einen neuen Umsatz des Kontos KontoID an.
        /// </summary>
        public bool RegelnAnwenden(int KontoID, MibelixUmsatz ums, Connection db)
        {
            return Anwenden(mRegeln, KontoID, ums, db);
        }

        /// <summary>
        /// Wendet die Regeln mit den IDs RegIDs auf die gespeicherten Umsätze an, mit bAlleUmsaetze
        /// auf alle, sonst nur auf die des Kontos KontoID (0 = alle Konten). Gibt die Zahl der geänderten Umsätze zurück.
        /// </summary>
        public int UmsRegelnAnwenden(int[] RegIDs, int KontoID, bool bAlleUmsaetze)
        {
            List<MibelixRegel> regeln = mRegeln.Where(r => RegIDs.Contains((int)r.ID)).ToList();
            int count = 0;
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze", mDB))
            {
                for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
                {
                    if (!bAlleUmsaetze && KontoID > 0 && rs.GetLong("KontoID") != KontoID) continue;
                    MibelixUmsatz ums = new MibelixUmsatz();
                    ums.Name = new MibelixHbciText(rs.GetValue("Name"));
                    ums.VWZ = new MibelixHbciText(rs.GetValue("VWZ"));
                    ums.Buchungstext = rs.GetValue("Buchungstext");
                    ums.GegenKonto.Nummer = rs.GetValue("KontoNummer");
                    ums.GegenKonto.BLZ = rs.GetValue("BLZ_Konto");
                    ums.Betrag.Wert = rs.GetValue("Betrag");
                    ums.Kategorie = rs.GetLong("Kategorie");
                    ums.Flags = rs.GetLong("Flags");
                    if (Anwenden(regeln, rs.GetLong("KontoID"), ums))
                    {
                        rs.SetLong("Kategorie", ums.Kategorie);
                        rs.SetLong("Flags", ums.Flags);
                        rs.SetValue("Name", ums.Name.GetAll('\t'));
                        rs.SetValue("Regeln", rs.GetValue("Regeln") + ums.Regeln);
                        rs.Update();
                        count++;
                    }
                }
            }
            return count;
        }

        private bool Anwenden(List<MibelixRegel> regeln, int KontoID, MibelixUmsatz ums, Connection db = null)
        {
            List<long> erledigt = new List<long>();
            foreach (MibelixRegel r in regeln)
            {
                if (r.KontoID != 0 && r.KontoID != KontoID) continue;
                if (erledigt.Contains(r.Typ) || !Trifft(r.Regel, ums)) continue;
                switch ((MibelixRegelTyp)r.Typ)
                {
                    case MibelixRegelTyp.entKat:
                        ums.Kategorie = r.KatID;
                        break;
                    case MibelixRegelTyp.entEmpf:
                        string s = ums.VWZ.GetAll('\t').Split('\t').ElementAtOrDefault(r.KatID - 1);
                        if (string.IsNullOrEmpty(s)) continue;
                        ums.Name = new MibelixHbciText(s);
                        break;
                    case MibelixRegelTyp.entFarb:
                        ums.Flags = r.KatID;
                        break;
                    case MibelixRegelTyp.entSplt:
                        if (db == null || ums.Count() > 0 || !SplitVorlage(r.Daten, ums, db)) continue;
                        break;
                    default:
                        continue;
                }
                erledigt.Add(r.Typ);
                ums.Regeln += "Reg:" + r.ID.ToString() + ":Kat:" + r.KatID.ToString() + "+";
                ums.RegelAngewendet = true;
                string sLog = ums.Buchungsdatum + " " + ums.Betrag.Wert + " " + ums.Name.GetAll(' ') + ": Regel " + r.ID.ToString() + " (Typ " + r.Typ.ToString() + ", " + r.KatID.ToString() + ")";
                Log += sLog + Environment.NewLine;
                if (mLog) Logger.WriteLog(sLog);
            }
            return erledigt.Count > 0;
        }

        /// <summary>
        /// Übernimmt die Splitbuchungen der Vorlage (Daten = KontoID Tab BuchungsID, UmsZusatz Typ 1) in
        /// den Umsatz, im Verhältnis zum Betrag der Vorlage; die letzte nimmt den Rundungsrest auf.
        /// </summary>
        private static bool SplitVorlage(string sDaten, MibelixUmsatz ums, Connection db)
        {
            string[] d = (sDaten ?? "").Split('\t');
            if (d.Length < 2) return false;
            List<MibelixUmsatzSplit> vorlage = new List<MibelixUmsatzSplit>();
            using (RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz WHERE Typ = " + ((int)mibelixUmsatz.eTyp.Splittbuchung).ToString() + " ORDER BY ID", db))
            {
                for (rs.MoveFirst(); !rs.EOF; rs.MoveNext())
                {
                    if (rs.GetLong("KontoID") != MibelixProcs.StringToInt(d[0]) || rs.GetValue("BuchungsID") != d[1]) continue;
                    MibelixUmsatzSplit split = new MibelixUmsatzSplit();
                    split.Betrag.Wert = rs.GetValue("Betrag");
                    split.Name = new MibelixHbciText(rs.GetValue("Name"));
                    split.VWZ = new MibelixHbciText(rs.GetValue("VWZ"));
                    split.KatID = rs.GetLong("Kategorie");
                    vorlage.Add(split);
                }
            }
            double dVorlage = vorlage.Sum(v => MibelixProcs.BetragWert(v.Betrag.Wert));
            if (dVorlage == 0) return false;
            double dBetrag = MibelixProcs.BetragWert(ums.Betrag.Wert), dRest = dBetrag;
            for (int i = 0; i < vorlage.Count; i++)
            {
                double dTeil = i == vorlage.Count - 1 ? dRest : Math.Round(dBetrag * MibelixProcs.BetragWert(vorlage[i].Betrag.Wert) / dVorlage, 2);
                dRest -= dTeil;
                vorlage[i].Betrag.Wert = MibelixProcs.Betrag2String(Math.Round(dTeil, 2));
                ums.Add(vorlage[i]);
            }
            return true;
        }

        /// <summary>
        /// True, wenn alle Bedingungen der Regel auf den Umsatz zutreffen.
        /// </summary>
        private static bool Trifft(string sRegel, MibelixUmsatz ums)
        {
            if (string.IsNullOrEmpty(sRegel)) return false;
            string sName = ums.Name.GetAll(' ') + "\t" + ums.Name.GetAll("");
            string sVWZ = ums.VWZ.GetAll(' ') + "\t" + ums.VWZ.GetAll("");
            string sKonto = ums.GegenKonto.IBAN + "\t" + ums.GegenKonto.Nummer;
            string sBLZ = ums.GegenKonto.BIC + "\t" + ums.GegenKonto.BLZ;
            foreach (string sPhrase in sRegel.Split('~'))
            {
                int iPos = sPhrase.IndexOf('*');
                if (iPos < 1) return false;
                string sOrt = sPhrase.Substring(0, 1), sBed = sPhrase.Substring(iPos - 1, 1);
                string sText = sPhrase.Substring(iPos + 1).Trim().ToUpper();
                bool bTrifft;
                if (sOrt == "B" && sBed != "=")
                {
                    double d = MibelixProcs.BetragWert(ums.Betrag.Wert), w = MibelixProcs.BetragWert(sText);
                    bTrifft = sBed == "G" ? Math.Abs(d - w) < 0.005 : sBed == "<" ? d < w : d > w;
                }
                else
                {
                    switch (sOrt)
                    {
                        case "E": bTrifft = sName.ToUpper().Contains(sText); break;
                        case "V": bTrifft = sVWZ.ToUpper().Contains(sText); break;
                        case "T": bTrifft = (ums.Buchungstext ?? "").ToUpper().Contains(sText); break;
                        case "K": bTrifft = sKonto.ToUpper().Contains(sText); break;
                        case "C": bTrifft = sBLZ.ToUpper().Split('\t').Contains(sText); break;
                        case "B": bTrifft = (ums.Betrag.Wert ?? "").Contains(sText); break;
                        default:
                            bTrifft = string.Join("\t", sName, sVWZ, ums.Buchungstext, sKonto, sBLZ, ums.Betrag.Wert).ToUpper().Contains(sText);
                            break;
                    }
                    if (sBed == "N") bTrifft = !bTrifft;
                }
                if (!bTrifft) return false;
            }
            return true;
        }
    }
}
