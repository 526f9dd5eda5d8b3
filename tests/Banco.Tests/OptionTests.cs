using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Mibelix.Banco.Db;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Xunit;

[Collection("Comm")]   // sets MibelixOption.Paths
public class OptionTests
{
    // Alle Pfade (Programm, Einstellungen, Benutzer) in ein leeres Verzeichnis; FixData aus der Ausgabe.
    private static string TempPfade()
    {
        string d = Path.Combine(Path.GetTempPath(), "opttest_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(d);
        var p = new MibelixPaths { Root = d, AllUser = d, CurUser = d, Layouts = d, Skin = d,
            FixData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData") + Path.DirectorySeparatorChar };
        typeof(MibelixOption).GetField("mPaths", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, p);
        typeof(MibelixOption).GetField("mSerializer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        return d;
    }

    // Datenbank des Benutzers Erika (ID 1, Passwort "geheim") wie UserDat.NeueDatenbank
    private static string NeueBenutzerDb(string d)
    {
        string db = d + "HbDat001.alfdb8";
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "HbLeer.new"), db);
        Assert.True(Procs.ChangePassword(db, "geheim", false, "Erika"));
        Procs.AddUser(1, "Erika", db, d + "BanCo001.aop8");
        return db;
    }

    [Fact]
    public void Einstellung_und_Flag_geschrieben_und_gelesen()
    {
        string d = TempPfade();
        // Unter Mono kein WPF: MibelixSerializer liest/schreibt die Datei nicht (MessageBox, DataGridLengthUnitType);
        // die Einstellungen des Benutzers (CurrentUser) sind dieselben, die Serializer.Write speichert.
        var ser = new Mibelix.Banco.Serialize.MibelixSerializer();
        MibelixOption.Serializer = ser;
        MibelixOption.SetSetting(MibelixOption.mibelixSettings.PdfPath, d + "Auszuege");       // Feld der Settings
        MibelixOption.SetSetting(MibelixOption.mibelixSettings.AutoAbrufModus, "2");           // ohne eigenes Feld
        MibelixOption.SetSetting(MibelixOption.mibelixSettings.eStartExitPage, "Umsätze");     // Settings.LetzteSeite
        MibelixOption.SetFlag(MibelixOption.mibelixFlags.BackupAsk, true);                     // Flags.BackupAuto
        MibelixOption.SetFlag(MibelixOption.mibelixFlags.CheckedAskAutoabruf, true);           // ohne eigenes Feld

        Assert.Equal(d + "Auszuege", ser.CurUser.Option.Setting.PdfPath);
        Assert.True(ser.CurUser.Option.Flag.BackupAuto);
        Assert.Equal("2", MibelixOption.GetSetting(MibelixOption.mibelixSettings.AutoAbrufModus));
        Assert.Equal("Umsätze", MibelixOption.GetSetting(MibelixOption.mibelixSettings.LastPage));
        Assert.True(MibelixOption.GetFlag(MibelixOption.mibelixFlags.CheckedAskAutoabruf));
        Assert.False(MibelixOption.GetFlag(MibelixOption.mibelixFlags.AutoBackup));
        Assert.Equal("", MibelixOption.GetSetting(MibelixOption.mibelixSettings.ImXMLCopy));   // Flag gleichen Namens bleibt getrennt
        Assert.Equal(d, MibelixOption.GetSetting(MibelixOption.mibelixSettings.DbPfad));       // Pfade aus Paths
    }

    [Fact]
    public void Recht_erteilt_und_verweigert()
    {
        var r = new colRechte();
        Assert.True(r.HasRight(MibelixOption.mibelixRights.Ueberweisung, 5));                 // Administrator
        // eingeschränkt: Konto 5 sichtbar, Umsätze, Abruf - keine Überweisung; neue Konten nichts
        Assert.True(r.ParseRights("0;0\n0;;;;000000\n5;12345678;4711;;110001"));
        Assert.True(r.HasRight(MibelixOption.mibelixRights.UmsatzAnzeigen, 5));
        Assert.True(r.HasRight(MibelixOption.mibelixRights.Abruf, 5));
        Assert.False(r.HasRight(MibelixOption.mibelixRights.Ueberweisung, 5));
        Assert.False(r.HasRight(MibelixOption.mibelixRights.Saldo, 9));
        Assert.False(r.HasRightKonten());
        Assert.False(r.ParseRights("kein Rechte-Text"));
        // ein kaputter Rechte-Text gibt keine Rechte, auch nicht die des Administrators
        Assert.False(r.IsAdmin);
        Assert.False(r.HasRight(MibelixOption.mibelixRights.Ueberweisung, 5));
        Assert.False(r.HasRightKonten());
        Assert.False(r.ParseRights("1;1\nx;12345678;4711;;111111"));
        Assert.False(r.IsAdmin);
    }

    [Fact]
    public void Automatische_Datensicherung_angehakt_laeuft_beim_Abmelden()
    {
        TempPfade();
        var ser = new Mibelix.Banco.Serialize.MibelixSerializer();
        MibelixOption.Serializer = ser;
        ser.CurUser.Option.Flag.BackupAutoAsk = true;                                           // Frage noch nicht gestellt
        MibelixOption.SetFlag(MibelixOption.mibelixFlags.BackupAuto, true);                     // Seite Datensicherung: angehakt
        // User.Logout: keine Frage mehr, nur das Frage-Flag wird gelöscht; Sicherung, weil BackupAsk gesetzt ist
        Assert.False(!MibelixOption.GetFlag(MibelixOption.mibelixFlags.BackupAsk) && MibelixOption.GetFlag(MibelixOption.mibelixFlags.AutoBackup));
        MibelixOption.SetFlag(MibelixOption.mibelixFlags.AutoBackup, false);
        Assert.True(MibelixOption.GetFlag(MibelixOption.mibelixFlags.BackupAsk));
        Assert.True(ser.CurUser.Option.Flag.BackupAuto);
        Assert.False(ser.CurUser.Option.Flag.BackupAutoAsk);
        // User.CheckManualBackup: "Diese Meldung nicht mehr anzeigen" löscht nur die Warnung
        MibelixOption.SetFlag(MibelixOption.mibelixFlags.Backup, false);
        Assert.False(ser.CurUser.Option.Flag.BackupWarn);
        Assert.True(ser.CurUser.Option.Flag.BackupAuto);
    }

    [Fact]
    public void Benutzer_angelegt_gefunden_und_Passwort_geprueft()
    {
        string d = TempPfade();
        string db = NeueBenutzerDb(d);

        UserList.FillWechselList();
        Assert.True(UserList.Exists("erika"));
        UserData usr = UserList.ItemByID(1);
        Assert.Equal(db, usr.DbPath);
        Assert.True(usr.Aktiv);
        Connection cnn = null;
        RecordSet rs = Procs.FindUser(ref cnn, 1);
        Assert.Equal("HbDat001.alfdb8", rs.GetValue("Pfad"));                                  // relativ zum Programm
        rs.Close();
        cnn.Close();

        Assert.True(Procs.PasswordExists(usr));
        Assert.True(Procs.CheckPassword(ref usr, "geheim"));
        Assert.False(Procs.CheckPassword(ref usr, "Geheim"));
    }

    [Fact]
    public void Hintergrundbild_der_Sendefenster_liegt_in_der_Bibliothek()
    {
        // frmTAN, ConnWin, frmSendeListe … laden new Uri(GetSetting(…)): ein Bild unter den WPF-Ressourcen der Bibliothek
        string uri = MibelixOption.GetSetting(MibelixOption.mibelixSettings.iniBackgroundSendImageFile);
        Assert.StartsWith("pack://application:,,,/Mibelix.Banco;component/", uri);
        Assert.Equal(uri, MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelixFrmConnect));
        string name = uri.Substring(uri.IndexOf("component/") + 10).ToLowerInvariant();
        var res = new System.Collections.Generic.List<string>();
        using (var r = new System.Resources.ResourceReader(typeof(MibelixOption).Assembly.GetManifestResourceStream("Mibelix.Banco.g.resources")))
            foreach (System.Collections.DictionaryEntry e in r) res.Add((string)e.Key);
        Assert.Contains(name, res);
    }

    [Fact]
    public void Eingeschraenkter_Benutzer_ohne_Rechte_Zeile_wird_nicht_Administrator()
    {
        string d = TempPfade();
        string db = NeueBenutzerDb(d);
        UserList.Add(2, "Azubi", db, d + "BanCo001.aop8", true);                                 // eingeschränkt, ohne Zeile in Benutzer

        // LoginX/Anmelden nennen ein WPF-Fenster (DbNotFound): hier die Rechte, die Anmelden setzt, bevor es annimmt
        UserList.Fill();
        UserData azubi = UserList.ItemByID(2);
        MethodInfo setzeRechte = typeof(MibelixLogin).GetMethod("SetzeRechte", BindingFlags.Static | BindingFlags.NonPublic);
        Assert.False(Procs.PasswordExists(azubi));                                              // ohne Zeile kein Passwort ...
        Assert.False((bool)setzeRechte.Invoke(null, new object[] { azubi }));                    // ... und keine Anmeldung
        Assert.False(MibelixOption.Rechte.IsAdmin);
        Assert.False(MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Umsatz, 3));

        // wie frmRechte: Zeile mit Passwort + "\0" + Rechte-Text
        Connection cnn = DbTests.OpenConnection(db);
        RecordSet rs = new RecordSet("SELECT * FROM Benutzer", cnn);
        rs.AddNew();
        rs.SetLong("ID", 1);
        rs.SetValue("Name", "Azubi");
        rs.SetValue("Rechte", "lehrling\0" + "0;0\n0;;;;110001");
        rs.Update();
        rs.Close();
        cnn.Close();
        Assert.True(Procs.CheckPassword(ref azubi, "lehrling"));
        Assert.True((bool)setzeRechte.Invoke(null, new object[] { azubi }));
        Assert.False(MibelixOption.Rechte.IsAdmin);
        Assert.True(MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Umsatz, 3));
        MibelixOption.Rechte.ParseRights("");                                                   // für die übrigen Tests wieder Administrator
    }

    // "URL prüfen" eines Bankzugangs (036 KontoEditZugang, WPF) und 027 clsSendHbci.SucheHbciBlz lesen die mitgelieferte
    // FixData/HbciData.ini; 036 Global.Init kopiert sie in den All-Users- und den Benutzer-Ordner (hier beides d).
    [Fact]
    public void HbciData_gibt_Adresse_und_Version_der_Bank()
    {
        string d = TempPfade();
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "HbciData.ini"), d + "HbciData.ini");
        MethodInfo suche = typeof(Connection).Assembly.GetType("Mibelix.Banco.Send.clsSendHbci").GetMethod("SucheHbciBlz", BindingFlags.Static | BindingFlags.NonPublic);
        object pinTan = Enum.ToObject(suche.GetParameters()[0].ParameterType, 2);
        object[] a = { pinTan, "10020030", null, null };
        Assert.True((bool)suche.Invoke(null, a));
        Assert.Equal(new object[] { "https://127.0.0.1/fints", "3.00" }, new[] { a[2], a[3] });
        Assert.False((bool)suche.Invoke(null, new object[] { pinTan, "99999999", null, null }));
    }

    // Unter Mono fehlt PresentationFramework: MibelixSerializer nennt MessageBox, GridColumn DataGridLengthUnitType. In einer
    // eigenen AppDomain gibt ein hier erzeugtes PresentationFramework diese Typen, so laufen MibelixSerializer und XmlSerializer selbst.
    private static Assembly mWpf, mCore;
    private static Assembly Wpf(object sender, ResolveEventArgs a)
    {
        if (a.Name.StartsWith("PresentationCore,"))                                             // 025 GridDef: Brush-Eigenschaften
        {
            if (mCore != null) return mCore;
            var core = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationCore"), AssemblyBuilderAccess.Run);
            core.DefineDynamicModule("PresentationCore").DefineType("System.Windows.Media.Brush", TypeAttributes.Public | TypeAttributes.Abstract).CreateType();
            return mCore = core;
        }
        if (!a.Name.StartsWith("PresentationFramework,")) return null;
        if (mWpf != null) return mWpf;
        var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
        ModuleBuilder mb = ab.DefineDynamicModule("PresentationFramework");
        EnumBuilder unit = mb.DefineEnum("System.Windows.Controls.DataGridLengthUnitType", TypeAttributes.Public, typeof(int));
        string[] namen = { "Auto", "Pixel", "SizeToCells", "SizeToHeader", "Star" };
        for (int i = 0; i < namen.Length; i++) unit.DefineLiteral(namen[i], i);
        unit.CreateType();
        EnumBuilder linien = mb.DefineEnum("System.Windows.Controls.DataGridGridLinesVisibility", TypeAttributes.Public, typeof(int));
        linien.DefineLiteral("All", 0);
        linien.CreateType();
        EnumBuilder res = mb.DefineEnum("System.Windows.MessageBoxResult", TypeAttributes.Public, typeof(int));
        res.DefineLiteral("None", 0);
        TypeBuilder box = mb.DefineType("System.Windows.MessageBox", TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
        ILGenerator il = box.DefineMethod("Show", MethodAttributes.Public | MethodAttributes.Static, res.CreateType(), new[] { typeof(string), typeof(string) }).GetILGenerator();
        il.Emit(OpCodes.Ldc_I4_0);
        il.Emit(OpCodes.Ret);
        box.CreateType();
        return mWpf = ab;
    }

    internal static void ImWpf(CrossAppDomainDelegate job)
    {
        AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
        setup.ShadowCopyFiles = "true";                                                         // eigene Kopie: Mono merkt sich das fehlende WPF je Datei
        AppDomain dom = AppDomain.CreateDomain("RalleTor", null, setup);
        try { dom.DoCallBack(() => AppDomain.CurrentDomain.AssemblyResolve += Wpf); dom.DoCallBack(SqliteImSchatten); dom.DoCallBack(job); }
        finally { AppDomain.Unload(dom); }
    }

    // Mono sucht die native SQLite der Db-Schicht neben der Schattenkopie ihres Providers; eine zweite Kopie der Bibliothek
    // im Prozess stürzt ab, darum zeigt die Abbildung auf dieselbe Datei wie in der Haupt-Domain.
    private static void SqliteImSchatten()
    {
        mono_dllmap_insert(IntPtr.Zero, "sqlite3mc", null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libsqlite3mc.so"), null);
    }
    [System.Runtime.InteropServices.DllImport("__Internal")] private static extern void mono_dllmap_insert(IntPtr assembly, string dll, string func, string tdll, string tfunc);

    [Fact]
    public void Einstellungen_beim_Abmelden_geschrieben_und_bei_der_naechsten_Anmeldung_gelesen()
    {
        ImWpf(AbmeldenUndAnmelden);
    }

    // Umsatzliste eines neuen Benutzers: 025 MibelixUmsGrid_Detail.Fill holt "Umsätze" über LoadColumnsFromDefault aus
    // Options.aop8 im Benutzer-Ordner (036 Global.Init kopiert sie aus FixData) und liest SortDirection; SetColumns ordnet
    // die Spalten über ihre Überschrift (XAML) bzw. Binding "Expand"/"Flags" zu, Notiz wird in der Liste bearbeitet.
    [Fact]
    public void Options_aop8_gibt_der_Umsatzliste_ihre_Spalten()
    {
        ImWpf(UmsatzSpalten);
    }

    private static void UmsatzSpalten()
    {
        string d = TempPfade();
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "Options.aop8"), d + "Options.aop8");
        GridTable gt = new MibelixSerializer(MibelixOption.GetSetting(MibelixOption.mibelixSettings.MibelixOptionsPath) + "Options.aop8").Grid("Umsätze");
        Assert.Equal(new[] { "Buchung", "Descending" }, new[] { gt.SortCol, gt.SortDirection });
        Assert.Equal(new[] { "Expand", "Flags" }, gt.Columns.FindAll(c => c.Name == "").ConvertAll(c => c.Binding));
        foreach (string kopf in new[] { "Buchung", "Name", "Verwendungszweck", "Betrag", "Saldo", "Gebühr", "Kategorie", "Notiz" })
            Assert.True(new Mibelix.Banco.Grids.ColumnFlags(gt.Columns.Find(c => c.Name == kopf).Flag).Visible, kopf);
        Assert.True(new Mibelix.Banco.Grids.ColumnFlags(gt.Columns.Find(c => c.Name == "Notiz").Flag).Edit);
    }

    private static void AbmeldenUndAnmelden()
    {
        string datei = TempPfade() + "BanCo001.aop8";
        MibelixOption.SettingsFile = datei;                                                     // MibelixLogin: LoginUser
        MibelixSerializer ser = MibelixOption.Serializer;
        Assert.Equal(6, ser.DockBars("Uebersicht").Count);                                      // neuer Benutzer: Startseite aus FixData.dat
        ser.DockBar("Uebersicht", "Grafik").State = 2;                                          // frmStartAnpassen
        var gt = new GridTable { Name = "Umsaetze", SortCol = "Datum", SortDirection = "Descending" };
        gt.Columns.Add(new GridColumn { Name = "Datum", Binding = "Datum", Width = 80 });
        ser.AddGrid(gt);                                                                        // MibelixGridBase.LoadColumnsFromDefault
        ser.WPFWindow("frmUeberweisung").Left = 120;                                            // MibelixOption.FormSavePos
        MibelixOption.Serializer.Write();                                                       // User.SaveOptionen beim Abmelden

        MibelixOption.Serializer = null;                                                        // nächster Programmstart
        MibelixOption.SettingsFile = datei;
        ser = MibelixOption.Serializer;
        Assert.Equal(80, ser.Grid("Umsaetze").Columns[0].Width);
        Assert.Equal("Descending", ser.Grid("Umsaetze").SortDirection);
        Assert.Equal(0, ser.CurUser.Grid.TableIndex);
        Assert.Equal(2, ser.DockBar("Uebersicht", "Grafik").State);
        Assert.Equal(120, ser.WPFWindow("frmUeberweisung").Left);

        File.WriteAllText(datei, "<CurrentUser><Grid>");                                       // beschädigt: durch FixData.dat ersetzt
        MibelixOption.Serializer = null;
        MibelixOption.SettingsFile = datei;
        Assert.True(File.Exists(datei + ".defekt"));
        Assert.Equal(6, MibelixOption.Serializer.CurUser.PageDockBars("Uebersicht").Count);

        // Seite ohne Elemente (MibelixDockBase.SaveLayout ohne Items): DockBars füllt sie aus FixData.dat, einmal
        File.WriteAllText(datei, "<CurrentUser><DockBars><DockPage><Key>Uebersicht</Key></DockPage></DockBars></CurrentUser>");
        MibelixOption.Serializer = null;
        MibelixOption.SettingsFile = datei;
        for (int i = 0; i < 3; i++) Assert.Equal(6, MibelixOption.Serializer.DockBars("Uebersicht").Count);
        MibelixOption.Serializer.Write();
        Assert.Single(System.Xml.Linq.XDocument.Load(datei).Descendants("DockPage"));

        // Seite ohne das verlangte Element (DockBar): das Element der Vorlage kommt in diese Seite, keine zweite Seite
        File.WriteAllText(datei, "<CurrentUser><DockBars><DockPage><Key>Uebersicht</Key><PageDockBars><DockBar><Key>Grafik</Key></DockBar></PageDockBars></DockPage></DockBars></CurrentUser>");
        MibelixOption.Serializer = null;
        MibelixOption.SettingsFile = datei;
        for (int i = 0; i < 2; i++) Assert.Equal("Konten", MibelixOption.Serializer.DockBar("Uebersicht", "Konten").Key);
        Assert.Equal(2, MibelixOption.Serializer.CurUser.PageDockBars("Uebersicht").Count);
    }

    // 023 ConvertTo8.ConvertIniDatei (WPF-Fenster): die Benutzerdatei ist eine Kopie von FixData/Options.aop8, ohne FixData.dat
    // dahinter; ConvertStartseite setzt die [DockBar] Start5… der alten ini in deren Startseite, Write speichert sie mit den Tabellen.
    [Fact]
    public void Konvertierung_traegt_die_Startseite_in_die_Kopie_von_Options_aop8_ein()
    {
        ImWpf(StartseiteKonvertieren);
    }

    private static void StartseiteKonvertieren()
    {
        string aopNew = TempPfade() + "Erika.aop8";
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FixData", "Options.aop8"), aopNew);
        var ser = new MibelixSerializer(aopNew);
        System.Collections.Generic.List<DockBar> bars = ser.DockBars("Uebersicht");
        Assert.Equal(new[] { "Konten", "Grafik", "Zahlung", "Daten1", "Hinweise", "Daten2" }, bars.ConvertAll(b => b.Key));
        DockBar konten = bars.Find(b => b.Key == "Konten");                                     // DockElement: Start5Konten=3:2:1:450
        konten.Pos = 3; konten.Align = 1; konten.State = 0; konten.Height = 15;
        ser.Write();

        ser = new MibelixSerializer(aopNew);
        konten = ser.DockBar("Uebersicht", "Konten");
        Assert.Equal(new double[] { 3, 15 }, new[] { konten.Pos, konten.Height });              // Vorlage: Pos 1, Höhe 10
        Assert.NotNull(ser.Grid("Umsätze"));
    }
}
