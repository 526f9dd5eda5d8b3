/*
 * Shared state for the archive wizard: the source database name and connection, data paths, the
 * wizard mode, the chosen banks, accounts and cutoff date, the password choice and result texts,
 * plus one progress window and a helper for the next free key. NewProgress must run before
 * SetProgress, because SetProgress uses prg without a null check, while CloseProgress may be
 * called at any time.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Archiv
{

    public static class Global
    {
		/// <summary>
		/// Chooses which pages SetArchive adds after the Start page; Mod_None adds none.
		/// </summary>
		public enum eModus
        {
            Mod_None,
            Mod_NewArchive,
            Mod_OldArchive,
            Mod_LoadArchive 
        }

        public static MibelixProgress prg;


        /// <summary>
        /// Assigns a new window to prg without closing one that may already be open.
        /// </summary>
        public static void NewProgress( string sTitel, string sText, bool bCancel )
        {
            prg = new MibelixProgress(sTitel, sText, bCancel) { MinWidth = 400
            };
            prg.Show();
        }
        public static void CloseProgress()
        {
            if (prg == null) return;
            prg.Close();
            prg = null;
        }
        public static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            prg.Progress = dPcnt;
            prg.Text = sText;
        }

        /// <summary>
        /// Reads the largest sKey in sTabelle from gDB and, with bPlus, adds one to give the next
        /// key, e.g. 17 becomes 18.
        /// </summary>
        public static int GetMax( string sKey, string sTabelle, bool bPlus )
        {
            var rs = new RecordSet();
            var res = rs.GetMax(sKey, sTabelle, gDB);
            if (bPlus) res += 1;
            return res;
        }

        // Globale Variablen
        public static string gDBName= "";			// Name der DB mit Pfad
        public static string gsBackupPfad = "";		// Backup-Pfad 
        public static string gsPathAppData= "";		// Pfad AppData
        public static string gsPathCommonData= "";	// Pfad CommonData
        public static string gsPathFixData= "";		// Pfad FixData
        public static Db.Connection gDB;						// Connection von Global.gDBName
        public static string gDateiname= "";		// Name vom Archiv der Umsätze
        public static string gDefaultExtension= "";
        public static string gFilter= "";
        public static string gPassword= "";
        public static MibelixNetArchiv gfrm;
        public static eModus gModus;		// Modus für den Archiv-Dialog
        /// <summary>
        /// When true, CopyData deletes the copied rows from gDB.
        /// </summary>
        public static bool gEntfern = false;
        public static bool gSichern = true;
        public static bool IsSQLServer = false;
        /// <summary>
        /// Used by NewArchive: 1 clears the archive password, 2 keeps the source password, 3 sets
        /// gPassword.
        /// </summary>
        public static int gUsePassword;
        public static MibelixKonten gKonten;
        public static List<int> gBankIDs;
        public static List<int> gKontoIDs;
        public static List<int> gUmsCount;
        public static DateTime gDatumBis;
        public static string gsInfo= "";
        public static string gResult = "";
    }
}
