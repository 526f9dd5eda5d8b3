using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Option
{
    //---------------------------------------------------------------------------
    /// <summary>
    /// Zentrale Optionen: Pfade, Einstellungen und Flags des Benutzers (Einstellungsdatei *.aop8 über den
    /// Serializer), Freischaltung, Rechte, Meldungen.
    /// </summary>
    public static partial class MibelixOption
    {
        // Konto-Flags (Konten.KontoFlags) für manuell geführte Dauer- und Terminaufträge
        public const int ALFFLAG_IST_MANUELL_DA = 64;
        public const int ALFFLAG_ISNOT_MANUELL_DA = ~ALFFLAG_IST_MANUELL_DA;
        public const int ALFFLAG_IST_MANUELL_TU = 128;
        public const int ALFFLAG_ISNOT_MANUELL_TU = ~ALFFLAG_IST_MANUELL_TU;

        const string REG_USER = @"HKEY_CURRENT_USER\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8\Path";
        const string PROG_NAME = "MIBELIX-BanCo 8";

        static MibelixPaths mPaths;
        static MibelixSerializer mSerializer;
        static string mSettingsFile = "";

        static object mOwner;                 // als object gehalten: die Klasse lädt ohne WPF (Tests unter Mono)
        public static Window Owner { get { return mOwner as Window; } set { mOwner = value; } }
        public static colRechte Rechte = new colRechte();
        public static clsFarben Farben = new clsFarben();

        //---------------------------------------------------------------------------
        public static MibelixPaths Paths
        {
            get
            {
                if (mPaths == null)
                {
                    mPaths = new MibelixPaths();
                    mPaths.ReadPaths();
                }
                return mPaths;
            }
        }

        public static bool IsUSBVersion { get { return Paths.IsUSBVersion; } }

        /// <summary>Einstellungen aller Benutzer (AllUsers.au8) und - nach dem Setzen von SettingsFile - des Benutzers</summary>
        public static MibelixSerializer Serializer
        {
            get
            {
                if (mSerializer == null)
                    mSerializer = new MibelixSerializer(Paths.AllUser + "AllUsers.au8", Paths.FixData + "FixData.dat");
                return mSerializer;
            }
            set { mSerializer = value; }
        }

        /// <summary>Einstellungsdatei (*.aop8) des angemeldeten Benutzers; das Setzen lädt sie.</summary>
        public static string SettingsFile
        {
            get { return mSettingsFile; }
            set
            {
                mSettingsFile = value ?? "";
                if (mSettingsFile != "")
                    Serializer.LoginUser(mSettingsFile, Paths.Layouts, Paths.CurUser);
            }
        }

        public static AllUsers SettAllUser { get { return Serializer.AllUsers; } }
        public static Settings Setting { get { return Serializer.CurUser.Option.Setting; } }
        public static Flags Flag { get { return Serializer.CurUser.Option.Flag; } }
    }
}
