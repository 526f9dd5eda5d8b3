namespace Mibelix.Banco.Db
{
    /// <summary>Datenbank-Typ einer Connection (SQL_Server ist die Schreibweise der Konvertierung).</summary>
    public enum eDBType { SQLite, SQLServer, SQL_Server = SQLServer, ADO }

    // State() liefert den ADO-Zustand als Zahl (0 = geschlossen, 1 = offen); die Aufrufer vergleichen unter diesen Namen.
    public static class eStates { public const int CLOSED = 0, OPEN = 1; }
    public static class SqlState { public const int Closed = 0, Open = 1; }
    public static class RecordSetState { public const int Unused = 0, Used = 1; }
    public enum MibelixRsStates { stClosed = 0, stOpen = 1 }

    /// <summary>Nächste freie ID einer Tabelle.</summary>
    public static class Database
    {
        public static int GetNextId(string sTable, Connection db)
        {
            return db.GetMax("ID", sTable) + 1;
        }
    }
}
