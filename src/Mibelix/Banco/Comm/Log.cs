using System;
using System.IO;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Protokoll der Freischaltung: Add schreibt in Comm.log (LicPfad), SetLog zusätzlich in den
    /// Verlauf, der mit der Lizenzdatei gespeichert wird (GetLog/Clear für den Support).
    /// </summary>
    static class Log
    {
        internal static string Text = "";
        private static string mLogFile = null;

        private static string LogFile
        {
            get
            {
                if (mLogFile == null)
                {
                    try { mLogFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.LicPfad) + "Comm.log"; }
                    catch { mLogFile = ""; }
                }
                return mLogFile;
            }
        }

        public static void Add(string text)
        {
            try
            {
                if (LogFile != "") File.AppendAllText(LogFile, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + ": " + text + Environment.NewLine);
            }
            catch { }
        }

        /// <summary>beginnt Comm.log für diese Sitzung neu</summary>
        public static void ClearLog()
        {
            try
            {
                if (LogFile != "" && File.Exists(LogFile)) File.Delete(LogFile);
            }
            catch { }
        }

        public static void SetLog(string text)
        {
            Add(text);
            Text += DateTime.Now.ToString("yyyyMMdd HH:mm") + " " + text + "\n";
        }

        public static string GetLog()
        {
            return Text;
        }

        public static void Clear()
        {
            Text = "";
        }
    }
}
