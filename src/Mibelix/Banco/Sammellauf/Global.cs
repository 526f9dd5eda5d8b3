/*
 * Holds the state a collection run shares between the form, clsLauf and Berechnung: the database
 * connection, the run mode, the selected payment IDs and the progress window. Everything is
 * static, so a run's selection stays here from DoSammellauf until SaveSamel reads it.
 */
using System.Collections.Generic;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System.Windows;

namespace Mibelix.Banco.Sammellauf
{
    public static class Global
    {
        public const string RESULT_OK = "OK";
        public const string RESULT_NOK = "";
        public enum eModus { modSammel = 1, modMultiPay, modCheckStart}
        public const int MOD_GUTSCHRIFT = 1;
        public const int MOD_LASTSCHRIFT = 2;

        public const int AUFT_FLAG_DTAUS = 4;

        public const int FLAG_MP_OLD = 2;
        public const int FLAG_MP_DEL = 3;
        //#####################################################################################################################################
        public static Connection gDB;
        public static frmSammellauf gfrm;
        /// <summary>
        /// Payment IDs per group: one list for transfers, and for debits four lists indexed 0 OOFF,
        /// 1 FRST, 2 RCUR and 3 FNAL. EmpfIDs runs parallel and holds the recipient of the payment
        /// at the same position.
        /// </summary>
        public static List<List<int>> IDs;
        public static List<List<int>> EmpfIDs;
        public static MibelixKonten gKonten;
        public static MibelixProgress gProgress;
        //#####################################################################################################################################
        public static void SetProgress(double dPcnt, string sText = "Fortschritt: ")
        {
            // StartProgress must run first, because gProgress is null before it and after
            // StopProgress.
            gProgress.Progress = dPcnt;
            gProgress.Text = sText;
        }
        //#####################################################################################################################################
        public static void StartProgress(string sText = "Sammellauf")
        {
            // Each call creates a new window whose minimum width is 200 less than the form's
            // width.
            gProgress = new MibelixProgress(sText, "");
            gProgress.MinWidth = gfrm.Width - 200;
            gProgress.Show();
        }
        //#####################################################################################################################################
        public static void StopProgress()
        {
            gProgress.Close();
            gProgress = null;
        }
        //#####################################################################################################################################
        public static bool IsOnline = true;
        public static string    gResult     = RESULT_NOK;

        public static eModus    gModus      = eModus.modMultiPay;
        /// <summary>
        /// A value of 1 selects credit transfers (MOD_GUTSCHRIFT); any other value takes the
        /// direct-debit paths.
        /// </summary>
        public static int       gGutLas     = 1;
        public static int       KontoID     = 0;
        /// <summary>
        /// Set by SaveNewSammel to the last order it created, and read as the target order in
        /// modSammel.
        /// </summary>
        public static int       SammelID    = 0;
        public static string    gSammelName = "";
        public static bool      bAuftragsliste  = false;
        public static bool      bSaveXML        = false;
        public static string    gXMLName        = "";
        public static bool      bWiederholen    = false;
        public static bool      bMandat         = false;
        public static bool      bSammelVerwaltung = false;
    }
}
