/*
 * Holds client-wide static state (database connection, connection form, paths, protocol date
 * range, logging switches) and routes progress updates to the connection form. The text overloads
 * always write to Log first and reach the form only while frmConn is set, so early calls are just
 * logged.
 */
using System;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.NetClient
{
    static class Global
    {
        public static Connection DbConn;
        public static frmConnection frmConn = null;
        public static string PathBanCoRoot = "";
        public static string PathLog= "";
        public static string PathAppData = "";
        public static string ProtokollVonDatum = "";
        public static string ProtokollBisDatum = "";
        public static bool DebugLog = false;
        public static bool ExtendedLog = false;

        public static void ShowProgress(string Text)
        {
            Log.Add(Text);
            if(frmConn != null)
                frmConn.ShowProgress(Text);
        }
        public static void ShowProgress(clsBanken Banken)
        {
            // Multiplies before dividing so integer division keeps precision: Progress 3 of
            // Requests 12 gives 300/12 = 25, while 3/12*100 would give 0.
            if(frmConn != null)
                frmConn.ShowProgress(100 * Banken.Progress / Banken.Requests);
        }
        public static void ShowProgress(int progress)
        {
            if(frmConn != null)
                frmConn.ShowProgress(progress);
        }
        public static void ShowProgressLastRow(string Text)
        {
            Log.Add(Text);
            if(frmConn != null)
                frmConn.ShowProgressLastRow(Text);
        }
    }
}
