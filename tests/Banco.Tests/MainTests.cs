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
}
