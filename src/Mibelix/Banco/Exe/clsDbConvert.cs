/*
 * Upgrades an older database to schema version 800, driven by Convert. Convert first asks the user
 * to confirm, through a dialog that can also make a backup on SQL Server. For versions below 800
 * it then settles the statement folder and runs the external PDF conversion, and ConvertTo800 adds
 * columns, folds edit rows from UmsZusatz into Umsätze and creates Zahlungsverkehr. The version
 * 800 is written to Optionen only after ConvertTo800 succeeds. CheckConvert4Augen is a separate
 * public step that adds one column when User.Is4AugenPrinzip is set.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Mibelix.Banco.Exe
{
    internal static class clsDbConvert
    {
        /// <summary>Auszüge.Format: 1 MT940, 3 PDF</summary>
        enum Auszug { enMT940 = 1, enPdf = 3 }
        /// <summary>
        /// Typ value of the UmsZusatz rows holding user edits; ConvertTo800 reads these rows and
        /// then deletes every one of them.
        /// </summary>
        private const int UMSZUS_TYP_EDIT = 0;
        /// <summary>
        /// Old flag value for an edited transaction; ConvertTo800 also adds 2 to it to find rows
        /// that carry bit 0x2 as well.
        /// </summary>
        private const int UMS_EDITSTATUS_EDIT = 0x01;

        /// <summary>
        /// führt die nötigen Änderungen am DB-Schema durch
        /// </summary>
        /// <param name="dbVersion">Versions-Nummer der aktuellen DB</param>
        public static bool Convert(int dbVersion)
        {
            // On SQL Server a dialog replaces the plain message box and can request a backup
            // before any schema change.
            if (User.IsSqlServer)
            {
                Log.Add("InitUser: Convert SQL Server - show Form");
                frmSqlConvert f = new frmSqlConvert();
                f.ShowDialog();
                // Cancel returns false before the database is touched.
                if (f.Result == MessageBoxResult.Cancel)
                    return false;
                if (f.MakeBackup)
                {
                    // Backup anlegen
                    Backup.MibelixBackup backup = new Backup.MibelixBackup(Backup.eModus.SQLConvert);
                    backup.Close();
                }
            }
            else
            {
                // hier keine progress, weil noch keine main window offen
                if (MibelixOption.MsgBox("Die Datenbank ist in einem älteren Format und wird jetzt in das aktuelle Format konvertiert.",
                    MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    return false;
            }
            // The progress window is created here but shown only after the statement-folder and
            // PDF steps, which can open their own dialog.
            MibelixProgress progress = new MibelixProgress();
            Log.Convert("----------------------------");
            Log.Convert("   Datenbank konvertieren");
            Log.Convert("----------------------------");
            if (dbVersion < 800)
            {
                // Both steps run only for databases below 800, and in this order, before any
                // schema change.
                GetAuszugPfad();
                ConvertPdfToBase64();
            }

            progress.Show("Datenbank konvertieren", "Datenbank von Version " + 
                            dbVersion.ToString() + " auf " + 800.ToString() + " konvertieren", true);
            Log.Convert("Alte Version = " + dbVersion);
            Log.Convert("Neue Version = " + 800);

            if (dbVersion < 800)
            {
                // On failure the progress window is closed and false returned, so Version in
                // Optionen keeps its old value.
                if (!ConvertTo800(progress))
                {
                    progress.Close();
                    return false;
                }
            }

            // Edit-Status wurde von Flag auf Bit geändert
            User.Db.Execute("Update Umsätze set status = " + (int)clsUmsatz.eEditStatus.NotFreigegeben +
                " where status = " + UMS_EDITSTATUS_EDIT);

            // The status update above runs for every version. Writing 800 is the last change, so
            // it is reached only when no earlier step returned false.
            Log.Convert("Neue Version in DB schreiben");
            RecordSet rs = new RecordSet("select * from Optionen", User.Db);
            rs.SetLong("Version", 800);
            rs.Update();

            Log.Convert("Progress close");
            progress.Close();
            return true;
        }

        // Konvertieren von Version <= 7_4_4_6 auf Version 8
        private static bool ConvertTo800(MibelixProgress progress)
        {
            // Each schema step shows a message box and returns false when it fails. Any exception
            // is logged in full and shown, and also returns false. Nothing in this method undoes
            // steps that already ran.
            try
            {
                bool changed = false;

                Log.Convert("Convert to 800");
                Log.Convert("Kategorien");
                if (!User.Db.InsertColumn("Kategorien", "Steuer", false))
                {
                    MessageBox.Show("Kategorien: Spalte 'Steuer' konnte nicht angelegt werden", "Convert");
                    return false;
                }

                Log.Convert("Konten");
                if (!User.Db.InsertColumn("Konten", "PIN", true))
                {
                    MessageBox.Show("Konten: Spalte 'PIN' konnte nicht angelegt werden", "Convert");
                    return false;
                }

                // Umsätze von Originalname etc. aus Umsatz-Zusatz + Edit-Zeitstempel holen
                Log.Convert("Umsätze konvertieren");
                progress.Text = "Umsätze konvertieren";
                // The progress moves 10, then up to 80 during the edit loop, then 90 and 95.
                progress.Progress = 10;
                // Altes Umsatz-Schema: Name+Verwndungszweck < 1.1.22
                if (!User.Db.InsertColumn("Umsätze", "Name_Original", true))
                {
                    MessageBox.Show("Spalte Name_Original konnte nicht angelegt werden", "Convert");
                    return false;
                }
                if (!User.Db.InsertColumn("Umsätze", "Vwz_Original", true))
                {
                    MessageBox.Show("Spalte Vwz_Original konnte nicht angelegt werden", "Convert");
                    return false;
                }

                // alle Edit-Einträge aus Umsatz-Zusatz einlesen
                RecordSet rsZusatz = new RecordSet("SELECT * FROM UmsZusatz WHERE Typ = " + UMSZUS_TYP_EDIT, User.Db);  // in Umsatz-Zusatz - 0 = Edit
                // One recordset is reused: it is opened once per UmsZusatz row and again for the
                // two status resets after the loop.
                RecordSet rsUms = new RecordSet();
                while (!rsZusatz.EOF)
                {
                    // Multiplying before dividing keeps integer precision, e.g. position 50 of 200
                    // gives 80 * 50 / 200 = 20.
                    progress.Progress = 80 * rsZusatz.Position / rsZusatz.RecordCount;
                    // The edit row is matched to its transaction by KontoID plus BuchungsID;
                    // BuchungsID is inserted into the SQL text unquoted.
                    rsUms.Open("select * from Umsätze where KontoID = " + rsZusatz.GetLong("KontoID") +
                             " and BuchungsID = " + rsZusatz.GetValue("BuchungsID"), User.Db);
                    // Reset for each row, so Update only writes transactions that actually
                    // received a value.
                    changed = false;
                    // An edit row without a matching transaction is only logged; it is still
                    // removed by the delete after the loop.
                    if (rsUms.EOF)
                        Log.Convert(" Umsatz nicht gefunden: " + rsZusatz.GetLong("KontoID") + " / " + rsZusatz.GetValue("BuchungsID"));
                    else
                    {
                        // When the edited name differs, the bank's current name moves to
                        // Name_Original and the edited one replaces it. Equal strings leave both
                        // columns alone; Vwz below works the same way.
                        if (rsUms.GetValue("Name") != rsZusatz.GetValue("Name"))
                        {
                            rsUms.SetValue("Name_Original", rsUms.GetValue("Name"));
                            rsUms.SetValue("Name", rsZusatz.GetValue("Name"));
                            changed = true;
                        }
                        if (rsUms.GetValue("Vwz") != rsZusatz.GetValue("Vwz"))
                        {
                            rsUms.SetValue("Vwz_Original", rsUms.GetValue("Vwz"));
                            rsUms.SetValue("Vwz", rsZusatz.GetValue("Vwz"));
                            changed = true;
                        }
                        // A note is copied only when the transaction has none, so an existing note
                        // is never overwritten.
                        if (string.IsNullOrWhiteSpace(rsUms.GetValue("Notiz")) && !string.IsNullOrWhiteSpace(rsZusatz.GetValue("Notiz")))
                        {
                            rsUms.SetValue("Notiz", rsZusatz.GetValue("Notiz"));
                            changed = true;
                        }
                        // Umsätze ohne Time-Stamps aus klären, Status neu anlegen
                        if ((rsUms.GetLong("EditStatus") & 0x0001) == 0x0001)
                        {
                            // Status von NotFreigegeben -> Edit
                            rsUms.SetLong("EditStatus", rsUms.GetLong("EditStatus") & 0x2);
                            changed = true;
                        }
                        // Bit 0x1 was cleared above by masking with 0x2, e.g. EditStatus 3 becomes
                        // 2 and 1 becomes 0.
                        if (changed)
                            rsUms.Update();
                        rsUms.Close();
                    }
                    rsZusatz.MoveNext();
                }

                // alle Edit-Einträge in der DB löschen
                Log.Convert("Umsätze Edit-Einträge löschen");
                // Deletes all edit rows, matched or not, after their content has been moved into
                // Umsätze.
                User.Db.Execute("delete from UmsZusatz where Typ = " + UMSZUS_TYP_EDIT);
                // Transactions that had no edit row still carry bit 0x1: exactly 1 is reset to 0
                // here.
                rsUms.Open("select * from Umsätze where EditStatus = " + UMS_EDITSTATUS_EDIT, User.Db);
                if (!rsUms.EOF)
                {
                    while (!rsUms.EOF)
                    {
                        rsUms.SetLong("EditStatus", 0);
                        rsUms.MoveNext();
                    }
                    rsUms.Update();
                }
                rsUms.Close();
                // And 1 + 2 = 3 is reset to 2, keeping only bit 0x2.
                rsUms.Open("select * from Umsätze where EditStatus = " + (UMS_EDITSTATUS_EDIT + 2), User.Db);
                if (!rsUms.EOF)
                {
                    while (!rsUms.EOF)
                    {
                        rsUms.SetLong("EditStatus", 2);
                        rsUms.MoveNext();
                    }
                    rsUms.Update();
                }
                rsUms.Close();

                Log.Convert("Zahlungen");
                if (!User.Db.InsertColumn("Zahlungen", "MwSt", true))
                {
                    MessageBox.Show("Tabelle Zahlungen: Spalte MwSt konnte nicht angelegt werden", "Convert");
                    return false;
                }
                if (!User.Db.InsertColumn("Zahlungen", "Zuletzt", true))
                {
                    MessageBox.Show("Tabelle Zahlungen: Spalte Zuletzt konnte nicht angelegt werden", "Convert");
                    return false;
                }
                if (!User.Db.InsertColumn("Zahlungen", "SammelID", false))
                {
                    MessageBox.Show("Tabelle Zahlungen: Spalte SammelID konnte nicht angelegt werden", "Convert");
                    return false;
                }

                Log.Convert("BankDaten, SammelEinzel, DepotOrder, Rechnungen");
                // The || chain stops at the first failing InsertColumn; columns added before it
                // stay, and User.Db.LastError is shown.
                if (!User.Db.InsertColumn("BankDaten", "BPDVersion", false) || !User.Db.InsertColumn("BankDaten", "BPD", true)
                    || !User.Db.InsertColumn("SammelEinzel", "ZahlID", false) || !User.Db.InsertColumn("SammelEinzel", "Turnus", false)
                    || !User.Db.InsertColumn("DepotOrder", "Flag", false) || !User.Db.InsertColumn("Rechnungen", "KontoIDAusf", false))
                {
                    MessageBox.Show("Neue Spalten konnten nicht angelegt werden: " + User.Db.LastError, "Convert");
                    return false;
                }

                // Zahlungsverkehrstabelle neu anlegen
                progress.Progress = 90;
                Log.Convert("Create table Zahlungsverkehr");
                // If the table cannot be created the conversion stops. Inside it, Betrag is the
                // only column whose failure aborts the conversion.
                if (User.Db.CreateTable("Zahlungsverkehr"))
                {
                    Log.Convert("CreateTable erfolgreich");
                    if (!User.Db.InsertColumn("Zahlungsverkehr", "Betrag", true))
                    {
                        MessageBox.Show("Zahlungsverkehr: Spalte Betrag konnte nicht angelegt werden", "Convert");
                        return false;
                    }
                    User.Db.InsertColumn("Zahlungsverkehr", "KontoId", false);
                    User.Db.InsertColumn("Zahlungsverkehr", "Flags", false);
                    User.Db.InsertColumn("Zahlungsverkehr", "Status", false);
                    User.Db.InsertColumn("Zahlungsverkehr", "AuftragsId", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "Anzahl", false);
                    User.Db.InsertColumn("Zahlungsverkehr", "GutLast", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "AusführungsDatum", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "ErstellDatum", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "Einreichername", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "ZusatzInfo", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "DateiId", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "HashWert", true);
                    User.Db.InsertColumn("Zahlungsverkehr", "Zusatz", true);
                }
                else
                {
                    MessageBox.Show("Tabelle Zahlungsverkehr konnte nicht angelegt werden", "Convert");
                    return false;
                }
                Log.Convert("Convert to 800 finished");
                // Convert closes the progress window after this returns.
                progress.Progress = 95;
                return true;
            }
            catch (Exception ex)
            {
                // The log gets the full exception text with stack trace; the user sees only the
                // message.
                Log.Convert("Exception: " + ex.ToString());
                MessageBox.Show("Fehler bei der Konvertierung: " + Environment.NewLine + ex.Message, "Convert to 800");
                return false;
            }
        }
        /// <summary>
        /// Fixes the PdfPath setting. A configured existing folder is kept. Otherwise, when
        /// statements stored as files (InDB = 0) exist, the folder is taken from the newest one
        /// with a file name, with a trailing account-number folder removed, falling back to
        /// Global.PathAppData. The result is saved and frmAuszugConvert is shown. Without
        /// file-based statements nothing changes, and exceptions are only logged.
        /// </summary>
        private static void GetAuszugPfad()
        {
            try
            {
                string sPath = MibelixOption.Setting.PdfPath;
                Log.Convert("Auszugs-Pfad: " + sPath);
                // A path of two characters or fewer, e.g. "C:", is not accepted as a configured
                // folder.
                if (sPath != null && sPath.Length > 2 && Directory.Exists(sPath))
                {
                    Log.Convert("Pfad existiert");
                    return;
                }
                RecordSet rsAuszug = new RecordSet("SELECT * FROM Auszüge WHERE InDB = 0 ORDER BY ID", User.Db);
                if (!rsAuszug.EOF)
                {
                    Log.Convert("Auszüge vorhanden");
                    // eventuelles Verzeichnis aus Pfad mit Dateiname holen
                    rsAuszug.MoveLast();
                    while (!rsAuszug.EOF && !rsAuszug.BOF)
                    {
                        string s = rsAuszug.GetValue("Auszug");
                        if (!string.IsNullOrWhiteSpace(s))
                        {
                            // If this throws, sPath keeps its earlier value (at first the PdfPath
                            // setting), and that value can still end the loop.
                            try { sPath = Path.GetDirectoryName(s); }
                            catch (Exception ex)
                            {
                                Log.Convert("GetAuszug DirName: " + ex.Message);
                            }
                            if (!string.IsNullOrEmpty(sPath))
                                break;
                        }
                        rsAuszug.MovePrevious();
                    }
                    Log.Convert("Pfad in DB=" + sPath);
                    // letztes Verzeichnis vom Pfad entfernen: Konto-Nummer = Name
                    if (!string.IsNullOrEmpty(sPath))
                    {
                        // Example: "D:\Auszug\123456" for an account whose Kontonummer is 123456
                        // becomes "D:\Auszug".
                        string[] sAusz = sPath.Split(Path.DirectorySeparatorChar);
                        if (sAusz.Length > 1)
                        {
                            string sKtoLast = sAusz[sAusz.Length - 1];
                            Log.Convert("Last Element=" + sKtoLast);
                            // Uses the KontoID of the statement row the backward walk stopped on.
                            RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + rsAuszug.GetLong("KontoID"), User.Db);
                            string sKonto = rsKonto.GetValue("Kontonummer");
                            Log.Convert("Konto=" + sKonto);
                            if (sKtoLast == sKonto)
                                // letztes Verzeichnis entfernen, Rest wieder aufbauen
                                sPath = string.Join(Path.DirectorySeparatorChar.ToString(), sAusz, 0, sAusz.Length - 1);
                        }
                    }
                    // falls kein Pfad in DB -> AppData
                    if (string.IsNullOrWhiteSpace(sPath) || !Directory.Exists(sPath))
                    {
                        // Used when the derived path is empty or is not an existing folder.
                        sPath = Global.PathAppData;
                        Log.Convert("Pfad ungültig -> Pfad = " + sPath);
                    }
                    // Ensures a trailing separator, e.g. "D:\Auszug" becomes "D:\Auszug\".
                    if (!sPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        sPath += Path.DirectorySeparatorChar.ToString();
                    Log.Convert("Neuer Pfad für Auszüge = " + sPath);
                    MibelixOption.SetSetting(MibelixOption.mibelixSettings.PdfPath, sPath);

                    // The dialog opens only when file-based statements exist.
                    frmAuszugConvert f = new frmAuszugConvert();
                    f.ShowDialog();
                }
                rsAuszug.Close();
            }
            catch (Exception ex)
            {
                Log.Convert("GetAuszugPfad: " + ex.ToString());
            }
        }
        /// <summary>
        /// Runs only when PDF-format statements (Format 3) are stored in the database. It loads the
        /// PdfToBase64 assembly by name and calls clsPdfToBase64.Convert through reflection,
        /// passing the database path, a log file path and an empty string. A missing assembly and
        /// any failure inside the call are only logged.
        /// </summary>
        public static void ConvertPdfToBase64()
        {
            System.Reflection.Assembly lib = null;
            RecordSet rs = new RecordSet();
            int cnt = rs.SelectCount("SELECT COUNT(*) FROM Auszüge WHERE InDb = 1 AND Format = " + (int)Auszug.enPdf, User.Db);
            if (cnt > 0)
            {
                Log.Convert("Anzahl Auszüge im pdf-Format in DB: " + rs.RecordCount);
                // Assembly Reflection laden
                try
                {
                    lib = System.Reflection.Assembly.Load("PdfToBase64");
                    if (lib == null)
                        return;
                }
                catch (FileNotFoundException ex)
                {
                    Log.Convert(ex.Message);
                    return;
                }
                Log.Convert("Assembly loaded");
                // Namespace(!) Klasse
                try
                {
                    // The name must include the namespace. A null type makes CreateInstance throw,
                    // which the catch below logs.
                    Type type = lib.GetType("PdfToBase64.clsPdfToBase64");
                    // Instanz Erzeugen
                    object typeInstance = Activator.CreateInstance(type);
                    System.Reflection.MethodInfo method = type.GetMethod("Convert");
                    // Methode über Reflexion aufrufen
                    // Parameter-Liste
                    string dbname = User.DbPath;
                    string logName = Global.PathAppData + "ConvertPdf.log";
                    string noBase64 = "";
                    // The order must match the parameter list of Convert: database path, log file,
                    // then the empty string.
                    object[] p = new object[] { dbname, logName, noBase64 };
                    bool res = (bool)method.Invoke(typeInstance, p);
                }
                catch (Exception ex)
                {
                    Log.Convert(ex.Message);
                }
            }
        }
        /// <summary>
        /// Runs independently of the database version. It adds Signatur to Sammelaufträge only when
        /// User.Is4AugenPrinzip is set; a failure shows a message but is not reported to the
        /// caller.
        /// </summary>
        public static void CheckConvert4Augen()
        {
            if( User.Is4AugenPrinzip)
            {
                Log.Convert("Sammelaufträge für 4 Augen Prinzip");
                if (!User.Db.InsertColumn("Sammelaufträge", "Signatur", true))
                {
                    MessageBox.Show("Sammelaufträge: Spalte 'Signatur' konnte nicht angelegt werden", "Convert");
                }
            }
        }
    }
}
