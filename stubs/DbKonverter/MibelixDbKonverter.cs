// Stand-in for MibelixDbKonverter.exe, the outside program that 017 Vorschau starts from the program folder
// (mibelixPathTools) during the move to SQL Server: MibelixDbKonverter.exe -mdbpath <x.mdb> -dbserverpath <x.alfsql8>
// -logpath <log>. It copies every table of the Access database (written by 021 MibelixADOExport) into the SQL Server
// database that the .alfsql8 file names (read as 035 Connection reads it; the database is created if it is missing),
// logs to the log path and ends with exit code 1 (done) or 0 (failed). Needs Windows with Jet 4.0 and a SQL Server.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;

namespace Mibelix.Banco.Stubs
{
    static class MibelixDbKonverter
    {
        static int Main(string[] args)
        {
            var a = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i + 1 < args.Length; i += 2) a[args[i]] = args[i + 1];
            a.TryGetValue("-logpath", out string sLog);
            Action<string> log = s => { if (!string.IsNullOrEmpty(sLog)) File.AppendAllText(sLog, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + s + Environment.NewLine); };
            try
            {
                log("SQL-Konverter: " + a["-mdbpath"] + " -> " + a["-dbserverpath"]);
                XmlDocument doc = new XmlDocument();
                doc.Load(a["-dbserverpath"]);
                XmlNode n = doc.SelectSingleNode("//dbserverproperties");
                var sb = new SqlConnectionStringBuilder { DataSource = n["Server"].InnerText, InitialCatalog = "master" };
                sb.IntegratedSecurity = n["IntegratedSecurity"] == null || n["IntegratedSecurity"].InnerText.ToLower() != "false";
                using (var sql = new SqlConnection(sb.ToString()))
                {
                    sql.Open();
                    var cmd = new SqlCommand("IF DB_ID(@p0) IS NULL EXEC('CREATE DATABASE [' + REPLACE(@p0, ']', ']]') + ']')", sql);
                    cmd.Parameters.AddWithValue("@p0", n["Database"].InnerText);
                    cmd.ExecuteNonQuery();
                    sql.ChangeDatabase(n["Database"].InnerText);
                    using (var mdb = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + a["-mdbpath"]))
                    {
                        mdb.Open();
                        foreach (DataRow rT in mdb.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }).Rows)
                        {
                            string sTab = (string)rT["TABLE_NAME"];
                            var t = new DataTable();
                            new OleDbDataAdapter("SELECT * FROM [" + sTab + "]", mdb).Fill(t);
                            new SqlCommand("CREATE TABLE [" + sTab + "] (" + string.Join(", ", t.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "] "
                                + (c.DataType == typeof(int) ? "int" : c.DataType == typeof(double) ? "float" : "nvarchar(max)")
                                + (c.ColumnName == "ID" ? " NOT NULL PRIMARY KEY" : ""))) + ")", sql).ExecuteNonQuery();
                            using (var bulk = new SqlBulkCopy(sql) { DestinationTableName = "[" + sTab + "]" })
                                bulk.WriteToServer(t);
                            log("Tabelle " + sTab + ": " + t.Rows.Count + " Zeilen");
                        }
                    }
                }
                log("SQL-Konverter: fertig");
                return 1;
            }
            catch (Exception ex)
            {
                log("SQL-Konverter: Fehler: " + ex.Message);
                return 0;
            }
        }
    }
}
