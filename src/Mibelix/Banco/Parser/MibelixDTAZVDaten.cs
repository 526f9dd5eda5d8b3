/*
 * Carries the values of one foreign payment that MibelixDTAZV writes and reads. Every member
 * starts non-null, so the writer can reach nested fields without checks.
 */
using System;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Daten eines Auslandsauftrags (DTAZV / pain.001.001.09 über HKAUP).
    /// Entgelt: "00" geteilt (SHAR), "01" Auftraggeber trägt alle (DEBT), "02" Empfänger (CRED); Zahlungsart unter 20 = Überweisung.
    /// </summary>
    public class MibelixDTAZVDaten
    {
        public MibelixKonto Konto { get; set; } = new MibelixKonto();
        public MibelixKonto GegenKonto { get; set; } = new MibelixKonto();
        public MibelixSaldo Betrag { get; set; } = new MibelixSaldo();
        public MibelixHbciText VWZ { get; set; } = new MibelixHbciText();
        public MibelixAdresse Auftraggeber { get; set; } = new MibelixAdresse();
        public MibelixAdresse Empfaenger { get; set; } = new MibelixAdresse();
        public MibelixAdresse GegenBank { get; set; } = new MibelixAdresse();
        /// <summary>
        /// Defaults to today, which Lies keeps when the file has no execution date.
        /// </summary>
        public DateTime AusfDatum { get; set; } = DateTime.Today;
        /// <summary>
        /// Written as two zero-padded digits by MibelixDTAZV, so "1" becomes "01".
        /// </summary>
        public string Entgelt { get; set; } = "";
        public string Zahlungsart { get; set; } = "";
        public MibelixZahlungsart ZahlungsartCls { get; set; } = new MibelixZahlungsart();
        public string EndToEndID { get; set; } = "";
    }

    /// <summary>
    /// Name, street, town and country. In the Q record the country gets 35 characters, in the T
    /// record only 3.
    /// </summary>
    public class MibelixAdresse
    {
        public string Name { get; set; } = "";
        public string Strasse { get; set; } = "";
        public string Ort { get; set; } = "";
        public string Land { get; set; } = "";
    }
}
