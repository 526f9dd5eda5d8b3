/*
 * Tests the database layer on new user databases, each a copy of the HbLeer.new template opened
 * through the non-public clsSecure.OpenConnection, reached by reflection. The tests write and
 * reopen data, filter and delete while iterating, check errors for a wrong key or unknown table,
 * copy rows into an archive with reordered columns, and pass values with apostrophes as
 * parameters. NeueDb and OpenConnection are internal so other test classes build their databases
 * the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using Xunit;

public class DbTests
{
    // Eine neue Benutzer-Datenbank entsteht wie im Programm: Kopie von HbLeer.new, geöffnet über clsSecure (auch für die anderen Tests).
    internal static string NeueDb()
    {
        // A GUID name gives every test its own file; the template is never opened itself.
        string path = Path.Combine(Path.GetTempPath(), "dbtest_" + Guid.NewGuid().ToString("N") + ".alfdb8");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "HbLeer.new"), path);
        return path;
    }

    internal static Connection OpenConnection(string path)
    {
        Type t = typeof(Connection).Assembly.GetType("Mibelix.Banco.Secure.clsSecure");
        // clsSecure.OpenConnection is static and non-public, so it is reached by reflection and
        // its result cast to Connection.
        return (Connection)t.GetMethod("OpenConnection", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { path });
    }

    [Fact]
    public void NeueDatenbank_KategorienImport_Wiederoeffnen()
    {
        string path = NeueDb();
        Connection db = OpenConnection(path);
        Assert.Equal(eStates.OPEN, db.State());

        // User.WriteUserNameToDb: Optionen hat keine ID-Spalte.
        RecordSet rs = new RecordSet("SELECT * FROM Optionen", db);
        // Version 800 is the schema version a new database starts with.
        Assert.Equal(800, rs.GetLong("Version"));
        rs.SetValue("Benutzer", "Erika");
        rs.Update();

        // Kategorien-Import des Parsers legt fehlende Ebenen an.
        RecordSet rsKat = new RecordSet("Select * from Kategorien", db);
        int id = new MibelixKategorie().GetKatID("Haushalt:Strom", false, rsKat, db);
        // GetKatID creates the missing parent and then the child and returns the child's ID 2; the
        // parent gets 1, as the Parent check after reopening shows.
        Assert.Equal(2, id);
        db.Close();

        db = OpenConnection(path);
        Assert.Equal("Erika", new RecordSet("SELECT * FROM Optionen", db).GetValue("Benutzer"));
        rsKat = new RecordSet("SELECT * FROM Kategorien ORDER BY ID", db);
        Assert.Equal(2, rsKat.RecordCount);
        Assert.True(rsKat.Find("Kategorie", "Strom"));
        Assert.Equal(1, rsKat.GetLong("Parent"));
        rsKat.SetValue("Kategorie", "Strom/Gas");
        rsKat.Update();
        rsKat.Filter("Parent = 0");
        Assert.Equal(1, rsKat.RecordCount);
        // Deletes the filtered parent row; one category remains, the renamed child, still with
        // Parent 1, so the delete did not remove the child.
        rsKat.Delete(true);
        Assert.Equal(1, new RecordSet("SELECT * FROM Kategorien", db).RecordCount);
        Assert.Equal("Strom/Gas", new RecordSet("SELECT * FROM Kategorien WHERE Parent = 1", db).GetValue("Kategorie"));
        db.Close();
        File.Delete(path);
    }

    [Fact]
    public void Umsaetze_Filter_und_Loeschen_in_der_Schleife()
    {
        string path = NeueDb();
        Connection db = OpenConnection(path);
        RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = 0", db);
        foreach (string betrag in new[] { "-10,00", "25,00", "-3,50" })
        {
            rs.AddNew();
            // Each new ID is one above the table's current maximum, read before each insert.
            rs.SetLong("ID", rs.GetMax("ID", "Umsätze", db) + 1);
            rs.SetLong("KontoID", 1);
            rs.SetValue("Betrag", betrag);
            rs.Update();
        }
        // Filter-Ausdruck der Auswertung (Einnahmen)
        rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1", db);
        // Keeps amounts without a leading minus: of -10,00, 25,00 and -3,50 only 25,00 remains.
        rs.Filter("Betrag not like '-%'");
        Assert.Equal(1, rs.RecordCount);
        Assert.Equal("25,00", rs.GetValue("Betrag"));

        // Löschen beim Durchlaufen: MoveNext führt zur folgenden Zeile.
        rs.Filter("");
        rs.MoveFirst();
        while (!rs.EOF)
        {
            // Both negative rows go, the first and the third, so MoveNext after Delete still
            // reaches the row after the deleted one; one row is left.
            if (rs.GetValue("Betrag").StartsWith("-")) rs.Delete(true);
            rs.MoveNext();
        }
        Assert.Equal(1, rs.SelectCount("SELECT COUNT(*) FROM Umsätze", db));
        db.Close();
        File.Delete(path);
    }

    [Fact]
    public void FalscherSchluessel_und_falsches_SQL()
    {
        string path = NeueDb();
        Connection db = OpenConnection(path);
        RecordSet rs = new RecordSet("SELECT * FROM Gibtsnicht", db);
        // An unknown table gives state 0 and EOF instead of an exception.
        Assert.Equal(0, rs.State());
        Assert.True(rs.EOF);
        db.Close();

        // A wrong key and no key both give DbError.
        Assert.Equal(Connection.States.DbError, new Connection(path, "falsch").State());
        Assert.Equal(Connection.States.DbError, new Connection(path).State());
        File.Delete(path);
    }

    [Fact]
    public void Archiv_kopiert_Zeilen_einer_neuen_und_einer_aktualisierten_Datenbank_unveraendert()
    {
        MethodInfo kopiere = typeof(Connection).Assembly.GetType("Mibelix.Banco.Archiv.Archiv").GetMethod("CopyRecordset", BindingFlags.Static | BindingFlags.NonPublic);
        foreach (bool aktualisiert in new[] { false, true })
        {
            Connection quelle = OpenConnection(NeueDb());
            if (aktualisiert)
            {
                // SammelEinzel vor Version 800, dann wie clsDbConvert.ConvertTo800: ZahlID und Turnus angehängt
                quelle.Execute("ALTER TABLE SammelEinzel DROP COLUMN ZahlID");
                quelle.Execute("ALTER TABLE SammelEinzel DROP COLUMN Turnus");
                Assert.True(quelle.InsertColumn("SammelEinzel", "ZahlID", false) && quelle.InsertColumn("SammelEinzel", "Turnus", false));
            }
            quelle.Execute("INSERT INTO SammelEinzel (ID, SammelID, ZahlID, Name, Betrag, Turnus, Flags) VALUES (1, 2, 7, 'Miete', '-800,00', 1, 4)");
            Connection archiv = OpenConnection(NeueDb());   // Archiv.NewArchive: Kopie von HbLeer.new
            // Archiv.CopyData
            var von = new RecordSet("SELECT * FROM SammelEinzel", quelle);
            var nach = new RecordSet("SELECT * FROM SammelEinzel", archiv);
            // CopyRecordset fills only the current row, so AddNew comes before it and Update after
            // it.
            nach.AddNew();
            kopiere.Invoke(null, new object[] { von, nach });
            nach.Update();
            var rs = new RecordSet("SELECT * FROM SammelEinzel", archiv);
            Assert.Equal(new[] { "1", "2", "7", "Miete", "-800,00", "1", "4" },
                new[] { "ID", "SammelID", "ZahlID", "Name", "Betrag", "Turnus", "Flags" }.Select(rs.GetValue));
            quelle.Close();
            archiv.Close();
        }
    }

    [Fact]
    public void Werte_mit_Hochkomma_als_Parameter()
    {
        string path = NeueDb();
        Connection db = OpenConnection(path);
        // The apostrophe goes in as a parameter value without escaping; Execute returns one
        // affected row.
        Assert.Equal(1, db.Execute("INSERT INTO Empfänger (ID, Name) VALUES (@p0, @p1)", 7, "O'Neill"));
        RecordSet rs = new RecordSet("SELECT * FROM Empfänger WHERE Name = @p0", db, "O'Neill");
        Assert.Equal(1, rs.RecordCount);
        Assert.Equal(7, rs.GetLong("ID"));
        Assert.Equal("O'Neill", rs.GetValue("Name"));
        db.Close();
        File.Delete(path);
    }
}
