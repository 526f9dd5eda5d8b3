namespace Mibelix.Banco.Sammellauf
{
    /// <summary>Type of a recurring payment (Zahlungen.Typ).</summary>
    public static class AuftragTyp
    {
        public enum AuftragsTyp { Ueberweisung = 1, Lastschrift = 2 }
    }

    /// <summary>
    /// Parts of the mandate stored with a recipient (Empfänger.Mandatsref): mandate reference, date of
    /// signature and sequence (OOFF, FRST, RCUR, FNAL), joined with tabs. A missing part gives "".
    /// </summary>
    public static class MandatsRef
    {
        public static string Mandat(string s) { return Teil(s, 0); }
        public static string Datum(string s) { return Teil(s, 1); }
        public static string Sequenz(string s) { return Teil(s, 2); }

        static string Teil(string s, int i)
        {
            string[] sa = (s ?? "").Split('\t');
            return sa.Length > i ? sa[i] : "";
        }
    }
}
