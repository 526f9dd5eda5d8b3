namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Flags of a bank access (BankDaten.Flags) as the account editor (036 frmKontoEdit) sets them:
    /// 4 user ID serves as customer ID, 8 no automatic account setup, 16 no camt (HKCAZ) fetch,
    /// 32 optical chipTAN through the USB reader.
    /// </summary>
    public enum eBankflags { UserAsKundenID = 4, NoKontoUpdate = 8, SepaOnly = 16, OpticChipTanUSB = 32 }

    static class Globals
    {
        /// <summary>The bank flags as plain numbers for the int flag fields of the send groups.</summary>
        public static class mibelixBankFlags
        {
            public const int UserAsKundenID = (int)eBankflags.UserAsKundenID;
        }
    }

    /// <summary>Aufträge.Typ of an order still to be sent online.</summary>
    enum SendTyp { HbType = 0 }
}
