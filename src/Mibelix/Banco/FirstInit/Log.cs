/*
 * Appends timestamped lines to a log file named BanCoInit.log under the all-users path and can
 * delete that file. Both public methods build the path on first use and cache it in a shared
 * static field, which Logfile exposes. Any error inside either method is swallowed, so logging
 * never throws to its callers.
 */
using System;
using System.IO;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.FirstInit
{
    public static class Log
    {
        #region Variables

        #region private
        /// <summary>
        /// Empty until DoLog or ClearLog first resolves it; after that it stays fixed for the
        /// process.
        /// </summary>
        private static string mPathLog = "";
        #endregion

        #endregion


        #region Property
        public static string Logfile
        {
            get { return mPathLog; }
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// Eine Logdatei schreiben
        /// </summary>
        /// <param name="Text">Protokolltext</param>
        public static void DoLog(string Text)
        {
            try
            {
                if (string.IsNullOrEmpty(mPathLog))
                {
                    string p = MibelixOption.Paths.AllUser;
                    mPathLog = p + "BanCoInit.log";
                }

                if (!string.IsNullOrEmpty(mPathLog))
                {
                    // Opens in append mode and creates the file if it is missing, so runs
                    // accumulate until ClearLog deletes it.
                    using (StreamWriter sw = new StreamWriter(mPathLog, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + ": " + Text);
                        sw.Close();
                    }
                }
            }
            catch
            {
                ;
            }
        }

        public static void ClearLog()
        {
            try
            {
                if (string.IsNullOrEmpty(mPathLog))
                {
                    string p = MibelixOption.Paths.AllUser;
                    mPathLog = p + "BanCoInit.log";
                }

                if (!string.IsNullOrEmpty(mPathLog))
                {
                    File.Delete(mPathLog);
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
