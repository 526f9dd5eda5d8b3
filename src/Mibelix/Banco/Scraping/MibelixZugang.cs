/*
 * Holds one set of login credentials and bank identifiers, plus a list of accounts to fetch. Each
 * account has its date range in two text forms, its ids, its transactions and its balance. Callers
 * add accounts with AddAccount, then step through them with CurrentAccount, NextAccount and
 * AccountEOF as a simple cursor.
 */
using System.Collections.Generic;

namespace Mibelix.Banco.Scraping
{
    public class MibelixZugang
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccountNr { get; set; }   //KontoNr
        public string SubAccountNr { get; set; }
        public string Branch { get; set; }
        public string BLZ { get; set; }
        public string BankName { get; set; }

        public List<accountData> AccountList = new List<accountData>();
        public class accountData
        {
            public string AccountNr;
            public string VonDatumHbci;
            public string BisDatumHbci;
            public string VonDatumString;
            public string BisDatumString;
            public int KontoID;
            public int AuftrID;
            public List<MibelixUmsatz> Umsaetze = new List<MibelixUmsatz>();
            public MibelixSaldo Saldo = new MibelixSaldo();
        }

        /// <summary>
        /// Cursor into AccountList; AddAccount resets it to 0.
        /// </summary>
        private int mCurrentAccNr = 0;
        /// <summary>
        /// Indexes the list directly, so reading this on an empty list or past the end throws;
        /// check AccountEOF first.
        /// </summary>
        public accountData CurrentAccount { get { return AccountList[mCurrentAccNr]; } }

        public void NextAccount()
        {
            // Stops at Count, so the cursor never goes beyond one past the last account and
            // AccountEOF stays true.
            if (mCurrentAccNr < AccountList.Count)
                mCurrentAccNr++;
        }

        public bool AccountEOF { get { return (mCurrentAccNr >= AccountList.Count); } }

        public void AddAccount(string accountNr, int KontoID, int AuftrID, string von, string bis)
        {
            // Adding an account after iteration has started moves the cursor back to the first
            // account.
            mCurrentAccNr = 0;
            accountData ad = new accountData();
            ad.AccountNr = accountNr;
            try
            {
                ad.VonDatumString = Global.ConvertHbciFormatToDate(von);
                ad.BisDatumString = Global.ConvertHbciFormatToDate(bis);
                // With only a start date given, the display end date defaults to today
                // (dd.MM.yyyy), while BisDatumHbci keeps the empty value passed in.
                if (string.IsNullOrEmpty(bis) && (!string.IsNullOrEmpty(von)))
                {
                    ad.BisDatumString = System.DateTime.Now.ToString("dd.MM.yyyy");
                }
            }
            catch
            {
            }

            ad.VonDatumHbci = von;
            ad.BisDatumHbci = bis;
            ad.KontoID = KontoID;
            ad.AuftrID = AuftrID;
            AccountList.Add(ad);
        }
    }
}
