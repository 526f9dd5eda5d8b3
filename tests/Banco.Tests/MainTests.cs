using System;
using System.IO;
using System.Reflection;
using Mibelix.Banco.Db;
using Mibelix.Banco.WpfControls;
using Xunit;

public class MainTests
{
    private static Connection NeueDb(out string path)
    {
        path = Path.Combine(Path.GetTempPath(), "maintest_" + Guid.NewGuid().ToString("N") + ".alfdb8");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "HbLeer.new"), path);
        Type t = typeof(Connection).Assembly.GetType("Mibelix.Banco.Secure.clsSecure");
        return (Connection)t.GetMethod("OpenConnection", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { path });
    }

    // Lastschrift (pageZahlung/clsZahlung): die Gläubiger-ID wird beim Konto gemerkt (User.GID.Add) und beim
    // nächsten Start (User.GID.Load) für dieses Konto wieder vorgeschlagen; andere Konten bekommen die allgemeine.
    [Fact]
    public void GlaeubigerID_JeKonto_NachNeuladen()
    {
        Connection db = NeueDb(out string path);
        var gid = new clsGlaeubigerID();
        gid.Load(db);
        Assert.Equal("", gid.GetIDByKonto(1));

        gid.Add("DE98ZZZ09999999999", 0, db);
        gid.Add("DE12ZZZ00000000001", 2, db);
        gid.Add("DE12ZZZ00000000001", 3, db);   // schon bekannt: kein zweiter Eintrag
        gid.Add(" ", 4, db);                    // leer: nichts

        var neu = new clsGlaeubigerID();
        neu.Load(db);
        Assert.Equal(2, neu.Count);
        Assert.Equal("DE12ZZZ00000000001", neu.GetIDByKonto(2));
        Assert.Equal("DE98ZZZ09999999999", neu.GetIDByKonto(1));
        Assert.Equal(2, new RecordSet("SELECT * FROM Daten WHERE Typ = 14", db).RecordCount);
        db.Close();
        File.Delete(path);
    }

    // Demo-Daten (User.StartDemoDaten → DemoDaten.ErzeugeDemoDaten in einer Kopie von HbLeer.new): der Schritt
    // Bauspar-Konto legt das Konto und seine vier Buchungen an (zwei mit BankLand 1, zwei mit 2).
    [Fact]
    public void DemoDaten_BausparKonto_MitBuchungen()
    {
        Connection db = NeueDb(out string path);
        var rsKonten = new RecordSet("SELECT * FROM Konten", db);
        var rsUms = new RecordSet("SELECT * FROM Umsätze", db);
        object[] args = { 5, 1, 0, rsKonten, rsUms };
        typeof(clsGlaeubigerID).Assembly.GetType("Mibelix.Banco.Exe.DemoDaten.DemoDaten")
            .GetMethod("BausparKonto", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, args);
        rsKonten.Update(); rsUms.Update();
        Assert.Equal(6, (int)args[0]);
        Assert.Equal(4, (int)args[2]);
        Assert.Equal(1, new RecordSet("SELECT * FROM Konten WHERE ID = 5 AND KontoTyp = 128", db).RecordCount);
        Assert.Equal(2, new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 5 AND BankLand = 2", db).RecordCount);
        db.Close();
        File.Delete(path);
    }
}
