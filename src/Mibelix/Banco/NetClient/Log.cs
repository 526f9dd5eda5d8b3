using System;
using System.IO;
using System.Text;

namespace Mibelix.Banco.NetClient
{
    /// <summary>
    /// Log kept in memory for the session, mirrored to disk only when DebugLog is set and PathLog
    /// is non-empty.
    /// </summary>
    internal static class Log
    {
        public static string Titel;
        private static StringBuilder mLog = new StringBuilder();
		
		/// <summary>
		/// Zeile in Log ausgeben
		/// </summary>
		public static void Add(string text)
		{
			mLog.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
			if(Global.DebugLog)
			{
				if(Global.PathLog != null && Global.PathLog.Length > 0)
				{
					// The file is opened and closed for every line, so each line is on disk at
					// once. Write errors propagate to the caller.
					using(StreamWriter w = new StreamWriter(Global.PathLog, true))
					{
						w.WriteLine(DateTime.Now.ToString() + ": " + text);
					}
				}
			}
		}
		/// <summary>
		/// Neue Zeile in Log anlegen
		/// </summary>
		public static void AddNewLine()
		{
			mLog.Append(Environment.NewLine);
		}
		public static void AddParserLog()
		{
		}
		/// <summary>
		/// Ebics-Aktionen protokollieren
		/// </summary>
		/// <param name="Header">Überschrift der Aktion</param>
		/// <param name="Text">Meldung der Aktion</param>
		public static void AddEbics(string Header, string Text)
		{
			try
			{
				// Unlike Add, this goes only to memory and never to the debug file.
				mLog.Append("_______" + DateTime.Now.ToString() + " " + Header + " _______\r\n" + Text + "\r\n");
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// Log löschen
		/// </summary>
		public static void Clear()
		{
			mLog.Clear();
		}
		/// <summary>
		/// Log auslesen
		/// </summary>
		public static string GetLog()
		{
			return mLog.ToString();
		}
    }
}
