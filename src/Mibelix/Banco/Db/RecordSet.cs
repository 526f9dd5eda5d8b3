/*
 * Loads a query's entire result into a DataTable and offers an ADO-like cursor over a list of its
 * rows, which Filter can narrow without touching the table. Column types come from SQLite's
 * declared type or the provider's field type, and fall back to string when stored values do not
 * convert. Edits change the current DataRow. Whenever the cursor moves, searches or filters,
 * Weiter writes a pending row back through Update. Update builds INSERT, UPDATE or DELETE
 * statements against the table named after the query's first FROM, keyed by ID when that column
 * exists. The mWeg flag makes Delete and MoveNext work together, so the row after a deleted one is
 * not skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace Mibelix.Banco.Db
{
    /// <summary>
    /// Ergebnis einer Abfrage im Speicher (ADO-Art): Zeilen lesen, blättern, suchen, filtern; Änderungen
    /// über AddNew/SetValue/Update/Delete gehen in die Tabelle der Abfrage zurück (Schlüssel ID).
    /// </summary>
    public class RecordSet : IDisposable
    {
        public const int OPENED = 1;

        private Connection mDb;
        private string mTable = "";
        /// <summary>
        /// mTab holds every loaded row. mRows is the visible list (all rows or the filtered ones),
        /// and mPos indexes into it.
        /// </summary>
        private DataTable mTab = new DataTable();
        private List<DataRow> mRows = new List<DataRow>();
        /// <summary>
        /// mPos ranges from -1 (BOF) to mRows.Count (EOF).
        /// </summary>
        private int mPos;
        private bool mWeg;      // aktuelle Zeile entfernt: die nächste steht schon an mPos
        private bool mOpen;

        public string LastError { get; private set; }

        public RecordSet() { }

        public RecordSet(string sql, Connection db, params object[] parameter)
        {
            // Errors are not thrown: callers check State() or LastError.
            Open(sql, db, parameter);
        }

        /// <summary>Liest das Ergebnis ein (Werte als Parameter @p0, @p1 …); bei einem Fehler bleibt der RecordSet geschlossen (State() = 0).</summary>
        public bool Open(string sql, Connection db, params object[] parameter)
        {
            // Closing first means a failed Open leaves an empty, closed set.
            Close();
            mDb = db;
            // For "SELECT * FROM [Konten] WHERE …" this gives Konten. In a join, the first table
            // after FROM is the one written back.
            Match m = Regex.Match(sql, @"\bFROM\s+\[?([^\s\],;()]+)", RegexOptions.IgnoreCase);
            mTable = m.Success ? m.Groups[1].Value : "";
            try
            {
                var werte = new List<object[]>();
                Type[] typen;
                string[] namen;
                // All rows are read into arrays before the DataTable is built, because a column's
                // type is settled only after every value has been seen.
                using (DbCommand cmd = db.Command(sql, parameter))
                using (DbDataReader rd = cmd.ExecuteReader())
                {
                    typen = new Type[rd.FieldCount];
                    namen = new string[rd.FieldCount];
                    for (int i = 0; i < typen.Length; i++)
                    {
                        namen[i] = rd.GetName(i);
                        // For SQLite the declared column type is mapped through Typ; other
                        // providers report a .NET type directly.
                        typen[i] = db.IsSQLite() ? Typ(rd.GetDataTypeName(i)) : rd.GetFieldType(i);
                    }
                    while (rd.Read())
                    {
                        object[] v = new object[typen.Length];
                        rd.GetValues(v);
                        werte.Add(v);
                    }
                }
                for (int i = 0; i < typen.Length; i++)
                {
                    // A column with no declared type takes the type of its first non-null value,
                    // or string if every value is null.
                    if (typen[i] == null)
                        typen[i] = werte.Select(v => v[i]).FirstOrDefault(o => !(o is DBNull))?.GetType() ?? typeof(string);
                    // SQLite hält auch Text in Zahlenspalten: dann ist die Spalte Text.
                    try { foreach (object[] v in werte) Wert(v[i], typen[i]); }
                    catch (Exception) { typen[i] = typeof(string); }
                    string n = namen[i];
                    for (int k = 1; mTab.Columns.Contains(n); k++) n = namen[i] + k;    // doppelte Namen (Join): Name1, Name2 …
                    mTab.Columns.Add(n, typen[i]);
                }
                // Each value is converted to its column's type so the DataTable accepts the row.
                foreach (object[] v in werte)
                    mTab.Rows.Add(v.Select((o, i) => Wert(o, typen[i])).ToArray());
                // This marks the loaded rows Unchanged, so only later edits count as Modified, and
                // Update never inserts them again.
                mTab.AcceptChanges();
                mRows = mTab.Rows.Cast<DataRow>().ToList();
                mOpen = true;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                // The failure is also written to Trace together with the SQL text.
                System.Diagnostics.Trace.WriteLine("RecordSet: " + ex.Message + " (" + sql + ")");
                // A fresh, empty table makes ColumnCount 0 after a failure.
                mTab = new DataTable();
                mRows.Clear();
            }
            return mOpen;
        }

        /// <summary>Öffnet und filtert in einem Schritt.</summary>
        public bool OpenSearch(string sql, string sFilter, Connection db)
        {
            if (Open(sql, db)) Filter(sFilter);
            return mOpen;
        }

        private static Type Typ(string decl)
        {
            decl = (decl ?? "").ToUpperInvariant();
            // Examples: "BIGINT" and "BOOLEAN" map to long, "DOUBLE" to double, "VARCHAR(50)" and
            // "DATETIME" to string. "BLOB" or an empty declaration gives null, so the type is
            // taken from the values.
            if (decl.Contains("INT") || decl == "BIT" || decl.Contains("BOOL")) return typeof(long);
            if (decl.Contains("REAL") || decl.Contains("FLOA") || decl.Contains("DOUB")) return typeof(double);
            if (decl.Contains("CHAR") || decl.Contains("TEXT") || decl.Contains("CLOB") || decl.Contains("DATE")) return typeof(string);
            return null;    // ohne Deklaration (Ausdruck): nach den Werten
        }

        private static object Wert(object v, Type t)
        {
            // Null and DBNull become DBNull for every column type.
            if (v == null || v is DBNull) return DBNull.Value;
            if (t == typeof(string)) return Convert.ToString(v);
            // Blobs, untyped columns and values already of the target type pass through unchanged.
            if (t == typeof(byte[]) || t == typeof(object) || t.IsInstanceOfType(v)) return v;
            // Blank text in a non-text column becomes NULL instead of failing, for example "  " in
            // a long column.
            if (v is string && ((string)v).Trim() == "") return DBNull.Value;
            if (v is bool) v = (bool)v ? 1 : 0;
            // Text such as "abc" in a long column throws here. Open catches that and turns the
            // whole column into string.
            return Convert.ChangeType(v, t);
        }

        private DataRow Cur
        {
            // Null when the set is closed, when mPos is outside the list, or right after a
            // removal. Gets then return defaults, while SetValue and SetField need a current row.
            get { return mOpen && mPos >= 0 && mPos < mRows.Count && !mWeg ? mRows[mPos] : null; }
        }

        public int State() { return mOpen ? 1 : 0; }

        /// <summary>
        /// EOF and BOF are both true for an empty set.
        /// </summary>
        public bool EOF { get { return mRows.Count == 0 || mPos >= mRows.Count; } }

        public bool BOF { get { return mRows.Count == 0 || mPos < 0; } }

        public int RecordCount { get { return mRows.Count; } }

        public int ColumnCount { get { return mTab.Columns.Count; } }

        public int Position
        {
            get { return mPos; }
            // Any value is accepted. Outside 0..Count-1 there is no current row, so gets return
            // "", 0 or false.
            set { Weiter(); mWeg = false; mPos = value; }
        }

        public DataTable DataSource() { return mTab; }

        public Connection Conn { get { return mDb; } }

        #region Lesen und Schreiben

        /// <summary>Aktuelle Zeile, wenn sie die Spalte hat (sonst liefern die Get-Funktionen "", 0, false).</summary>
        private DataRow Zeile(string sField)
        {
            DataRow r = Cur;
            return r != null && mTab.Columns.Contains(sField) ? r : null;
        }

        public string GetValue(string sField)
        {
            DataRow r = Zeile(sField);
            // DBNull becomes "".
            return r == null ? "" : Convert.ToString(r[sField]);
        }

        public string GetField(int i)
        {
            DataRow r = Cur;
            // Reads by index without a column check, so an invalid index throws.
            return r == null ? "" : Convert.ToString(r[i]);
        }

        public int GetLong(string sField)
        {
            DataRow r = Zeile(sField);
            if (r == null || r[sField] is DBNull) return 0;
            object v = r[sField];
            if (v is string)
            {
                int i;
                // "12" gives 12. "1.5" or "abc" give 0.
                int.TryParse((string)v, out i);
                return i;
            }
            // Doubles are rounded to even, so 2.5 gives 2. A long outside the int range throws
            // OverflowException.
            return Convert.ToInt32(v);
        }

        public bool GetBool(string sField)
        {
            DataRow r = Zeile(sField);
            if (r == null || r[sField] is DBNull) return false;
            object v = r[sField];
            if (v is bool) return (bool)v;
            // "1", "-1" and "true" in any case count as true; every other text is false.
            if (v is string) return (string)v == "1" || (string)v == "-1" || ((string)v).ToLower() == "true";
            return Convert.ToDouble(v) != 0;
        }

        public void SetValue(string sField, object value)
        {
            DataRow r = Cur;
            // The column must exist. Assigning an equal value still marks the row Modified, but
            // Update writes only columns whose value differs.
            r[sField] = Wert(value, mTab.Columns[sField].DataType);
        }

        public void SetField(int i, object value)
        {
            DataRow r = Cur;
            r[i] = Wert(value, mTab.Columns[i].DataType);
        }

        /// <summary>
        /// The long goes through Wert, so a text column receives its decimal text.
        /// </summary>
        public void SetLong(string sField, long value) { SetValue(sField, value); }

        public void SetBool(string sField, bool value) { SetValue(sField, value); }

        public void AddNew()
        {
            // The current row's pending change is written first. The new row is appended to both
            // the table and the visible list, even when a filter is active, and stays Added until
            // Update.
            Weiter();
            DataRow r = mTab.NewRow();
            mTab.Rows.Add(r);
            mRows.Add(r);
            mPos = mRows.Count - 1;
            mWeg = false;
        }

        /// <summary>Schreibt die neue oder geänderte aktuelle Zeile in die Tabelle.</summary>
        public void Update()
        {
            // Without a current row, nothing is written.
            DataRow r = Cur;
            if (r == null) return;
            var werte = new List<object>();
            string sql;
            if (r.RowState == DataRowState.Added)
            {
                // Only non-null columns are inserted, so database defaults and the automatic ID
                // apply to the rest. With ID null and Name "A", the SQL is INSERT INTO [T]
                // ([Name]) VALUES (@p0).
                var cols = mTab.Columns.Cast<DataColumn>().Where(c => !(r[c] is DBNull)).ToList();
                werte.AddRange(cols.Select(c => r[c]));
                sql = cols.Count == 0 ? "INSERT INTO [" + mTable + "] DEFAULT VALUES"
                    : "INSERT INTO [" + mTable + "] (" + string.Join(", ", cols.Select(c => "[" + c.ColumnName + "]")) + ") VALUES ("
                      + string.Join(", ", cols.Select((c, i) => mDb.Par(i))) + ")";
                using (DbCommand cmd = mDb.Command(sql, werte.ToArray())) cmd.ExecuteNonQuery();
                // SQLite's generated rowid is read back into ID, so a later UPDATE or DELETE of
                // this row can be keyed on it.
                if (mTab.Columns.Contains("ID") && r["ID"] is DBNull && mDb.IsSQLite())
                    r["ID"] = Wert(mDb.Scalar("SELECT last_insert_rowid()"), mTab.Columns["ID"].DataType);
            }
            else if (r.RowState == DataRowState.Modified)
            {
                // Original and current values are compared with Equals, so only changed columns
                // are written.
                var cols = mTab.Columns.Cast<DataColumn>().Where(c => !Equals(r[c, DataRowVersion.Original], r[c])).ToList();
                if (cols.Count > 0)
                {
                    werte.AddRange(cols.Select(c => r[c]));
                    // SET values use @p0 to @pn-1, and Schluessel continues from there, as in
                    // UPDATE [T] SET [Name] = @p0 WHERE [ID] = @p1.
                    sql = "UPDATE [" + mTable + "] SET " + string.Join(", ", cols.Select((c, i) => "[" + c.ColumnName + "] = " + mDb.Par(i)))
                        + Schluessel(r, werte);
                    using (DbCommand cmd = mDb.Command(sql, werte.ToArray())) cmd.ExecuteNonQuery();
                }
            }
            // The current values become the new originals, so the next Update finds nothing to
            // write. If the statement throws, this line is skipped and the row stays pending.
            r.AcceptChanges();
        }

        /// <summary>WHERE über ID, ohne ID-Spalte über alle ursprünglichen Werte der Zeile.</summary>
        private string Schluessel(DataRow r, List<object> werte)
        {
            var teile = new List<string>();
            foreach (DataColumn c in mTab.Columns)
            {
                // With an ID column only ID forms the key. Without one, every column's original
                // value does, and NULL is matched with IS NULL because = NULL never matches.
                if (mTab.Columns.Contains("ID") && c.ColumnName != "ID") continue;
                object o = r[c, DataRowVersion.Original];
                if (o is DBNull) teile.Add("[" + c.ColumnName + "] IS NULL");
                else
                {
                    // Numbering continues after the parameters already in werte.
                    teile.Add("[" + c.ColumnName + "] = " + mDb.Par(werte.Count));
                    werte.Add(o);
                }
            }
            return " WHERE " + string.Join(" AND ", teile);
        }

        /// <summary>Löscht die aktuelle Zeile in der Tabelle; MoveNext führt zur folgenden.</summary>
        public void Delete(bool bSofort = true)
        {
            DataRow r = Cur;
            if (r == null) return;
            // A row that was never written exists only locally and is just removed from the loaded
            // result.
            if (r.RowState != DataRowState.Added)
            {
                var werte = new List<object>();
                string sql = "DELETE FROM [" + mTable + "]" + Schluessel(r, werte);
                using (DbCommand cmd = mDb.Command(sql, werte.ToArray())) cmd.ExecuteNonQuery();
            }
            RemoveRow();
        }

        /// <summary>Nimmt die aktuelle Zeile nur aus dem geladenen Ergebnis.</summary>
        public void RemoveRow()
        {
            DataRow r = Cur;
            if (r == null) return;
            // The row leaves both the table and the visible list. mPos now points at the following
            // row, and mWeg hides it from Cur until the cursor moves.
            mTab.Rows.Remove(r);
            mRows.RemoveAt(mPos);
            mWeg = true;
        }

        #endregion

        #region Blättern, Suchen, Filtern

        /// <summary>Wie ADO: eine offene Änderung wird beim Verlassen der Zeile geschrieben.</summary>
        private void Weiter()
        {
            DataRow r = Cur;
            // Only Added or Modified rows are written.
            if (r != null && (r.RowState == DataRowState.Added || r.RowState == DataRowState.Modified)) Update();
        }

        public void MoveFirst() { Weiter(); mWeg = false; mPos = 0; }

        public void MoveLast() { Weiter(); mWeg = false; mPos = mRows.Count - 1; }

        public void MoveNext()
        {
            Weiter();
            // Example: with rows A, B, C at position 0, deleting A moves B to 0; MoveNext then
            // stays at 0 and shows B.
            if (mWeg) mWeg = false;
            else if (mPos < mRows.Count) mPos++;
        }

        public void MovePrevious()
        {
            Weiter();
            mWeg = false;
            // MovePrevious goes no further than -1, which is BOF.
            if (mPos >= 0) mPos--;
        }

        /// <summary>Sucht die erste Zeile mit sField = sValue; ohne Treffer steht der RecordSet auf EOF.</summary>
        public bool Find(string sField, string sValue)
        {
            Weiter();
            mWeg = false;
            // Searches only the visible rows with an exact, case-sensitive text comparison. NULL
            // reads as "", so a search for "" finds NULLs. An unknown column throws.
            mPos = mRows.FindIndex(r => Convert.ToString(r[sField]) == sValue);
            if (mPos >= 0) return true;
            // Without a match, the position is set to EOF.
            mPos = mRows.Count;
            return false;
        }

        /// <summary>Zeigt nur die geladenen Zeilen, die den Ausdruck erfüllen ("" = alle).</summary>
        public void Filter(string sFilter)
        {
            Weiter();
            mWeg = false;
            // Spaltennamen außerhalb von Texten in [ ]: Namen wie Parent sind im DataTable-Ausdruck sonst Schlüsselwörter.
            string[] teile = (sFilter ?? "").Split('\'');
            // Splitting at ' puts the text outside literals at even indexes. "Parent = 5 AND Name
            // = 'Parent'" becomes "[Parent] = 5 AND [Name] = 'Parent'" when both are columns.
            for (int i = 0; i < teile.Length; i += 2)
                teile[i] = Regex.Replace(teile[i], @"(?<!\[)\b\w+\b(?!\])", m => mTab.Columns.Contains(m.Value) ? "[" + m.Value + "]" : m.Value);
            sFilter = string.Join("'", teile);
            // Select always runs on the whole table, so a new filter replaces the old one instead
            // of narrowing it.
            mRows = string.IsNullOrEmpty(sFilter) ? mTab.Rows.Cast<DataRow>().ToList() : mTab.Select(sFilter).ToList();
            // The cursor starts on the first visible row.
            mPos = 0;
        }

        #endregion

        public int GetMax(string sField, string sTable, Connection db)
        {
            // GetMax and SelectCount query the given connection and ignore the loaded result.
            return db.GetMax(sField, sTable);
        }

        public int SelectCount(string sql, Connection db)
        {
            // Without a result row the scalar is null, and Convert.ToInt32(null) gives 0.
            return Convert.ToInt32(db.Scalar(sql));
        }

        public void Close()
        {
            // Close does not call Weiter, so a pending change of the current row is dropped. The
            // connection reference is kept.
            mOpen = false;
            mWeg = false;
            mPos = 0;
            mRows = new List<DataRow>();
            mTab = new DataTable();
        }

        public void Dispose() { Close(); }
    }
}
