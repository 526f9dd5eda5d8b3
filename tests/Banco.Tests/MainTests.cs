using System;
using System.IO;
using System.Linq;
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
    // Bauspar-Konto legt das Konto, seinen Vertrag (KontoInfos) und seine vier Buchungen an (zwei mit BankLand 1, zwei mit 2).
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
        // sein Vertrag, wie frmKontoBauspar ihn als Seite zeigt (BausparSpar)
        var vertrag = Mibelix.Banco.Exe.clsBausparDaten.Lese(new RecordSet("SELECT KontoInfos FROM Konten WHERE ID = @p0", db, 5).GetValue("KontoInfos"));
        Assert.Equal(Mibelix.Banco.Exe.clsBausparDaten.eArt.Spar, Assert.Single(vertrag).Art);
        Assert.Equal(new[] { "NameVertragsinhaber_1", "Tarifname_1", "Kontostand_1" }, new[] { vertrag[0].Vertragsinhaber, vertrag[0].Tarifname, vertrag[0].Kontostand });
        Assert.True(vertrag[0].HasUmsaetze);
        db.Close();
        File.Delete(path);
    }

    private static readonly Assembly Exe = typeof(clsGlaeubigerID).Assembly;

    private static object Rufe(string typ, string methode, params object[] args)
    {
        return Exe.GetType("Mibelix.Banco.Exe." + typ).GetMethod(methode, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
    }

    private static object DemoEmpf()
    {
        object l = Activator.CreateInstance(Exe.GetType("Mibelix.Banco.Exe.DemoDaten.clsDemoEmpf"), true);
        l.GetType().GetMethod("Parse").Invoke(l, null);
        return l;
    }

    private static void SetzeUserDb(Connection db)
    {
        Exe.GetType("Mibelix.Banco.Exe.User").GetField("Db").SetValue(null, db);
    }

    // Demo-Daten, Schritt Umsätze (Girokonto): jede geteilte Buchung (EditStatus 2) hat drei UmsZusatz-Teile
    // mit ihrer BuchungsID, deren Beträge zusammen den Buchungsbetrag ergeben.
    [Fact]
    public void DemoDaten_Umsaetze_Splitbuchungen()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        var rsUms = new RecordSet("SELECT * FROM Umsätze", db);
        object[] args = { 1, 0, 0, rsUms, DemoEmpf(), 0.0 };
        Rufe("DemoDaten.DemoDaten", "Umsätze", args);
        rsUms.Update();
        var rs = new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1 AND EditStatus = 2", db);
        Assert.True(rs.RecordCount >= 24);
        Assert.Equal((int)args[1], new RecordSet("SELECT * FROM Umsätze WHERE KontoID = 1", db).RecordCount);
        Assert.Equal(3 * rs.RecordCount, (int)args[2]);
        var rsZus = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + rs.GetValue("BuchungsID") + "'", db);
        Assert.Equal(3, rsZus.RecordCount);
        double summe = 0;
        for (rsZus.MoveFirst(); !rsZus.EOF; rsZus.MoveNext()) summe += Mibelix.Banco.Procs.MibelixProcs.BetragWert(rsZus.GetValue("Betrag"));
        Assert.Equal(Mibelix.Banco.Procs.MibelixProcs.BetragWert(rs.GetValue("Betrag")), summe, 2);
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Rechnungen: das Demo-Rechnungskonto (KontoTyp 32) zählt als Verrechnungskonto der pageRechnung, und die
    // Abfrage, mit der frmRechnungSend fällige Rechnungen sendet, liefert je Rechnung Empfänger und Zahlung.
    [Fact]
    public void Rechnung_Faellig_VerrechnungskontoUndSendeAbfrage()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        object[] zahl = { 0, DemoEmpf() };
        Rufe("DemoDaten.DemoDaten", "Empfänger", zahl);
        var rsKonten = new RecordSet("SELECT * FROM Konten", db);
        Rufe("DemoDaten.DemoDaten", "RechnungsKonto", 6, rsKonten);
        rsKonten.Update();
        Rufe("DemoDaten.DemoDaten", "FaelligeRechnung", 6, zahl[0]);

        Assert.Equal(new[] { 6 }, (System.Collections.Generic.List<int>)Rufe("clsRechnung", "AnzahlVerechnungsKonten"));
        var rs = new RecordSet((string)Rufe("clsRechnung", "GetSQL", new System.Collections.Generic.List<int> { 2 }), db);
        Assert.Equal(1, rs.RecordCount);
        Assert.Equal("Stadtwerke Musterstadt", rs.GetValue("Name"));
        Assert.Equal("3,00", rs.GetValue("Skonto"));
        Assert.Equal((int)zahl[0] + 2, rs.GetLong("ZahlID"));
        Assert.Equal(1, rs.GetLong("ID1"));                 // doppelte Spalten wie frmRechnungSend sie liest: Name1, Name2 …
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Neuer Benutzer und Demo-Daten (User.InitUser → clsRegeln.ImportRegelnStd(true), dann ErzeugeDemoDaten): die mitgelieferten
    // Standard-Kategorien und -Regeln aus FixData/BanCoRegeln.arg. ImportKatUndRegeln zeigt ein Fortschrittsfenster (WPF), hier
    // also seine Schritte: Kopf, Kategorien über clsRegeln.AddKat, Regeln. Die Demo-Buchungen tragen die Kategorien ihrer
    // Empfänger, und die Regeln (037 MibelixRegeln) ordnen sie ebenso zu.
    [Fact]
    public void Regeln_Standard_KategorisierenDieDemoBuchungen()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        string[] z = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "BanCoRegeln.arg"), System.Text.Encoding.Default);
        Assert.Equal(new[] { "#VER=1", "#Begin_Kat" }, z.Take(2));
        var rsKat = new RecordSet("SELECT * FROM Kategorien", db);
        int i = 2;
        for (string[] f; !z[i].StartsWith("#"); i++)
        {
            f = z[i].Split(';');
            Rufe("clsRegeln", "AddKat", rsKat, new Mibelix.Banco.Procs.KategorieDaten { ID = int.Parse(f[0]), ParentID = int.Parse(f[1]), Einnahme = f[2] == "1", Name = f[3], AutoSuche = 1, SuchWorte = f[0] });
        }
        rsKat.Update();
        Assert.Equal("#Begin_Reg", z[++i]);
        for (int nr = 1; !z[++i].StartsWith("#"); nr++)
        {
            string[] f = z[i].Split(';');
            db.Execute("INSERT INTO Regeln (ID, Nr, Typ, KontoID, KatID, Regel, Stand) VALUES (@p0, @p0, @p1, @p2, @p3, @p4, 1)", nr, int.Parse(f[0]), int.Parse(f[1]), int.Parse(f[2]), f[3]);
        }
        var kats = new Mibelix.Banco.Procs.MibelixKategorien(db);
        Assert.True(kats.Count > 2);                                        // InitUser: sonst "keine Kategorien"

        var rsUms = new RecordSet("SELECT * FROM Umsätze", db);
        Rufe("DemoDaten.DemoDaten", "Umsätze", 1, 0, 0, rsUms, DemoEmpf(), 0.0);
        rsUms.Update();
        System.Collections.Generic.List<int> Kategorien() => new RecordSet("SELECT * FROM Umsätze ORDER BY ID", db).DataSource().Rows
            .Cast<System.Data.DataRow>().Select(r => Convert.ToInt32(r["Kategorie"])).ToList();
        var demo = Kategorien();
        Assert.All(demo, k => Assert.NotEqual("", kats.NameByID(k)));
        db.Execute("UPDATE Umsätze SET Kategorie = 0");
        var regeln = new Mibelix.Banco.Parser.MibelixRegeln(new RecordSet("SELECT * FROM Regeln ORDER BY Nr", db), false);
        Assert.Equal(demo.Count, regeln.UmsRegelnAnwenden(Enumerable.Range(1, 99).ToArray(), 0, true));
        Assert.Equal(demo, Kategorien());
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Sammellauf (pageWiederkehrend → 013 frmSammellauf; Berechnung.SaveSammelGutschrift zeigt bei Fehlern eine MessageBox und lädt
    // unter Mono nicht): der neue Sammelauftrag und seine Posten, wie SaveNewSammel und SaveSammelGutschrift sie schreiben, jeder
    // Posten mit seiner Zahlung (ZahlID, darüber zeigt pageWiederkehrend den Verlauf); pageWiederkehrend stellt ihn mit
    // clsSammel.AuftragEinfügen in die Aufträge.
    [Fact]
    public void Sammellauf_SammelauftragInAuftraege()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        var rs = new RecordSet("Select * from Sammelaufträge where ID = 0", db);
        rs.AddNew();
        rs.SetLong("ID", 1); rs.SetLong("KontoID", 1); rs.SetValue("Kennung", "HKCME"); rs.SetValue("Name", "Miete"); rs.SetValue("Betrag", "780,00");
        rs.SetLong("Anzahl", 1); rs.SetValue("Währung", "EUR"); rs.SetValue("Ausfdatum", "20250301"); rs.SetLong("Flags", 17); rs.SetLong("Turnus", 0);
        rs.Update();
        var rSam = new RecordSet("Select * from SammelEinzel where ID = 0", db);
        rSam.AddNew();
        rSam.SetLong("ID", 1); rSam.SetLong("ZahlID", 7); rSam.SetLong("SammelID", 1); rSam.SetValue("Kennung", "HKCCS"); rSam.SetValue("Betrag", "780,00");
        rSam.Update();

        Mibelix.Banco.Exe.Global.Comm = new Mibelix.Banco.Comm.GardaRia(true);
        Assert.True((bool)Rufe("clsSammel", "AuftragEinfügen", new RecordSet("SELECT * FROM SammelAufträge WHERE Id = 1", db), 5));
        Mibelix.Banco.Exe.Global.Comm = null;
        rs = new RecordSet("SELECT * FROM Aufträge", db);
        Assert.Equal(1, rs.RecordCount);
        Assert.Equal("HKCME", rs.GetValue("Kennung"));
        Assert.Equal(1, rs.GetLong("SammelID"));
        Assert.Equal("780,00", rs.GetValue("Betrag"));
        Assert.Equal(1, new RecordSet("SELECT * FROM SammelAufträge S INNER JOIN SammelEinzel E ON E.SammelID = S.ID and E.ZahlID = 7", db).RecordCount);
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Regeln (frmRegelEdit/pageKategorien): der Text einer Regel aus mehreren Bedingungen, mit "nicht" und Betragsvergleich.
    [Fact]
    public void Regeln_RegelText()
    {
        Assert.Equal("nicht in Verwendungszweck ist enthalten \"Miete\" UND Betrag ist kleiner \"100\" UND irgendwo ist enthalten \"Wohnbau\"",
            (string)Rufe("clsRegeln", "RegelText", "VN*Miete~B<*100~A=*Wohnbau"));
    }

    // Lastschrift aus dem Bestand (clsManuell): das Memo trägt Gläubiger-ID, Mandatsreferenz, Datum und Sequenz;
    // ohne Gläubiger-ID vor dem Tabulator gibt es keine Mandatsreferenz.
    [Fact]
    public void Manuell_MandatUndSequenzAusBestandMemo()
    {
        object[] args = { "DE98ZZZ09999999999\tMANDAT-7\t01.02.2020\tRCUR", null };
        Assert.Equal("MANDAT-7\t01.02.2020\tRCUR", Rufe("clsManuell", "GetMandatFromBestandMemo", args));
        Assert.Equal("DE98ZZZ09999999999", args[1]);
        Assert.Equal("RCUR", Rufe("clsManuell", "pGetSequenzFromBestandMemo", args[0]));
        args = new object[] { "\tMANDAT-7", null };
        Assert.Equal("", Rufe("clsManuell", "GetMandatFromBestandMemo", args));
        Assert.Equal("", args[1]);
    }

    // Vorschau der Termine (clsGrid): ein monatlicher Dauerauftrag, erstmals am 31., fällt im Februar auf den 28.,
    // im März wieder auf den 31. und ab dann als Monatsende (Ultimo) auf den letzten Tag; wöchentlich mit Turnus 3 = 21 Tage.
    [Fact]
    public void Termine_NaechsterTermin_Monatsende()
    {
        Connection db = NeueDb(out string path);
        var rs = new RecordSet("SELECT * FROM Bestand WHERE ID = 0", db);
        rs.AddNew();
        rs.SetLong("Typ", 8); rs.SetLong("Turnus", 1); rs.SetValue("ZeitEinheit", "M"); rs.SetValue("Erstmals", "20250131");
        MethodInfo next = Exe.GetType("Mibelix.Banco.Exe.clsGrid").GetMethod("pNextTermin", BindingFlags.Static | BindingFlags.NonPublic);
        object[] args = { rs, new DateTime(2025, 1, 31), false };
        foreach (var soll in new[] { new DateTime(2025, 2, 28), new DateTime(2025, 3, 31), new DateTime(2025, 4, 30) })
        {
            args[1] = next.Invoke(null, args);
            Assert.Equal(soll, args[1]);
        }
        Assert.True((bool)args[2]);
        rs.SetValue("ZeitEinheit", "W"); rs.SetLong("Turnus", 3);
        Assert.Equal(new DateTime(2025, 5, 21), next.Invoke(null, new object[] { rs, new DateTime(2025, 4, 30), false }));
        db.Close();
        File.Delete(path);
    }
    // Sammelauftrag auflösen (pageSammelauftraege, Option 1): ein Einzelauftrag der Demo-Sammelüberweisung wird
    // mit clsSammel.Einzel2Auftrag eine offene Einzelüberweisung (HKCCS) in Aufträge, in der Währung des Kontos.
    [Fact]
    public void Sammel_Einzel2Auftrag_UeberweisungInAuftraege()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        Mibelix.Banco.Exe.Global.Comm = new Mibelix.Banco.Comm.GardaRia(true);
        object[] args = { 1, 0, DemoEmpf() };
        Rufe("DemoDaten.DemoDaten", "Sammel", args);
        var rsKonten = new RecordSet("SELECT * FROM Konten", db);
        Rufe("DemoDaten.DemoDaten", "GiroKonto", 1, 1, 0.0, rsKonten);
        rsKonten.Update();
        ((Mibelix.Banco.Procs.MibelixKonten)Exe.GetType("Mibelix.Banco.Exe.User").GetField("Konten").GetValue(null)).Fill(db);
        var rsEinzel = new RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = 2", db);
        Assert.True((bool)Rufe("clsSammel", "Einzel2Auftrag", rsEinzel, 1, "20250301"));
        var rs = new RecordSet("SELECT * FROM Aufträge", db);
        Assert.Equal(1, rs.RecordCount);
        Assert.Equal("HKCCS", rs.GetValue("Kennung"));
        Assert.Equal(0, rs.GetLong("Status"));
        Assert.Equal(rsEinzel.GetValue("Name"), rs.GetValue("Name"));
        Assert.Equal("120,00", rs.GetValue("Betrag"));
        Assert.Equal("EUR", rs.GetValue("Währung"));
        Assert.Equal("20250301", rs.GetValue("AusfDatum"));
        Mibelix.Banco.Exe.Global.Comm = null;
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Wiederkehrender Sammelauftrag (pageWiederkehrend): der nächste Termin nach dem Stichtag rückt im Turnus
    // (Monate) vom Ausführungstag weiter; liegt er schon danach, bleibt er.
    [Fact]
    public void Sammel_NaechsterTermin_Quartal()
    {
        Assert.Equal(new DateTime(2025, 7, 15), Rufe("clsSammel", "GetNextTermin", new DateTime(2025, 1, 15), 3, new DateTime(2025, 6, 1)));
        Assert.Equal(new DateTime(2025, 6, 8), Rufe("clsSammel", "GetNextTermin", new DateTime(2025, 5, 18), 52, new DateTime(2025, 6, 1)));
        Assert.Equal(new DateTime(2025, 9, 1), Rufe("clsSammel", "GetNextTermin", new DateTime(2025, 9, 1), 1, new DateTime(2025, 6, 1)));
    }

    // Leere Sammelauftrags-Entwürfe (clsSammel.DeleteSammelWithoutName): gelöscht wird nur, was ohne Namen UND ohne
    // Einzelaufträge und Betrag ist.
    [Fact]
    public void Sammel_OhneNamenUndBetrag_WirdGeloescht()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        var rs = new RecordSet("SELECT * FROM Sammelaufträge", db);
        foreach (var (id, name, betrag) in new[] { (1, "", "0,00"), (2, "", "10,00"), (3, "Miete", "0,00") })
        {
            rs.AddNew();
            rs.SetLong("ID", id); rs.SetLong("Status", 0); rs.SetLong("Anzahl", 0);
            rs.SetValue("Name", name); rs.SetValue("Betrag", betrag);
        }
        rs.Update();
        Rufe("clsSammel", "DeleteSammelWithoutName");
        rs = new RecordSet("SELECT * FROM Sammelaufträge ORDER BY ID", db);
        Assert.Equal(2, rs.RecordCount);
        Assert.Equal(2, rs.GetLong("ID"));
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Sammelauftrag senden (clsSammel.CheckMandatsRef; nennt MessageBox, darum in ImWpf): fehlt einem Einzelauftrag die
    // Mandatsreferenz, fällt die Prüfung auch ohne Meldung durch.
    [Fact]
    public void Sammel_OhneMandatsreferenz_FaelltAuchStillDurch() => OptionTests.ImWpf(OhneMandat);

    private static void OhneMandat()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        db.Execute("INSERT INTO SammelEinzel (ID, SammelID, MandatsRef) VALUES (1, 1, 'MANDAT-1\t01.02.2020'), (2, 1, '')");
        Assert.False((bool)Rufe("clsSammel", "CheckMandatsRef", 1, false));
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Wiederkehrende Rechnung (pageRechnung, frmSammelRechnung → clsRechnung.UpdateRechnung; nennt MessageBox, darum
    // in ImWpf): die Fälligkeit rückt einen Monat weiter, das Skontodatum 7 Tage davor rückt mit.
    [Fact]
    public void Rechnung_Wiederkehrend_SkontodatumRuecktMit() => OptionTests.ImWpf(RechnungWeiter);

    private static void RechnungWeiter()
    {
        Connection db = NeueDb(out string path);
        SetzeUserDb(db);
        db.Execute("INSERT INTO Zahlungen (ID, KontoID, Turnus, NextTermin, Erstmals) VALUES (1, 1, 1, '20250115', '20250115')");
        db.Execute("INSERT INTO Rechnungen (ID, KontoID, ZahlID, Status, Faellig, Skonto, SkontoDatum) VALUES (1, 1, 1, 0, '20250115', '3,00', '20250108')");
        Assert.True((bool)Rufe("clsRechnung", "UpdateRechnung", 1));
        var rs = new RecordSet("SELECT * FROM Rechnungen WHERE ID = 1", db);
        Assert.Equal("20250215", rs.GetValue("Faellig"));
        Assert.Equal("20250208", rs.GetValue("SkontoDatum"));
        SetzeUserDb(null);
        db.Close();
        File.Delete(path);
    }

    // Lastschrift aus dem Bestand (clsManuell.CheckManuellAuftraege → clsSepa.SEPAGetManuellVorlaufDatum): drei Arbeitstage
    // vor Donnerstag, 4.1.2024, treffen Neujahr (Montag); spätester Einreichungstag ist der Freitag davor, kein Sonntag.
    [Fact]
    public void Lastschrift_Vorlauf_UeberNeujahr_AufFreitag()
    {
        Assert.Equal(new DateTime(2023, 12, 29), Rufe("clsSepa", "SEPAGetManuellVorlaufDatum", new DateTime(2024, 1, 4), "HKDSE", "RCUR"));
    }
}
