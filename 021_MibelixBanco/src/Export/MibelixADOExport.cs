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
    /// </summary>
    public class MibelixADOExport : Window
    {
        public string ResultString { get; private set; } = "";
        private readonly TextBlock mText = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };

        public MibelixADOExport(Connection db, string sMdb, string sPwd)
        {
            Title = "Export Access-Datenbank";
            Width = 420;
            SizeToContent = SizeToContent.Height;
            Content = mText;
            ResultString = Exportieren(db, sMdb, sPwd, s => mText.Text = s);
            Loaded += (o, e) => Close();
        }

        public static string Exportieren(Connection db, string sMdb, string sPwd, Action<string> Fortschritt)
        {
            try
            {
                if (File.Exists(sMdb)) File.Delete(sMdb);
                string sConn = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sMdb + (sPwd != "" ? ";Jet OLEDB:Database Password=" + sPwd : "");
                Type tCat = Type.GetTypeFromProgID("ADOX.Catalog");
                if (tCat == null) return "Access-Datenbanken können auf diesem Rechner nicht angelegt werden (ADOX fehlt).";
                object cat = Activator.CreateInstance(tCat);
                object con = tCat.InvokeMember("Create", System.Reflection.BindingFlags.InvokeMethod, null, cat, new object[] { sConn });
                con.GetType().InvokeMember("Close", System.Reflection.BindingFlags.InvokeMethod, null, con, null);

                using (var mdb = new OleDbConnection(sConn))
                {
                    mdb.Open();
                    var rsT = new RecordSet("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", db);
                    var tabellen = new List<string>();
                    for (; !rsT.EOF; rsT.MoveNext()) tabellen.Add(rsT.GetValue("name"));
                    rsT.Close();
                    foreach (string sTab in tabellen)
                    {
                        Fortschritt("Tabelle " + sTab);
                        var rs = new RecordSet("SELECT * FROM [" + sTab + "]", db);
                        DataTable t = rs.DataSource();
                        string[] sp = t.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]").ToArray();
                        new OleDbCommand("CREATE TABLE [" + sTab + "] (" + string.Join(", ", t.Columns.Cast<DataColumn>().Select(c =>
                            "[" + c.ColumnName + "] " + (c.DataType == typeof(long) || c.DataType == typeof(int) ? "INTEGER" : c.DataType == typeof(double) ? "DOUBLE" : "MEMO"))) + ")", mdb).ExecuteNonQuery();
                        foreach (DataRow r in t.Rows)
                        {
                            var cmd = new OleDbCommand("INSERT INTO [" + sTab + "] (" + string.Join(", ", sp) + ") VALUES (" + string.Join(", ", sp.Select(s => "?")) + ")", mdb);
                            foreach (DataColumn c in t.Columns) cmd.Parameters.AddWithValue("p" + c.Ordinal, r[c] ?? DBNull.Value);
                            cmd.ExecuteNonQuery();
                        }
                        rs.Close();
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return "Fehler beim Export in das Access-Format: " + ex.Message;
            }
        }
    }
}
