/*
 * Second wizard page whose Plausi performs the whole conversion as one sequence. It exports the
 * current database to an Access file through the export dialog, then runs an external converter
 * that moves that file to the server database. It then rewrites escaped characters in the Daten
 * and Benutzer tables and renames several columns. Each step writes a status line to the list, and
 * any failure stops the sequence and returns false with gResult left at 0.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using System.Windows.Input;
using System.Windows.Shapes;

using Mibelix.Banco.Db;
using System.Diagnostics;

namespace Mibelix.Banco.SQLConvert
{
    /// <summary>
    /// Interaktionslogik für Vorschau.xaml
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        public Vorschau()
        {
            InitializeComponent();
        }
        public Grid GetGrid()
        {
            return grd;
        }
        public override bool OnLoad()
        {
            return true;
        }
        public override bool Plausi()
        {
            try
            {
                // Reset first so that a failed attempt reports 0 even if an earlier run had set 1.
                Global.gResult = 0;
                // All three paths sit beside the current database file. For example, a DBPath of
                // C:\Data\Bank.xyz gives C:\Data\Bank.mdb and C:\Data\Bank.alfsql8, with the log
                // at C:\Data\AdoExport.log.
                string mdb = System.IO.Path.GetDirectoryName(Global.gDB.DBPath()) + "\\" + System.IO.Path.GetFileNameWithoutExtension(Global.gDB.DBPath()) + ".mdb";
                string dbServer = System.IO.Path.GetDirectoryName(Global.gDB.DBPath()) + "\\" + System.IO.Path.GetFileNameWithoutExtension(Global.gDB.DBPath()) + ".alfsql8";
                string log = System.IO.Path.GetDirectoryName(Global.gDB.DBPath()) + "\\AdoExport.log";
                int nConvOk = 0;
                this.lst.Visibility = System.Windows.Visibility.Visible;
                this.lst.Items.Add("Ihre Datenbank wird in das Access-Format konvertiert");

                Export.MibelixADOExport frm = new Export.MibelixADOExport(Global.gDB, mdb, Global.pwdSql);
                frm.ShowDialog();
                // A non-empty ResultString from the export dialog means the export failed; its
                // text is listed and every later step is skipped.
                string s = frm.ResultString;
                if (s != "")
                {
                    this.lst.Items.Add(s);
                    return false;
                }

                try
                {
                    this.lst.Items.Add("Die Konvertierung in das Access-Format wurde erfolgreich abgeschlossen");
                    this.lst.Items.Add("Die Access-Datenbank wird auf den SQL-Server übertragen");
                    // The tools setting is joined directly to the file name, so it must end with a
                    // path separator.
                    string prog = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.mibelixPathTools) + "MibelixDbKonverter.exe";

                    ProcessStartInfo paintProcess = new ProcessStartInfo();
                    paintProcess.FileName = prog;
                    // The three paths are quoted so that paths containing spaces still arrive as
                    // single arguments.
                    paintProcess.Arguments = "-mdbpath \"" + mdb + "\" -dbserverpath \"" + dbServer + "\" -logpath \"" + log  + "\"";
                    Process AdoKonverterProc = Process.Start(paintProcess);
                    int id = AdoKonverterProc.Id;
                    Process pr = Process.GetProcessById(id);
                    // Blocks this page until the converter exits, so the following steps only run
                    // on the finished server database.
                    pr.WaitForExit();
                    nConvOk = AdoKonverterProc.ExitCode;
                }
                catch(Exception e)
                {
                    this.lst.Items.Add(e.Message);
                    return false;
                }
                // An exit code of 0 or below is treated as cancellation; only positive codes
                // continue.
                if (nConvOk < 1)
                {
                    this.lst.Items.Add("SQL-Konverter wurde abgebrochen");
                    return false;
                }
                this.lst.Items.Add("Die Übertragung auf den SQL-Server wurde erfolgreich abgeschlossen");
                this.lst.Items.Add("Die Daten werden auf dem SQL-Server bearbeitet");

                // *** Daten converten
                Connection dbIpone = new Connection(dbServer);
                // Opens the database at the path passed to the converter as -dbserverpath and
                // walks every row of Daten.
                RecordSet rsIconvert = new RecordSet("Select * from Daten", dbIpone);
                rsIconvert.MoveFirst();
                String sTxt = "";
                Int32 iTyp = 0;
                while (!rsIconvert.EOF)
                {
                    iTyp = rsIconvert.GetLong("Typ");
                    // Only rows with these Typ values are rewritten. In Daten, SQLBefehl and
                    // Schluessel, each § becomes a tab and each # becomes a NUL character, and the
                    // row is saved before moving on.
                    if (iTyp == 1 || iTyp == 2 || iTyp == 6 || iTyp == 9 || iTyp == 109)
                    {
                        sTxt = rsIconvert.GetValue("Daten");
                        sTxt = sTxt.Replace('§', '\t');
                        sTxt = sTxt.Replace('#', '\0');
                        rsIconvert.SetValue("Daten", sTxt);
                        sTxt = rsIconvert.GetValue("SQLBefehl");
                        sTxt = sTxt.Replace('§', '\t');
                        sTxt = sTxt.Replace('#', '\0');
                        rsIconvert.SetValue("SQLBefehl", sTxt);
                        sTxt = rsIconvert.GetValue("Schluessel");
                        sTxt = sTxt.Replace('§', '\t');
                        sTxt = sTxt.Replace('#', '\0');
                        rsIconvert.SetValue("Schluessel", sTxt);
                        rsIconvert.Update();
                    }
                    rsIconvert.MoveNext();
                }
                rsIconvert.Close();

                // *** Benutzer converten
                rsIconvert = new RecordSet("Select * from Benutzer", dbIpone);
                rsIconvert.MoveFirst();
                sTxt = "";
                iTyp = 0;
                while (!rsIconvert.EOF)
                {
                    // Every Benutzer row gets the same replacement in Rechte: § becomes a tab and
                    // # becomes a NUL character.
                    sTxt = rsIconvert.GetValue("Rechte");
                    sTxt = sTxt.Replace('§', '\t');
                    sTxt = sTxt.Replace('#', '\0');
                    rsIconvert.SetValue("Rechte", sTxt);
                    rsIconvert.Update();
                    rsIconvert.MoveNext();
                }
                // *** rename  Colums
                this.lst.Items.Add("Die Datenbank Spalten werden bearbeitet");
                // sp_rename is the SQL Server rename procedure. These renames must come after the
                // data passes, because the loops above still address the old names SQLBefehl and
                // Schluessel.
                dbIpone.Execute("sp_rename 'dbo.Aufträge.MibelixMemo', 'Memo', 'COLUMN';");
                dbIpone.Execute("sp_rename 'dbo.Aufträge.TANNummer', 'TAN', 'COLUMN'");
                dbIpone.Execute("sp_rename 'dbo.Bankdaten.TANNummer', 'TAN', 'COLUMN'");
                dbIpone.Execute("sp_rename 'dbo.Bestand.MibelixMemo', 'Memo', 'COLUMN';");
                dbIpone.Execute("sp_rename 'dbo.Daten.SQLBefehl', 'SQL', 'COLUMN';");
                dbIpone.Execute("sp_rename 'dbo.Daten.Schluessel', 'Key', 'COLUMN';");
                dbIpone.Execute("sp_rename 'dbo.Empfänger.MibelixMemo', 'Memo', 'COLUMN';");
                dbIpone.Execute("sp_rename 'dbo.Kategorien.Anzahl', 'Count', 'COLUMN';");
                dbIpone.Execute("sp_rename 'dbo.Optionen.Konvert', 'Convert', 'COLUMN';");
            }
            catch(Exception e)
            {
               // Any exception from the export, the record loops or the renames ends up here; the
               // message goes both to the list and to a message box.
               this.lst.Items.Add("Ein Fehler ist aufgetreten:");
               this.lst.Items.Add(e.Message);
               MessageBox.Show(e.Message, "Konvert Datenbank nach SQL-Server");
               return false;
            }
            this.lst.Items.Add("Konvertierung erfolgreich");
            // The original connection is closed only after success, and gResult becomes 1 for the
            // host window's Result property.
            Global.gDB.Close();
            Global.gResult = 1;
            
            return true;
        }
    }
}
