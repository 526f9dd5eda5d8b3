using System;
using System.Windows;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Exe.Layout;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.WpfControls;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Klasse für die Anzeige von Fenstern
    /// </summary>
    internal static class clsForms
    {
        /// <summary>
        /// Zeigt das Windows zur Anzeige der Empfängerliste
        /// </summary>
        public static void ShowEmpfWindow()
        {
            frmEmpfListe W = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, false, 0);
            clsCounter.AddFuncCount("EMP");
            W.ShowDialog();
        }
        /// <summary>
        /// Zeigt das Windows zur Anzeige des selektierten Empfängers
        /// </summary>
        /// <param name="EmpfID">ID des anzuzeigenden Empfängers</param>
        public static void ShowEmpfWindow(int EmpfID)
        {
            frmEmpfListe W = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, true, EmpfID);
            clsCounter.AddFuncCount("EMP");
            W.ShowDialog();
        }
        /// <summary>
        /// Öffnet das Fenster, um Empfänger/Zahlung zu suchen
        /// </summary>
        /// <param name="bSuche"></param>
        /// <param name="EmpfID"></param>
        /// <param name="ZahlID"></param>
        public static void ShowEmpfWindow(bool bSuche, ref int EmpfID, ref int ZahlID)
        {
            frmEmpfListe W = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, bSuche, EmpfID);
            clsCounter.AddFuncCount("EMP");
            W.ShowDialog();
            EmpfID = W.EmpfId;
            ZahlID = W.ZahlId;
        }
        /// <summary>
        /// Zeigt — falls das Recht vorhanden ist — das Fenster mit den Umsatzkategorien
        /// </summary>
        /// <param name="KatID">Optionale KategorieId, die angezeigt werden soll</param>
        /// <param name="SuchModus">Optional: Modus für "Kategorie der Umsätze suchen ohne Dialog- KatID muss mit "0" belegt sein</param>
        public static void ShowKatWindow(int KatID = 0, bool SuchModus = false)
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.eKategorien, true))
            {
                clsCounter.AddFuncCount("KAT");
                frmKategorien W = new frmKategorien();
                W.Owner = Global.MainWin;
                W.ShowDialog();
                // Only the transactions page is refreshed after category changes, because it is
                // the page here known to show categories.
                if (Global.CurrentPage is pageUmsaetze)
                {
                    Global.CurrentPage.Aktualisiere();
                }
            }
        }
        /// <summary>
        /// Zeigt — falls das Recht vorhanden ist — das Fenster mit den Farben
        /// </summary>
        public static void ShowFarbenWindow()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.eFarben, true))
            {
                clsCounter.AddFuncCount("FAR");
                frmFarben W = new frmFarben();
                W.Owner = Global.MainWin;
                W.ShowDialog();
            }
        }
        /// <summary>
        /// Zeigt — falls das Recht vorhanden ist — das Fenster mit den Kostenstellen
        /// </summary>
        public static void ShowKostenWindow()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.eKostenstellen, true))
            {
                clsCounter.AddFuncCount("KOS");
                frmKostenstellen W = new frmKostenstellen();
                W.Owner = Global.MainWin;
                W.ShowDialog();
            }
        }
        /// <summary>
        /// Zeigt — falls das Recht vorhanden ist — den Layout Wizard
        /// </summary>
        public static void ShowLayout()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.eBT_Layout, true))
            {
                clsCounter.AddFuncCount("LAY");
                LayoutWizard Wiz = new LayoutWizard();
                Wiz.Owner = Global.MainWin;
                Wiz.ShowDialog();
                // Menu and layout are rebuilt only when the wizard finished with a result. A
                // cancelled wizard leaves the current layout as it is.
                if (Wiz.Result)
                {
                    Global.MainWin.mainMenu.RefreshMenu();
                    Global.MainWin.RefreshLayout(true);
                }
            }
        }
        /// <summary>
        /// Zeigt — falls das Recht vorhanden ist — das Fenster mit den Umsatz-Regeln
        /// </summary>
        public static void ShowRegelWindow()
        {
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.eRegelListe, true))
            {
                clsCounter.AddFuncCount("REG");
                frmRegeln W = new frmRegeln();
                // The same rules window instance is shown again for as long as it sets ReShow.
                // ReShow is reset before each ShowDialog so that a normal close ends the loop.
                do
                {
                    W.ReShow = false;
                    W.ShowDialog();
                }
                while (W.ReShow);
            }
        }
        /// <summary>
        /// Zeigt das Fenster mit den aktuellen Informationen 
        /// </summary>
        public static void ShowInfoWindow()
        {
            frmInfo W = new frmInfo();
            W.Owner = Global.MainWin;
            W.ShowDialog();
        }

        /// <summary>
        /// This overload has no refresh delegate. It returns whether the caller has to reload
        /// everything.
        /// </summary>
        public static bool ShowUmsDetails(frmUmsDetails.DelegateMove move, int ID, int AktuellePos, int Anzahl)
        {
            var W = new frmUmsDetails(move, ID, AktuellePos, Anzahl, null);
            W.ShowDialog();
            return(W.RefreshAll);
        }

        /// <summary>
        /// Zeigt Details zu einem Umsatz an
        /// </summary>
        /// <param name="ID">Die UmsatzID bzw. ID des Umsatz-Aufkommens</param>
        public static void ShowUmsDetails(frmUmsDetails.DelegateMove move, int ID, int AktuellePos, int Anzahl, frmUmsDetails.DelegateRefresh refresh)
        {
            frmUmsDetails W = new frmUmsDetails(move, ID, AktuellePos, Anzahl, refresh);
            W.ShowDialog();
        }
        /// <summary>
        /// Zeigt Details zu einem offenen Umsatz an
        /// </summary>
        /// <param name="ID">Die OffenenUmsatzID bzw. ID des Umsatz-Aufkommens</param>
        public static void ShowUmsOffenDetails(int ID)
        {
            // An open transaction is shown on its own: no move delegate, position 0 out of a count
            // of 1.
            frmUmsDetails W = new frmUmsDetails(null, ID, 0, 1, null);
            W.Offene = true;
            W.ShowDialog();
        }
        /// <summary>
        /// Zeigt das Fenster zur Anzeige des Sendeberichts
        /// </summary>
        public static void ShowSendebericht()
        {
            frmSendeBericht W = new frmSendeBericht();
            W.ShowDialog();
        }
        /// <summary>
        /// Zeigt das Fenster zur Anzeige der Sendeprotokolle
        /// </summary>
        public static void ShowSendeprotokolle(Window owner)
        {
            // When an update exists, the user is first advised to install it. If the update is
            // started successfully, the protocols are not shown.
            if (clsUpdate.UpdateExists)
            {
                if (Option.MibelixOption.MsgBox("Sie nutzen nicht die aktuellste Version." + "\nEs ist ein Update auf Version " + clsUpdate.Version + " verfügbar." +
                    "\nBitte führen Sie bei Problemen zuerst ein Update durch und versuchen Sie es dann erneut.", "Update vorhanden",
                    MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    if (clsUpdate.ShowUpdate())
                    {
                        return;
                    }
                }
            }
            frmSendeprotokolle W = new frmSendeprotokolle();
            W.Owner = owner;
            W.ShowDialog();
        }
        /// <summary>
        /// Returns the BankID of the access after the edit dialog. The dialog's access object is
        /// read even if the user cancelled.
        /// </summary>
        public static int InstitutWaehlen(clsZugangsDaten zugang)
        {
            var Forms = new frmKontoMedien(zugang);
            Forms.Edit = true;
            Forms.ShowDialog();
            return(Forms.Zugang.BankID);
        }
        /// <summary>
        /// Zeigt das Fenster für die Kontenabfrage an
        /// </summary>
        /// <param name="KontoID">Die ID des anzuzeigenden Kontos</param>
        public static void ShowKontoAbfrage(int KontoID)
        {
            // The account becomes the active account first, because the dialog's data is read from
            // User.AktivKonto.
            User.SetzeAktivesKonto(KontoID);
            KontoDaten K = User.AktivKonto;
            if (K != null)
            {
                // OnlineModus 99 marks an EBICS account.
                bool bEbics = (K.OnlineModus == 99);
                // FinTS applies to giro and credit-type accounts and to eVis.
                bool bFints = ((K.KontoTyp == mibelixKontoTyp.eGiro) || (K.KontoTyp == mibelixKontoTyp.eCredit) || (K.KontoTyp == mibelixKontoTyp.eGiroCredit) || (K.KontoTyp == mibelixKontoTyp.eVis));

                frmKontoEdit RK = new frmKontoEdit(K.KontoTyp, KontoID, K.BankID, true, bEbics, bFints);
                RK.ShowDialog();
            }
        }
    }
}
