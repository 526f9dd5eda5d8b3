/*
 * Wraps calls on the GardaRia communication object. When the setup wizard or the not-available
 * dialog reports a change, access rights, menu counts, the current page and the menu are refreshed
 * in that order. CommGetWPK and CommGetNewWPK set WriteDB and a retrieval mode, send, and return
 * true only when Result is Ok. SaveMail stores the logged-in user's e-mail address in a Daten row
 * of type PruefEMail.
 */
using System;

using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Comm;

namespace Mibelix.Banco.Exe
{
    static class clsComm
    {
        public static void StartWizard()
        {
            // Nothing is refreshed when the wizard returns false.
            if (Global.Comm.ShowWizard(false))
            {
                MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.CommZugang);
                clsAnzeige.AktualisiereAnzeige();
                Global.CurrentPage.Aktualisiere();
                Global.MainWin.mainMenu.RefreshMenu();
            }
        }
        public static void ShowNotAvail(MibelixOption.mibelixFunctions function)
        {
            if (Global.Comm.ShowNotAvail(function))
            {
                MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.CommZugang);
                clsAnzeige.AktualisiereAnzeige();
                Global.CurrentPage.Aktualisiere();
                Global.MainWin.mainMenu.RefreshMenu();
            }
        }
        /// <summary>
        /// The security is queued, sent and checked on the given Comm instance.
        /// </summary>
        public static bool CommGetWPK(GardaRia Comm, string wkn = "", string isin = "", string Name = "")
        {
            // The security is added to Aktien and WriteDB is set before Send; any result other
            // than gardaRiaResult.Ok gives false.
            Comm.Aktien.Add(wkn, isin, Name);
            Comm.Aktien.WriteDB = true;
            Comm.Modus = gardaRiaModus.AlleInfo_1;
            Comm.Send();
            if (Comm.Result == gardaRiaResult.Ok)
            {
                return true;
            }
            else
                return false;
        }
        public static bool CommGetNewWPK()
        {
            // Unlike CommGetWPK, it adds no security and works on the shared Global.Comm instead
            // of a passed instance.
            Global.Comm.Aktien.WriteDB = true;
            Global.Comm.Modus = gardaRiaModus.AlleInfo_2;
            Global.Comm.Send();
            if (Global.Comm.Result == gardaRiaResult.Ok)
            {
                return true;
            }
            else
                return false;
        }
        public static bool CommGetTGA(GardaRia Comm)
        {
            Comm.Modus = gardaRiaModus.AlleInfo_3;
            return false;
        }
        public static bool CommGetFGA(GardaRia Comm)
        {
            Comm.Modus = gardaRiaModus.AlleInfo_4;
            return false;
        }
        public static void SaveMail()
        {
            //nur wenn Login erfolgreich war
            if (Global.Comm.User.State >= clsConstComm.clsState.LOGIN)
            {
                // An empty address is not stored.
                if (Global.Comm.User.EMail != "")
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)(clsTexte.eTypText.PruefEMail)).ToString(), User.Db);
                    rs.MoveFirst();
                    // If no PruefEMail row exists, a new one gets the ID after the highest one in
                    // Daten.
                    if (rs.EOF)
                    {
                        rs.AddNew();
                        rs.SetLong("Typ", (int)(clsTexte.eTypText.PruefEMail));
                        rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                    }
                    rs.SetValue("Daten", Global.Comm.User.EMail);
                    Random rand = new Random();
                    // BankID is overwritten on every save with a random value from 1 to 65534,
                    // because the upper bound of Next is exclusive.
                    int iBankID = rand.Next(1, 65535);
                    rs.SetLong("BankID", iBankID);
                    rs.Update();
                    rs.Close();
                    rs = null;
                }
            }
        }
    }
}
