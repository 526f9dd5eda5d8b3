/*
 * Holds one SEPA order as plain settable values plus three line lists. The name and purpose
 * properties add a line on every set and join all lines on every get, so writing them appends
 * rather than replaces.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Ein SEPA-Auftrag (Überweisung oder Lastschrift) für MibelixSepa. Auftraggeber, Empfänger und
    /// Verwendungszweck sind mehrzeilig: jede Zuweisung fügt eine Zeile an, getXxx(i) liest Zeile i,
    /// die Eigenschaft alle Zeilen mit Leerzeichen verbunden.
    /// </summary>
    public class MibelixAuftrag
    {
        /// <summary>
        /// Each set of the matching property adds one entry here, so lines build up in assignment
        /// order and are never replaced or cleared.
        /// </summary>
        private List<string> mAuftragGeber = new List<string>();
        private List<string> mEmpfaenger = new List<string>();
        private List<string> mVWZ = new List<string>();

        public MibelixKonto Konto { get; set; } = new MibelixKonto();
        public MibelixKonto GegenKonto { get; set; } = new MibelixKonto();
        public MibelixSaldo Betrag { get; set; } = new MibelixSaldo();
        public string Kennung { get; set; } = "";
        public string AusfDatum { get; set; } = "";
        public string MsgId { get; set; } = "";
        public string PmtInfId { get; set; } = "";
        public int DateiNr { get; set; }
        /// <summary>
        /// Unlike the other strings it has no initial value and stays null until it is set.
        /// </summary>
        public string SequenceTyp { get; set; }
        public string AuftragTyp { get; set; } = "";
        public string Mandatsref { get; set; } = "";
        public string DtOfSgntr { get; set; } = "";
        public string GläubigerID { get; set; } = "";
        public string PurposeCode { get; set; } = "";
        public string EndToEndID { get; set; } = "";
        public string RefNr { get; set; } = "";
        public string TextSchl { get; set; } = "";

        /// <summary>
        /// Assigning "A" and then "B" leaves two lines: the getter returns "A B" and
        /// getAuftragGeber(1) returns "B".
        /// </summary>
        public string AuftragGeber { get { return string.Join(" ", mAuftragGeber); } set { mAuftragGeber.Add(value); } }
        public string Empfaenger { get { return string.Join(" ", mEmpfaenger); } set { mEmpfaenger.Add(value); } }
        public string Verwendungszweck { get { return string.Join(" ", mVWZ); } set { mVWZ.Add(value); } }

        public string getAuftragGeber(int i) { return Zeile(mAuftragGeber, i); }
        public string getEmpfaenger(int i) { return Zeile(mEmpfaenger, i); }
        public string getVerwendungszweck(int i) { return Zeile(mVWZ, i); }
        public int getVWZCount() { return mVWZ.Count; }

        /// <summary>
        /// Indexes count from 0; an index at or past the number of lines returns an empty string
        /// instead of throwing.
        /// </summary>
        private static string Zeile(List<string> z, int i)
        {
            return i < z.Count ? z[i] : "";
        }
    }
}
