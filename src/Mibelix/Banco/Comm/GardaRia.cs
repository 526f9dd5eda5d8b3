/*
 * Runs a client-server exchange over an SSL socket: activation checks and user registration,
 * news-file downloads, stock quotes, privacy status, payment data, logs and support uploads. A
 * caller sets Modus and calls Send, which opens the modal ConnWin dialog. StartSend connects,
 * sock_onConnect calls DoSend to pick the request for the current Modus, and each reply goes
 * through NachrichtAuswerten to a Verarbeite handler. The handlers update the shared state in
 * mUser, mAktien, mDSG, mPicIt and mInfos and often persist it through mLicFile.SaveUser.
 * sock_onReceive then either chains another request or disconnects, and EndSend raises Finished,
 * closes the dialog and detaches the socket events. The remaining public members open wizards,
 * read and write the license data, and apply admin changes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Comm
{
  /// <summary>
  /// One instance holds a whole session's state, so Modus and any input data (UserNeu, SupportData,
  /// Aktien) must be set before Send; Result tells the caller how the session ended.
  /// </summary>
  public class GardaRia
  {

    #region Konstanten
    /// <summary>
    /// Frame prefix and suffix for requests built by hand rather than through SendPuffer, with
    /// colons between fields; SendAKDAT yields MSG_START + "AKDAT:" + BLZ + MSG_END.
    /// </summary>
    private const string MSG_START = "ALFMSG:2:";
    private const string MSG_START_3 = "ALFMSG:3:";
    private const string MSG_END = ":MSGEND";

    /// <summary>
    /// Command codes for Admin; any Typ not in this list makes Admin return false.
    /// </summary>
    private const int ADMIN_SAVE_USER = 1375;
    private const int ADMIN_RESET = 2000;
    private const int ADMIN_START_MINUS = 2001;
    private const int ADMIN_GET_LOG = 2002;
    private const int ADMIN_CLEAR_LOG = 2003;
    private const int ADMIN_RESTART_MINUS = 2004;
    private const int ADMIN_CHG_FILENR = 2005;
    private const int ADMIN_CLR_CHECK_DAT = 2006;
    private const int ADMIN_GET_RESTART = 14792;
    private const int ADMIN_CHG_MODUL = 25217;
    private const int ADMIN_CHG_STATE = 31741;
    private const int ADMIN_CHG_TESTVER = 31911;
    private const int ADMIN_GET_SYS_INFO = 33114;
    private const int ADMIN_GET_SYS_INFO_DATUM = 33115;
    private const int ADMIN_CHG_SYS_INFO = 34123;

    private const int ERROR_KUNDE_NICHT_VORHANDEN = 9059;
    #endregion

    #region Events
    /// <summary>
    /// Forwarded from ConnWin only if a handler is attached when Send runs; sock_onError also
    /// closes the dialog only when a handler is attached.
    /// </summary>
    public event DelProgress Progress;
    public delegate void DelProgress(string Text);

    /// <summary>
    /// Raised by EndSend after the last reply of a session, before the dialog is closed.
    /// </summary>
    public event DelFinished Finished;
    public delegate void DelFinished();
    #endregion

    #region Variablen
    private colAktien mAktien = null;
    private clsInfos mInfos = null;
    private clsPicIt mPicIt = null;
    private clsSupportData mSupportData = null;
    internal LicFile mLicFile = null;
    private UserDaten mUser = null;
    /// <summary>
    /// Holds the new name, address and e-mail for AKCUD, while mUser keeps the old values sent next
    /// to them; callers fill it through UserNeu.
    /// </summary>
    private UserDaten mUserNeu = null;
    private Mibelix.Banco.Sockets.MibelixSocket sock = null;
    /// <summary>
    /// Recreated by every Send; StartSend, the reply handlers and EndSend all write to it, so it
    /// must exist before a connection is started.
    /// </summary>
    private ConnWin mConnWin = null;
    /// <summary>
    /// Set by Send from Modus and reused as the caption of error message boxes.
    /// </summary>
    private string mConnWinTitle = "Freischaltung";
    private Error mError = null;
    private clsDSG mDSG = null;
    /// <summary>
    /// Files still to fetch: set by an AINEW reply, reset to zero by SendAKNEW, and lowered by one
    /// for each stored AIGET file; sock_onReceive keeps asking for files while it is above zero.
    /// </summary>
    private int mAnzahlNeueDateien = 0;
    private object mOwner = null;   // object: GardaRia lädt so auch ohne WPF (FirstInit unter Mono)
    public System.Windows.Window Owner { get { return (System.Windows.Window)mOwner; } set { mOwner = value; } }
    #endregion

    #region Konstruktoren
    /// <summary>
    /// Clears the log, then creates every part of the session; mLicFile receives the same UserDaten
    /// instance as mUser, so changes through either are on one object.
    /// </summary>
    public GardaRia()
    {
      Mibelix.Banco.Comm.Log.ClearLog();
      Mibelix.Banco.Comm.Log.Add("Comm-Version: " + Global.CommDllVersion);
      
      mAktien = new colAktien();
      mDSG = new clsDSG();
      mInfos = new clsInfos();
      mPicIt = new clsPicIt();
      mUser = new UserDaten();
      mUserNeu = new UserDaten();
      mError = new Error();
      mLicFile = new LicFile(mUser);
      mSupportData = new clsSupportData();
    }

    /// <summary>
    /// Only mUser and mLicFile are created here, and withoutLoad is passed on to LicFile; the
    /// quote, news, privacy, picture, support and error fields stay null, so this instance fits
    /// license-file work only.
    /// </summary>
    public GardaRia(bool withoutLoad)
    {
      Mibelix.Banco.Comm.Log.ClearLog();
      Mibelix.Banco.Comm.Log.Add("Comm-Version: " + Global.CommDllVersion);

      Mibelix.Banco.Comm.Log.Add("withoutLoad");

      mUser = new UserDaten();
      mLicFile = new LicFile(mUser, withoutLoad);
    }
    #endregion

    #region Senderoutinen
    /// <summary>
    /// Builds a fresh socket per session, hooks all five events, and connects; the request itself
    /// goes out later, from sock_onConnect.
    /// </summary>
    internal void StartSend()
    {
      sock = new Mibelix.Banco.Sockets.MibelixSocket();
      sock.OnConnect += new Mibelix.Banco.Sockets.MibelixSocket.OnConnectDel(sock_onConnect);
      sock.OnError += new Mibelix.Banco.Sockets.MibelixSocket.OnErrorDel(sock_onError);
      sock.OnInformation += new Mibelix.Banco.Sockets.MibelixSocket.OnInformationDel(sock_onInformation);
      sock.OnSent += new Mibelix.Banco.Sockets.MibelixSocket.OnSentDel(sock_onSent);
      sock.OnReceiveBytes += new Mibelix.Banco.Sockets.MibelixSocket.OnReceiveBytesDel(sock_onReceive);

      sock.UseSSL = true;
      sock.URL = "server.example";
      // If the ini file in the configured ini folder has a non-blank IP value in section Comm, it
      // replaces the default host, marks the socket as a test server, and shows the URL in the
      // dialog.
      string iniFile = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.IniPfad) + "BanCoZedi.ini";
      if (File.Exists(iniFile))
      {
        string testUrl = clsINIFile.ReadIniValue(iniFile, "Comm", "IP");
        if (!string.IsNullOrWhiteSpace(testUrl))
        {
          sock.URL = testUrl;
          sock.TestServer = true;
          mConnWin.AppendText("URL = " + testUrl);
        }
      }
      // Global.Finished is reset before connecting so the session starts as not finished.
      Global.Finished = false;
      sock.Connect();
    }

    /// <summary>
    /// Closes a session; called by Disconnect after the socket is closed.
    /// </summary>
    void EndSend()
    {
      if (Finished != null) Finished();

      mConnWin.DoClose();
      // Removing a newly created delegate works because delegates compare equal by target and
      // method, so these lines detach the handlers added in StartSend.
      sock.OnConnect -= new Mibelix.Banco.Sockets.MibelixSocket.OnConnectDel(sock_onConnect);
      sock.OnError -= new Mibelix.Banco.Sockets.MibelixSocket.OnErrorDel(sock_onError);
      sock.OnInformation -= new Mibelix.Banco.Sockets.MibelixSocket.OnInformationDel(sock_onInformation);
      sock.OnSent -= new Mibelix.Banco.Sockets.MibelixSocket.OnSentDel(sock_onSent);
      sock.OnReceiveBytes -= new Mibelix.Banco.Sockets.MibelixSocket.OnReceiveBytesDel(sock_onReceive);
    }

    /// <summary>
    /// Chooses the request for the current Modus; None, TGA, FGA and any unlisted value send
    /// nothing, so no reply arrives to drive sock_onReceive.
    /// </summary>
    void DoSend()
    {
      switch (Modus)
      {
        case gardaRiaModus.None:
          break;
        case gardaRiaModus.SendUserData:
          SendAKUSR();
          break;
        case gardaRiaModus.GetNew:
          SendAKNEW();
          break;
        case gardaRiaModus.GetFile:
          SendAKGET();
          break;
        case gardaRiaModus.GetDate:
          SendAKDAT();
          break;
        // CheckUser and CheckNew send the same AKCHK request; they differ only in what
        // VerarbeiteAICHK and sock_onReceive do with the reply.
        case gardaRiaModus.CheckUser:
          SendAKCHK();
          break;
        case gardaRiaModus.CheckNew:
          SendAKCHK();
          break;
        case gardaRiaModus.ChangeUser:
          SendAKCUD();
          break;
        case gardaRiaModus.DSG:
          SendAKDSG();
          break;
        case gardaRiaModus.Pay:
          SendAKPAY();
          break;
        case gardaRiaModus.PayData:
          SendAKPDT();
          break;
        case gardaRiaModus.RegData:
          SendAKREG();
          break;
        case gardaRiaModus.PWD:
          SendAKPWD();
          break;
        case gardaRiaModus.WPK:
          SendAKWPK();
          break;
        case gardaRiaModus.NewWPK:
          SendNewWPK();
          break;
        case gardaRiaModus.GetAllWPK:
          SendGetAllWPK();
          break;
        case gardaRiaModus.SendLog:
          SendAKLOG();
          break;
        case gardaRiaModus.TGA:
          break;
        case gardaRiaModus.FGA:
          break;
        case gardaRiaModus.Support:
          SendAKSPT();
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Position numbers in the trailing comments count from 5, as the frame header built by
    /// SendPuffer takes the fields before.
    /// </summary>
    void SendAKCHK()
    {
      SendPuffer snd = new SendPuffer("AKCHK");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 IBAN, KundenNr oder ERP Kundenname
      snd.Add(mUser.Vorname);                             // 7 Vorname
      snd.Add(mUser.Nachname);                            // 8 Nachname
      snd.Add(mUser.EMail);                               // 9 E-Mail
      snd.Add("");                                        // 10 PayString
      snd.Add(8);                                         // 11 idPartner
      snd.Add(LicFile.GetSysCheckSum(mUser.EMail));       // 12 SysInfo
      // Only a state of 20 or more goes out as a number: state 25 sends "25", state 15 sends an
      // empty field.
      if ((int)mUser.State >= 20)                         // 13 StateVer
        snd.Add(((int)mUser.State).ToString());
      else
        snd.Add("");
      snd.Add(Global.CommDllVersion);                     // 14 CommDllVersion
      snd.Add("0");                                       // 15 CashKasteStatus
      SocketSend(snd.Puffer);
    }

    void SendAKCUD()
    {
      // Old identity from mUser comes first, then the replacement values from mUserNeu.
      SendPuffer snd = new SendPuffer("AKCUD");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.Vorname);                             // 7 alter Vorname
      snd.Add(mUser.Nachname);                            // 8 alter Nachname
      snd.Add(mUser.EMail);                               // 9 alte E-Mail
      snd.Add(mUserNeu.Vorname);                          // 10 neuer Vorname
      snd.Add(mUserNeu.Nachname);                         // 11 neuer Nachname
      snd.Add(mUserNeu.EMail);                            // 12 neue E-Mail
      snd.Add(mUserNeu.Strasse);                          // 13 Strasse
      snd.Add(mUserNeu.PLZ);                              // 14 PLZ
      snd.Add(mUserNeu.Ort);                              // 15 Ort
      snd.Add(mUserNeu.Anrede);                           // 16 Anrede
      snd.Add(8);                                         // 17 idPartner
      SocketSend(snd.Puffer);
    }

    void SendAKDAT()
    {
      // Built by hand from the constants, so only the BLZ travels with the code.
      string snd = MSG_START + "AKDAT:" + mUser.BLZ + MSG_END;
      SocketSend(snd);
    }

    void SendAKDSG()
    {
      SendPuffer snd = new SendPuffer("AKDSG");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.Vorname);                             // 7 alter Vorname
      snd.Add(mUser.Nachname);                            // 8 alter Nachname
      snd.Add(mUser.EMail);                               // 9 alte E-Mail

      // The privacy mode enum goes out as its integer value, as text.
      snd.Add(((int)mDSG.DSG_Modus).ToString());          // 10 DSG_Modus
      snd.Add(8);                                         // 11 idPartner
      SocketSend(snd.Puffer);
    }

    void SendAKGET()
    {
      // Sends the current DateiNr; VerarbeiteAIGET raises DateiNr after each stored file, so the
      // next AKGET of the same session sends the higher number.
      SendPuffer snd = new SendPuffer("AKGET");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.DateiNr);                             // 7 DateiNr
      snd.Add(8);                                         // 8 idPartner
      SocketSend(snd.Puffer);
    }

    void SendAKLOG()
    {
      SendPuffer snd = new SendPuffer("AKLOG");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.Vorname);                             // 7 alter Vorname
      snd.Add(mUser.Nachname);                            // 8 alter Nachname
      snd.Add(mUser.EMail);                               // 9 alte E-Mail
      snd.Add(mSupportData.Datum);                        // 10 Datum
      snd.Add(mSupportData.Zeit);                         // 11 Zeit
      snd.Add(mSupportData.Text);                         // 12 Problem
      snd.Add(mSupportData.Inhalt, true);                 // 13 LogDaten
      SocketSend(snd.Puffer);
    }

    void SendAKNEW()
    {
      // Reset before asking, so a reply without a valid count leaves zero and sock_onReceive
      // disconnects instead of fetching files.
      mAnzahlNeueDateien = 0;
      SendPuffer snd = new SendPuffer("AKNEW");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.DateiNr);                             // 7 DateiNr
      snd.Add(8);                                         // 8 idPartner
      SocketSend(snd.Puffer);
    }

    void SendAKPIC()
    {
      // Built by hand around the code held in mPicIt.
      string snd = MSG_START + "AKPIC:" + mPicIt.Code + MSG_END; 
      SocketSend(snd);
    }

    void SendAKPAY() 
    {
      SendPuffer snd = new SendPuffer("AKPAY");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.EMail);                               // 7 E-Mail
      snd.Add("");                                        // 8 Dummy
      snd.Add("");                                        // 9 Dummy
      snd.Add(8);                                         // 10 idPartner
      snd.Add(((int)mUser.KaufVersion).ToString());       // 11 KaufVer
      snd.Add(mUser.SysInfo);                             // 12 SysInfo
      snd.Add(Global.CommDllVersion);                     // 13 CommDll
      snd.Add(mUser.Gutschein);                           // 14 Gutschein
      snd.Add(mUser.KaufModule);                          // 15 Module 
      snd.Add(mUser.KaufPlaetze);                         // 16 Plätze 
      
      SocketSend(snd.Puffer);
    }

    void SendAKPDT()
    {
      // The only request here built with the extra SendPuffer argument 3.
      SendPuffer snd = new SendPuffer("AKPDT", 3);
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.EMail);                               // 7 E-Mail
      snd.Add(8);                                         // 8 idPartner
      snd.Add(Global.CommDllVersion);                     // 9 CommDll
      snd.Add("0");                                       // 10 -> war Module
      snd.Add("0");                                       // 11 -> war Plätze      
      snd.Add(mUser.Gutschein);                           // 12 Gutschein

      // Test version, system info and remaining days are added only for a started test that is
      // neither a restart test nor a module test; otherwise the frame ends after the voucher
      // field.
      if (mUser.State == gardaRiaState.TestStarted && !mUser.IsRestartTest && !mUser.IsModulTest)    // bei Testnutzer, wichtige Werte mitsenden
      {
        snd.Add((int)mUser.TestVer);                      // 13 TestVer
        snd.Add(mUser.SysInfo);                           // 14 SysInfo
        snd.Add(mUser.RestTage);                          // 15 RestTage
      }
      SocketSend(snd.Puffer);
    }

    void SendAKPWD() 
    {
      SendPuffer snd = new SendPuffer("AKPWD");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.Vorname);                             // 7 alter Vorname
      snd.Add(mUser.Nachname);                            // 8 alter Nachname
      snd.Add(mUser.EMail);                               // 9 alte E-Mail
      // Today's date, in the form returned by TodayHbci.
      snd.Add(Procs.MibelixProcs.TodayHbci());                // 10 aktuelles Datum
      snd.Add(mUser.PwdBenutzer);                         // 11 Benutzer
      snd.Add(mUser.PwdId);                               // 12 ID
      SocketSend(snd.Puffer);
    }

    void SendAKREG() 
    {
      SendPuffer snd = new SendPuffer("AKREG");
      snd.Add(mUser.BLZ);                                 // 5 BLZ
      snd.Add(mUser.EMail);                               // 6 E-Mail
      SocketSend(snd.Puffer);
    }

    void SendAKSPT()
    {
      SendPuffer snd = new SendPuffer("AKSPT");
      snd.Add(mUser.BLZ);                                 // 5 = BLZ
      snd.Add(mUser.KundenNr);                            // 6 KundenNr
      snd.Add(mUser.Vorname);                             // 7 alter Vorname
      snd.Add(mUser.Nachname);                            // 8 alter Nachname
      snd.Add(mUser.EMail);                               // 9 alte E-Mail
      snd.Add(mSupportData.Datum);                        // 10 Datum
      snd.Add(mSupportData.Zeit);                         // 11 Zeit
      snd.Add(mSupportData.Text);                         // 12 Problem
      snd.Add(mSupportData.DateiName);                    // 13 DateiName
      snd.Add(mSupportData.Inhalt, true);                 // 14 Datei
      SocketSend(snd.Puffer);
    }

    void SendAKUSR()
    {
      SendPuffer snd = new SendPuffer("AKUSR");
      snd.Add(mUser.Vorname);                             // 5 = Vorname
      snd.Add(mUser.Nachname);                            // 6 Nachname
      snd.Add(mUser.Strasse);                             // 7 Strasse
      snd.Add(mUser.PLZ);                                 // 8 PLZ
      snd.Add(mUser.Ort);                                 // 9 Ort
      snd.Add(mUser.EMail);                               // 10 E-Mail
      snd.Add(mUser.Anrede);                              // 11 Anrede
      snd.Add(mUser.BLZ);                                 // 12 BLZ
      snd.Add(8);                                         // 13 idPartner
      // Status field: the current state if it is at least Basis2067, else the purchased version if
      // that is at least Basis2067, else 0.
      if (mUser.State >= gardaRiaState.Basis2067)          // 14 Status
        snd.Add((int)mUser.State);
      else
      {
        if (mUser.KaufVersion >= gardaRiaState.Basis2067)
          snd.Add((int)mUser.KaufVersion);
        else
          snd.Add(0);
      }
      snd.Add(LicFile.GetSysCheckSum(mUser.EMail));       // 15 SysInfo
      snd.Add("");                                        // 16 dummy
      snd.Add("");                                        // 17 dummy
      snd.Add(mUser.SofortKey);                           // 18 Sofort-Key
      snd.Add(Global.CommDllVersion);                     // 19 CommDllVersion
      SocketSend(snd.Puffer);
    }

    void SendAKWDT()
    {
      SendPuffer snd = new SendPuffer("AKWDT");
      // Sends just the header, with no fields, after noting the request in the dialog.
      mConnWin.AppendText("Datum WP-Kurse anfordern");
      SocketSend(snd.Puffer);
    }

    void SendAKWPK()
    {
      // Twice the number of stocks, e.g. 3 stocks give 6.
      Global.SendCount = mAktien.Count*2;
      // Abruf is the index of the stock being fetched; VerarbeiteAIWPK or VerarbeiteAIERR advances
      // it after each reply.
      clsAktie aktie = mAktien.Item(mAktien.Abruf);
      string name;
      SendPuffer snd = new SendPuffer("AKWPK");

      // Colons in the name become spaces, as colons separate fields in the frame.
      name = aktie.Name.Replace(":", " ");
      snd.Add(aktie.WKN);
      snd.Add(aktie.ISIN);
      snd.Add(name);
      snd.Add(aktie.VonDatum);
      snd.Add(aktie.BisDatum);
      
      mConnWin.AppendText("WP-Kurs abrufen WKN=" + aktie.WKN + " ISIN=" + aktie.ISIN + " Name=" + aktie.Name);
      SocketSend(snd.Puffer);
    }

    void SendGetAllWPK()
    {
      Global.SendCount = mAktien.Count*2;
      clsAktie aktie = mAktien.Item(mAktien.Abruf);
      // Asks for one year of quotes; the start date is written to the stock object itself, so it
      // stays changed after the request.
      aktie.VonDatum = Procs.MibelixProcs.ConvDate2Hbci(System.DateTime.Today.AddDays(-365));
      string name;
      SendPuffer snd = new SendPuffer("AKWPK");

      name = aktie.Name.Replace(":", " ");
      snd.Add(aktie.WKN);
      snd.Add(aktie.ISIN);
      snd.Add(name);
      snd.Add(aktie.VonDatum);
      snd.Add(aktie.BisDatum);
      
      mConnWin.AppendText("Alle Kurse abrufen WKN=" + aktie.WKN + " ISIN=" + aktie.ISIN + " Name=" + aktie.Name);
      SocketSend(snd.Puffer);
    }

    void SendNewWPK()
    {
      // With no stocks nothing is sent, so no reply arrives to continue or end the session.
      if (mAktien.Count > 0)
      {
        Global.SendCount = mAktien.Count*2;
        // Runs GetLastDatum on the collection before the first quote request, which is then sent
        // by SendAKWPK.
        mAktien.GetLastDatum(mConnWin);
        SendAKWPK();
      }
      else
      {
        mConnWin.AppendText("keine Aktien vorhanden");
      }
    }

    void SocketSend(string data)
    {
      // The whole frame goes to the log, support and log contents included, and is sent as UTF-8
      // bytes.
      Log.Add("Send: " + data);
      sock.Send(System.Text.Encoding.UTF8.GetBytes(data));
    }
    #endregion

    #region allgemeine Verarbeitung
    /// <summary>
    /// Parses the UTF-8 reply as one segment; sub-element 2 of the first element names the reply
    /// type and selects the handler, e.g. "AIERR" goes to VerarbeiteAIERR.
    /// </summary>
    void NachrichtAuswerten(byte[] data)
    {
      Hbci.HbciSegment seg = new Hbci.HbciSegment(System.Text.Encoding.UTF8.GetString(data), true);
      Log.Add("Receive: " + seg.Elemente[0].Value);
      if (seg.Elemente.Count > 0 && seg.Elemente[0].SubElemente.Count > 2)
      {
        Hbci.MibelixElement el = seg.Elemente[0];
        string wert = el.SubElemente[2].Value;
        // Enum.Parse throws for a name not in gardaRiaKennungen; defined names without a case fall
        // to default and are ignored.
        switch ((gardaRiaKennungen)Enum.Parse(typeof(gardaRiaKennungen), wert))
        {
          case gardaRiaKennungen.AICHK:
            VerarbeiteAICHK(el);
            break;
          case gardaRiaKennungen.AIDAT:
            VerarbeiteAIDAT(seg);
            break;
          case gardaRiaKennungen.AIDSG:
            VerarbeiteAIDSG(el);
            break;
          case gardaRiaKennungen.AIERR:
            VerarbeiteAIERR(el);
            break;
          case gardaRiaKennungen.AIGET:
            VerarbeiteAIGET(el);
            break;
          case gardaRiaKennungen.AINEW:
            VerarbeiteAINEW(el);
            break;
          case gardaRiaKennungen.AIOLD:
            VerarbeiteAIOLD(el);
            break;
          case gardaRiaKennungen.AIPAY:
            VerarbeiteAIPAY(el);
            break;
          case gardaRiaKennungen.AIPDT:
            VerarbeiteAIPDT(el);
            break;
          case gardaRiaKennungen.AIPIC:
            VerarbeiteAIPIC(el);
            break;
          case gardaRiaKennungen.AIRMG:
            VerarbeiteAIRMG(el);
            break;
          case gardaRiaKennungen.AISTP:
            VerarbeiteAISTP(el);
            break;
          case gardaRiaKennungen.AIUSR:
            VerarbeiteAIUSR(el);
            break;
          case gardaRiaKennungen.AIWPK:
            VerarbeiteAIWPK(el);
            break;
          default:
            break;
        }
      }
    }

    /// <summary>
    /// Handles the activation check reply: a state below 10 changes nothing, otherwise customer
    /// number, BLZ, modules, license count and state come from the reply.
    /// </summary>
    void VerarbeiteAICHK(Hbci.MibelixElement el)
    {
      string stat = el.SubElemente[7].Value;
      int istat = LicFile.GetInt(stat);
      if (istat >= 10)
      {
        mUser.State = (gardaRiaState)istat;
        mUser.KundenNr = el.SubElemente[3].Value;
        mUser.BLZ = el.SubElemente[5].Value;
        mUser.Module = LicFile.GetInt(el.SubElemente[8].Value);
        mUser.AnzLiz = LicFile.GetInt(el.SubElemente[9].Value);
        // The system checksum is recomputed from the e-mail, the pending change date cleared and
        // today stored as the check date, so DoCheck skips another check today.
        mUser.SysInfo = LicFile.GetSysCheckSum(mUser.EMail);
        mUser.SysInfoChgDatum = "";
        mUser.CheckDatum = Procs.MibelixProcs.TodayHbci();
        mLicFile.SaveUser(true, true);
      }
      // In CheckNew mode the news count is requested right away with the same connection.
      if (Modus == gardaRiaModus.CheckNew)
      {
        SendAKNEW();
      }
    }

    /// <summary>
    /// Only shows the received date segment in the dialog.
    /// </summary>
    void VerarbeiteAIDAT(Hbci.HbciSegment seg)
    {
      mConnWin.AppendText("Datum: " + seg.ToString());
    }

    void VerarbeiteAIDSG(Hbci.MibelixElement el)
    {
      mConnWin.AppendText("DSG: " + el.ToString());

      // Sub-element 3 equal to "1" marks own consent, dated by sub-element 4; any other value
      // clears both. Sub-elements 6 and 7 do the same for the order consent.
      if (el.SubElemente[3].Value == "1")
      {
        mDSG.Eigene = true;
        mDSG.EigeneDatum = el.SubElemente[4].Value;
      }
      else
      {
        mDSG.Eigene = false;
        mDSG.EigeneDatum = "";
      }
      if (el.SubElemente[6].Value == "1")
      {
        mDSG.Auftrag = true;
        mDSG.AuftragDatum = el.SubElemente[7].Value;
      }
      else
      {
        mDSG.Auftrag = false;
        mDSG.AuftragDatum = "";
      }
    }

    /// <summary>
    /// Error reply: the code and text are shown, Result becomes Error and the error defaults to
    /// Critical before the known codes refine it.
    /// </summary>
    void VerarbeiteAIERR(Hbci.MibelixElement el)
    {
      string code = el.SubElemente[3].Value;
      string text = el.SubElemente[4].Value;
      mConnWin.AppendText("Fehler: " + code + " " + text);
      Result = gardaRiaResult.Error;
      CommError.Code = gardaRiaFehler.Critical;
      CommError.Text = text;

      int iCode = LicFile.GetInt(code);
      // 9041 and 9061 get their own error codes; 9061 shows a hint box only for a user whose state
      // is at least Basis2067.
      if (iCode == 9041)
      {
        CommError.Code = gardaRiaFehler.KundeNichtFreigeschaltet;
      }
      else if (iCode == 9061)
      {
        CommError.Code = gardaRiaFehler.KundeNotFound;

        if (mUser.State >= gardaRiaState.Basis2067)
        {
          System.Windows.Forms.MessageBox.Show(text + System.Environment.NewLine + System.Environment.NewLine + "Bitte prüfen Sie Ihre Freischalt-Daten unter 'Extras > Freischaltung'.", "Freischaltung");
        }
      }
      else if (iCode == 9210)  // Aktie nicht gefunden
      {
        Result = gardaRiaResult.Success;
        CommError.Code = gardaRiaFehler.AktieNichtGefunden;
        // The box names the stock only when Abruf still points inside the collection, else a plain
        // error box is shown.
        if (mAktien.Count > mAktien.Abruf)
        {
          clsAktie aktie = mAktien.Item(mAktien.Abruf);
          if (aktie != null)
            System.Windows.Forms.MessageBox.Show(aktie.Name + " / " + aktie.WKN + System.Environment.NewLine + System.Environment.NewLine + text, mConnWinTitle);
        }
        else
        {
          System.Windows.Forms.MessageBox.Show("Fehler " + code + System.Environment.NewLine + text, mConnWinTitle);
        }
      }
      else
      {
        System.Windows.Forms.MessageBox.Show("Fehler " + code + System.Environment.NewLine + text, mConnWinTitle);
      }


      // In the quote modes the failed stock is skipped by advancing Abruf, since VerarbeiteAIWPK
      // will not run for it.
      if (Modus == gardaRiaModus.GetAllWPK || Modus == gardaRiaModus.NewWPK || Modus == gardaRiaModus.WPK)
      {
        mAktien.Abruf++;
      }
    }

    /// <summary>
    /// Stores one news file: its metadata from sub-elements 3 to 10, then the database row, the
    /// in-memory list, and the file content on disk.
    /// </summary>
    void VerarbeiteAIGET(Hbci.MibelixElement el)
    {
      clsFileInfo file = new clsFileInfo();
      file.DateiNummer = Procs.MibelixProcs.StringToInt(el.SubElemente[3].Value);
      file.DateiName = el.SubElemente[4].Value;
      file.Typ = el.SubElemente[5].Value;
      file.VonDatum = el.SubElemente[6].Value;
      file.BisDatum = el.SubElemente[7].Value;
      string anzeigeDauer = el.SubElemente[8].Value;
      file.AnzeigeDauer = Procs.MibelixProcs.StringToInt(anzeigeDauer);
      string wichtigkeit = el.SubElemente[9].Value;
      file.Wichtigkeit = Procs.MibelixProcs.StringToInt(wichtigkeit);
      file.Titel = el.SubElemente[10].Value;
      // The binary value is written to disk as text, unchanged.
      string base64 = el.SubElemente[12].BinaryValue;

      file.SaveToDb();
      mInfos.Add(file);
      mInfos.Loaded = true;

      // Files go into an Infos folder under the license path, created on demand; if it still does
      // not exist, an error box is shown and the handler returns.
      string pfad = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.LicPfad) + "Infos\\";
      if (!Directory.Exists(pfad))
      {
        Directory.CreateDirectory(pfad);
        if (!Directory.Exists(pfad))
        {
          System.Windows.Forms.MessageBox.Show("Das Verzeichnis "+ pfad + " konnte nicht angelegt werden.", "GardaRia", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      }

      string saveFile = pfad + file.DateiName;
      // A file of the same name is overwritten.
      File.WriteAllText(saveFile, base64);
      mAnzahlNeueDateien -= 1;

      // DateiNr only grows: with DateiNr 40, file 41 raises it to 41 and saves; a lower number
      // leaves it.
      if (file.DateiNummer > mUser.DateiNr)  // DateiNr merken
      {
        mUser.DateiNr = file.DateiNummer;
        mLicFile.SaveUser(true, false);
      }
    }

    void VerarbeiteAINEW(Hbci.MibelixElement el)
    {
      string s = el.SubElemente[3].Value;
      int i = Procs.MibelixProcs.StringToInt(s);
      // Only counts from 1 to 9 are taken; 0, 10 or text leave the counter at the zero set by
      // SendAKNEW, which ends the session.
      if (i > 0 && i < 10)
      {
        mAnzahlNeueDateien = i;
      }
    }

    void VerarbeiteAIOLD(Hbci.MibelixElement el)
    {
      mConnWin.AppendText("AIOLD: " + el.ToString());
      int i = LicFile.GetInt(el.SubElemente[3].Value);
      // Old-version data is stored only when the version number is 2 or more.
      if (i >= 2)
      {
        mUser.OldVerNr = i;
        mUser.OldRegVer = (gardaRiaState)(LicFile.GetInt(el.SubElemente[4].Value));
        mUser.OldAnzPlaetze = LicFile.GetInt(el.SubElemente[6].Value);
        mLicFile.SaveUser(true, false);
      }
    }

    private void VerarbeiteAIPAY(Hbci.MibelixElement el)
    {
      mConnWin.AppendText("Zahlung bestätigt");
      // Payment confirmation only sets Success and tells the dialog.
      Result = gardaRiaResult.Success;
    }

    void VerarbeiteAIPDT(Hbci.MibelixElement el)
    {
      mConnWin.AppendText("PayData: " + el.ToString());
      // The payment fields are read from the element by the user's PayData object.
      mUser.PayData.WerteAusPDT(el);
    }

    void VerarbeiteAIPIC(Hbci.MibelixElement el)
    {
      mConnWin.AppendText("PicIt: " + el.ToString());
      mPicIt.Konto = el.SubElemente[3].Value;
      mPicIt.BLZ = el.SubElemente[4].Value;
      mPicIt.Betrag = el.SubElemente[5].Value;
      mPicIt.Name = el.SubElemente[6].Value;
      for (int iVWZ = 0; iVWZ < 4; iVWZ++)
      {
        if (el.SubElemente.Count > 7 + iVWZ)
        {
          mPicIt.VWZ[iVWZ] = el.SubElemente[7 + iVWZ].Value;
        }
        else
        {
          mPicIt.VWZ[iVWZ] = "";
        }
      }
    }

    void VerarbeiteAIRMG(Hbci.MibelixElement el)
    {
      int retCode;
      string retCodeStr = el.SubElemente[3].Value;
      string retCodeTxt = el.SubElemente[4].Value;
      // Any integer code counts as success, whatever its value; a non-numeric code leaves Result
      // as sock_onReceive set it.
      if (Int32.TryParse(retCodeStr, out retCode))
      {
        CommError.Code = gardaRiaFehler.NoError;
        Result = gardaRiaResult.Success;
      }
    }

    void VerarbeiteAISTP(Hbci.MibelixElement el)
    {
      string retCode = el.SubElemente[3].Value;
      string retText = el.SubElemente[4].Value;

      mConnWin.AppendText("Kunde gesperrt aus folgendem Grund:");
      mConnWin.AppendText(retText);
      // Blocks the user, keeps the reason text, and saves it at once.
      mUser.State = gardaRiaState.Blocked;
      mUser.SperrInfo = retText;
      mLicFile.SaveUser(true, false);
    }

    void VerarbeiteAIUSR(Hbci.MibelixElement el)
    {
      mConnWin.AppendText("AIUSR: " + el.ToString());
      int retCode = Procs.MibelixProcs.StringToInt(el.SubElemente[6].Value);
      // Only return code 8 is applied: the customer number is always taken then, while state,
      // modules and license count need a state of 10 or more; the user is saved either way.
      if (retCode == 8)
      {
        mUser.KundenNr = el.SubElemente[3].Value;
        string state = el.SubElemente[7].Value;
        int iStat = LicFile.GetInt(state);
        if (iStat >= 10)
        {
          mUser.State = (gardaRiaState)iStat;
          mUser.Module = LicFile.GetInt(el.SubElemente[8].Value);
          mUser.AnzLiz = LicFile.GetInt(el.SubElemente[9].Value);
        }
        mLicFile.SaveUser(true, false);
      }
    }

    /// <summary>
    /// Updates the stock at index Abruf with the identity from the reply, then adds its quotes.
    /// </summary>
    void VerarbeiteAIWPK(Hbci.MibelixElement el)
    {
      string[] aLines;
      string[] aPoints;
      clsAktie aktie;
      int i = mAktien.Abruf;
      aktie = mAktien.Item(i);
      mConnWin.AppendText("WKN  : " + el.SubElemente[3].Value);
      mConnWin.AppendText("ISIN : " + el.SubElemente[4].Value);
      mConnWin.AppendText("Name : " + el.SubElemente[5].Value);
      aktie.WKN = el.SubElemente[3].Value;
      aktie.ISIN = el.SubElemente[4].Value;
      aktie.Name = el.SubElemente[5].Value;
      if(el.SubElemente.Count > 6 && el.SubElemente[6].Value != "")
      {
        // Entries are separated by '#', and each is split at '*' into two values for KursAdd;
        // "a*1#b*2" gives two calls, an entry without '*' is skipped.
        aLines = el.SubElemente[6].Value.Split('#');
        for(int j = 0; j < aLines.Length; j++)
        {
          aPoints = aLines[j].Split('*');
          if (aPoints.Length > 1)
            aktie.KursAdd(aPoints[0], aPoints[1]);
        }
      }
      // Moving to the next stock is what lets sock_onReceive decide between another request and
      // the end.
      mAktien.Abruf += 1;
    }
    #endregion

    #region Eventverarbeitung
    void sock_onConnect()
    {
      // The request goes out only once the connection stands.
      DoSend();
    }

    void sock_onSent(string Data, int length)
    {
    }

    void sock_onError(string Text, string Source)
    {
      mConnWin.AppendText("OnError: " + Text);
      if (Progress != null)
      {
        mConnWin.DoClose();
      }
    }

    void sock_onInformation(string Text)
    {
    }

    /// <summary>
    /// Drives the session after each reply by Modus: chain a follow-up request or disconnect.
    /// </summary>
    void sock_onReceive(byte[] data)
    {
      // Success is set before the handler runs, so handlers that do not touch Result count as
      // success and only an error reply can turn it into Error.
      Result = gardaRiaResult.Success;
      NachrichtAuswerten(data);

      // After a good AKCHK, CheckNew becomes GetNew and asks for the news count.
      if (Modus == gardaRiaModus.CheckNew && Result == gardaRiaResult.Success)
      {
        Modus = gardaRiaModus.GetNew;
        DoSend();
      }
      else if (Modus == gardaRiaModus.GetNew || Modus == gardaRiaModus.GetFile)
      {
        // Files are fetched one reply at a time until the countdown reaches zero, e.g. a count of
        // 3 gives three AKGET rounds and then disconnects.
        if (mAnzahlNeueDateien > 0)
        {
          Modus = gardaRiaModus.GetFile;
          DoSend();
        }
        else
        {
          Disconnect();
        }
      }
      else if (Modus == gardaRiaModus.WPK || Modus == gardaRiaModus.GetAllWPK || Modus == gardaRiaModus.NewWPK)
      {
        // Quotes are fetched one stock per reply until Abruf reaches the count; the stock
        // collection is written to the database only when WriteDB is set.
        if (mAktien.Abruf < mAktien.Count)
        {
          DoSend();
        }
        else
        {
          if (mAktien.WriteDB)
          {
            mAktien.WriteToDB(mConnWin);
          }
          Disconnect();
        }
      }
      else
      {
        // All other modes end after their single reply.
        Disconnect();
      }
    }

    private void Disconnect()
    {
      // The socket is closed before EndSend raises Finished and closes the dialog.
      sock.Disconnect();
      EndSend();
    }
    #endregion
    
    #region öffentliche Routinen
    public void Send()
    {
      // Result starts as Undefined, so a session with no reply ends with that value.
      Result = gardaRiaResult.Undefined;
      string mldTxt = "Verbindung zum Server";

      mConnWinTitle = "Freischaltung";
      // The dialog title follows Modus; modes not listed keep the activation title.
      if (Modus == gardaRiaModus.DSG)
      {
        mConnWinTitle = "Datenschutz";
      }
      else if (Modus == gardaRiaModus.SendLog)
      {
        mConnWinTitle = "Sendeprotokoll übermitteln";
      }
      else if (Modus == gardaRiaModus.Support)
      {
        mConnWinTitle = "Support-Dateien übermitteln";
      }
      else if (Modus == gardaRiaModus.NewWPK || Modus == gardaRiaModus.WPK || Modus == gardaRiaModus.GetAllWPK)
      {
        mConnWinTitle = "Wertpapierkurse abrufen";
      }

      mConnWin = new ConnWin(mConnWinTitle, mldTxt);
      mConnWin.Comm = this;
      if (Progress != null)
      {
        mConnWin.Progress += new ConnWin.DelProgress(ConnWin_Progress);
      }
      // Blocks until the dialog closes; the connection and all replies run while it is open.
      mConnWin.ShowDialog();
    }

    void ConnWin_Progress(string text)
    {
      if (Progress != null)
      {
        Progress(text);
      }
    }

    /// <summary>
    /// Sets the privacy mode and opens the dialog, but leaves Modus as it is, so AKDSG is sent only
    /// if Modus is already DSG.
    /// </summary>
    public void Send(gardaRiaDSG dsgModus)
    {
      mDSG.DSG_Modus = dsgModus;
      Result = gardaRiaResult.Undefined;
      mConnWin = new ConnWin("Datenschutz", "Verbindung zum Server");
      mConnWin.Comm = this;
      mConnWin.ShowDialog();
    }
   
    /// <summary>
    /// At program start the wizard is skipped (true) for a state above Basis2067 with no pending
    /// system-info change and no restart test; otherwise it runs in PrgStart or Standard mode and
    /// its result is returned.
    /// </summary>
    public bool ShowWizard(bool start)
    {
      try
      {
        Log.Add("ShowWizard: start=" + start.ToString());
        if (start)
        {
          if (mUser.State > gardaRiaState.Basis2067 && string.IsNullOrEmpty(mUser.SysInfoChgDatum) && !mUser.IsRestartTest)
          {
            Log.Add("ShowWizard: Return true");
            return true;
          }
        }
        WizMode Mode = WizMode.Standard;
        if (start) Mode = WizMode.PrgStart;
        Log.Add("ShowWizard: Mode=" + Mode);

        Wizard wiz = new Wizard(mUser, this, mLicFile, Mode, Mibelix.Banco.Option.MibelixOption.mibelixFunctions.NONE);
        wiz.Owner = Owner;
        wiz.ShowDialog();
        Log.Add("ShowWizard: Return " + wiz.Result.ToString());
        return wiz.Result;
      }
      catch (Exception exp)
      {
        // Any exception is shown in a box and reported as false.
        System.Windows.Forms.MessageBox.Show(exp.Message, "Comm_ShowWizard");
        return false;
      }
    }

    public bool ConvertFile(string LicData, string newFile)
    {
      // Old license data is loaded, redirected to the new file name, marked as loaded and saved;
      // if loading fails nothing is written.
      if (mLicFile.LadeOldUser(LicData))
      {
        mLicFile.LicenseFile = newFile;
        mLicFile.UserLoaded = true;
        return mLicFile.SaveUser(true, false);
      }
      return false;
    }

    public bool NewFile(string sFile, string BLZ, string BankName)
    {
      // Replaces the user with an empty one holding only BLZ and bank name, and points mLicFile at
      // it and at the new file before saving.
      mUser = new UserDaten();
      mUser.BLZ = BLZ;
      mUser.BankName = BankName;
      mLicFile.UserLoaded = true;
      mLicFile.User = mUser;
      mLicFile.LicenseFile = sFile;
      return mLicFile.SaveUser(false, false);
    }

    public bool ShowNotAvail(Mibelix.Banco.Option.MibelixOption.mibelixFunctions funct)
    {
      Log.Add("ShowNotAvail: Start");
      gardaRiaState oldState = mUser.State;
      Wizard wiz = new Wizard(mUser, this, mLicFile, WizMode.NotAvail, funct);
      wiz.Owner = Owner;
      wiz.ShowDialog();
      Log.Add("ShowNotAvail: Result = " + wiz.Result.ToString());
      if (wiz.Result)
      {
        // After a successful wizard that left the state unchanged, a purchased version above the
        // state starts a restart test only if it is higher than any version already
        // restart-tested; otherwise the user is told to contact support.
        if (oldState == mUser.State && mUser.KaufVersion > mUser.State)
        {
          Log.Add("ShowNotAvail: KaufVersion = " + mUser.KaufVersion);
          Log.Add("ShowNotAvail: RestartVersion = " + mUser.RestartVer);
          if (mUser.KaufVersion > mUser.RestartVer)
          {
            mUser.RestartVer = mUser.KaufVersion;
            mUser.RestartDatum = Procs.MibelixProcs.TodayHbci();
            mLicFile.SaveUser(true, false);
            System.Windows.Forms.MessageBox.Show("Sie können diese höhere Version jetzt für 14 Tage kostenlos testen", "Testen");
          }
          else
          {
            System.Windows.Forms.MessageBox.Show("Sie haben diese oder eine entesprechende Version bereits für 14 Tage kostenlos getestet.\nFalls Sie diese Version (erneut) testen möchten, wenden Sie sich bitte an den Support.", "Testen");
          }
        }
      }
      return wiz.Result;
    }

    public string FunctionText(Mibelix.Banco.Option.MibelixOption.mibelixFunctions Funct, out gardaRiaState abVer)
    {
      return (Global.FunctionText(Funct, out abVer));
    }

    public void ShowInfos()
    {
      // The info dialog opens only when reading the news from the database succeeds.
      if (mInfos.ReadFromDb())
      {
        frmInfo frmInfo = new frmInfo(mInfos, this);
        frmInfo.Owner = Owner;
        frmInfo.ShowDialog();
      }
    }

    public void CancelSend()
    {
      // Safe to call before any Send, as it checks for a dialog first.
      if (mConnWin != null)
      {
        mConnWin.DoClose();
      }
    }
    #endregion

    #region öffentliche Eigenschaften
    // Liste der aktuellen Wertpapierkurse

    public colAktien Aktien
    {
      get { return (mAktien); }
    }

    // Datenschutz
    public clsDSG DSG { get { return (mDSG);} }

    /// <summary>
    /// Serializes test data as colon-separated parts: "8", the state (0 below Basis2067), a module
    /// count that is always 0, start date, restart version, restart date and module-1 test value;
    /// empty when the user cannot be loaded.
    /// </summary>
    public string Datum
    {
      get
      {
        if (mLicFile.LadeUser())
        {
          int anzModule = 0;
          int iState = 0;
          if (mUser.State >= gardaRiaState.Basis2067) iState = (int)mUser.State;

          return (8 + ":" + iState.ToString() + ":" + anzModule.ToString() + ":"
            + mUser.StartDatum + ":"
            + ((int)mUser.RestartVer).ToString() + ":"
            + mUser.RestartDatum + ":"
            + mUser.Modul1Test);
        }
        else
          return ("");
      }
      set
      {
        if (mLicFile.LadeUser())
        {
          // Reads the same layout the getter writes, and only when the first part is "8" and there
          // are at least two parts.
          string[] parts = value.Split(':');
          if (parts.Length > 1)
          {
            gardaRiaState stat;
            if (parts[0] == 8.ToString())
            {
              stat = (gardaRiaState)Procs.MibelixProcs.StringToInt(parts[1]);
              // Test data is applied only while the user has no state of Basis2067 or higher; part
              // 1 at or above Basis2067 is taken as the test version.
              if (mUser.State < gardaRiaState.Basis2067)
              {
                if (stat >= gardaRiaState.Basis2067)
                {
                  Log.Add("Set Datum (old Ver):" + value);
                  mUser.TestVer = stat;
                  mUser.TestVerChange = false;
                  mLicFile.SaveUser(true, false);
                }
                else if (parts.Length > 3)
                {
                  stat = (gardaRiaState)Procs.MibelixProcs.StringToInt(parts[2]);
                  Log.Add("Set Datum:" + value);
                  if (stat >= gardaRiaState.Basis2067)
                  {
                    mUser.TestVer = stat;
                    mUser.TestVerChange = false;
                    mLicFile.SaveUser(true, false);
                  }
                  // Dates compare as strings and only a smaller value replaces the stored start
                  // date, so the start date can move earlier but never later.
                  if (String.Compare(mUser.StartDatum, parts[3]) > 0)
                  {
                    mUser.StartDatum = parts[3];
                    mLicFile.SaveUser(true, false);
                  }
                }
              }
              if (parts.Length > 5)
              {
                stat = (gardaRiaState)Procs.MibelixProcs.StringToInt(parts[4]);
                Log.SetLog("RestartTest: Set Datum:" + value);
                // Restart data from parts 4 and 5 applies when its version is at least the current
                // restart version and Basis2067, and its date is earlier or none is stored.
                if (stat >= mUser.RestartVer && stat >= gardaRiaState.Basis2067)
                {
                  if (String.Compare(mUser.RestartDatum, parts[5]) > 0 || mUser.RestartDatum == "")
                  {
                    mUser.RestartVer = stat;
                    mUser.RestartDatum = parts[5];
                    mLicFile.SaveUser(true, false);
                  }
                }

                // The module-1 test value is set in memory only; it is saved only if an earlier
                // branch calls SaveUser.
                if (parts.Length > 6)
                  mUser.Modul1Test = parts[6];
              }
            }
          }
        }
      }
    }

    // DoCheck
    // 2019-02-15 -> prüft jeden Tag beim Progr-Start ob Freischaltung überprüft werden muss
    public bool DoCheck
    {
      // Decides whether the activation must be checked: false without e-mail or first name, true
      // without activation or for RegBasis with a customer number, and true if the user cannot be
      // loaded.
      get
      {
        if (mLicFile.LadeUser())
        {
          // Wenn noch nichts da ist!!
          if (string.IsNullOrEmpty(mUser.EMail) || string.IsNullOrEmpty(mUser.Vorname))
          {
            return (false);
          }
          else if (mUser.State < gardaRiaState.Basis2067)  // Wenn keine Freischaltung vorliegt
          {
            return (true);
          }
          else if (mUser.State == gardaRiaState.RegBasis && !string.IsNullOrEmpty(mUser.KundenNr))
          {
            return (true);
          }
          else
          {
            // For other users, the first call of a day stamps today and returns true; later calls
            // that day return true only if the ini file exists.
            if (mUser.CheckDatum != Procs.MibelixProcs.TodayHbci())
            {
              mUser.CheckDatum = Procs.MibelixProcs.TodayHbci();
              mLicFile.SaveUser(true, false);
              return (true);
            }
            else
            {
              string checkFile = Mibelix.Banco.Option.MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.IniPfad) + "BanCoZedi.ini";
              if (File.Exists(checkFile))
              {
                return (true);
              }
              return (false);
            }
          }
        }
        else
          return (true);
      }
    }

    // Kennzeichen für Fehler
    public Error Error { get { return (mError); } }

    // Liste der NEWs
    public clsInfos Infos
    {
      get
      {
        // News are read from the database on first access only.
        if (!mInfos.Loaded)
        {
          mInfos.ReadFromDb();
        }
        return (mInfos);
      }
    }

    // LicenseFile
    public string LicenseFile
    {
      get { return (mLicFile.LicenseFile); }
      set
      {
        // Changing the file reloads the user at once; the load result is not returned.
        mLicFile.LicenseFile = value;
        mLicFile.LadeUser();
      }
    }

    // Modus
    public gardaRiaModus Modus { get; set; }

    // PicIt
    public clsPicIt PicIt
    {
      get { return (mPicIt); }
    }

    // StatusText
    public string StatusText
    {
      get { return (mUser.StatusText); }
    }

    // SupportData
    public clsSupportData SupportData
    {
      get { return (mSupportData); }
    }

    // User
    public UserDaten User
    {
      get { return (mUser); }
    }

    internal UserDaten UserNeu
    {
      get { return (mUserNeu); }
    }

    #endregion

    #region Result
    public gardaRiaResult Result { get; set; }
    #endregion

    #region BasisKonto
    public string BasisKonto
    {
      get { return (mUser.BasisKonto); }
      set
      {
        // Every set is saved right away.
        mUser.BasisKonto = value;
        mLicFile.SaveUser(true, false);
      }
    }
    #endregion

    #region ZahlDatum
    public string ZahlDatum
    {
      get
      { 
        return (mUser.ZahlDatum); 
      }
      set
      {
        // Saved at once only for the first non-empty value while the state is below 3; other sets
        // change the value in memory only.
        if ((int)mUser.State < 3 && mUser.ZahlDatum == "" && !string.IsNullOrEmpty(value))
        {
          mUser.ZahlDatum = value;
          mLicFile.SaveUser(true, false);
        }
        else
        {
          mUser.ZahlDatum = value;
        }
      }
    }
    #endregion

    #region private
    void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // Shows the exception text in a box.
      string msg = "Ein Fehler ist aufgetreten:\n" + (e.ExceptionObject as Exception).ToString();
      System.Windows.Forms.MessageBox.Show(msg, "Fehler in MibelixNetComm");
    }
    #endregion

    /// <summary>
    /// Applies one admin command chosen by Typ; each branch returns its own result, and an unknown
    /// Typ or an out-of-range parameter ends in false.
    /// </summary>
    public bool Admin(int Typ, int iParam, ref string sParam)
    {
      #region ADMIN_SAVE_USER
      if (Typ == ADMIN_SAVE_USER)
        return (mLicFile.SaveUser(true, false));
      #endregion

      #region ADMIN_RESET
      else if (Typ == ADMIN_RESET)
      {
        Log.Add("Admin_Reset");
        // Resets state, test version, dates, customer number, payment and old-version data,
        // modules and restart data, then saves.
        mUser.State = gardaRiaState.NotStarted;
        mUser.TestVer = gardaRiaState.NotStarted;
        mUser.StartDatum = "";
        mUser.LastDatum = "";
        mUser.KundenNr = "";
        mUser.CheckDatum = "";
        mUser.PayString = "";
        mUser.PayData.Clear();
        mUser.OldAnzPlaetze = 0;
        mUser.OldRegVer = gardaRiaState.NotStarted;
        mUser.OldVerNr = 0;
        mUser.Module = 0;
        mUser.Modul1Test = "";
        mUser.RestartDatum = "";
        mUser.RestartVer = gardaRiaState.NotStarted;
        return (mLicFile.SaveUser(true, false));
      }
      #endregion

      #region ADMIN_START_MINUS
      else if (Typ == ADMIN_START_MINUS)
      {
        // Moves the start date back by 1 to 59 days, e.g. iParam 5 makes it five days earlier.
        if (iParam > 0 && iParam < 60)
        {
          DateTime dt = Procs.MibelixProcs.ConvHbci2Date(mUser.StartDatum);
          dt = dt.AddDays(-iParam);
          mUser.StartDatum = Procs.MibelixProcs.ConvDate2Hbci(dt);
          return (mLicFile.SaveUser(true, false));
        }
      }
      #endregion

      #region ADMIN_RESTART_MINUS
      else if (Typ == ADMIN_RESTART_MINUS)
      {
        // Needs a stored restart date; each date of exactly 8 characters, restart and system-info
        // change, moves back by iParam days before saving.
        if (iParam > 0 && iParam < 60 && mUser.RestartDatum != "")
        {
          if (!string.IsNullOrEmpty(mUser.RestartDatum) && mUser.RestartDatum.Length == 8)
          {
            DateTime dt = Procs.MibelixProcs.ConvHbci2Date(mUser.RestartDatum);
            dt = dt.AddDays(-iParam);
            mUser.RestartDatum = Procs.MibelixProcs.ConvDate2Hbci(dt);
          }
          if (!string.IsNullOrEmpty(mUser.SysInfoChgDatum) && mUser.SysInfoChgDatum.Length == 8)
          {
            DateTime dt = Procs.MibelixProcs.ConvHbci2Date(mUser.SysInfoChgDatum);
            dt = dt.AddDays(-iParam);
            mUser.SysInfoChgDatum = Procs.MibelixProcs.ConvDate2Hbci(dt);
          }
          return (mLicFile.SaveUser(true, false));
        }
      }
      #endregion

      #region ADMIN_GET_RESTART
      else if (Typ == ADMIN_GET_RESTART)
      {
        // Returns the restart hash for today in sParam.
        sParam = LicFile.GetHashRestart(DateTime.Today);
        return true;
      }
      #endregion

      #region ADMIN_GET_LOG
      else if (Typ == ADMIN_GET_LOG)
      {
        sParam = Log.GetLog();
        return true;
      }
      #endregion
      #region ADMIN_CLEAR_LOG
      else if (Typ == ADMIN_CLEAR_LOG)
      {
        // Clears the log and also saves the user, but returns true whatever the save returns.
        Log.Clear();
        mLicFile.SaveUser(true, false);
        return true;
      }
      #endregion
      #region ADMIN_CHG_STATE
      else if (Typ == ADMIN_CHG_STATE)
      {
        gardaRiaState state = (gardaRiaState)iParam;
        Log.Add("Admin_CHG_STATE to " + state);
        // Accepts states from NotStarted to 35, clears the pending system-info change date, and
        // keeps sParam as the block reason when the new state is Blocked.
        if (state >= gardaRiaState.NotStarted && (int)state <= 35)
        {
          mUser.SysInfoChgDatum = "";
          mUser.State = state;
          if (state == gardaRiaState.Blocked) mUser.SperrInfo = sParam;
          return (mLicFile.SaveUser(true, false));
        }
        return false;
      }
      #endregion
      #region ADMIN_CHG_TESTVER
      else if (Typ == ADMIN_CHG_TESTVER)
      {
        gardaRiaState testVer = (gardaRiaState)iParam;
        Log.Add("Admin_CHG_TESTSTATE to " + testVer);
        // Test version must lie between Basis2067 and 35.
        if (testVer >= gardaRiaState.Basis2067 && (int)testVer <= 35)
        {
          mUser.TestVer = testVer;
          return (mLicFile.SaveUser(true, false));
        }
        return false;
      }
      #endregion
      #region ADMIN_CHG_MODUL
      else if (Typ == ADMIN_CHG_MODUL)
      {
        Log.Add("Admin_CHG_MODUL to " + iParam);
        // Only 0 or 1 are accepted as module values.
        if (iParam >= 0 && iParam < 2)
        {
          mUser.Module = iParam;
          return (mLicFile.SaveUser(true, false));
        }
        return false;
      }
      #endregion
      #region ADMIN_GET_SYS_INFO
      else if (Typ == ADMIN_GET_SYS_INFO)
      {
        sParam = mUser.SysInfo;
        return true;
      }
      #endregion
      #region ADMIN_GET_SYS_INFO_DATUM
      else if (Typ == ADMIN_GET_SYS_INFO_DATUM)
      {
        sParam = mUser.SysInfoChgDatum;
        return true;
      }
      #endregion
      #region ADMIN_CHG_SYS_INFO
      else if (Typ == ADMIN_CHG_SYS_INFO)
      {
        mUser.SysInfo = sParam;
        return (mLicFile.SaveUser(true, false));
      }
      #endregion
      #region ADMIN_CHG_FILENR
      else if (Typ == ADMIN_CHG_FILENR)
      {
        // Any value is stored as the file number, with no range check.
        mUser.DateiNr = iParam;
        return (mLicFile.SaveUser(true, false));
      }
      #endregion
      #region ADMIN_CLR_CHECK_DAT
      else if (Typ == ADMIN_CLR_CHECK_DAT)
      {
        mUser.CheckDatum = "";
        return (mLicFile.SaveUser(true, false));
      }
      #endregion

      // Reached by any unknown Typ and by the range-checked branches when their parameters fail.
      return false;
    }
  }
}
