namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// PIN zwischenspeichern
    /// </summary>
    static class SavePin
    {
        /// <summary>
        /// eingegebene Bankparameter speichern
        /// </summary>
        private static clsBanken mBanken = new clsBanken();
        /// <summary>
        /// PIN für Bank merken
        /// </summary>
        public static void Save(int BankID, string pin)
        {
                bool bExist = false;
                foreach (clsBankDaten Bank in mBanken)
                {
                    if (Bank.BankID == BankID)
                    {
                        bExist = true;
                        break;          // PIN war bereits eingegeben
                    }
                }
                if (!bExist)
                {   // Bank hinzufügen
                    clsBankDaten b = new clsBankDaten();
                    b.BankID = BankID;
                    b.PIN = pin;
                    mBanken.Add(b);
                }
        }
        /// <summary>
        /// zwischengespeicherte PIN für Bankkonto holen
        /// </summary>
        public static string GetPin(int BankID)
        {
                foreach (clsBankDaten Bank in mBanken)
                {
                    if (Bank.BankID == BankID)
                    {
                        return Bank.PIN;
                    }
                }
            return "";
        }
    }
}
