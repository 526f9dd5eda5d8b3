/*
 * Converts the columns of a fixed set of SQL Server tables to nvarchar with set lengths by running
 * prepared ALTER statements through a Connection, and shows a progress dialog while it works.
 * AlterColunmns first rejects a null connection or one that is not SQL Server. It then drops
 * default constraints on Zahlungsverkehr in a loop, and after that runs the string arrays in list
 * order: Drop_Constraint first, then one array per table. Before each table array it reads the
 * table name out of that array's first statement and sends it with a percentage to the dialog. The
 * dialog lives in the static field prg, which NewProgress fills, SetProgress updates and
 * CloseProgress clears, so calls must follow that order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Mibelix;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.Db 
{
    /// <summary>
    /// Has no instance state; the only mutable shared state is the dialog reference prg, so two
    /// runs at the same time would share one field.
    /// </summary>
    public static class MibelixConvert
    {
        /// <summary>
        /// Progress dialog of the current run. NewProgress sets it, SetProgress reads it and
        /// CloseProgress resets it to null. SetProgress has no null check, so it may only be called
        /// between the other two.
        /// </summary>
        private static MibelixProgress prg;

        /// <summary>
        /// Returns true only after every statement in every array ran without an exception. Returns
        /// false when Db is null, when it is not a SQL Server connection, or when any step throws.
        /// Each of these four outcomes shows its own message box before returning, so callers need
        /// not report the result themselves.
        /// </summary>
        public static bool AlterColunmns(Connection Db)
        {
            // Checked before the type test because reading Db.DBType on a null reference would
            // throw, and that line sits outside the try block.
            if (Db == null)
            {
                MessageBox.Show("Die Datenbank ist nicht geöffnet", "SQL-Server: Spaltendefinitionen aktualisieren");
                return false;
            }
            // Only SQL Server is handled because every statement below uses T-SQL features such as
            // square-bracket names, sys.default_constraints and EXECUTE of a built string.
            if (Db.DBType != eDBType.SQL_Server)
            {
                MessageBox.Show("Die Spaltendefinitionen können nur mit die SQL-Server Lösung geändert werden", "SQL-Server: Spaltendefinitionen aktualisieren");
                return false;
            }
            // iAnzTab is the number of table arrays added after Drop_Constraint and is the base of
            // the percentage, so it must match that count. With 27 tables and iAnzTab still at 26,
            // the last step would report 26 * 100 / 25 = 104.
            int i, iPos = 0, iAnzTab = 26;
            // sTabel holds the table name shown in the dialog. iAnfang and iEnde mark where that
            // name starts and ends inside the first statement of each array.
            string sTabel = "";
            int iAnfang = 0, iEnde = 0;
            try
            {
                // Opened inside the try, so a failure anywhere after this point still reaches
                // CloseProgress in the catch block.
                NewProgress("SQL-Server Datenbank: Spaltendefinitionen aktualisieren", "Start" , false);
                
                // Reihenfolge wichtig
                List<string[]> list = new List<string[]>();
                // Drop_Constraint must run before Umsätze and Zahlungen. SQL Server refuses ALTER
                // COLUMN on a column that a default constraint depends on, so the Vwz, MwSt and
                // Zuletzt changes need those defaults gone first. It sits at index 0, which is why
                // the progress code skips the first entry.
                list.Add(Drop_Constraint);
                // From here on each entry is one table. Its list index drives the percentage, and
                // its first statement supplies the name for the dialog.
                list.Add(Aufträge);
                list.Add(Auszüge);
                list.Add(BankDaten);
                list.Add(Benutzer);
                list.Add(Bestand);
                list.Add(Daten);
                list.Add(Depot);
                list.Add(DepotOrder);
                list.Add(DepotVerlauf);
                list.Add(Empfänger);
                list.Add(Farben);
                list.Add(Gruppen);
                list.Add(Kategorien);
                list.Add(Konten);
                list.Add(Kostenstellen);
                list.Add(OffeneUmsätze);
                list.Add(Optionen);
                list.Add(Planung);
                list.Add(Rechnungen);
                list.Add(Regeln);
                list.Add(Sammelaufträge);
                list.Add(SammelEinzel);
                list.Add(Umsätze);
                list.Add(UmsZusatz);
                list.Add(Zahlungen);
                // Zahlungsverkehr is last, so reaching it sets the bar to (26 - 1) * 100 / 25 =
                // 100 before its statements run.
                list.Add(Zahlungsverkehr);

                // Ein Constraints bekomme ich nicht entfernt, da der Name nicht statisch ist: DF__Zahlungen__MwSt____?????????????. Aber zur Laufzeit auswertbar.
                for (i = 0; i < 15; i++)
                {
                    // The SELECT assigns one name to @var0, so each run drops at most one default
                    // constraint on Zahlungsverkehr whose name contains Zahlungsv. Repeating the
                    // batch removes up to 15 of them. Once none are left, @var0 stays NULL and the
                    // batch does nothing. This loop finishes before any ALTER COLUMN on that
                    // table, which comes last in the list.
                    Db.Execute(Drop_Constraint_ZV[0]);          // Constraint entfernen
                }

                // The list order is the execution order, and all statements of one array run
                // before the next array starts.
                foreach (var sAr in list)
                {
                    // Index 0 is Drop_Constraint. Its statements contain no "ALTER COLUMN", so
                    // IndexOf would return -1 and Substring would throw if a name were parsed from
                    // it.
                    if (iPos > 0)           // erste Eintrag überspringen
                    {
                        // "[dbo]" is five characters and ".[" two more, so adding 7 lands on the
                        // first character of the table name. In "ALTER TABLE[dbo].[Daten] ALTER
                        // COLUMN …", "[dbo]" starts at 11, so iAnfang is 18, the D of Daten.
                        iAnfang = sAr[0].IndexOf("[dbo]") + 7;
                        // Steps back over the space and the closing bracket in front of "ALTER
                        // COLUMN". In the Daten example "ALTER COLUMN" starts at 25, so iEnde is
                        // 23, the position of "]".
                        iEnde = sAr[0].IndexOf("ALTER COLUMN") - 2;
                        // The length is iEnde - iAnfang, here 23 - 18 = 5, which gives "Daten".
                        // The parse needs "[dbo].[" right before the name and exactly one
                        // character between "]" and "ALTER COLUMN" in the first statement.
                        // Otherwise the name is cut wrong or Substring throws, and the catch block
                        // ends the run.
                        sTabel = sAr[0].Substring(iAnfang, (iEnde - iAnfang));
                        // Uses integer division and is reported before the table's statements run.
                        // Aufträge (iPos 1) shows 0, Auszüge 4, BankDaten 8 and Zahlungsverkehr
                        // (iPos 26) 100.
                        SetProgress(((iPos - 1) * 100) / (iAnzTab-1), sTabel);
                    }
                    // Incremented after the check, so each table's iPos equals its index in the
                    // list, and Aufträge is handled with iPos 1.
                    iPos++;
                    // Statements run one at a time in array order, so the constraint drops inside
                    // Zahlungen run before the MwSt and Zuletzt changes that need them.
                    for (i = 0; i < sAr.Length; i++)
                    {
                        // Any exception stops the run at this statement. This method opens no
                        // transaction, so statements that already ran are not undone here.
                        Db.Execute(sAr[i]);
                    }
                }
                // Reached only when every statement of every array ran. The dialog is closed
                // before the modal message box appears.
                CloseProgress();
                MessageBox.Show("Die Spaltendefinitionen wurde erfoglreich aktuaslisiert", "SQL-Server: Spaltendefinitionen aktualisieren");               
            }
            catch (Exception ex)
            {
                // CloseProgress checks for null, so this call also works when NewProgress failed
                // before prg was set.
                CloseProgress();
                // Only the exception message is added after a blank line. The text of the failing
                // statement is not shown.
                MessageBox.Show("Ein Fehler ist aufgetreten!\r\nBitte versuchen Sie es erneut\r\n\r\n" + ex.Message, "SQL-Server: Spaltendefinitionen aktualisieren");
                return false;
            }
    
            return true;
        }


        #region Progress

        /// <summary>
        /// Replaces any earlier dialog reference without closing that dialog, so every NewProgress
        /// should be paired with its own CloseProgress before the next one. bCancel is passed
        /// straight to the dialog constructor; AlterColunmns passes false.
        /// </summary>
        private static void NewProgress(string sTitel, string sText, bool bCancel)
        {
            // The minimum width is set before Show, so the dialog appears at that size from the
            // start.
            prg = new MibelixProgress(sTitel, sText, bCancel);
            prg.MinWidth = 400;
            prg.Show();
        }
        /// <summary>
        /// Closes the dialog and drops the reference, so a second call in a row does nothing
        /// because prg is then null.
        /// </summary>
        private static void CloseProgress()
        {
            if (prg == null) return;
            prg.Close();
            prg = null;
        }
        
        /// <summary>
        /// dPcnt goes to the dialog as it is, without clamping; AlterColunmns only passes values
        /// from 0 to 100. sText replaces the dialog text and falls back to "Fortschritt: " when
        /// omitted, which AlterColunmns never does.
        /// </summary>
        private static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            // Throws NullReferenceException if no dialog is open, that is, before NewProgress or
            // after CloseProgress.
            prg.Progress = dPcnt;
            prg.Text = sText;
        }
        #endregion

        #region SQLAuflistung
        /// <summary>
        /// Aufträge runs first after Drop_Constraint. Each statement changes one column to nvarchar
        /// of the given length, and "(max)" makes it the large-value type. If existing data is
        /// longer than a new length, SQL Server rejects the statement and the catch ends the whole
        /// run.
        /// </summary>
        private static string[] Aufträge = new string[] {
            "ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Kennung][nvarchar](16) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EmpfKonto] [nvarchar] (72) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EmpfBLZ] [nvarchar] (72) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [BankLand] [nvarchar] (12) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Betrag] [nvarchar] (32) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Währung] [nvarchar] (4) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Name] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Vwz] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [AusfDatum] [nvarchar] (8) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [DatumVon] [nvarchar] (8) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [DatumBis] [nvarchar] (8) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [TextSchl] [nvarchar] (8) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zeiteinheit] [nvarchar] (8) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [AuftragsID] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Memo] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [TAN] [nvarchar] (28) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [ErrText] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Datum] [nvarchar] (255) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zeit] [nvarchar] (16) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Signatur] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [GläubigerID] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Mandatsref] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [EndToEndId] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Notiz] [nvarchar] (max) "
            ,"ALTER TABLE[dbo].[Aufträge] ALTER COLUMN [Zusatz] [nvarchar] (max) "
        };
        /// <summary>
        /// Some statements here have two spaces before "[nvarchar]". SQL does not care, and the
        /// name parse never looks past "ALTER COLUMN".
        /// </summary>
        private static string[] Auszüge = new string[] {
            "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Jahr][nvarchar](4) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Erstellart]  [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Datum]  [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [DatumVon]  [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [DatumBis]  [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [Auszug]  [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [InfoRechnung]  [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [InfoKunde]  [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Auszüge] ALTER COLUMN [AuszugName] [nvarchar] (max) "
        };
        /// <summary>
        /// Only the first statement, for Benutzerkennung, is parsed for the name. The order of the
        /// remaining column changes does not affect progress.
        /// </summary>
        private static string[] BankDaten = new string[] {
            "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Benutzerkennung][nvarchar](64) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [MediumName]  [nvarchar] (32) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [KundenID] [nvarchar] (64) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Bankleitzahl] [nvarchar] (24) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankName][nvarchar] (255) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Kommunikationsadresse]  [nvarchar] (252) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Zusatz]  [nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [SicherheitsDatei] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [PIN][nvarchar] (80) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [Versionen] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [INIBriefDatum] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [INIBriefUhrzeit]  [nvarchar] (16) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [GVs][nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TAN][nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANVerfahren][nvarchar] (4) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANVerfErlaubt]  [nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANMediumBez][nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [FreistellBetrag]  [nvarchar] (16) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [TANMedien][nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankKey1]  [nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [BankKey2]  [nvarchar] (max) "
            , "ALTER TABLE[dbo].[BankDaten] ALTER COLUMN [EbicsVersion]  [nvarchar] (8) "
        };
        /// <summary>
        /// "ALTER COLUMN[Name]" has no space after COLUMN, which does not matter because only the
        /// text before "ALTER COLUMN" is parsed. The name still comes out as Benutzer.
        /// </summary>
        private static string[] Benutzer = new string[] {
            "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Name][nvarchar](80) "
            , "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Pwd] [nvarchar] (104) "
            , "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Rechte] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Medien] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Benutzer] ALTER COLUMN[Zusatz] [nvarchar] (max)"
        };
        /// <summary>
        /// Bestand follows Benutzer and shows 16 percent, from (5 - 1) * 100 / 25.
        /// </summary>
        private static string[] Bestand = new string[] {
            "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Kennung][nvarchar](8) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EmpfKonto] [nvarchar] (72) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EmpfBLZ] [nvarchar] (24) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Name] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Währung] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Betrag] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Textschl] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Vwz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Notiz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [AusfDatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [AuftragsID] [nvarchar] (100) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Erstmals] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Zeiteinheit] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Letztmals] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Memo] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [EndToEndId] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [Abgleich] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Bestand] ALTER COLUMN [BuchungsID] [nvarchar] (12) "
        };
        /// <summary>
        /// The table and one of its columns share the name Daten. The parse uses the first "[dbo]"
        /// and the first "ALTER COLUMN", so column names never enter the result. Square brackets
        /// let a keyword like KEY serve as a column name.
        /// </summary>
        private static string[] Daten = new string[] {
            "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Datum][nvarchar](255) "
            , "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Zeit] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Titel] [nvarchar] (100) "
            , "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Daten] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Daten] ALTER COLUMN [SQL] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Daten] ALTER COLUMN [Key] [nvarchar] (max)"
        };
        /// <summary>
        /// Depot is altered before DepotOrder and DepotVerlauf, but no statement here depends on
        /// another table, so only the progress order follows the list.
        /// </summary>
        private static string[] Depot = new string[] {
            "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Anzahl][nvarchar](16) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Saldo] [nvarchar] (64) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Waehrung] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WKN] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [ISIN] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WPName] [nvarchar] (128) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [WPArt] [nvarchar] (20) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursPreis] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursWaehrung] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursDatum] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursZeit] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KursBoerse] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KaufPreis] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [KaufDatum] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Qualifier] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Saldo_Code] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgWaehrung1] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgWaehrung2] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [xchgKurs] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Depot] ALTER COLUMN [Gebuehren] [nvarchar] (16) "
        };
        /// <summary>
        /// DepotOrder shows (8 - 1) * 100 / 25 = 28 percent when its first statement starts.
        /// </summary>
        private static string[] DepotOrder = new string[] {
            "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [AuftragsID][nvarchar](100) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Ordernummer] [nvarchar] (100) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [WKN] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [ISIN] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [WPName] [nvarchar] (128) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Boerse] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Menge] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Kaufpreis] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Einheit] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Waehrung] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitMenge] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitArt] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [LimitStatus] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Gueltigkeit] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [GueltDatum] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Sonder] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Zusatz] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Fon] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [OrderID] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Datum] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[DepotOrder] ALTER COLUMN [Zeit] [nvarchar] (16) "
        };
        /// <summary>
        /// DepotVerlauf has only four statements, so its progress step passes quickly.
        /// </summary>
        private static string[] DepotVerlauf = new string[] {
            "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Anzahl][nvarchar](16) "
            , "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Saldo] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [KursPreis] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[DepotVerlauf] ALTER COLUMN [Datum] [nvarchar] (16) "
        };
        /// <summary>
        /// The ä in Empfänger comes through the parse unchanged, because the name is taken by plain
        /// string indexing.
        /// </summary>
        private static string[] Empfänger = new string[] {
            "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Name][nvarchar](255) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [KontoNummer] [nvarchar] (72) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Bankleitzahl] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [BankName] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [BankOrt] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Strasse] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Ort] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Telefon] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Notiz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Datum] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Skonto] [nvarchar] (12) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Memo] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Betrag] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [VWZ] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Empfänger] ALTER COLUMN [Mandatsref] [nvarchar] (max) "
        };
        /// <summary>
        /// There is a space between TABLE and "[dbo]". The parse starts at "[dbo]", so text before
        /// it does not change the result.
        /// </summary>
        private static string[] Farben = new string[] {
            "ALTER TABLE [dbo].[Farben] ALTER COLUMN [Name] [nvarchar](64) "
        };
        /// <summary>
        /// Starts with mixed-case "Alter". T-SQL keywords ignore case, and the parse only searches
        /// for "[dbo]" and upper-case "ALTER COLUMN", which is written in upper case here.
        /// </summary>
        private static string[] Gruppen = new string[] {
            "Alter TABLE [dbo].[Gruppen] ALTER COLUMN [Name] [nvarchar](64)"
        };
        /// <summary>
        /// Kategorien is handled like the other one-table arrays, with no constraint drop needed
        /// before its columns change.
        /// </summary>
        private static string[] Kategorien = new string[] {
            "ALTER TABLE [dbo].[Kategorien] ALTER COLUMN [Kategorie] [nvarchar](128)"
            ,"ALTER TABLE [dbo].[Kategorien] ALTER COLUMN [Zusatz] [nvarchar](max)"
        };
        /// <summary>
        /// Konten has the longest column list. Its first statement, for KontoNummer, gives the
        /// name, and all statements still run one by one.
        /// </summary>
        private static string[] Konten = new string[] {
            "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoNummer][nvarchar](max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoName] [nvarchar] (200) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BLZ_Konto] [nvarchar] (24) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [UnterKonto] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KundenID] [nvarchar] (64) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [IBAN] [nvarchar] (72) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BIC] [nvarchar] (24) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Name] [nvarchar] (200) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Strasse] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Ort] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kontowährung] [nvarchar] (12) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kontoproduktbezeichnung] [nvarchar] (52) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitArt] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitBetrag] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontolimitWährung] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Saldo] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoVorgemerkt] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Kreditlinie] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BetragVerfügbar] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [GVs] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [UmsStand] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [DAStand] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [TUStand] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoStand] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoDatum] [nvarchar] (12) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoZeit] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [SaldoAbruf] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoMax] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoMin] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugDatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugNext] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AnlageGrenze] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Icon] [nvarchar] (20) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Medien] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Notiz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Sollzins] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Habenzins] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [Ueberziehungszins] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [KontoInfos] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [EbicsOrders] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [BenutzerMedien] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [AuszugPfad] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Konten] ALTER COLUMN [PIN] [nvarchar] (80) "
        };
        /// <summary>
        /// A tab follows "ALTER COLUMN". Only the single character before "ALTER COLUMN" matters to
        /// the parse, so the tab has no effect on the name.
        /// </summary>
        private static string[] Kostenstellen = new string[] {
            "ALTER TABLE [dbo].[Kostenstellen] ALTER COLUMN\t[Name] [nvarchar](255)"
        };
        /// <summary>
        /// OffeneUmsätze shows (16 - 1) * 100 / 25 = 60 percent when it starts.
        /// </summary>
        private static string[] OffeneUmsätze = new string[] {
            "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Buchungsdatum][nvarchar](8) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Wertstellungsdatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [KontoNummer] [nvarchar] (72) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [KontoWährung] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [BLZ_Konto] [nvarchar] (72) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [UnterKonto] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Name] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Währung] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Betrag] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[OffeneUmsätze] ALTER COLUMN [Vwz] [nvarchar] (max) "
        };
        /// <summary>
        /// All three Optionen columns become nvarchar(max).
        /// </summary>
        private static string[] Optionen = new string[] {
            "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Passwort][nvarchar](max) "
            , "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Benutzer] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Optionen] ALTER COLUMN [Zusatz] [nvarchar] (max) "
        };
        /// <summary>
        /// Planung follows Optionen in the list and shows 68 percent, from (18 - 1) * 100 / 25.
        /// </summary>
        private static string[] Planung = new string[] {
            "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Betrag][nvarchar](32) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Notiz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Erstmals] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zeiteinheit] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Letztmals] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Individuell] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Anpassung] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [AutoZeit] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zusatz1] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Planung] ALTER COLUMN [Zusatz2] [nvarchar] (max) "
        };
        /// <summary>
        /// The first statement starts with an extra space, which does not matter because the parse
        /// looks for "[dbo]" and "ALTER COLUMN" rather than fixed positions.
        /// </summary>
        private static string[] Rechnungen = new string[] {
             "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Skonto][nvarchar](8) "
            , "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [SkontoDatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Faellig] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [Notiz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Rechnungen] ALTER COLUMN [AuftragDatum] [nvarchar] (255) "
        };
        /// <summary>
        /// All three Regeln columns become nvarchar(max).
        /// </summary>
        private static string[] Regeln = new string[] {
             "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Regel][nvarchar](max) "
            , "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Daten] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Regeln] ALTER COLUMN [Zusatz] [nvarchar] (max) "
        };
        /// <summary>
        /// Sammelaufträge is list index 21, so it shows 80 percent before its statements run.
        /// </summary>
        private static string[] Sammelaufträge = new string[] {
            "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Kennung][nvarchar](8) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [NextTermin] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Name] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Währung] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Betrag] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [AusfDatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [RefNr] [nvarchar] (64) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Datum] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Zeit] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [AuftragsID] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [GläubigerID] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Sequenz] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Xml] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Sammelaufträge] ALTER COLUMN [Zusatz] [nvarchar] (max) "
        };
        /// <summary>
        /// Later statements have two spaces before "ALTER COLUMN", which would move iEnde by one.
        /// Only the first statement is parsed, and it has one space.
        /// </summary>
        private static string[] SammelEinzel = new string[] {
            "ALTER TABLE [dbo].[SammelEinzel] ALTER COLUMN  [Kennung] [nvarchar](8) "
            , "ALTER TABLE [dbo].[SammelEinzel] ALTER COLUMN  [BLZ_Empf] [nvarchar](24) "
            , "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Konto_Empf] [nvarchar] (72) "
            , "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Name] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Währung] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Betrag] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[SammelEinzel] ALTER COLUMN  [Vwz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [TextSchl] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [NextTermin] [nvarchar] (255) "
            , "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Zusatz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [Mandatsref] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[SammelEinzel]  ALTER COLUMN [EndToEndId] [nvarchar] (max) "
        };
        /// <summary>
        /// The Vwz change here needs the default on Umsätze.Vwz gone, which Drop_Constraint removed
        /// at the start of the list.
        /// </summary>
        private static string[] Umsätze = new string[] {
             "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BuchungsID][nvarchar](32) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [KontoNummer] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [KontoWährung] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BLZ_Konto] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Name] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Währung] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Betrag] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SaldoVor] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SaldoNach] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Vwz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Notiz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Wertstellungsdatum] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Buchungsdatum] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [AuswDatum] [nvarchar] (50) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Buchungstext] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [BuchungsSchlüssel] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Primanota] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Referenz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Bankreferenz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [GVCode] [nvarchar] (12) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Datei] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Regeln] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Netto] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Gebuehr] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [EndToEndId] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [MandatsRef] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [GläubigerID] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [SEPA] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Name_Original] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Umsätze] ALTER COLUMN [Vwz_Original] [nvarchar] (max) "
        };
        /// <summary>
        /// UmsZusatz runs after Umsätze and before Zahlungen. Its BuchungsID ends up at 12 while
        /// Umsätze gets 32, because each array sets its own widths.
        /// </summary>
        private static string[] UmsZusatz = new string[] {
             "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [BuchungsID][nvarchar](12) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [KontoNummer] [nvarchar] (72) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [BLZ_Konto] [nvarchar] (24) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Betrag] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [SaldoVor] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [SaldoNach] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Name] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Vwz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Wertstellungsdatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Buchungsdatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [AuswDatum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[UmsZusatz] ALTER COLUMN [Notiz] [nvarchar] (max) "
        };
        /// <summary>
        /// Contains its own drops of the MwSt and Zuletzt defaults right before those columns
        /// change. After Drop_Constraint has run, these usually find nothing and do nothing. In
        /// LIKE, "_" matches any single character, so "__" matches the two underscores of a
        /// generated name.
        /// </summary>
        private static string[] Zahlungen = new string[] {
             "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Kennung][nvarchar](8) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Währung] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Betrag] [nvarchar] (32) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Vwz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [TextSchl] [nvarchar] (4) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Erstmals] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [NextTermin] [nvarchar] (16) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Letztmals] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Datum] [nvarchar] (8) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Notiz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Daten] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Zusatz] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [EndToEndId] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Mandatsref] [nvarchar] (max) "
            , "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__MwSt%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')"
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [MwSt] [nvarchar] (max) "
            , "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__Zulet%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')"
            , "ALTER TABLE[dbo].[Zahlungen] ALTER COLUMN [Zuletzt] [nvarchar] (max) "
        };
        /// <summary>
        /// Has no constraint drops of its own. It relies on the repeated Drop_Constraint_ZV loop
        /// that runs at the start of AlterColunmns, before any array.
        /// </summary>
        private static string[] Zahlungsverkehr = new string[] {
             "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Betrag][nvarchar](max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [AuftragsId] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [GutLast] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [AusführungsDatum] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [ErstellDatum] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Einreichername] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [ZusatzInfo] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [DateiId] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [HashWert] [nvarchar] (max) "
            , "ALTER TABLE[dbo].[Zahlungsverkehr] ALTER COLUMN [Zusatz] [nvarchar] (max) "
        };



        /// <summary>
        /// Each batch looks up a default constraint on the named table whose name matches the LIKE
        /// pattern and drops it through EXECUTE. The name is only known at run time, so the DROP
        /// statement has to be built as a string. Each batch removes at most one constraint and
        /// does nothing when none matches.
        /// </summary>
        private static string[] Drop_Constraint = new string[] {
            "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Umsätze') AND name like '%Umsätze__Vwz%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Umsätze] DROP CONSTRAINT [' + @var0 + ']')"
            , "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__MwSt%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')"
            , "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungen') AND name like '%Zahlungen__Zulet%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungen] DROP CONSTRAINT [' + @var0 + ']')"
        };

        /// <summary>
        /// Only index 0 is ever used, in the loop that runs 15 times. The pattern '%Zahlungsv%'
        /// matches any default constraint name on that table containing the text, so one run is
        /// needed per constraint.
        /// </summary>
        private static string[] Drop_Constraint_ZV = new string[] {
            "DECLARE @var0 nvarchar(128) SELECT @var0 = name FROM sys.default_constraints WHERE parent_object_id = object_id(N'dbo.Zahlungsverkehr') AND name like '%Zahlungsv%'; IF @var0 IS NOT NULL EXECUTE('ALTER TABLE [dbo].[Zahlungsverkehr] DROP CONSTRAINT [' + @var0 + ']')"
        };
        #endregion

    }
}
