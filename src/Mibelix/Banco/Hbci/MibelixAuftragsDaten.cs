/*
 * Holds the input for one HBCI order. Date range, purpose text, end-to-end ID, Kennung, account
 * holder and mobile number are settable strings. The amounts and accounts are get-only objects
 * created once per instance, so callers fill them in place rather than replacing them.
 */
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Hbci
{
    public class MibelixAuftragsDaten
    {
        //Dialogartspezifische Felder und Getter
        private MibelixHbciText m_Kontoinhaber = new MibelixHbciText();
        private MibelixHbciText m_EmpfaengerKontoInhaber = new MibelixHbciText();

        public string DatumVon { get; set; }
        public string DatumBis { get; set; }
        public string VWZ { get; set; }
        public string EndToEndId { get; set; }
        public string Kennung { get; set; }
        public string Kontoinhaber { get; set; }

        private MibelixBetrag m_LimitBetrag = new MibelixBetrag();
        /// <summary>
        /// Exposes m_LimitBetrag, a different object from UeberweisungsBetrag.
        /// </summary>
        public MibelixBetrag Betrag => m_LimitBetrag;

        public string Mobilfunknummer { get; set; }

        private MibelixKonto m_Konto = new MibelixKonto();
        public MibelixKonto Konto => m_Konto;

        public MibelixHbciText EmpfaengerKontoInhaber=> m_EmpfaengerKontoInhaber;

        private MibelixBetrag m_UeberweisungsBetrag = new MibelixBetrag();
        public MibelixBetrag UeberweisungsBetrag => m_UeberweisungsBetrag;

        private MibelixKonto m_EmpfaengerKonto = new MibelixKonto();
        public MibelixKonto EmpfaengerKonto => m_EmpfaengerKonto;
    }
}
