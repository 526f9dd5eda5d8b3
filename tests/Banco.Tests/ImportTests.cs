/*
 * Tests the import, backup and restore, export and database conversion paths against a fresh
 * SQLite user database that holds one account with ID 1. Each test creates its database with
 * NeueDb. It then sets the shared static import or backup globals it needs, runs the operation,
 * and reads the bookings back through Umsaetze. The constructor fixes the culture to de-DE, so
 * expected amounts use a decimal comma, such as "-45,50". The import state lives in static fields,
 * so ImportStart has to run before ParseUms.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Mibelix.Banco.Db;
using Mibelix.Banco.Export;
using Mibelix.Banco.Import;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Xunit;
using BackupGlobal = Mibelix.Banco.Backup.Global;
using ImportGlobal = Mibelix.Banco.Import.Global;

public class ImportTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so the culture and serializer are set again
    /// before each one.
    /// </summary>
    public ImportTests()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        MibelixOption.Serializer = new MibelixSerializer();
        MibelixOption.Serializer.CurUser = new CurrentUser();
    }

    /// <summary>
    /// CallerFilePath is filled in at compile time, so the data files are found under Data/Import
    /// next to this source file rather than in the build output.
    /// </summary>
    static string Daten(string datei, [CallerFilePath] string quelle = "")
    {
        return Path.Combine(Path.GetDirectoryName(quelle), "Data", "Import", datei);
    }

    static string Fix(string datei) { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", datei); }

    // Neue Benutzer-Datenbank wie im Programm (Kopie von HbLeer.new) mit einem Konto
    static string NeueDb(out Connection db)
    {
        // The query only serves as a cursor for AddNew; the IBAN written here later appears in the
        // Konto column of the export.
        string path = DbTests.NeueDb();
        db = DbTests.OpenConnection(path);
        RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = 0", db);
        rs.AddNew();
        rs.SetLong("ID", 1);
        rs.SetValue("KontoName", "Giro");
        rs.SetValue("IBAN", "DE02120300000000202051");
        rs.Update();
        return path;
    }

    // Der Import liest "<FixData>\Import.xml": hier liegt die Datei unter diesem Namen neben FixData.
    static void ImportStart(Connection db, ImportGlobal.eFormat format)
    {
        string fix = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData");
        // On Windows the joined string already is the real FixData path; elsewhere it names a file
        // with a literal backslash in the base directory.
        if (Path.DirectorySeparatorChar != '\\') File.Copy(Fix("Import.xml"), fix + "\\Import.xml", true);
        ImportGlobal.gsPathFixData = fix;
        ImportGlobal.gDB = db;
        // Must match the account that NeueDb creates, because Umsaetze reads only KontoID 1.
        ImportGlobal.gKontoID = 1;
        ImportGlobal.gImport = ImportGlobal.eImport.Umsätze;
        ImportGlobal.gFormat = format;
        ImportGlobal.gbUTF8 = true;
        ImportGlobal.gbQIFFormat = false;
        // The log is static, so clearing it keeps the Contains checks from seeing messages left by
        // earlier tests.
        ImportGlobal.gsLog = "";
        ImportGlobal.gbRegelAbgleich = false;
        Import.mbAllocateFields = true;
    }

    static string[] Umsaetze(Connection db)
    {
        RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 ORDER BY Buchungsdatum", db);
        var l = new System.Collections.Generic.List<string>();
        // A row with date 20240301, amount -45,50 and name Stadtwerke becomes "20240301 -45,50
        // Stadtwerke".
        for (; !rs.EOF; rs.MoveNext()) l.Add(rs.GetValue("Buchungsdatum") + " " + rs.GetValue("Betrag") + " " + rs.GetValue("Name"));
        return l.ToArray();
    }

    [Fact]
    public void CSV_Umsaetze_mit_Betraegen_und_Daten_ungueltiges_Datum_abgelehnt()
    {
        Connection db;
        NeueDb(out db);
        ImportStart(db, ImportGlobal.eFormat.CSV);
        // Parsing succeeds even though one line has an invalid date; that line is only logged, and
        // just the two valid rows reach the database.
        Assert.True(Import.ParseUms(Daten("umsaetze.csv")));
        Assert.False(Import.Zuordnung);
        Assert.Contains("Zeile 3", ImportGlobal.gsLog);
        Assert.Equal("Strom; Abschlag Maerz", ImportGlobal.gUms[0].VWZ.GetAll(" ").Trim());
        Assert.True(WriteToDB.WriteUmsToDB());
        Assert.Equal(new[] { "20240301 -45,50 Stadtwerke", "20240304 1200,00 Firma GmbH" }, Umsaetze(db));
        db.Close();
    }

    [Fact]
    public void CSV_ohne_erkannte_Spalten_wird_nicht_eingelesen()
    {
        Connection db;
        NeueDb(out db);
        ImportStart(db, ImportGlobal.eFormat.CSV);
        string datei = Path.Combine(Path.GetTempPath(), "unbekannt_" + Guid.NewGuid().ToString("N") + ".csv");
        // The headers A, B and C match no known column, so ParseUms returns false and logs that
        // the columns are unassigned.
        File.WriteAllText(datei, "A;B;C\r\n01.03.2024;x;-1,00\r\n");
        Assert.False(Import.ParseUms(datei));
        Assert.Contains("nicht zugeordnet", ImportGlobal.gsLog);
        db.Close();
    }

    [Fact]
    public void QIF_Umsaetze_mit_Kategorie_ungueltiges_Datum_abgelehnt()
    {
        Connection db;
        NeueDb(out db);
        ImportStart(db, ImportGlobal.eFormat.QIF);
        Assert.True(Import.ParseUms(Daten("umsaetze.qif")));
        Assert.Contains("Satz 2", ImportGlobal.gsLog);
        // Runs before WriteUmsToDB; the check below then expects the Supermarkt booking to point
        // at a Kategorien row named Lebensmittel.
        WriteToDB.CheckQIFKats();
        Assert.True(WriteToDB.WriteUmsToDB());
        Assert.Equal(new[] { "20240315 -12,34 Supermarkt", "20240316 1000,00 Gehalt" }, Umsaetze(db));
        RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE Name = 'Supermarkt'", db);
        Assert.Equal("Lebensmittel", new RecordSet("SELECT * FROM Kategorien WHERE ID = " + rs.GetLong("Kategorie"), db).GetValue("Kategorie"));
        db.Close();
    }

    [Fact]
    public void Sicherung_zurueckgespielt_gibt_dieselben_Zeilen()
    {
        Connection db;
        string path = NeueDb(out db);
        // Amounts are stored as text with a decimal comma.
        db.Execute("INSERT INTO Umsätze (ID, KontoID, Buchungsdatum, Betrag, Name) VALUES (1, 1, '20240301', '-45,50', 'Stadtwerke')");
        string[] vorher = Umsaetze(db);
        string sich = Path.Combine(Path.GetTempPath(), "BanCo_Backup_" + Guid.NewGuid().ToString("N") + ".ab8");

        BackupGlobal.gModus = Mibelix.Banco.Backup.eModus.Manual;
        BackupGlobal.gbIsSQLite = true;
        BackupGlobal.gDB = db;
        BackupGlobal.gDBName = path;
        BackupGlobal.gDateiname = sich;
        BackupGlobal.gOption1 = true;   // komprimieren
        BackupGlobal.gOption2 = true;   // unkomprimierte Kopie entfernen
        Assert.True(Mibelix.Banco.Backup.Backup.BackupSingleDB());
        Assert.True(File.Exists(sich + ".zip"));
        // With both options set, only the compressed copy is left.
        Assert.False(File.Exists(sich));

        // A new connection on the same file deletes every booking, so the comparison below can
        // only pass if the restore brings the row back.
        db = DbTests.OpenConnection(path);
        db.Execute("DELETE FROM Umsätze");
        BackupGlobal.gDB = db;
        BackupGlobal.gDateiname = sich + ".zip";
        Assert.True(Mibelix.Banco.Backup.Restore.RestoreSingleDB());
        // Reads through the connection that the restore leaves in BackupGlobal.gDB.
        Assert.Equal(vorher, Umsaetze(BackupGlobal.gDB));
        BackupGlobal.gDB.Close();
    }

    [Fact]
    public void Export_schreibt_die_Umsaetze_mit_Kategorie()
    {
        Connection db;
        NeueDb(out db);
        // Strom has Haushalt as its parent, so the export writes Haushalt as the category and
        // Strom as the subcategory.
        db.Execute("INSERT INTO Kategorien (ID, Parent, Kategorie) VALUES (1, 0, 'Haushalt'), (2, 1, 'Strom')");
        // The purpose text contains the separator ";", so it is written in quotes. "-45,5" is
        // written as -45,50 and "1200" as 1200,00. Kategorie 0 leaves both category columns empty.
        db.Execute("INSERT INTO Umsätze (ID, KontoID, Buchungsdatum, Wertstellungsdatum, Betrag, Währung, Name, Vwz, Kategorie) VALUES " +
                   "(1, 1, '20240301', '20240302', '-45,5', 'EUR', 'Stadtwerke', 'Abschlag; März', 2), (2, 1, '20240304', '20240304', '1200', 'EUR', 'Firma', 'Gehalt', 0)");
        string datei = Path.Combine(Path.GetTempPath(), "export_" + Guid.NewGuid().ToString("N") + ".csv");
        // Schreiben returns the number of rows it wrote.
        Assert.Equal(2, ExportUms.Schreiben(db, datei, 0, "", true, ";"));
        Assert.Equal(new[] {
            "Buchungstag;Valuta;Konto;Name;Verwendungszweck;Betrag;Währung;Kategorie;Unterkategorie;Notiz",
            "01.03.2024;02.03.2024;DE02120300000000202051;Stadtwerke;\"Abschlag; März\";-45,50;EUR;Haushalt;Strom;",
            "04.03.2024;04.03.2024;DE02120300000000202051;Firma;Gehalt;1200,00;EUR;;;" }, File.ReadAllLines(datei, Encoding.Default));
        db.Close();
    }

    [Fact]
    public void Alte_Datenbank_wird_auf_Version_800_gebracht()
    {
        Connection db;
        string alt = NeueDb(out db);
        // Version 744 marks the file as an old database; the conversion must raise it to 800 and
        // keep the user name.
        db.Execute("UPDATE Optionen SET Version = 744, Benutzer = 'Erika'");
        db.Execute("INSERT INTO Umsätze (ID, KontoID, Buchungsdatum, Betrag, Name) VALUES (1, 1, '20200101', '10,00', 'Alt')");
        db.Close();
        // ChangeExtension replaces only the last extension, so a file "a.alfdb8" yields
        // "a.neu.alfdb8".
        string neu = Path.ChangeExtension(alt, ".neu.alfdb8"), leer = Fix("HbLeer.new"), log = alt + ".log", fix = Fix(""), user = "Erika";
        Assert.True(new MibelixConvert8.MibelixConvert().ConvertDb(ref alt, ref neu, ref leer, ref log, ref fix, ref user));
        db = DbTests.OpenConnection(neu);
        RecordSet rs = new RecordSet("SELECT * FROM Optionen", db);
        Assert.Equal(800, rs.GetLong("Version"));
        Assert.Equal("Erika", rs.GetValue("Benutzer"));
        Assert.Equal(new[] { "20200101 10,00 Alt" }, Umsaetze(db));
        db.Close();
    }
}
