/*
 * Holds the application-wide state shared by the pages and dialogs: the main window, the current
 * page and evaluation page, the communication object, the images and the data folders taken from
 * the settings. Init passes the main window as owner to the library globals, loads the folder
 * settings, and refreshes the bank-code database and several configuration files in the user
 * folders from the fixed-data folder. Programmende runs the exit sequence in a fixed order: it
 * asks about open orders, warns about an inserted chip card, starts the automatic exports and lets
 * the current page veto. It then saves the layout, logs out and drops the references. The
 * remaining methods open programs, documents and web pages through the shell.
 */
using Mibelix.Banco.Chipcard;
using Mibelix.Banco.Comm;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Export;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Send;
using Mibelix.Banco.WpfControls;
using Mibelix.Banco.Wizard;
using System;
using System.IO;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Enthält die globalen Variablen
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Referenz auf das Hauptwindow der Anwendung
        /// </summary>
        private static object mMainWin;
        /// <summary>
        /// Backed by an object field and cast on read, so it returns null until it is assigned.
        /// Init hands this value as owner to the other libraries, so it must be set before Init
        /// runs.
        /// </summary>
        public static MainWindow MainWin { get { return (MainWindow)mMainWin; } set { mMainWin = value; } }
        /// <summary>
        /// Vollständiger Verzeichnisname der festen Programmdaten (Handbuch, BLZ-Datenbank)
        /// </summary>
        public static string PathFixData;
        /// <summary>
        /// Vollständiger Verzeichnisname der  LST, Alle Bilder, usw.
        /// </summary>
        public static string PathAppData;
        /// <summary>
        /// Vollständiger Verzeichnisname der .ai8 - Datenbanken (alle_Benutzer)
        /// </summary>
        public static string PathAllUser;
        /// <summary>
        /// Vollständiger Verzeichnisname der BanCo Dateien (Update-Verzeichnis bzw. BanCo-Startverzeichnis)
        /// </summary>
        public static string PathBanCo;
        /// <summary>
        /// Vollständiger Verzeichnisname der Skin-Datei
        /// </summary>
        public static string PathSkin;
        /// <summary>
        /// Datenbak für BLZ
        /// </summary>
        public static Db.Connection Db_BLZ;
        /// <summary>
        /// Name des Programms wie er angezeigt wird
        /// </summary>
        public static string ProgrammName;
        /// <summary>
        /// Definiert, ob die Programm-Erstellung abgebrochen werden soll
        /// </summary>
        public static bool CancelUnload = false;
        /// <summary>
        /// Referenz auf das aktuell angezeigte Fenster
        /// </summary>
        private static object mCurrentPage, mPageAusw;
        /// <summary>
        /// Programmende reads it to store the start page and to let the page veto closing. The
        /// dialog helpers test its type to refresh a transaction page after changes.
        /// </summary>
        public static MibelixPageBase CurrentPage { get { return (MibelixPageBase)mCurrentPage; } set { mCurrentPage = value; } }
        /// <summary>
        /// Referenz auf die Hauptauswertungsseite des aktuell angezeigten Fensters
        /// </summary>
        public static pageAuswertung pageAusw { get { return (pageAuswertung)mPageAusw; } set { mPageAusw = value; } }
        /// <summary>
        /// Referenz auf die Communikationsbibliothek
        /// </summary>
        public static GardaRia Comm;
        /// <summary>
        /// Referenz auf Bilder aus PNG-Dateien
        /// </summary>
        public static MibelixImages Images = new MibelixImages();

        /// <summary>
        /// Globale Initialiseirung
        /// </summary>
        /// <returns></returns>
        public static bool Init()
        {
            Log.Add("Global.Init");
            // The images come from the same skin-folder setting that is stored in PathSkin further
            // down.
            Images.Fill(MibelixOption.GetSetting(MibelixOption.mibelixSettings.ePathMibelixADD));
            DockControls.Global.Images = Images;
            DockControls.Global.Owner = MainWin;
            Grids.Global.Owner = MainWin;
            Wizard.Global.Owner = MainWin;
            MibelixOption.Owner = MainWin;
            Banco.Global.Owner = MainWin;     // 034 Login
            // Comm is used here without a null check, so it must be assigned before Init is
            // called.
            Comm.Owner = MainWin;
            WpfControls.Global.Owner = MainWin;
            ProgrammName = MibelixOption.GetSetting(MibelixOption.mibelixSettings.eProgrammName);
            // These folder values are joined directly with file names such as blz.ai8, so each
            // setting is expected to end with a directory separator.
            PathBanCo = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ePathBanCo);
            PathFixData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.eMIBELIXData);
            PathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.eUserApp);
            PathAllUser = MibelixOption.GetSetting(MibelixOption.mibelixSettings.eAllUsers);
            PathSkin = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ePathMibelixADD);

            Log.Add("BLZ Datenbank prüfen");
            // The fixed-data copy of the bank-code database acts as the master. Whenever it
            // exists, the copy in the all-users folder is replaced on every start.
            if (File.Exists(PathFixData + "blz.ai8"))
            {
                if (File.Exists(PathAllUser + "blz.ai8"))
                {
                    try
                    {
                        Log.Add("BLZ Datenbank löschen");
                        // The old copy is deleted first because File.Copy below does not
                        // overwrite. If the delete fails, the copy then also fails on the existing
                        // target. Both errors only go to the log, and Init continues.
                        File.Delete(PathAllUser + "blz.ai8");
                        Log.Add("Vorhandene BLZ Datenbank gelöscht");
                    }
                    catch (Exception ex)
                    {
                        Log.Add("Die Bankleitzahl - Datenbank kann nicht gelöscht oder kopiert werden.");
                        Log.Add(ex.Message);
                    }
                }
                try
                {
                    Log.Add("Copy BLZ Datenbank");
                    File.Copy(PathFixData + "blz.ai8", PathAllUser + "blz.ai8");
                }
                catch (Exception ex)
                {
                    Log.Add("Fehler beim Kopieren der Bankleitzahl - Datenbank");
                    Log.Add(ex.Message);
                }
            }
            else
            {
                Log.Add("BLZ Datenbank nicht gefunden");
                // A missing master database only produces a message; Init still goes on and
                // returns true.
                MessageBox.Show("Bankleitzahl-Datenbank nicht gefunden:\n" + PathFixData + "blz.ai8", "Init");
            }
            // HBCI-Zugangsdaten je BLZ: 004 (Chipkarte) liest sie im All-Users-, 027 (Senden) im Benutzer-Ordner;
            // Spalten-Vorgaben der Tabellen (Options.aop8) liest 025 MibelixGridBase.LoadColumnsFromDefault im Benutzer-Ordner
            foreach (string ziel in new[] { PathAllUser + "HbciData.ini", PathAppData + "HbciData.ini", PathAppData + "Options.aop8" })
                try { File.Copy(PathFixData + Path.GetFileName(ziel), ziel, true); }
                catch (Exception ex) { Log.Add(Path.GetFileName(ziel) + ": " + ex.Message); }
            // Init returns true in every case. Copy failures are only logged, so callers cannot
            // detect them from the result.
            return (true);
        }
        /// <summary>
        /// Beendet das Programm
        /// </summary>
        /// <param name="CloseByUpdate">Wird verwendet, wenn das Programm wegen Update beendet wird. OffeneAuftrFragen
        /// muß aber manchmal auch ausgeführt werden</param>
        /// <returns>Gibt true zurück, wenn das Programm beendet wurde</returns>
        public static bool Programmende(bool CloseByUpdate)
        {
            Log.Add("EXIT: Programmende Start");
            // A false result from the open-orders question (Cancel, or a failed send) ends the
            // exit before any other step has run.
            if (!OffeneAuftrFragen(CloseByUpdate))
            {
                Log.Add("EXIT: OffeneAuftrFragen = false");
                return (false);
            }
            Log.Add("EXIT: CheckCardInserted");
            // The card check is skipped when closing for an update or when the eExitCardRemove
            // flag is off. It only shows an OK message and does not stop the exit.
            if (!CloseByUpdate && MibelixOption.GetFlag(MibelixOption.mibelixFlags.eExitCardRemove))
            {
                Log.Add("EXIT: ctIsCardInserted");

                MibelixCardReader CR = new MibelixCardReader();
                if (CR.IsCardInserted())
                {
                    Log.Add("EXIT: CardIsInserted");
                    MibelixOption.MsgBox("Ihre Chipkarte befindet sich noch im Lesegerät.", "Chipkarte", MessageBoxButton.OK, MibelixOption.mibelixFlags.eExitCardRemove);
                }
            }
            Log.Add("EXIT: StartADOExport");
            // Both exports run before the current page is asked to close, so they have already run
            // even if the page then vetoes and Programmende returns false. Their exceptions are
            // caught inside and shown as messages.
            StartADOExport();
            Log.Add("EXIT: StartAutoExport");
            StartAutoExport();
            if (CurrentPage != null)
            {
                // The title of the page shown at exit is stored as the eStartExitPage setting.
                string Seite = MibelixOption.GetPageTitle(CurrentPage.Page);
                MibelixOption.SetSetting(MibelixOption.mibelixSettings.eStartExitPage, Seite);
            }
            Log.Add("EXIT: LoescheFenster");
            // PageClosing is the last point where the exit can be refused. After it, the window
            // content is removed and the cleanup runs without further checks.
            if (CurrentPage != null && !CurrentPage.PageClosing())
            {
                Log.Add("EXIT: PageClosing = false, Page = " + CurrentPage.Title);
                return (false);
            }
            // The frame content is cleared before the layout is saved and the user logged out.
            // Afterwards the page, evaluation page, accounts and categories are set to null, so
            // code running after a true result must not rely on them.
            MainWin.fraMain.Content = null;
            MainWin.mainDock.SaveLayout();
            User.Logout(true);
            clsAuszug.DeletePdfFiles();
            CurrentPage = null;
            pageAusw = null;
            User.Konten = null;
            User.Kategorien = null;
            Log.Add("EXIT: Programmende End");
            return (true);
        }
        #region private Funktionen 
        //Zeigt die Offenen Aufträge an und fragt ob diese noch abgeschickt werden sollen
        private static bool OffeneAuftrFragen(bool CloseByUpdate)
        {
            // No question is asked, and true is returned, when closing for an update, for demo
            // data, or when the OffAuftrFragen flag is off.
            if (!CloseByUpdate)
            {
                if (!User.IsDemoDaten)
                {
                    if (MibelixOption.Flag.OffAuftrFragen)
                    {
                        // Selects the records with Typ 0 and Status 0; this method counts these as
                        // open orders.
                        var RS = new Db.RecordSet("SELECT * FROM Aufträge WHERE Typ = 0 AND Status = 0", User.Db);
                        if (RS.RecordCount > 0)
                        {
                            Log.Add("EXIT: OffeneAuftrFragen : Count = " + RS.RecordCount);
                            int Anz = 0;
                            RS.MoveFirst();
                            while (!RS.EOF)
                            {
                                int KontoID = RS.GetLong("KontoID");
                                // An order is counted only if its account is loaded for the user
                                // and the user holds both the send and the create right on it.
                                // E.g. of three open orders, one on an unknown account and one
                                // without send right, Anz ends at 1.
                                if (User.Konten.Exists(KontoID))
                                {
                                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.eTransSenden, KontoID) && (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.eTransErstellen, KontoID)))
                                    {
                                        Anz++;
                                    }
                                }
                                RS.MoveNext();
                            }
                            RS.Close();
                            if (Anz > 0)
                            {
                                // Yes sends through HbDoSend and cancels the exit if that fails.
                                // No continues the exit without sending. Cancel stops the exit.
                                MessageBoxResult result = MibelixOption.MsgBox("Es gibt " + Anz + " offene Aufträge. Möchten Sie diese vor Beenden des Programms abschicken?", "Offene Aufträge", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MibelixOption.mibelixFlags.eOhneAuftrFragen);
                                if (result == MessageBoxResult.Yes)
                                {
                                    if (!clsSend.HbDoSend(false, false, false))
                                    {
                                        return (false);
                                    }
                                }
                                else if (result == MessageBoxResult.Cancel)
                                {
                                    return (false);
                                }
                            }
                        }
                    }
                }
            }
            return (true);
        }

        private static void StartADOExport()
        {
            try
            {
                if (MibelixOption.Flag.ExAutoADO)
                {
                    Log.Add("EXIT: AutoADO Flag gesetzt");
                    // The non-short-circuit & evaluates both right checks. The export needs the
                    // rights to see balances and transactions on all accounts; otherwise a message
                    // names the missing right.
                    bool Ok = MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.eSeeSaldo) & MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.eSeeUmsatz);
                    if (Ok)
                    {
                        // The export additionally requires the eExportDaten function to be
                        // allowed.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.eExportDaten, false))
                        {
                            Log.Add("EXIT: Start autoado");
                            // Creating the MibelixExport object is what starts the export in
                            // AutoAdo mode. The instance is not used afterwards.
                            var Exe = new MibelixExport(eExportParams.eExpModeAutoAdo, User.Db);
                        }
                    }
                    else
                        MibelixOption.MsgBox("Um Daten zu exportieren, benötigen Sie das Recht, für alle Konten Umsätze und Salden zu sehen");
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown and swallowed, so the exit sequence continues.
                MessageBox.Show(ex.Message, "StartADOExport");
            }
        }

        private static void StartAutoExport()
        {
            try
            {
                // Uses the same right checks as the AutoAdo export, but is controlled by the
                // ExAutoPrgEnd flag and the eDigitaleZahlung function, and uses eExpModeExit.
                if (MibelixOption.Flag.ExAutoPrgEnd)
                {
                    Log.Add("EXIT: AutoExport Flag gesetzt");
                    bool Ok = MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.eSeeSaldo) & MibelixOption.Rechte.HasRightAll(MibelixOption.mibelixRights.eSeeUmsatz);
                    if (Ok)
                    {
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.eDigitaleZahlung, false))
                        {
                            Log.Add("EXIT: Start Export");
                            // The instance is not kept after construction.
                            var Exe = new MibelixExport(eExportParams.eExpModeExit, User.Db);
                        }
                    }
                    else
                        MibelixOption.MsgBox("Um Daten zu exportieren, benötigen Sie das Recht, für alle Konten Umsätze und Salden zu sehen");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "StartAutoExport");
            }
        }
        /// <summary>
        /// Startet ein eigenständiges Programm
        /// </summary>
        /// <param name="path">Vollständiger Name des auszuführenden Programms</param>
        /// <param name="arguments">Programmargumente</param>
        /// <returns>Gibt true zurück, wenn das Program gestartet wurde</returns>
        public static bool StartProgram(string path, string arguments)
        {
            try
            {
                // In .NET Framework a Process started this way goes through the shell by default,
                // so a document such as the PDF manual opens in its associated application.
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                proc.StartInfo.FileName = path;
                proc.StartInfo.Arguments = arguments;
                proc.Start();
                return (true);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Start von\n" + path + "\n" + ex.Message, "StartProgram");
                // Errors are reported here and turned into false, so callers such as ZeigeHandbuch
                // receive no exception.
                return (false);
            }
        }
        /// <summary>
        /// Öffnet die Support - Webseite mit der Standard-Internet-Anwendung
        /// </summary>
        public static void ZeigeSupport()
        {
            try
            {
                // Process.Start hands the address to the shell, which opens it in the default
                // browser; a failure only shows a message.
                System.Diagnostics.Process.Start("https://www.vendor-site.example/support.html");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Support-Seite\n" + ex.Message, "ZeigeSupport");
            }
        }
        /// <summary>
        /// Öffnet des Handbuch mit der Standard-Anwendung für PDF-Dateien
        /// </summary>
        public static void ZeigeHandbuch()
        {
            try
            {
                // The manual is expected in the fixed-data folder. If it is missing, StartProgram
                // shows its own error, and this catch is not reached.
                string dateiname = PathFixData + "MIBELIX-BanCo8Handbuch.pdf";
                StartProgram(dateiname, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen des Handbuchs\n" + ex.Message, "ZeigeHandbuch");
            }
        }
        /// <summary>
        /// Öffnet die Homepage des Herstellers mit der Standard-Internet-Anwendung
        /// </summary>
        public static void ZeigeHP()
        {
            try
            {
                System.Diagnostics.Process.Start("www.vendor-site.example");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Internet-Seite\n" + ex.Message, "ZeigeHP");
            }
        }
        /// <summary>
        /// Öffnet die Festgeld-Seite mit der Standard-Internet-Anwendung
        /// </summary>
        public static void ZeigeFestgeld()
        {
            try
            {
                System.Diagnostics.Process.Start("https://festgeld.fmh.de/");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Festgeld-Seite\n" + ex.Message, "ZeigeFestgeld");
            }
        }
        /// <summary>
        /// Opens the overnight-money page in the default browser, in the same way as ZeigeFestgeld.
        /// </summary>
        public static void ZeigeTagesgeld()
        {
            try
            {
                System.Diagnostics.Process.Start("https://tagesgeld.fmh.de/");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Tagesgeld-Seite\n" + ex.Message, "ZeigeTagesgeld");
            }
        }
        /// <summary>
        /// Öffnet die Baufinanzierungs-Webseite mit der Standard-Internet-Anwendung
        /// </summary>
        public static void ZeigeBaufi()
        {
            try
            {
                System.Diagnostics.Process.Start("https://baufi-portal.example/");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anzeigen der Support-Seite\n" + ex.Message, "ZeigeSupport");
            }
        }
        /// <summary>
        /// Setzt die automatische Mindesthöhe der Zeilen
        /// </summary>
        public static void SetRowAutoHeight()
        {
            // Minimum row height. 26 is the default, 22 is used for mibelixUplTest and 24 for
            // mibelixDlDBUpd.
            int AutoSize = 26;

            // Without a communication object the default height of 26 is kept.
            if (Comm != null)
            {
                var version = Comm.User.State;
                // A state below 10 is replaced by TestVer. E.g. state 3 with TestVer
                // mibelixUplTest gives 22, while any other value falls through to 26.
                if ((int)version < 10)
                    version = Comm.User.TestVer;
                switch (version)
                {
                    case gardaRiaState.mibelixUplTest:
                        AutoSize = 22;
                        break;
                    case gardaRiaState.mibelixDlDBUpd:
                        AutoSize = 24;
                        break;
                    default:
                        AutoSize = 26;
                        break;
                }
            }

            // The result is written to the RowMinHeightAuto setting in every case.
            MibelixOption.Setting.RowMinHeightAuto = AutoSize;
        }
        #endregion
    }
}
