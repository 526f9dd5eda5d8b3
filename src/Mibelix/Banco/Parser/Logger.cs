using System;
using System.Text;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Parser
{
    /// <summary>
    /// Protokoll der Parser-Läufe im Speicher (bis Clear); die Aufrufer hängen Log an ihr eigenes
    /// Protokoll an. Geschrieben wird nur, solange IsLog gilt.
    /// </summary>
    public static class Logger
    {
        private static StringBuilder mLog = new StringBuilder();

        public static bool IsLog { get; private set; }

        public static string Log { get { return mLog.ToString(); } }

        public static void Clear()
        {
            mLog.Clear();
        }

        /// <summary>
        /// Schaltet das Protokoll nach der Option ein oder aus.
        /// </summary>
        public static void CheckIfLog()
        {
            IsLog = MibelixOption.GetFlag(MibelixOption.mibelixFlags.ParserLog);
        }

        /// <summary>
        /// Schaltet das Protokoll ausdrücklich ein oder aus (z.B. ein, um einen Fehler festzuhalten).
        /// </summary>
        public static void CheckIfLog(bool bLog)
        {
            IsLog = bLog;
        }

        /// <summary>
        /// Eine Zeile, mit bZeit mit Uhrzeit davor.
        /// </summary>
        public static void WriteLog(string sText, bool bZeit = true)
        {
            if (!IsLog) return;
            mLog.AppendLine((bZeit ? DateTime.Now.ToString("HH:mm:ss ") : "") + sText);
        }
    }
}
