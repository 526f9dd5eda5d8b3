/*
 * Provides a process-wide owner window and a small file logger that appends timestamped lines to
 * Login.log under the UserPath setting. DoLog and ClearLog resolve that path on first use, cache
 * it, and swallow every exception so logging never interrupts the caller.
 */
using System;

using System.Windows;


namespace Mibelix.Banco
{
    public static class Global
    {
        public static Window Owner = null;
    }

    public static class Log
    {
        private const string LOGFILE = "Login.log";
        /// <summary>
        /// Empty until the first DoLog or ClearLog call; once set it is not re-read, so a later
        /// UserPath change is not picked up.
        /// </summary>
        private static string mPathLog = "";

        public static void DoLog(string Text)
        {
            try
            {
                if (String.IsNullOrEmpty(mPathLog))
                {
                    string path = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.UserPath);
                    mPathLog = path + LOGFILE;
                }

                if (!String.IsNullOrEmpty(mPathLog))
                {
                    using (System.IO.StreamWriter Log = new System.IO.StreamWriter(mPathLog, true))
                    {
                        Log.WriteLine(DateTime.Now.ToString() + ": " + Text);
                    }
                }
            }
            catch { }
        }

        public static void ClearLog()
        {
            try
            {
                if (String.IsNullOrEmpty(mPathLog))
                {
                    string path = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.UserPath);
                    mPathLog = path + LOGFILE;
                }

                if (!String.IsNullOrEmpty(mPathLog))
                {
                    // Deleting the file resets the log; the next DoLog creates it again because
                    // the StreamWriter opens it in append mode.
                    System.IO.File.Delete(mPathLog);
                }
            }
            catch { }
        }

    }
}
