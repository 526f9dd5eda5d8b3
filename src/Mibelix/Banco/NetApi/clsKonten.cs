/*
 * Loads the accounts the logged-in user may see and exposes them to COM callers by index, by
 * account ID or by field name. Read checks the Konten license and the login, opens the database,
 * fills the list through Fill and closes the database again. Fill reads the Konten table in Nr
 * order and registers each account with the rights module. It keeps only accounts the user may
 * read and completes their bank details from the account row or from BankDaten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.NetApi
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("FD58DB68-A181-4597-AD01-1B5072962BD0")]
    public class clsKonten : IKontenHelper
    {
        /// <summary>
        /// Counts only the accounts kept by the last Fill.
        /// </summary>
        public int Count { get { return mKonten.Count; } }

        /// <summary>
        /// Returns null for an index outside 0 to Count - 1.
        /// </summary>
        public MibelixKontoDaten Item(int Index)
        {
            if (Index >= 0 && Index < mKonten.Count)
            {
                return mKonten[Index];
            }
            return null;
        }

        /// <summary>
        /// Returns the first loaded account with that ID, or null if there is none.
        /// </summary>
        public MibelixKontoDaten ItemByKontoID( int KontoID )
        {
            var erg = mKonten.Where(konto => konto.KontoID == KontoID).FirstOrDefault();
            return erg;
        }

        /// <summary>
        /// Returns false and leaves the list unchanged when the license, the login or opening the
        /// database fails. Otherwise it returns true even if Fill hit an error, which Fill only
        /// shows in a message box.
        /// </summary>
        public bool Read()
        {
            if (Global.IsAllowed(enFunctions.Konten))
            {
                if (Global.User.IsLoggedIn)
                {
                    if (Global.OpenDB())
                    {
                        Fill(Global.Db, mibelixKontoTyp.None);
                        for (int i = 0; i < Count; i++)
                        {
                            // Only the Saldo text is emptied, so callers still see the account but
                            // not its balance.
                            if (!MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALSaldo, mKonten[i].KontoID))
                                mKonten[i].Saldo = "";
                        }
                        Global.CloseDB();
                        return true;
                    }
                }
            }
            return false;
        }



        /// <summary>
        /// Filled by Fill, which clears it first; the index order follows Nr in the Konten table.
        /// </summary>
        private List<MibelixKontoDaten> mKonten = new List<MibelixKontoDaten>();

        public clsKonten()
        {

        }

        /// <summary>
        /// onlyType None loads every account type and any other value filters on KontoTyp; Read
        /// always passes None.
        /// </summary>
        private void Fill( Connection conn, mibelixKontoTyp onlyType )
        {
            try
            {
                int Count = 0;
                int Nr = 0;
                RecordSet rs = null;
                bool isModified = false;

                // True only when the user may read every account, and only then are Nr values
                // renumbered.
                bool AdminMode = MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.BALKontoLesen);

                mKonten.Clear();

                if (onlyType == mibelixKontoTyp.None)
                {
                    rs = new RecordSet("SELECT * FROM Konten ORDER BY Nr", conn);
                }
                else
                {
                    rs = new RecordSet("SELECT * FROM Konten WHERE KontoTyp = " + ((int)onlyType).ToString() + " ORDER BY Nr", conn);
                }

                RecordSet rsBank = new RecordSet("SELECT * FROM BankDaten", conn);

                while (!rs.EOF)
                {
                    Nr = rs.GetLong( "Nr" );

                    // Rows with Nr zero or less are skipped entirely, registration with the rights
                    // module included.
                    if (Nr > 0)
                    {
                        MibelixKontoDaten KontoDat = new MibelixKontoDaten();
                        // Counts every row with Nr above zero, readable or not, and is compared
                        // with Nr for renumbering.
                        Count++;

                        // aktuelle Tabellenfelder (ab MT94x - V3)
                        KontoDat.KontoID = rs.GetLong("ID");
                        KontoDat.Gruppe = rs.GetLong("Gruppe");
                        KontoDat.KontoNummer = rs.GetValue("KontoNummer");
                        KontoDat.BLZ_Konto = rs.GetValue("BLZ_Konto");
                        KontoDat.UnterKonto = rs.GetValue("UnterKonto");
                        // Registers the account with the rights module before HasRight is asked
                        // about it below.
                        MibelixOption.Rechte.SetKontoID(KontoDat.KontoID, KontoDat.BLZ_Konto, KontoDat.KontoNummer, KontoDat.UnterKonto, false);

                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.BALKontoLesen, KontoDat.KontoID))
                        {
                            KontoDat.IBAN = rs.GetValue("IBAN");
                            KontoDat.BIC = rs.GetValue("BIC");
                            KontoDat.KundenID = rs.GetValue("KundenID");
                            KontoDat.OnlineModus = rs.GetLong("OnlineKonto");
                            KontoDat.BankID = rs.GetLong("BankID");

                            KontoDat.KontoName = rs.GetValue("KontoName");
                            // An account without a name shows its account number instead.
                            if (string.IsNullOrEmpty(KontoDat.KontoName))
                                KontoDat.KontoName = KontoDat.KontoNummer;

                            KontoDat.KontoWährung = rs.GetValue("KontoWährung");
                            KontoDat.Saldo = rs.GetValue("Saldo");
                            KontoDat.SaldoStand = rs.GetValue("SaldoDatum");
                            KontoDat.SaldoZeit = rs.GetValue("SaldoZeit");
                            KontoDat.SaldoAbruf = rs.GetValue("SaldoAbruf");
                            KontoDat.UmsStand = rs.GetValue("UmsStand");
                            KontoDat.KontoMin = rs.GetValue("KontoMin");
                            KontoDat.KontoMax = rs.GetValue("KontoMax");
                            KontoDat.AnlageGrenze = rs.GetValue("AnlageGrenze");

                            KontoDat.KontoFlags = rs.GetLong("Flags");
                            KontoDat.Inhaber = rs.GetValue("Name");
                            KontoDat.Icon = rs.GetValue("Icon");
                            KontoDat.KontoTyp = (mibelixKontoTyp)rs.GetLong("KontoTyp");
                            KontoDat.Strasse = rs.GetValue("Strasse");
                            KontoDat.Ort = rs.GetValue("Ort");
                            KontoDat.Medien = rs.GetValue("Medien");
                            KontoDat.UmsZeitraum = rs.GetLong("UmsZeitraum");
                            KontoDat.GVs = rs.GetValue("GVs");
                            KontoDat.EbicsOrders = rs.GetValue("EbicsOrders");
                            KontoDat.NurErlaubteGVs = rs.GetBool("NurErlaubteGVs");

                            // PayPal accounts use the customer ID as bank name. OnlineModus 99
                            // takes bank code and bank name from the account row. All others look
                            // up BankDaten by BankID, and without a match the bank fields stay
                            // unset.
                            if (KontoDat.KontoTyp == mibelixKontoTyp.PayPal)
                            {
                                KontoDat.BankName = KontoDat.KundenID;
                            }
                            else if (KontoDat.OnlineModus == 99)
                            {
                                KontoDat.BLZ_Bank = KontoDat.BLZ_Konto;
                                KontoDat.BankName = rs.GetValue("KontoInfos");
                                KontoDat.Benutzer = KontoDat.KundenID;
                            }
                            else
                            {
                                rsBank.Find("ID", KontoDat.BankID.ToString());
                                if (rsBank.RecordCount > 0)
                                {
                                    KontoDat.BankName = rsBank.GetValue("BankName");
                                    KontoDat.BLZ_Bank = rsBank.GetValue("Bankleitzahl");
                                    KontoDat.Benutzer = rsBank.GetValue("Benutzerkennung");
                                    KontoDat.BankFlags = rsBank.GetLong("Flags");
                                    KontoDat.HBCIVersion = rsBank.GetLong("HBCIVersion");
                                    KontoDat.SecModus = (HbSecModus)rsBank.GetLong("SicherheitsModus");

                                    // With NurErlaubteGVs the account's own GVs win and the bank's
                                    // list only fills an empty value; otherwise the bank's list
                                    // always replaces it.
                                    if (KontoDat.NurErlaubteGVs)
                                    {
                                        if (KontoDat.GVs == "")
                                        {
                                            KontoDat.GVs = rsBank.GetValue("GVs");
                                        }
                                    }
                                    else
                                        KontoDat.GVs = rsBank.GetValue("GVs");
                                }
                            }

                            // Example: Nr values 1, 3 and 7 become 1, 2 and 3; the single Update
                            // after the loop writes the changes.
                            if (AdminMode)
                            {
                                if (!(Nr == Count))
                                {
                                    rs.SetLong("Nr", Count);
                                    isModified = true;
                                }
                            }


                            mKonten.Add(KontoDat);
                        }
                    }

                    rs.MoveNext();

                }
                if (isModified)
                {
                    rs.Update();
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown; mKonten keeps the accounts added before the failure.
                MessageBox.Show(ex.Message, "FillKonten");
            }
        }

        /// <summary>
        /// Nr must be a valid index, because Item returns null otherwise and the property access
        /// then throws. Unknown field names give an empty string.
        /// </summary>
        public string GetValue(int Nr, string value)
        {
            switch (value)
            {
                case "BankName":
                    return Item(Nr).BankName;
                case "Benutzer":
                    return Item(Nr).Benutzer;
                case "BLZ_Bank":
                    return Item(Nr).BLZ_Bank;
                case "BLZ_Konto":
                    return Item(Nr).BLZ_Konto;
                case "Inhaber":
                    return Item(Nr).Inhaber;
                case "KontoName":
                    return Item(Nr).KontoName;
                case "KontoNummer":
                    return Item(Nr).KontoNummer;
                case "KontoWährung":
                    return Item(Nr).KontoWährung;
                case "KundenID":
                    return Item(Nr).KundenID;
                case "Saldo":
                    return Item(Nr).Saldo;
                case "SaldoAbruf":
                    return Item(Nr).SaldoAbruf;
                case "SaldoStand":
                    return Item(Nr).SaldoStand;
                case "UmsStand":
                    return Item(Nr).UmsStand;
                case "UnterKonto":
                    return Item(Nr).UnterKonto;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Same index rule as GetValue; unknown field names give 0.
        /// </summary>
        public int GetInt(int Nr, string value)
        {
            switch (value)
            {
                case "BankID":
                    return (int)Item(Nr).BankID;
                case "KontoID":
                    return (int)Item(Nr).KontoID;
                case "KontoTyp":
                    return (int)Item(Nr).KontoTyp;
                case "SecModus":
                    return (int)Item(Nr).SecModus;
                default:
                    return 0;
            }
        }
    }
}
