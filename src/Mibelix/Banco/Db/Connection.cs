/*
 * Wraps one ADO.NET connection to a user database and picks the provider from the constructor flag
 * and the file extension: Jet OLE DB for Access files, SQL Server from an XML file naming server
 * and database, and SQLite otherwise. Constructor failures are caught and reported only through
 * State() and LastError. Command binds positional values as @p0, @p1 … (or ? for Access) and
 * attaches the running transaction. Execute, Scalar, the schema helpers and RecordSet all use it.
 * Transactions nest by a counter: only the outermost CommitTrans commits, and RollbackTrans
 * discards every level.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Data.Sqlite;

namespace Mibelix.Banco.Db
{
    /// <summary>
    /// Verbindung zur Benutzer-Datenbank: SQLite (*.alfdb8, *.udb, *.ai8, mit Schlüssel), SQL-Server
    /// (*.alfsql8 = XML-Verweis auf den Server) oder ADO/Access (*.mdb, *.dat).
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// DbNotExists is set for a missing file, and DbError after any failure while opening.
        /// </summary>
        public static class States { public const int DbClosed = 0, DbActive = 1, DbError = 2, DbNotExists = 3; }

        /// <summary>Kopfzeile der mitgelieferten Vorlagen (HbLeer.new, Userdat8.new): eine Kopie wird beim ersten Öffnen zur Datenbank.</summary>
        internal const string VORLAGE = "-- MIBELIX-BanCo Datenbank";

        private DbConnection mConn;
        /// <summary>
        /// mTrans is the single transaction shared by every command. mTransTiefe counts the nested
        /// BeginTrans calls still open.
        /// </summary>
        private DbTransaction mTrans;
        private int mTransTiefe;
        private string mPath = "";
        /// <summary>
        /// mState is read only while mConn is null; once a connection exists, State() reports its
        /// live state instead.
        /// </summary>
        private int mState = States.DbClosed;

        public eDBType DBType { get; private set; }
        public string LastError { get; private set; }

        static Connection()
        {
            // Initialises the native SQLite library once per process, before any SqliteConnection
            // is created.
            SQLitePCL.Batteries_V2.Init();
        }

        /// <summary>
        /// Creates no connection: State() returns DbClosed and Command throws.
        /// </summary>
        public Connection() { }

        public Connection(string DbPath) : this(DbPath, "") { }

        public Connection(string DbPath, string Pwd, bool bSQLite = true)
        {
            mPath = DbPath;
            try
            {
                // A missing file creates no connection and leaves LastError unset.
                if (!File.Exists(DbPath)) { mState = States.DbNotExists; return; }
                if (!bSQLite)
                {
                    DBType = eDBType.ADO;
                    mConn = new System.Data.OleDb.OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DbPath + ";Jet OLEDB:Database Password=" + Pwd);
                }
                else if (DbPath.EndsWith(".alfsql8", StringComparison.OrdinalIgnoreCase))
                {
                    DBType = eDBType.SQLServer;
                    XmlDocument doc = new XmlDocument();
                    // Expects a dbserverproperties element with Server and Database children. If
                    // either is missing, a NullReferenceException reaches the catch below and the
                    // state becomes DbError.
                    doc.Load(DbPath);
                    XmlNode n = doc.SelectSingleNode("//dbserverproperties");
                    var sb = new System.Data.SqlClient.SqlConnectionStringBuilder();
                    sb.DataSource = n["Server"].InnerText;
                    sb.InitialCatalog = n["Database"].InnerText;
                    // A missing IntegratedSecurity element, or any text other than "false" in any
                    // case, selects Windows authentication. Only "false" makes the password count.
                    sb.IntegratedSecurity = n["IntegratedSecurity"] == null || n["IntegratedSecurity"].InnerText.ToLower() != "false";
                    if (!sb.IntegratedSecurity) sb.Password = Pwd;
                    mConn = new System.Data.SqlClient.SqlConnection(sb.ToString());
                }
                else
                {
                    DBType = eDBType.SQLite;
                    // A template copy is SQL text, not a database file. It is read first and then
                    // deleted, so SQLite creates a fresh, empty database at the same path for the
                    // script to fill.
                    string sVorlage = LeseVorlage(DbPath);
                    if (sVorlage != null) File.Delete(DbPath);
                    // With pooling off, Close really closes the file instead of keeping it open in
                    // a pool.
                    mConn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DbPath, Pooling = false }.ToString());
                    mConn.Open();
                    // Der Schlüssel muss die erste Anweisung sein (SQLite3MC); PRAGMA nimmt keine Parameter.
                    if (!string.IsNullOrEmpty(Pwd)) Execute("PRAGMA key = '" + Pwd.Replace("'", "''") + "'");
                    // The script runs only after the key statement, which has to come first.
                    if (sVorlage != null) ExecuteScript(sVorlage);
                }
                // Access and SQL Server connections are opened here; the SQLite connection is
                // already open.
                if (mConn.State != System.Data.ConnectionState.Open) mConn.Open();
                // Ein falscher Schlüssel fällt erst beim ersten Lesen auf.
                if (DBType == eDBType.SQLite) Scalar("SELECT COUNT(*) FROM sqlite_master");
                mState = States.DbActive;
            }
            catch (Exception ex)
            {
                // After any failure the connection is disposed and dropped, so State() returns
                // DbError and Command throws with this message.
                LastError = ex.Message;
                if (mConn != null) mConn.Dispose();
                mConn = null;
                mState = States.DbError;
            }
        }

        /// <summary>Liefert den SQL-Text, wenn die Datei eine Kopie einer Vorlage ist, sonst null.</summary>
        private static string LeseVorlage(string DbPath)
        {
            // Reads exactly as many bytes as the header has and compares them as ASCII. A file
            // shorter than the header is not a template.
            byte[] kopf = new byte[VORLAGE.Length];
            using (FileStream fs = File.OpenRead(DbPath))
                if (fs.Read(kopf, 0, kopf.Length) < kopf.Length) return null;
            if (Encoding.ASCII.GetString(kopf) != VORLAGE) return null;
            // Returns the whole text including the header; the header is a "--" line, which
            // ExecuteScript removes.
            return File.ReadAllText(DbPath, Encoding.UTF8);
        }

        private void ExecuteScript(string sScript)
        {
            // The whole script runs in one transaction. If a statement throws, CommitTrans is not
            // reached and the exception goes on to the constructor's catch.
            BeginTrans();
            // Multiline makes ^ and $ match at every line, so each line starting with -- is
            // blanked, the header included.
            sScript = System.Text.RegularExpressions.Regex.Replace(sScript, "^--.*$", "", System.Text.RegularExpressions.RegexOptions.Multiline);
            // Statements are split at every ';', so the script must not contain ';' inside text
            // literals. Empty pieces, such as the one after the last ';', are skipped.
            foreach (string s in sScript.Split(';'))
                if (s.Trim().Length > 0) Execute(s);
            CommitTrans();
        }

        public int State()
        {
            // Examples: after Close the connection exists but is closed, so this gives DbClosed.
            // After a failed constructor it gives DbError; for a missing file it gives
            // DbNotExists.
            return mConn == null ? mState : (mConn.State == System.Data.ConnectionState.Open ? States.DbActive : States.DbClosed);
        }

        public string DBPath() { return mPath; }

        public bool IsSQLite() { return DBType == eDBType.SQLite; }

        /// <summary>Name der Datenbank auf dem SQL-Server (Datensicherung)</summary>
        public string SQLDBName() { return mConn == null ? "" : mConn.Database; }

        public void Close()
        {
            if (mConn == null) return;
            if (mTrans != null) { mTrans.Dispose(); mTrans = null; mTransTiefe = 0; }
            mConn.Close();
        }

        /// <summary>Befehl mit Parametern @p0, @p1 … (Access: ?) in der laufenden Transaktion.</summary>
        internal DbCommand Command(string sql, params object[] werte)
        {
            if (mConn == null) throw new InvalidOperationException("Die Datenbank ist nicht geöffnet: " + LastError);
            DbCommand cmd = mConn.CreateCommand();
            cmd.CommandText = sql;
            // Every command joins the running transaction, which the SQL Server and SQLite
            // providers require while one is open.
            cmd.Transaction = mTrans;
            for (int i = 0; i < werte.Length; i++)
            {
                DbParameter p = cmd.CreateParameter();
                // Parameters are numbered in the order of the values. Access uses unnamed ?
                // markers, so the values must follow the order of the ? signs in the SQL.
                p.ParameterName = Par(i);
                // Null becomes DBNull so it is stored as SQL NULL.
                p.Value = werte[i] ?? DBNull.Value;
                // Microsoft.Data.Sqlite gibt längere Texte bis zum ersten '\0' weiter: solche Texte gehen als UTF-8-Bytes
                // und werden in der Anweisung wieder zu Text, ganz.
                if (DBType == eDBType.SQLite && werte[i] is string s && s.IndexOf('\0') >= 0)
                {
                    // For example, "a\0b" is sent as the bytes 61 00 62, and @p0 in the SQL
                    // becomes CAST(@p0 AS TEXT). The \b keeps @p1 from also matching inside @p10.
                    p.Value = Encoding.UTF8.GetBytes(s);
                    cmd.CommandText = System.Text.RegularExpressions.Regex.Replace(cmd.CommandText, p.ParameterName + @"\b", "CAST(" + p.ParameterName + " AS TEXT)");
                }
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        /// <summary>
        /// RecordSet uses this too, to build the placeholders of its INSERT, UPDATE and DELETE
        /// statements.
        /// </summary>
        internal string Par(int i) { return DBType == eDBType.ADO ? "?" : "@p" + i; }

        internal object Scalar(string sql)
        {
            // Returns the first column of the first row, or null when there is no row.
            using (DbCommand cmd = Command(sql)) return cmd.ExecuteScalar();
        }

        /// <summary>Führt die Anweisung aus; Werte gehen als Parameter @p0, @p1 … mit.</summary>
        public int Execute(string sql, params object[] werte)
        {
            // Returns the number of affected rows.
            using (DbCommand cmd = Command(sql, werte)) return cmd.ExecuteNonQuery();
        }

        public bool BeginTrans()
        {
            // Only the outermost call starts a real transaction. If starting fails, including when
            // there is no connection, LastError is set, false is returned and the depth is not
            // raised.
            try { if (mTransTiefe == 0) mTrans = mConn.BeginTransaction(); }
            catch (Exception ex) { LastError = ex.Message; return false; }
            mTransTiefe++;
            return true;
        }

        public void CommitTrans()
        {
            // With depth 2, the first call lowers it to 1 and returns; the second lowers it to 0
            // and commits. At depth 0 the call does nothing.
            if (mTransTiefe == 0 || --mTransTiefe > 0) return;
            mTrans.Commit();
            mTrans.Dispose();
            mTrans = null;
        }

        public void RollbackTrans()
        {
            // Discards the whole outer transaction whatever the depth. Later CommitTrans calls
            // from outer levels then find depth 0 and do nothing.
            if (mTrans == null) return;
            mTransTiefe = 0;
            mTrans.Rollback();
            mTrans.Dispose();
            mTrans = null;
        }

        public int GetMax(string sField, string sTable)
        {
            int iMax;
            // On an empty table MAX is NULL, which becomes "", fails TryParse and gives 0, so
            // Database.GetNextId returns 1. A non-integer maximum also gives 0.
            int.TryParse(Convert.ToString(Scalar("SELECT MAX([" + sField + "]) FROM [" + sTable + "]")), out iMax);
            return iMax;
        }

        /// <summary>Spaltennamen einer Tabelle.</summary>
        public List<string> Columns(string sTable)
        {
            var list = new List<string>();
            // WHERE 1 = 0 returns no rows, but the reader still supplies the column names. A
            // missing table throws here, which CreateTable relies on.
            using (DbCommand cmd = Command("SELECT * FROM [" + sTable + "] WHERE 1 = 0"))
            using (DbDataReader rd = cmd.ExecuteReader())
                for (int i = 0; i < rd.FieldCount; i++) list.Add(rd.GetName(i));
            return list;
        }

        /// <summary>Fügt eine Spalte an; true auch, wenn es sie schon gibt.</summary>
        public bool InsertColumn(string sTable, string sColumn, bool bText)
        {
            try
            {
                // The comparison ignores case. An existing column counts as success and nothing is
                // changed.
                if (Columns(sTable).Exists(c => string.Equals(c, sColumn, StringComparison.OrdinalIgnoreCase))) return true;
                string sTyp = bText ? (DBType == eDBType.SQLServer ? "nvarchar(max)" : "TEXT") : (DBType == eDBType.SQLServer ? "int" : "INTEGER");
                Execute("ALTER TABLE [" + sTable + "] ADD [" + sColumn + "] " + sTyp);
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        /// <summary>Legt eine Tabelle mit Schlüsselspalte ID an; false, wenn es sie schon gibt oder das Anlegen scheitert.</summary>
        public bool CreateTable(string sTable)
        {
            try
            {
                // If this call succeeds, the table exists. If it throws, the table is missing and
                // creation is tried below.
                Columns(sTable);
                return false;
            }
            catch (Exception) { }
            try
            {
                // In SQLite an INTEGER PRIMARY KEY is the rowid, so inserts without an ID get one
                // automatically. RecordSet.Update reads that value back.
                Execute("CREATE TABLE [" + sTable + "] (ID " + (DBType == eDBType.SQLServer ? "int NOT NULL" : "INTEGER") + " PRIMARY KEY)");
                return true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                return false;
            }
        }

        public void Vacuum()
        {
            // Other database types do nothing. SQLite refuses VACUUM inside an open transaction.
            if (IsSQLite()) Execute("VACUUM");
        }
    }
}
