/*
 * A wizard window plus the routines that move old bookings from the user database into an archive
 * database. The window's constructor sets the mode, Init logs in if no database name is known,
 * opens gDB, loads the accounts and adds the Start page, and SetArchive then builds the remaining
 * pages for gModus. Archiv.NewArchive creates a fresh archive from a template, while AddToArchive
 * extends an existing one with newer rows. Both check that the two Optionen versions match, copy
 * the chosen banks and accounts, and then copy each table through CopyData, which may delete the
 * copied rows from gDB. Progress is shown through the Global progress window and the Vorschau
 * page, reached through Global.gfrm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Interaktionslogik für MibelixNetArchiv.xaml
    /// </summary>
    public partial class MibelixNetArchiv : Window
    {
        /// <summary>
        /// Page objects handed to the wizard; Window_Closed closes every one of them.
        /// </summary>
        public Archives a = new Archives();
        public Datei d = new Datei();
        public Datum dt = new Datum();
        /// <summary>
        /// Created only when Init has to ask for a database.
        /// </summary>
        MibelixLogin login;
        public Passwort p = new Passwort();
        public Start s = new Start();
        public Vorschau v = new Vorschau();

        /// <summary>
        /// Keeps whatever gDBName already holds, and an empty name makes Init show the login.
        /// </summary>
        public MibelixNetArchiv()
        {
            InitializeComponent();
            Global.gModus = Global.eModus.Mod_NewArchive;
            Init();
        }

        public MibelixNetArchiv( string sDBFile)
        {
            InitializeComponent();
            Global.gModus = Global.eModus.Mod_NewArchive;
            Global.gDBName = sDBFile;
            // The connection is treated as SQL Server when ".alfsql" occurs in the name after its
            // first character.
            Global.IsSQLServer=sDBFile.IndexOf(".alfsql") > 0;
            Init();
        }

        /// <summary>
        /// Ergebnis vom Dialog (OK, Cancel)
        /// </summary>
        public string Result => Global.gResult;


        private void OnWizardCloseClick( object sender, System.EventArgs e )
        {
            this.Close();
        }

        private void OnWizardFinishClick( object sender, System.EventArgs e )
        {
            this.Close();
        }


        /// <summary>
        /// Das Fenster wurde geschlossen
        /// </summary>
        private void Window_Closed( object sender, System.EventArgs e )
        {
            // Each page is closed with the wizard so that none stays open on its own.
            a.Close();
            d.Close();
            dt.Close();
            p.Close();
            s.Close();
            v.Close();

            // After this the Archiv methods must not run, because they report through
            // Global.gfrm.v.
            Global.gfrm = null;
        }

        /// <summary>
        /// nicht abgefangene Exceptions
        /// </summary>
        private void OnDispatcherUnhandledException( object sender, DispatcherUnhandledExceptionEventArgs e )
        {
            var Exception = "Ein Fehler ist aufgetreten:\n"+e.Exception.ToString();
            MessageBox.Show(Exception, "Archiv-Assistent", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps the dispatcher running after the message.
            e.Handled= true;
        }

        private void Init()
        {
            Owner = wiz.Owner;
            wiz.BtnCloseClicked += new System.EventHandler(OnWizardCloseClick);
            wiz.BtnFinishClicked += new System.EventHandler(OnWizardFinishClick);
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;


            Global.gfrm = this;

            // If the login fails, Init returns here, so gDB stays unopened and no page is added.
            if (Global.gDBName == "")
            {
                login = new MibelixLogin();
                int UsePwd = 0;
                string UserName = "";
                string DatenBank = "";

                // Only the chosen database name is used; UsePwd and UserName are discarded.
                var Res = login.Login(ref UsePwd, ref UserName, ref DatenBank);
                if (Res == false) return;
                Global.gDBName = DatenBank;
            }

            Global.gDB = clsSecure.OpenConnection(Global.gDBName);
            Global.gsPathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathAppData);
            Global.gsPathCommonData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathCommonData);
            Global.gsPathFixData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathFixData);
            // The default keeps the source database's password in a new archive.
            Global.gUsePassword = 2;
            Global.gKonten = new MibelixKonten();
            Global.gKontoIDs = new List<int>();
            Global.gKonten.Fill(Global.gDB);
            // The Start page is added only once; SetArchive keeps it and rebuilds the pages after
            // it.
            wiz.AddPage("Start", s);

            SetArchive();
        }

        /// <summary>
        /// Can be called again when the mode changes: a new archive gets Datum, Datei, Passwort and
        /// Vorschau, an existing archive the same pages without Passwort, and loading only the
        /// Archives page with an Öffnen button.
        /// </summary>
        public void SetArchive()
        {
            SetPaths();

            wiz.RemoveAllButFirstPage();

            switch (Global.gModus)
            {
                case Global.eModus.Mod_NewArchive:
                    wiz.AddPage("Datum", dt);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Passwort", p);
                    wiz.AddPage("Vorschau", v, "Starten");
                    d.SetFilename();
                    break;
                case Global.eModus.Mod_OldArchive:
                    wiz.AddPage("Datum", dt);
                    wiz.AddPage("Datei", d);
                    wiz.AddPage("Vorschau", v, "Starten");
                    d.SetFilename();
                    break;
                case Global.eModus.Mod_LoadArchive:
                    wiz.AddPage("Vorschau", a, "Öffnen");
                    a.SetFilename();
                    break;
            }
        }

        /// <summary>
        /// The backup and archive folder comes from the current user's ExPathArchiv setting.
        /// </summary>
        public void SetPaths()
        {
            Global.gsBackupPfad = MibelixOption.Serializer.CurUser.Option.Setting.ExPathArchiv;

            // falls leer,dann Default-Pfad aus Optionen nehmen
            if (string.IsNullOrEmpty(Global.gsBackupPfad))
                Global.gsBackupPfad = Global.gsPathCommonData;
        }
    }

    public static class Archiv
    {

        /// <summary>
        /// Builds a new archive at gDateiname and returns false on a version mismatch or any error.
        /// </summary>
        public static bool NewArchive()
        {
            var nConn = new Db.Connection();
            try
            {
                int n = 0;
                // The cutoff is compared as an HBCI date string, and rows strictly before it are
                // selected.
                string datum = Procs.MibelixProcs.ConvDate2Hbci(Global.gDatumBis);

                // With gSichern the source is copied beside itself with ".aba8" appended, e.g.
                // "C:\d\bank.db" gives "C:\d\bank.db.aba8".
                if (Global.gSichern) File.Copy(Global.gDBName, Path.GetDirectoryName(Global.gDBName) + "\\" + Path.GetFileName(Global.gDBName) + ".aba8", true);
                // The empty template overwrites any existing file at gDateiname, and gsPathFixData
                // must end with a path separator.
                File.Copy(Global.gsPathFixData + "HbLeer.new", Global.gDateiname, true);

                // Datenbank öffnen
                nConn = clsSecure.OpenConnection(Global.gDateiname);
                var rsOpt1 = new Db.RecordSet("SELECT * FROM Optionen", Global.gDB);
                var rsOpt2 = new Db.RecordSet("SELECT * FROM Optionen", nConn);
                rsOpt2.MoveFirst();
                rsOpt1.MoveFirst();
                // Archiving is refused unless the source and the template carry the same Version
                // in Optionen.
                if (rsOpt1.GetValue("Version") != rsOpt2.GetValue("Version"))
                {
                    MessageBox.Show("Die Datenbank ist in einer alten Version. Bitte konvertieren Sie die Datenbank zuvor in das neueste Format oder führen Sie ein Online-Update aus!", "Daten archivieren");
                    return false;
                }

                // Kennwort merken
                string sPWKey = rsOpt1.GetValue("Passwort");

                // Banken und Konten kopieren
                #region Banken+Konten
                Global.NewProgress("Daten archivieren", "Bankdaten kopieren", true);
                rsOpt1 = new Db.RecordSet("SELECT * FROM BankDaten", Global.gDB);
                var rsKto1 = new Db.RecordSet("SELECT * FROM Konten", Global.gDB);
                rsOpt2 = new Db.RecordSet("SELECT * FROM BankDaten", nConn);
                nConn.BeginTrans();
                rsOpt1.MoveFirst();
                n = 0;
                // Banken
                foreach (int id in Global.gBankIDs)
                {
                    if (id > 0)
                    {
                        rsOpt1.Filter("ID = " + id);
                        rsOpt1.MoveFirst();
                        if (!rsOpt1.EOF)
                        {
                            rsOpt2.AddNew();
                            CopyRecordset(rsOpt1, rsOpt2);
                            n++;
                        }
                    }
                }
                // All new bank rows are written in one Update inside the transaction.
                rsOpt2.Update();
                nConn.CommitTrans();
                Global.gfrm.v.ShowProgress("Es wurde(n) " + n + " Zugang(änge) archiviert");

                Global.SetProgress(10, "Konto-Daten kopieren");
                n = 0;
                // Konten
                int max = Global.GetMax("Nr", "Konten", false);
                bool bMerkFehler = false;
                rsOpt2 = new Db.RecordSet("SELECT * FROM Konten", nConn);
                nConn.BeginTrans();
                foreach (int id in Global.gKontoIDs)
                {
                    rsKto1.Filter("ID = " + id);
                    rsKto1.MoveFirst();
                    if (!rsKto1.EOF)
                    {
                        bMerkFehler = false;
                        if (rsKto1.GetLong("Nr") < 0)
                        {
                            max++;
                            rsKto1.SetLong("Nr", max);
                            bMerkFehler = true;
                        }
                        rsOpt2.AddNew();
                        CopyRecordset(rsKto1, rsOpt2);
                        n++;
                        if (bMerkFehler)
                        {
                            // The source row is set back to -1 before rsKto1.Update, so the source
                            // keeps a negative number.
                            rsKto1.SetLong("Nr", -1);
                        }
                    }
                }
                rsKto1.Update();
                rsOpt2.Update();
                nConn.CommitTrans();
                Global.gfrm.v.ShowProgress("Es wurde(n) " + n + " Konto(en) archiviert");
                #endregion

                Global.SetProgress(20, "Umsätze kopieren");
                // Each CopyData call commits its own transaction and throws on failure, which ends
                // up in the catch below and ends the method.
                n = CopyData(nConn, "SELECT * FROM Umsätze", "Umsätze", " where Buchungsdatum < '" + datum + "'");
                Global.SetProgress(40, "Umsätze Zusatz kopieren");
                n = CopyData(nConn, "SELECT * FROM UmsZusatz", "UmsZusatz", " where Buchungsdatum < '" + datum + "'");
                Global.SetProgress(60, "Offene Umsätze kopieren");
                n = CopyData(nConn, "SELECT * FROM OffeneUmsätze", "OffeneUmsätze", " where Buchungsdatum < '" + datum + "'");

                Global.SetProgress(70, "gesendete Aufträge kopieren");
                n = CopyData(nConn, "SELECT * FROM Aufträge", "Aufträge", " where status = 4 and Datum < '" + datum + "'");

                Global.SetProgress(80, "Sammel-Aufträge kopieren");
                // The detail rows are copied per order while the orders are still in gDB, and the
                // orders themselves follow, removed last when gEntfern is set.
                rsOpt1 = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE (Status = 1 OR Status = 4) AND Datum < '" + datum + "'", Global.gDB);
                rsOpt1.MoveFirst();
                while (!rsOpt1.EOF)
                {
                    n = CopyData(nConn, "SELECT * FROM SammelEinzel", "SammelEinzel", " WHERE SammelID = " + rsOpt1.GetLong("ID"));
                    rsOpt1.MoveNext();
                }
                n = CopyData(nConn, "SELECT * FROM SammelAufträge", "SammelAufträge", " WHERE (Status = 1 OR Status = 4) AND Datum < '" + datum + "'");

                // From here on, categories, recipients and Daten are copied in full and never
                // deleted from the source.
                Global.gEntfern = false;
                Global.SetProgress(90, "Kategorien kopieren");
                n = CopyData(nConn, "SELECT * FROM Kategorien", "Kategorien", "");

                Global.SetProgress(95, "Empfänger kopieren");
                n = CopyData(nConn, "SELECT * FROM Empfänger", "Empfänger", "");

                n = CopyData(nConn, "SELECT * FROM Daten", "Daten", "");
                // The next ID after the highest in gDB's Daten, whose rows were just copied, so
                // the info row gets an unused ID.
                int iKey = Global.GetMax("ID", "Daten", true);

                // Info eintragen
                rsOpt2 = new Db.RecordSet("SELECT * FROM Daten", nConn);
                nConn.BeginTrans();
                Global.gsInfo = "Alle Daten älter als " + Procs.MibelixProcs.ConvHbci2DateString(datum) + " erstellt am " + DateTime.Now.ToShortDateString() + " um " + DateTime.Now.ToShortTimeString();
                rsOpt2.AddNew();
                rsOpt2.SetLong("ID", iKey);
                rsOpt2.SetValue("Daten", Global.gsInfo);
                rsOpt2.SetLong("Flag", 1);
                // The info row is stored with Typ 99 and Flag 1 and carries the text in gsInfo.
                rsOpt2.SetLong("Typ", 99);
                rsOpt2.SetValue("Datum", Procs.MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()));
                rsOpt2.Update();
                nConn.CommitTrans();

                // Passwort setzen
                rsOpt2 = new Db.RecordSet("SELECT * FROM Optionen", nConn);
                Global.gsInfo = "Passwort setzen";
                // Any other value of gUsePassword leaves the template's password unchanged.
                switch (Global.gUsePassword)
                {
                    case 1:
                        rsOpt2.SetValue("Passwort", "");
                        break;
                    case 2:
                        rsOpt2.SetValue("Passwort", sPWKey);
                        break;
                    case 3:
                        rsOpt2.SetValue("Passwort", Global.gPassword);
                        break;
                }
                rsOpt2.Update();

                Global.CloseProgress();
                rsOpt1.Close();
                rsKto1.Close();
                nConn.Close();
            }
            catch (System.Exception e)
            {
                // Only the open transaction on the archive is rolled back, and tables that
                // CopyData already committed stay in the archive.
                Global.CloseProgress();
                nConn.RollbackTrans();
                MessageBox.Show(e.Message, "Daten archivieren");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Extends the existing archive at gDateiname with rows dated after its newest booking and
        /// before the cutoff, and replaces its categories and recipients.
        /// </summary>
        public static bool AddToArchive()
        {
            var nConn = new Db.Connection();
            try
            {
                int n = 0;
                var dt = Procs.MibelixProcs.ConvDateString2Hbci(Global.gDatumBis.ToShortDateString());

                // With gSichern the backup replaces the extension, e.g. "C:\d\bank.db" gives
                // "C:\d\bank.aba8".
                if (Global.gSichern) File.Copy(Global.gDBName, Path.GetDirectoryName(Global.gDBName) + "\\" + Path.GetFileNameWithoutExtension(Global.gDBName) + ".aba8", true);

                // Datenbank öffnen
                var rsOpt1 = new Db.RecordSet("SELECT * FROM Optionen", Global.gDB);
                rsOpt1.MoveFirst();
                nConn = clsSecure.OpenConnection(Global.gDateiname);
                // An archive that cannot be opened ends the method with false.
                if (nConn == null) return false;
                var rsOpt2 = new Db.RecordSet("SELECT * FROM Optionen", nConn);
                rsOpt2.MoveFirst();
                if (rsOpt1.GetValue("Version") != rsOpt2.GetValue("Version"))
                {
                    MessageBox.Show("Die Datenbank ist in einer alten Version. Bitte konvertieren Sie die Datenbank zuvor in das neueste Format oder führen Sie ein Online-Update aus!", "Daten archivieren");
                    return false;
                }

                // This text is overwritten by the range text before the info row is written.
                Global.gsInfo = "Alle Daten älter als " + Procs.MibelixProcs.ConvHbci2DateString(dt) + " erstellt am " + DateTime.Now.ToShortDateString() + " um " + DateTime.Now.ToShortTimeString();

                // Banken und Konten kopieren
                Global.NewProgress("Daten archivieren", "Bankdaten kopieren", true);
                var rsBnk1 = new Db.RecordSet("SELECT * FROM BankDaten", Global.gDB);
                var rsKto1 = new Db.RecordSet("SELECT * FROM Konten", Global.gDB);
                var rsSamm1 = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE (Status = 1 OR Status = 4)", Global.gDB);
                rsOpt1 = new Db.RecordSet("SELECT * FROM BankDaten", nConn);
                rsOpt2 = new Db.RecordSet("SELECT * FROM Konten", nConn);
                var rsTmp = new Db.RecordSet();
                // akt and lDaten are the highest account number and Daten ID already in the
                // archive, and new rows continue from them.
                int akt = rsTmp.GetMax("Nr", "Konten", nConn);
                rsTmp = new Db.RecordSet();
                int lDaten = rsTmp.GetMax("ID", "Daten", nConn);
                nConn.BeginTrans();
                // A bank is copied only when its ID is not yet in the archive.
                foreach (int id in Global.gBankIDs)
                {
                    if (id > 0)
                    {
                        rsOpt1.Filter("ID = " + id);
                        if (rsOpt1.EOF)
                        {
                            rsBnk1.Filter("ID = " + id);
                            rsBnk1.MoveFirst();
                            rsOpt1.AddNew();
                            CopyRecordset(rsBnk1, rsOpt1);
                        }
                    }
                }
                rsOpt1.Update();

                Global.SetProgress(10, "Konto-Daten kopieren");
                // Missing accounts are added with fresh numbers, e.g. with akt at 3 the next two
                // become 4 and 5; accounts already in the archive are left as they are.
                foreach (var id in Global.gKontoIDs)
                {
                    rsOpt2.Filter("ID = " + id);
                    rsOpt2.MoveFirst();
                    if (rsOpt2.EOF)
                    {
                        rsKto1.Filter("ID = " + id);
                        rsKto1.MoveFirst();
                        rsOpt2.AddNew();
                        CopyRecordset(rsKto1, rsOpt2);
                        rsOpt2.SetLong("Nr", ++akt);
                    }
                }
                rsOpt2.Update();
                nConn.CommitTrans();

                rsOpt1 = new Db.RecordSet();
                // The archive's newest booking date is the lower bound, and both bounds are
                // exclusive, so rows dated exactly stBis are not copied again.
                var stBis = rsOpt1.GetMax("Buchungsdatum", "Umsätze", nConn).ToString();
                Global.SetProgress(20, "Umsätze kopieren");
                n = CopyData(nConn, "SELECT * FROM Umsätze", "Umsätze", " where Buchungsdatum < '" + dt + "' and Buchungsdatum > '" + stBis + "'");
                Global.SetProgress(40, "Umsätze Zusatz kopieren");
                n = CopyData(nConn, "SELECT * FROM UmsZusatz", "UmsZusatz", " where Buchungsdatum < '" + dt + "' and Buchungsdatum > '" + stBis + "'");
                Global.SetProgress(60, "Offene Umsätze kopieren");
                n = CopyData(nConn, "SELECT * FROM OffeneUmsätze", "OffeneUmsätze", " where Buchungsdatum < '" + dt + "' and Buchungsdatum > '" + stBis + "'");

                Global.SetProgress(70, "gesendete Aufträge kopieren");
                n = CopyData(nConn, "SELECT * FROM Aufträge", "Aufträge", " where status = 4 and Datum < '" + dt + "' and Datum > '" + stBis + "'");

                Global.SetProgress(80, "Sammel-Aufträge kopieren");
                // rsSamm1 is already limited to status 1 or 4 and is now narrowed to the same date
                // range.
                rsSamm1.Filter("Datum < '" + dt + "' and Datum > '" + stBis + "'");
                rsSamm1.MoveFirst();
                while (!rsSamm1.EOF)
                {
                    n = CopyData(nConn, "SELECT * FROM SammelEinzel", "SammelEinzel", " WHERE SammelID = " + rsSamm1.GetLong("ID"));
                    rsSamm1.MoveNext();
                }
                n = CopyData(nConn, "SELECT * FROM SammelAufträge", "SammelAufträge", " WHERE (Status = 1 OR Status = 4) AND Datum < '" + dt + "' and Datum > '" + stBis + "'");

                // From here on, categories and recipients are only copied, so the source keeps
                // its own rows.
                Global.gEntfern = false;
                Global.SetProgress(90, "Kategorien kopieren");
                // The archive's categories and recipients are emptied first, so the full copy does
                // not duplicate them.
                nConn.Execute("delete from Kategorien");
                n = CopyData(nConn, "SELECT * FROM Kategorien", "Kategorien", "");

                Global.SetProgress(95, "Empfänger kopieren");
                nConn.Execute("delete from Empfänger");
                n = CopyData(nConn, "SELECT * FROM Empfänger", "Empfänger", "");

                // Info eintragen
                rsOpt1 = new Db.RecordSet("SELECT * FROM Daten", nConn);
                nConn.BeginTrans();
                Global.gsInfo = "Alle Daten zwischen " + Procs.MibelixProcs.ConvHbci2DateString(stBis) + " und " + Procs.MibelixProcs.ConvHbci2DateString(dt) + " erstellt am " + DateTime.Now.ToShortDateString() + " um " + DateTime.Now.ToShortTimeString();
                rsOpt1.AddNew();
                // Uses the ID after the archive's highest Daten ID, read before any copying.
                rsOpt1.SetLong("ID", lDaten + 1);
                rsOpt1.SetValue("Daten", Global.gsInfo);
                rsOpt1.SetLong("Flag", 1);
                rsOpt1.SetLong("Typ", 99);
                rsOpt1.SetValue("Datum", Procs.MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()));
                rsOpt1.Update();
                nConn.CommitTrans();

                Global.CloseProgress();
                rsSamm1.Close();
                rsKto1.Close();
                rsOpt2.Close();
                rsBnk1.Close();
                rsOpt1.Close();
                nConn.Close();

                // Compacts the source database after rows may have been removed from it.
                Global.gDB.Vacuum();
            }
            catch (System.Exception e)
            {
                // Only the archive's open transaction is rolled back, so work that was already
                // committed stays.
                Global.CloseProgress();
                nConn.RollbackTrans();
                MessageBox.Show(e.Message, "Daten archivieren");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Datenbank öffnen
        /// </summary>
        private static Db.Connection OpenDB(string sDB, string sPass)
        {
            var nDB = new Db.Connection(sDB, sPass);

            // State 0 and unknown states give null and 1 gives the open connection, while 2 asks
            // for a password and retries recursively with the entered one until the state is no
            // longer 2 or the dialog returns without a result.
            switch (nDB.State())
            {
                case 0:
                    return null;
                case 1:
                    return nDB; // fertig
                case 2:
                    var frm = new InputBox()
                    {
                        MinWidth = 200,
                        MinHeight = 100,
                        Password = true,
                        Title = "Archiv Passwort eigeben"
                    };
                    frm.ShowDialog();
                    if (frm.DialogResult.HasValue)
                    {
                        sPass = frm.Result;
                        nDB = OpenDB(sDB, sPass);
                        return nDB;
                    }
                    else
                        return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Copies the rows of sql + where from gDB into db and returns how many were copied. When
        /// gEntfern is set, the same rows are deleted from gDB inside the archive's transaction,
        /// after the copy. On an error only db is rolled back, and after the message the error is
        /// passed on, so the caller stops and reports the failure.
        /// </summary>
        private static int CopyData(Db.Connection db, string sql, string sTable, string @where)
        {
            int count = 0;
            int iMax = 0;
            try
            {
                string Command;
                // The source query is filtered, while the target query is only used to add rows.
                var rsBnk1 = new Db.RecordSet(sql + @where, Global.gDB);
                var rsOpt1 = new Db.RecordSet(sql, db);
                db.BeginTrans();
                // iMax is kept for the error message, which reports how many of the rows were
                // copied.
                iMax = rsBnk1.RecordCount;
                rsBnk1.MoveFirst();
                while (!rsBnk1.EOF)
                {
                    rsOpt1.AddNew();
                    CopyRecordset(rsBnk1, rsOpt1);
                    rsBnk1.MoveNext();
                    count++;
                }

                rsOpt1.Update();
                if (Global.gEntfern)
                {
                    // The delete reuses the same filter, e.g. "SELECT * FROM Umsätze where
                    // Buchungsdatum < '…'" becomes "Delete From Umsätze where Buchungsdatum <
                    // '…'", so sql must begin exactly with "SELECT * FROM".
                    Command = (sql + @where).Replace("SELECT * FROM", "Delete From");
                    Global.gDB.Execute(Command);
                }
                db.CommitTrans();

                // Info zurückgeben
                Global.gfrm.v.ShowProgress("Es wurden " + count + " " + sTable + " archiviert");
            }
            catch (System.Exception e)
            {
                db.RollbackTrans();
                Global.gsInfo = "Es wurden nur " + count + " von insgesammt " + iMax + " Einträgen archiviert!" + System.Environment.NewLine + "Es werden keine Änderungen an der Benutzer-Datenbank vorgenommen." + System.Environment.NewLine + "FEHLER: " + e.Message;
                MessageBox.Show(Global.gsInfo, "Daten archivieren");
                throw;
            }
            return count;
        }

        /// <summary>
        /// Daten kopieren von einem Recordset ins andere, Spalte für Spalte nach dem Namen (eine aktualisierte
        /// Datenbank hat die von clsDbConvert angehängten Spalten am Ende, HbLeer.new mittendrin)
        /// </summary>
        private static void CopyRecordset( Db.RecordSet rsFrom, Db.RecordSet rsTo )
        {
            // Columns are read by index from the source and written by name to the target, so
            // every source column must also exist in the target.
            for (int i = 0; i < rsFrom.ColumnCount; i++)
            {
                rsTo.SetValue(rsFrom.DataSource().Columns[i].ColumnName, rsFrom.GetField(i));
            }
        }

    }
}
