/*
 * Collects a program-wide text log in one static StringBuilder. Each method appends a line, some
 * stamped with the current local time, and GetLog returns the whole text until Clear empties it.
 * MibelixError and the scrapers all write into this same buffer.
 */
using System;
using System.Text;

namespace Mibelix.Banco.Scraping
{
    static class Log
    {
        /// <summary>
        /// Shared by every caller for the life of the process and grows until Clear is called.
        /// </summary>
        private static StringBuilder mLog = new StringBuilder();
        public static void Clear()
        {
            mLog.Clear();
        }
        public static string GetLog { get { return mLog.ToString(); } }
        public static void NewLine()
        {
            mLog.Append( Environment.NewLine);
        }
        public static void Separator()
        {
            mLog.Append("________________________________________________" + Environment.NewLine);
        }
        public static void Add(string text)
        {
            mLog.Append(text + Environment.NewLine);
        }
        public static void Write(string message)
        {
            // DateTime.Now.ToString() formats with the current culture, so the stamp layout
            // depends on the machine's settings.
            mLog.Append(DateTime.Now.ToString() + ": " + message + Environment.NewLine);
        }
        public static void Error(string message)
        {
            // Writes a timestamped banner line, then the message on a line of its own.
            mLog.Append("_____ " + DateTime.Now.ToString() + " ERROR _______" + Environment.NewLine);
            mLog.Append(message + Environment.NewLine);
        }
        public static void WriteValue(string message, string Value)
        {
            // PadRight(20) lines values up in one column: "Saldo" becomes 5 characters plus 15
            // spaces. Labels of 20 or more characters are not cut, so the value follows them
            // directly.
            mLog.Append(message.PadRight(20) + Value + Environment.NewLine);
        }

        public static void WriteLog(string header, string message)
        {
            mLog.Append("_____ " + DateTime.Now.ToString() + "  " + header + "_______" + Environment.NewLine);
            mLog.Append(message + Environment.NewLine);
            // Two separator lines close the block so it stands apart from the entries around it.
            Separator();
            Separator();
        }

        public static void WriteLog(string message)
        {
            mLog.Append(DateTime.Now.ToString() + "  " + message + Environment.NewLine);
        }


    }
}
