/*
 * Appends timestamped lines to two log files in the directory given by the DirRootPath setting.
 * Add writes the general log and ClearLog deletes it, while Convert writes a separate
 * database-conversion log. Each path is built on first use and cached in a static field, and every
 * method swallows all exceptions, so logging never throws to its callers.
 */
using System;
using System.Windows;
using System.IO;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    static class Log
    {
        /// <summary>
        /// Full path of the general log, shared by Add and ClearLog; empty until one of them first
        /// runs, then kept for the rest of the process even if the setting changes later.
        /// </summary>
        private static string mPathLog = "";
        /// <summary>
        /// Cached path of the conversion log, filled only by Convert.
        /// </summary>
        private static string mPathConvertLog = "";
        private const string LOGFILE = "BanCo.log";
        private const string CONVERT_LOG = "DBConvert.log";

        /// <summary>
        /// erstellt einen Eintrag in der Logdatei befindlich im BanCoRoot
        /// </summary>
        /// <param name="Text">Log-Text</param>
        public static void Add(string Text)
        {
            try
            {
                if (string.IsNullOrEmpty(mPathLog))
                {
                    string dir = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DirRootPath);
                    // The file name is appended to the setting value directly, without a separator
                    // being inserted.
                    mPathLog = dir + LOGFILE;
                }
                if (!string.IsNullOrEmpty(mPathLog))
                {
                    // Append mode creates the file if it is missing; the writer is disposed after
                    // each line, so the file stays closed between calls.
                    using (StreamWriter sw = new StreamWriter(mPathLog, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// löscht die Logdatei
        /// </summary>
        public static void ClearLog()
        {
            // File.Delete does not throw for a file that does not exist, so clearing an absent log
            // is a no-op.
            try
            {
                if (string.IsNullOrEmpty(mPathLog))
                {
                    string dir = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DirRootPath);
                    mPathLog = dir + LOGFILE;
                }
                if (!string.IsNullOrEmpty(mPathLog))
                {
                    File.Delete(mPathLog);
                }
            }
            catch { }
        }

        /// <summary>
        /// erstellt DB-Konverter Protokoll
        /// </summary>
        /// <param name="Text">Log-Text</param>
        public static void Convert(string Text)
        {
            // Works like Add but uses its own cached path and file name.
            try
            {
                if (string.IsNullOrEmpty(mPathConvertLog))
                {
                    string dir = MibelixOption.GetSetting(MibelixOption.mibelixSettings.DirRootPath);
                    mPathConvertLog = dir + CONVERT_LOG;
                }
                if (!string.IsNullOrEmpty(mPathConvertLog))
                {
                    using (StreamWriter sw = new StreamWriter(mPathConvertLog, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
                    }
                }
            }
            catch { }
        }
    }
}
