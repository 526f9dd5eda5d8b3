/*
 * Collects a timestamped in-memory log for one run. Clear empties both buffers and writes their
 * headers, Add appends a line prefixed with the current time, and GetLog returns the internal log
 * followed by the message section.
 */
using System;
using System.Text;
using System.Net.Mail;

namespace Mibelix.Banco.ScrapingNeu
{
  // zentrale Logklasse
    internal static class Log
  {

    public static string Titel;

    static StringBuilder mLog = new StringBuilder();
    static StringBuilder mOut = new StringBuilder();


    public static void Add(string text)
    {
      mLog.Append(System.DateTime.Now.ToString() + ": " + text + Environment.NewLine);
    }

    public static void AddSeparator()
    {
      mLog.Append(Environment.NewLine);
    }


    public static void Clear()
    {
      mLog.Clear();
      mOut.Clear();

      mLog.Append("__________________________________________________" + Environment.NewLine);
      mLog.Append("_______________Internes Sende-Log_________________" + Environment.NewLine + Environment.NewLine);

      mOut.Append("__________________________________________________" + Environment.NewLine);
      mOut.Append("_______________Sendemeldungen_____________________" + Environment.NewLine + Environment.NewLine);
    }


    public static string GetLog()
    {
      // The section headers only appear if Clear ran first, which Init does at the start of every
      // Send.
      return mLog.ToString() + Environment.NewLine + Environment.NewLine + mOut.ToString();
    }
  }
}
