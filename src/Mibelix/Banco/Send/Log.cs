/*
 * Collects the text of a send run in three buffers. mSnd holds the internal send log and is also
 * appended to a file when Global.LogFileName is set. mOut holds timestamped user messages, which
 * are also pushed to the connection form. mLog gathers HBCI logs and finished send-log sections.
 * Clear resets the buffers and starts a new send section; HbciLogAdd moves the current HBCI log,
 * the optional parser log and mSnd into mLog, then starts a new section. GetLog joins mLog, mSnd
 * and mOut in that order. Form calls are skipped while Global.frmConn is null.
 */
using System;
using System.IO;
using System.Text;

using Mibelix.Banco;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Send
{
  //=======================================================
  static class Log
  //=======================================================
  {
    /// <summary>
    /// Accumulated HBCI, parser and finished send-log sections; only Clear empties it.
    /// </summary>
    static StringBuilder mLog = new StringBuilder();
    /// <summary>
    /// Timestamped user-facing messages; Clear seeds it with a heading, so it is never empty after
    /// Clear.
    /// </summary>
    static StringBuilder mOut = new StringBuilder();
    /// <summary>
    /// Current internal send-log section; every Append writes here and to the log file.
    /// </summary>
    static StringBuilder mSnd = new StringBuilder();
    public static string Titel;
    //-------------------------------------------------------
    private static void Append(string text)
    //-------------------------------------------------------
    {
      // Any exception, such as a failing file write, is swallowed; the text is already in mSnd
      // when AppendAllText throws.
      try
      {
        mSnd.Append(text);
        if (!String.IsNullOrEmpty(Global.LogFileName))
        {
          // The file receives exactly what mSnd receives, including SendClear headers, but nothing
          // from mOut or mLog.
          File.AppendAllText(Global.LogFileName, text);
        }
      }
      catch (Exception)
      { }
    }
    //-------------------------------------------------------
    public static void Add(string text)
    //-------------------------------------------------------
    {
      // The timestamp uses DateTime's default format for the current culture.
      Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
   }
    //-------------------------------------------------------
    public static void AddNewLine()
    //-------------------------------------------------------
    {
      Append(Environment.NewLine);
    }
    //-------------------------------------------------------
    public static void AddParserLog()
    //-------------------------------------------------------
    {
      // The parser section is written only when the ParserLog option flag is set.
      if (MibelixOption.Flag.ParserLog)
      {
        Append(Environment.NewLine);
        Append("_________________Parser-Protokoll______________" + Environment.NewLine);
        Append(Parser.Logger.Log);
        Append(Environment.NewLine);
      }
    }
    //-------------------------------------------------------
    public static void Clear()
    //-------------------------------------------------------
    {
      mLog.Clear();
      mOut.Clear();
      // Writing the heading here makes the mOut part of GetLog start with the "Sendemeldungen"
      // heading even if no message follows.
      mOut.Append(Environment.NewLine + Environment.NewLine);
      mOut.Append("___________________Sendemeldungen_________________________" + Environment.NewLine + Environment.NewLine);
      // SendClear writes its header through Append, so the header also lands in the log file.
      SendClear();
    }
    //--------------------------------------------------------
    public static string GetLog()
    //--------------------------------------------------------
    {
      // Output order is mLog, then the current send section, then the user messages.
      return mLog.ToString() + Environment.NewLine + Environment.NewLine + mSnd.ToString() +
              Environment.NewLine + mOut.ToString();
    }
    //-------------------------------------------------------
    public static void Out(string text)
    //-------------------------------------------------------
    {
      // Unlike Aktion and Status, Out also records the text in mOut, so it appears in GetLog.
      if (Global.frmConn != null) { Global.frmConn.AppendText(text); }
      mOut.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
    }
    //-------------------------------------------------------
    public static void Aktion(string text)
    //-------------------------------------------------------
    {
      // Shown on the form only; the text is not kept in any buffer.
      if (Global.frmConn != null) { Global.frmConn.SetAktionText(text); }
    }
    //-------------------------------------------------------
    public static void NextBank(clsBank bank)
    //-------------------------------------------------------
    {
      // Section header naming the bank and its account list, written to mSnd and the file.
      Append(Environment.NewLine + Environment.NewLine);
      Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
      Append(" Internes Sende-Log für" + Environment.NewLine);
      Append(" " + bank.BankName + Environment.NewLine);
      Append(" Konten: " + bank.KontoListe + Environment.NewLine);
      Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
    }
    //-------------------------------------------------------
    public static void SetTextLastRow(string text)
    //-------------------------------------------------------
    {
      // The form replaces its last row, but mOut gets a new line, so the stored log keeps every
      // version of that row.
      if (Global.frmConn != null)
        Global.frmConn.SetTextLastRow(text);
      mOut.Append(DateTime.Now.ToString() + ": " + text + Environment.NewLine);
    }
    //-------------------------------------------------------
    public static void Status(string text)
    //-------------------------------------------------------
    {
      if (Global.frmConn != null) { Global.frmConn.SetStatusText(text); }
    }
    //-------------------------------------------------------
    public static void HbciLogAdd()
    //-------------------------------------------------------
    {
      try
      {
        if (Global.Hb == null)
        {
          // Without Global.Hb, only a marker is put in front of mLog; mSnd is neither copied nor
          // cleared and stays for the next call or GetLog.
          mLog.Insert(0, "### Global.Hb = null ###" + Environment.NewLine + Environment.NewLine + "####### Sende-Log #######");
        }
        else
        {
          // Order: HBCI log, parser log when the flag is set, then the current send section, which
          // SendClear then restarts so it is not copied twice.
          mLog.Append(Global.Hb.GetLog() + Environment.NewLine + Environment.NewLine);
          if (MibelixOption.Flag.ParserLog)
          {
            mLog.Append(Global.Hb.Parser.GetLog() + Environment.NewLine + Environment.NewLine);
          }
          mLog.Append(mSnd.ToString() + Environment.NewLine + Environment.NewLine);
          SendClear();
        }
      }
      catch (Exception ex)
      {
        // If an exception occurs partway, mSnd may not have been restarted.
        mLog.Append(" Exception bei Log.HbciLogAdd: " + ex.ToString());
      }
    }
    //-------------------------------------------------------
    public static void CommAktion(string text = "")
    //-------------------------------------------------------
    {
      // The separator is always written; the text goes to mOut and to the action label only when
      // non-empty.
      Out("_______________________________________________________");
      if (!string.IsNullOrEmpty(text))
      {
        Out(text);
        Aktion(text);
      }
    }
    //-------------------------------------------------------
    private static void SendClear()
    //-------------------------------------------------------
    {
      // The buffer is emptied first and then gets a fresh header; the log file is never truncated,
      // only appended to.
      mSnd.Clear();
      Append(Environment.NewLine + Environment.NewLine);
      Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
      Append(" Internes Sende-Log"+ Environment.NewLine);
      Append("__________________________________________________________" + Environment.NewLine + Environment.NewLine);
    }
    //-------------------------------------------------------
    public static void zeigeBankAktion(string BankName)
    //-------------------------------------------------------
    {
      string name = BankName.Trim();

      // Trimmed names longer than 39 characters become 38 characters plus "..", e.g. a
      // 45-character name becomes 40 characters; a 39-character name is kept.
      if (name.Length > 39) name = name.Substring(0, 38) + "..";
      Aktion("Aufträge an " + name + " senden");

      Out("_______________________________________________________");
      Out("Aufträge an " + name + " senden");
    }
  }
}
