using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using static Mibelix.Banco.Grids.Global;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Ein Vorschlag der Autovervollständigung (MibelixText, Kategorie-Suche der Tabellen): aus
    /// der Bankleitzahlen-Datenbank (banken8), den Empfängern (mit einer ihrer Zahlungen), den
    /// Kategorien oder den Konten. MainText ist der angezeigte Text und beginnt mit dem Gesuchten.
    /// </summary>
    public class Entry
    {
        public string MainText = "";
        public string Name = "";
        public string BLZ = "";
        public string BIC = "";
        public string IBAN = "";
        public string Ort = "";
        public string BankName = "";
        public string Betrag = "";
        public string Vwz = "";
        public string Notiz = "";
        public string Ref = "";
        public string TextSchl = "";
        public string MandRef = "";
        public string Skonto = "";
        public int ID;
        public int ZahlId;
        public int KatId;

        public Entry()
        {
        }

        /// <summary>Vorschlag aus dem aktuellen Satz von rs (banken8, Empfänger oder Kategorien).</summary>
        public Entry(eAutoCompleteModus modus, RecordSet rs, MibelixKategorien kats)
        {
            switch (modus)
            {
                case eAutoCompleteModus.BLZ:
                case eAutoCompleteModus.BIC:
                    BLZ = rs.GetValue("BLZ");
                    BIC = rs.GetValue("BIC");
                    Name = rs.GetValue("Bezeichnung");
                    Ort = rs.GetValue("Ort");
                    MainText = (modus == eAutoCompleteModus.BLZ ? BLZ : BIC) + "  " + Name + " " + Ort;
                    break;
                case eAutoCompleteModus.Kat:
                    KatId = rs.GetLong("ID");
                    Name = rs.GetValue("Kategorie");
                    MainText = Name;
                    break;
                default:
                    Empfaenger(rs);
                    MainText = Name;
                    break;
            }
        }

        /// <summary>Vorschlag eines Kontos (Umbuchung auf ein Offline-Konto).</summary>
        public Entry(eAutoCompleteModus modus, RecordSet rs, MibelixKonten konten)
        {
            ID = rs.GetLong("ID");
            Name = rs.GetValue("KontoName");
            IBAN = rs.GetValue("IBAN");
            BIC = rs.GetValue("BIC");
            MainText = Name;
        }

        /// <summary>Vorschlag einer früheren Zahlung (rs2, Tabelle Zahlungen) an den Empfänger rs.</summary>
        public Entry(eAutoCompleteModus modus, RecordSet rs, RecordSet rs2)
        {
            Empfaenger(rs);
            ZahlId = rs2.GetLong("ID");
            Betrag = rs2.GetValue("Betrag");
            Vwz = rs2.GetValue("Vwz");
            TextSchl = rs2.GetValue("TextSchl");
            Notiz = rs2.GetValue("Notiz");
            KatId = rs2.GetLong("Kategorie");
            MainText = Name + "  " + Betrag + "  " + Vwz;
        }

        private void Empfaenger(RecordSet rs)
        {
            ID = rs.GetLong("ID");
            Name = rs.GetValue("Name");
            IBAN = rs.GetValue("KontoNummer");
            BIC = rs.GetValue("Bankleitzahl");
            BankName = rs.GetValue("BankName");
            Ort = rs.GetValue("BankOrt");
            Betrag = rs.GetValue("Betrag");
            Vwz = rs.GetValue("Vwz");
            TextSchl = rs.GetValue("TextSchl");
            MandRef = rs.GetValue("MandatsRef");
            Notiz = rs.GetValue("Notiz");
            KatId = rs.GetLong("Kategorie");
        }

        public override string ToString()
        {
            return MainText;
        }
    }
}
