namespace Mibelix.Banco.Params
{
    /// <summary>Parameter eines Bankzugangs.</summary>
    public static class ParamBanken
    {
        /// <summary>Bits in BankDaten.Flags (wie Send.eBankflags).</summary>
        public enum ParamFlags
        {
            /// <summary>Umsätze als MT940 (HKKAZ) statt camt (HKCAZ) abrufen.</summary>
            CAZ_statt_KAZ = 16
        }
    }
}
