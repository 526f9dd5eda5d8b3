using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Option
{
    public static partial class MibelixOption
    {
        // Namen, unter denen die Einstellungsdatei (Settings bzw. Flags) einen Wert unter anderem Namen führt
        static readonly Dictionary<string, string> mSettingNamen = new Dictionary<string, string>
        {
            { "LastPage", "LetzteSeite" }, { "eStartExitPage", "LetzteSeite" }, { "WinAfterLogin", "StartSeite" },
            { "AsSkonto", "Skonto" }, { "seSkontoStandard", "Skonto" }, { "BackupLauf", "BackupNr" },
            { "PathBackupManCentral", "PathBackupMan" }, { "sXMLPath", "ExXMLPath" }, { "ImXMLCopy", "ImXMLCopyPath" },
            { "AktKonto", "AktivKontoID" }, { "myKONTOID", "AktivKontoID" }, { "LastDruckLayout", "DruckLayout" },
            { "PathLog", "PathLogfile" },
        };
        /// <summary>
        /// This table is separate from mSettingNamen because a name can map differently in each.
        /// For example, ImXMLCopy is ImXMLCopyPath as a setting and ImXMLCopyAfterImport as a flag.
        /// </summary>
        static readonly Dictionary<string, string> mFlagNamen = new Dictionary<string, string>
        {
            { "AutoBackup", "BackupAutoAsk" }, { "Backup", "BackupWarn" }, { "BackupAsk", "BackupAuto" },
            { "UmsZahlVWZHinzufuegen", "UmsZahlVWZHinzu" }, { "mibelixOptSammelEinzelbuchung", "SammelEinzelbuchung" },
            { "AbrufAlleKonten", "OnlAbrufAlleKonten" }, { "CheckCapsLock", "OnlWarnCapsLock" },
            { "ShowBrowser", "SSCShowBrowser" }, { "ScrapingShowBrowser", "SSCShowBrowser" }, { "ExtendedLog", "SSCExtendedLog" },
            { "SaveEBICSMT940", "EbicsMT940Save" }, { "showCommWindow", "OnlShowConnWin" }, { "EmpfSave", "ZahlSaveEmpf" },
            { "ImXMLDelete", "ImXMLDeleteAfterImport" }, { "ImXMLCopy", "ImXMLCopyAfterImport" }, { "ImXMLDurch", "ImXMLPassThrough" },
            { "ImportSammelToOne", "ImXMLOneSammel" }, { "ImportSammel", "ImZahlSammel" },
        };

        //---------------------------------------------------------------------------
        /// <summary>
        /// Liest eine Einstellung: Pfade und Programmangaben aus Paths, alle übrigen aus der Einstellungsdatei des Benutzers.
        /// </summary>
        public static string GetSetting(mibelixSettings Setting)
        {
            // These keys are computed and never read from the user file. A SetSetting for them is
            // stored, but GetSetting still returns the computed value.
            switch (Setting)
            {
                case mibelixSettings.PathRoot: case mibelixSettings.DirRoot: case mibelixSettings.DirRootPath:
                case mibelixSettings.PathBanCoRoot: case mibelixSettings.ePathBanCo: case mibelixSettings.mibelixRootPath:
                case mibelixSettings.myPathRoot: case mibelixSettings.ExePath: case mibelixSettings.pathAppEXE:
                case mibelixSettings.mibelixPathTools:
                    return Paths.Root;
                case mibelixSettings.PathFixData: case mibelixSettings.eMIBELIXData: case mibelixSettings.myDatenFix:
                case mibelixSettings.konRef: case mibelixSettings.AppFolderPath:
                    return Paths.FixData;
                case mibelixSettings.ePathMibelixADD:
                    return Paths.Skin;
                case mibelixSettings.PathAllUser: case mibelixSettings.PathAllUsers: case mibelixSettings.eAllUsers:
                case mibelixSettings.PathCommonData: case mibelixSettings.IniPfad: case mibelixSettings.LicPfad:
                case mibelixSettings.datRef: case mibelixSettings.strConfigFile: case mibelixSettings.KeyINI:
                case mibelixSettings.sePfadEinstellungen: case mibelixSettings.MibelixDataPath:
                case mibelixSettings.Chipkarte:
                    return Paths.AllUser;
                case mibelixSettings.PathCurUser: case mibelixSettings.PathAppData: case mibelixSettings.PfadAppData:
                case mibelixSettings.eUserApp: case mibelixSettings.AppData: case mibelixSettings.UserPath:
                case mibelixSettings.DataDir: case mibelixSettings.DbPfad: case mibelixSettings.dbpath:
                case mibelixSettings.PathUserData: case mibelixSettings.mibelixUserDataPath: case mibelixSettings.myAppDaten:
                case mibelixSettings.csUserSettings: case mibelixSettings.DatenVerzeichnis: case mibelixSettings.MibelixOptionsPath:
                case mibelixSettings.User_Settings: case mibelixSettings.PathBPD: case mibelixSettings.MsgBitLenPath:
                case mibelixSettings.localhbci:
                    return Paths.CurUser;
                case mibelixSettings.TempVerzeichnis:
                    return Path.GetTempPath();
                case mibelixSettings.ProgName: case mibelixSettings.ProgramName: case mibelixSettings.Programmname:
                case mibelixSettings.eProgrammName: case mibelixSettings.AppLong: case mibelixSettings.AktuellesProgramm:
                case mibelixSettings.App: case mibelixSettings.strBetaProgName: case mibelixSettings.win_FormTitle:
                    return PROG_NAME;
                case mibelixSettings.Version: case mibelixSettings.version: case mibelixSettings.Banco_Version:
                case mibelixSettings.BanCoSetting: case mibelixSettings.Programmversion: case mibelixSettings.ProgrammversionAnzeige:
                case mibelixSettings.Key20:
                    // GetEntryAssembly is null when called from unmanaged code, so this falls back
                    // to the assembly running this code.
                    Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                    return a.GetName().Version.ToString();
                case mibelixSettings.iniBackgroundSendImageFile: case mibelixSettings.mibelixFrmConnect: case mibelixSettings.SndBackImage:
                case mibelixSettings.ImageFrmSende: case mibelixSettings.picAbout: case mibelixSettings.IconBackmain:
                    // Hintergrundbild der Fenster (Senden, TAN, Info, ConvertTo8), liegt in der Bibliothek
                    return "pack://application:,,,/Mibelix.Banco;component/src/Mibelix/Banco/Option/Resources/Hintergrund.png";
                case mibelixSettings.DBVersion:         // Datenbank-Version des Programms (Optionen.Version), wie der Versionsteil der NetApi-Schlüssel
                    return "800";
                case mibelixSettings.Rechner:
                    return Environment.MachineName;
                case mibelixSettings.Programmdatum:     // Datum der Programmdatei, wie Date= der update.ini
                    // This gives eight digits, year then month then day, from the file's local
                    // last-write time.
                    return File.GetLastWriteTime((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location).ToString("yyyyMMdd");
            }
            // Any other setting is looked up by its enum name. An unknown name gives "".
            return LeseWert(Serializer.CurUser.Option.Setting, Setting.ToString());
        }

        /// <summary>Schreibt eine Einstellung in die Einstellungsdatei des Benutzers (gespeichert mit Serializer.Write).</summary>
        public static void SetSetting(mibelixSettings Setting, string Value)
        {
            SchreibeWert(Serializer.CurUser.Option.Setting, Setting.ToString(), Value);
        }

        // Flags, die nur für die laufende Sitzung gelten und nicht gespeichert werden
        static readonly Dictionary<mibelixFlags, bool> mSitzung = new Dictionary<mibelixFlags, bool>
        {
            { mibelixFlags.DoneOncePerSessionAutoabruf, false }, { mibelixFlags.KontenGeaendert, false }
        };

        public static bool GetFlag(mibelixFlags Flag)
        {
            // Session flags start false at each program start and never touch the user file.
            if (mSitzung.ContainsKey(Flag)) return mSitzung[Flag];
            // Only "1" counts as true; "", "0" and any other text are false.
            return LeseWert(Serializer.CurUser.Option.Flag, Flag.ToString()) == "1";
        }

        public static void SetFlag(mibelixFlags Flag, bool Value)
        {
            if (mSitzung.ContainsKey(Flag)) mSitzung[Flag] = Value;
            else SchreibeWert(Serializer.CurUser.Option.Flag, Flag.ToString(), Value ? "1" : "0");
        }

        public static void SetFlag(mibelixFlags Flag, bool? Value)
        {
            // A null value is stored as false.
            SetFlag(Flag, Value == true);
        }

        //---------------------------------------------------------------------------
        // Wert eines Feldes von Settings/Flags mit diesem (oder dem zugeordneten) Namen, sonst aus Option.Weitere
        static PropertyInfo Feld(object ziel, string name)
        {
            string f;
            // The alias table is chosen by the target's type, then the property is looked up by
            // exact, case-sensitive public name.
            if ((ziel is Flags ? mFlagNamen : mSettingNamen).TryGetValue(name, out f)) name = f;
            return ziel.GetType().GetProperty(name);
        }

        static string LeseWert(object ziel, string name)
        {
            PropertyInfo p = Feld(ziel, name);
            if (p != null)
            {
                object v = p.GetValue(ziel, null);
                // A bool is read as "1" or "0", the same form GetFlag compares against.
                if (v is bool) return (bool)v ? "1" : "0";
                return v == null ? "" : Convert.ToString(v);
            }
            // Values without a property live in Weitere. Flag keys get the prefix "Flag." so a
            // flag and a setting with the same name don't share an entry; flag X is stored as
            // "Flag.X".
            if (ziel is Flags) name = "Flag." + name;
            foreach (OptionWert w in Serializer.CurUser.Option.Weitere)
                if (w.Key == name) return w.Value ?? "";
            return "";
        }

        static void SchreibeWert(object ziel, string name, string wert)
        {
            PropertyInfo p = Feld(ziel, name);
            if (p != null)
            {
                // A bool property accepts "1", "True" or "true", and anything else is false. An
                // int property is parsed with StringToInt. Any other property gets the string as
                // is, so it must be string-typed.
                if (p.PropertyType == typeof(bool)) p.SetValue(ziel, wert == "1" || wert == "True" || wert == "true", null);
                else if (p.PropertyType == typeof(int)) p.SetValue(ziel, MibelixProcs.StringToInt(wert), null);
                else p.SetValue(ziel, wert, null);
                return;
            }
            if (ziel is Flags) name = "Flag." + name;
            List<OptionWert> l = Serializer.CurUser.Option.Weitere;
            // The first entry with the same key is updated; only if there is none is a new one
            // appended, so repeated writes create no duplicates.
            foreach (OptionWert w in l)
                if (w.Key == name) { w.Value = wert; return; }
            l.Add(new OptionWert { Key = name, Value = wert });
        }

        //---------------------------------------------------------------------------
        /// <summary>Setzt die Einstellungs-Pfade für alle Benutzer und für den aktuellen Benutzer (wirksam nach Neustart).</summary>
        public static void SetSettingPaths(string AllUser, string CurUser)
        {
            // The paths are stored with a trailing backslash, so C:\Daten becomes C:\Daten\.
            if (!AllUser.EndsWith(@"\")) AllUser += @"\";
            if (!CurUser.EndsWith(@"\")) CurUser += @"\";
            Registry.SetValue(REG_USER, "AllUser", AllUser);
            Registry.SetValue(REG_USER, "CurUser", CurUser);
        }

        /// <summary>Wie SetSettingPaths; die Dateien verschiebt der Benutzer selbst (siehe Hinweis der Seite Pfade).</summary>
        public static void SetSettingPathsWithMove(string AllUser, string CurUser)
        {
            SetSettingPaths(AllUser, CurUser);
        }

        internal static string ReadUserPath(string name)
        {
            // Registry.GetValue returns null for a missing key, and Convert.ToString turns that
            // into "", as it does the default for a missing value.
            return Convert.ToString(Registry.GetValue(REG_USER, name, ""));
        }

        //---------------------------------------------------------------------------
        static string IniDatei(bool AllUsers)
        {
            // The file name is appended directly, so Paths.AllUser and Paths.CurUser must end with
            // a separator.
            return (AllUsers ? Paths.AllUser : Paths.CurUser) + "BanCo.ini";
        }

        public static string ReadIni(string Section, string Key, bool AllUsers = false)
        {
            return clsINIFile.ReadIniValue(IniDatei(AllUsers), Section, Key);
        }

        public static void WriteIni(string Section, string Key, string Value, bool AllUsers = false)
        {
            clsINIFile.WriteIniValue(IniDatei(AllUsers), Section, Key, Value);
        }

        //---------------------------------------------------------------------------
        /// <summary>Vollständiger Pfad zu einem relativ zum Programmverzeichnis (oder zu RootPath) gespeicherten Pfad</summary>
        public static string GetFullPath(string RelPath)
        {
            return GetFullPath(Paths.Root, RelPath);
        }

        public static string GetFullPath(string RootPath, string RelPath)
        {
            // Empty or already rooted paths, and calls with no root, come back unchanged.
            // Otherwise root C:\Prog and Daten\x.txt give C:\Prog\Daten\x.txt.
            if (string.IsNullOrEmpty(RelPath) || Path.IsPathRooted(RelPath) || string.IsNullOrEmpty(RootPath)) return RelPath;
            if (!RootPath.EndsWith(@"\") && !RootPath.EndsWith("/")) RootPath += @"\";
            return RootPath + RelPath;
        }

        /// <summary>Pfad relativ zum Programmverzeichnis (oder zu RootPath), wenn er darin liegt; sonst unverändert</summary>
        public static string GetRelativePath(string FullPath)
        {
            return GetRelativePath(FullPath, Paths.Root);
        }

        public static string GetRelativePath(string FullPath, string RootPath)
        {
            if (string.IsNullOrEmpty(FullPath) || string.IsNullOrEmpty(RootPath)) return FullPath;
            // The separator is added so that root C:\Prog does not match C:\Programm2\x.txt.
            if (!RootPath.EndsWith(@"\") && !RootPath.EndsWith("/")) RootPath += @"\";
            // The prefix is compared without case, so root C:\Prog turns c:\prog\Daten\x.txt into
            // Daten\x.txt.
            if (FullPath.StartsWith(RootPath, StringComparison.OrdinalIgnoreCase))
                return FullPath.Substring(RootPath.Length);
            return FullPath;
        }
    }
}
