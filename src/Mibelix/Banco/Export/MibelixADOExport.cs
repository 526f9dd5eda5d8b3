/*
 * Copies every user table of the source database, found through sqlite_master, into a new Access
 * file. The file is deleted, created through the ADOX COM catalog by late binding, and then opened
 * with OleDb. For each table a CREATE TABLE is issued, with columns renamed through mAccessNamen
 * and typed as INTEGER, DOUBLE or MEMO. Each row is then inserted with positional parameters, and
 * selected text values are re-encoded first. The window constructor runs the export synchronously,
 * stores the outcome, and closes the window as soon as it is loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Export
{
    /// <summary>
    /// Kopiert alle Tabellen der Datenbank in eine neue Access-Datenbank (.mdb, Jet 4.0; angelegt über ADOX).
    /// Grundlage der Übertragung auf den SQL-Server (017) und des automatischen ADO-Exports beim Beenden.
    /// Das Fenster zeigt den Fortschritt; ResultString ist leer, wenn alles übertragen wurde.
    /// Die Datei hat kein Kennwort: der SQL-Konverter (017) bekommt keins (sPwd, bei 017 die Server-Verbindung, bleibt ungenutzt).
    /// </summary>
    public class MibelixADOExport : Window
    {
        /// <summary>
        /// Set only once, from the return value of Exportieren in the constructor.
        /// </summary>
        public string ResultString { get; private set; } = "";
        // Spalten, die in Access anders heißen; 017 Vorschau benennt sie auf dem SQL-Server zurück.
        static readonly Dictionary<string, string> mAccessNamen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Aufträge.Memo", "MibelixMemo" }, { "Aufträge.TAN", "TANNummer" }, { "BankDaten.TAN", "TANNummer" },
            { "Bestand.Memo", "MibelixMemo" }, { "Daten.SQL", "SQLBefehl" }, { "Daten.Key", "Schluessel" },
            { "Empfänger.Memo", "MibelixMemo" }, { "Kategorien.Count", "Anzahl" }, { "Optionen.Convert", "Konvert" },
        };
        // Textspalten, in denen Tab und NUL als § und # stehen (017 Vorschau macht es rückgängig): Daten nur bei diesen Typen
        static readonly string[] mKodiert = { "Daten.Daten", "Daten.SQL", "Daten.Key", "Benutzer.Rechte" };
        /// <summary>
        /// Typ values of Daten rows whose listed text columns get the § / # encoding. Daten rows of
        /// any other Typ are copied unchanged.
        /// </summary>
        static readonly int[] mDatenTypen = { 1, 2, 6, 9, 109 };

        private readonly TextBlock mText = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };

        public MibelixADOExport(Connection db, string sMdb, string sPwd)
        {
            Title = "Export Access-Datenbank";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            Content = mText;
            // The whole export finishes here, before the window is shown. The progress callback
            // just replaces the text of mText.
            ResultString = Exportieren(db, sMdb, sPwd, s => mText.Text = s);
            // Closing on Loaded makes showing the window return right after the export, with
            // ResultString already set.
            Loaded += (o, e) => Close();
        }

        public static string Exportieren(Connection db, string sMdb, string sPwd, Action<string> Fortschritt)
        {
            try
            {
                // An existing file is removed first, because ADOX Catalog.Create expects a file
                // that does not exist yet.
                if (File.Exists(sMdb)) File.Delete(sMdb);
                string sConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sMdb;
                Type tCat = Type.GetTypeFromProgID("ADOX.Catalog");
                // GetTypeFromProgID returns null when the ADOX COM class is not registered on the
                // machine.
                if (tCat == null) return "Access-Datenbanken können auf diesem Rechner nicht angelegt werden (ADOX fehlt).";
                object cat = Activator.CreateInstance(tCat);
                // Create returns the open ADO connection to the new file. The next line closes it
                // so that OleDb can open the file afterwards.
                object con = tCat.InvokeMember("Create", System.Reflection.BindingFlags.InvokeMethod, null, cat, new object[] { sConn });
                con.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, con, null);

                using (var mdb = new OleDbConnection(sConn))
                {
                    mdb.Open();
                    // Internal sqlite_ tables are excluded. The table list is read completely
                    // before copying starts.
                    var rsT = new RecordSet("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", db);
                    var tabellen = new List<string>();
                    for (; !rsT.EOF; rsT.MoveNext()) tabellen.Add(rsT.GetValue("name"));
                    rsT.Close();
                    foreach (string sTab in tabellen)
                    {
                        Fortschritt("Tabelle " + sTab);
                        var rs = new RecordSet("SELECT * FROM [" + sTab + "]", db);
                        DataTable t = rs.DataSource();
                        // sp holds the target column names indexed by column ordinal. The CREATE
                        // TABLE and INSERT statements both use it, so renamed columns stay
                        // consistent between them.
                        string[] sp = t.Columns.Cast<DataColumn>().Select(c => "[" + (mAccessNamen.TryGetValue(sTab + "." + c.ColumnName, out string sA) ? sA : c.ColumnName) + "]").ToArray();
                        // long and int become INTEGER and double becomes DOUBLE. Every other
                        // column type, text included, becomes MEMO.
                        new OleDbCommand("CREATE TABLE [" + sTab + "] (" + string.Join(", ", t.Columns.Cast<DataColumn>().Select(c =>
                            sp[c.Ordinal] + " " + (c.DataType == typeof(long) || c.DataType == typeof(int) ? "INTEGER" : c.DataType == typeof(double) ? "DOUBLE" : "MEMO"))) + ")", mdb).ExecuteNonQuery();
                        foreach (DataRow r in t.Rows)
                        {
                            // OleDb binds ? placeholders by position, so the AddWithValue calls
                            // below must follow the column order of sp; the parameter names
                            // themselves do not matter.
                            var cmd = new OleDbCommand("INSERT INTO [" + sTab + "] (" + string.Join(", ", sp) + ") VALUES (" + string.Join(", ", sp.Select(s => "?")) + ")", mdb);
                            foreach (DataColumn c in t.Columns)
                            {
                                object v = r[c];
                                // Only columns listed in mKodiert are encoded. In Daten a row also
                                // needs a non-null Typ contained in mDatenTypen, while
                                // Benutzer.Rechte is encoded for every row. Example: a Daten row
                                // of Typ 2 holding "a\tb" is stored as "a§b"; with Typ 4 it stays
                                // unchanged.
                                if (v is string && mKodiert.Contains(sTab + "." + c.ColumnName) && (sTab != "Daten" || !(r["Typ"] is DBNull) && mDatenTypen.Contains(Convert.ToInt32(r["Typ"]))))
                                    v = ((string)v).Replace('\t', '§').Replace('\0', '#');
                                cmd.Parameters.AddWithValue("p" + c.Ordinal, v);
                            }
                            cmd.ExecuteNonQuery();
                        }
                        rs.Close();
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                // Any exception, from ADOX, the CREATE statements or an insert, is returned as a
                // message instead of being thrown.
                return "Fehler beim Export in das Access-Format: " + ex.Message;
            }
        }
    }
}
