/*
 * Runs one banking dialog with the bank. The constructor logs the access data, fills in default
 * ports, loads the BPD and the stored customer system and signature IDs, and decides whether
 * two-step TAN is used. Orders added through AddAuftrag are generated against the shared SendData.
 * From StartSend on they are sent in list order, with SendData.AuftragsNr as the cursor: PIN/TAN
 * and anonymous orders go out as text over an SSL socket, file and chipcard orders as bytes over a
 * plain one. Received bytes are buffered until a complete message arrives, which then goes to the
 * virtual ResponseReceived. SendFinished stores the signature ID and raises Finished.
 */
using Mibelix.Banco.Config;
using Mibelix.Banco.Config.Passport;
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sockets;
using AlvaRix;
using Mibelix.Parse;
using Mibelix.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;

namespace Mibelix.Banco.Hbci
{
  public class MibelixDialogBase
  {

    // Events
    public delegate void FinishedEventHandler(object dialog);
    public delegate string EnterPINEventHandler(object sender);
    /// <summary>
    /// Handlers return the entered TAN. GetTAN stores the result on AuftragAktuell, and DoSimSend
    /// treats an empty result for an HKTAN message as a user abort.
    /// </summary>
    public delegate string EnterTANEventHandler(object sender, string text, string challenge);
    /// <summary>
    /// Receives progress text through Info; when no handler is subscribed, the text is dropped.
    /// </summary>
    public delegate void ShowInfoEventHandler(string sInfo);
    public delegate void SocketFehlerEventHandler(string source, string description);

    public event EnterPINEventHandler EnterPIN;
    public event EnterTANEventHandler EnterTAN;
    public event ShowInfoEventHandler ShowInfo;
    /// <summary>
    /// Raised by SendFinished with this dialog as the argument: after the last simulated order,
    /// after an aborted file send and after socket errors. In this class Status is set to Error
    /// only by Sock_OnError.
    /// </summary>
    public event FinishedEventHandler Finished;
    /// <summary>
    /// Raised last in Sock_OnError, after Finished has already fired.
    /// </summary>
    public event SocketFehlerEventHandler SocketFehler;

    public MibelixDialogTyp DialogTyp { get; set; }
    public MibelixZugang Zugang { get; set; }
    public MibelixDialogStatus Status { get; set; }
    public MibelixAuftrag AuftragAktuell { get; set; }

    /// <summary>
    /// Set by the constructor only for two-step procedure numbers 900 to 998; otherwise it stays
    /// null.
    /// </summary>
    protected MibelixTANVerfahren AktivesTANVerfahren;

    /// <summary>
    /// Orders in send order. SendData.AuftragsNr is the index of the order in flight, and
    /// AddDlgEndAuftrag appends the closing order at the end.
    /// </summary>
    protected readonly List<MibelixAuftrag> m_Auftraege = new List<MibelixAuftrag>();
    public MibelixBPD Bpd = new MibelixBPD();
    public MibelixUPD UPD = new MibelixUPD();
    public HbciError Error = new HbciError();
    /// <summary>
    /// Dialog state shared with order generation and the message classes: DialogID starts at "0",
    /// NachrichtenNr at 1, AuftragsNr is the send cursor and DialogEnde is the cancel flag.
    /// </summary>
    protected MibelixSendData SendData = new MibelixSendData();
    /// <summary>
    /// Text form of the incoming reply, accumulated across receive callbacks and cleared once a
    /// complete message has been handed on.
    /// </summary>
    protected StringBuilder SocketRead = new StringBuilder();

    /// <summary>
    /// Created lazily by SocketInit or SocketSendDatei and dropped by SendFinished, so the first
    /// send after a finish builds a new socket.
    /// </summary>
    private MibelixSocket sock = null;

    public MibelixDialogBase(MibelixDialogTyp type, MibelixZugang ZugangsDaten)
    {

      Globals.Init();
      Bpd.Clear();
      Log.Clear();
      // Each new dialog starts at dialog ID "0" and message number 1 in the shared SendData.
      SendData.DialogID = "0";
      SendData.NachrichtenNr = 1;
      DialogTyp = type;
      Zugang = ZugangsDaten;

      Status = MibelixDialogStatus.Disconnect;

      Log.AddNewLine();
      Log.AddNewLine();
      Log.Separator();
      Log.Add("_________________Neuer Dialog_________________________________________________");

      if (Globals.SendSim)
        Log.Add(" !!!!! Sende-Simulation !!!!!");

      Log.AddValue("Version", Globals.BanCoVersion);
      Log.AddValue("DLL-Version", Globals.DllVersion);
      Log.AddValue("Reg-Version", MibelixOption.GetSetting(MibelixOption.mibelixSettings.Version));
      Log.AddValue("Sende-Modus", type.ToString());

      string Modus = "";
      string Medium = "";
      string Datei = "";

      // Port 0 means unset: file and chipcard media default to 3000, PIN/TAN over HTTPS to 443.
      // Medium stays empty for PIN/TAN, which suppresses the Medium and Datei log lines below.
      switch (Zugang.Medium)
      {
        case HbMedium.DiskFlat:
          Modus = "Datei";
          Modus = Zugang.Modus.ToString();
          Medium = "Datei";
          Datei = Zugang.Sicherheitsdatei;

          if (Zugang.Port == 0)
            Zugang.Port = 3000;

          break;

        case HbMedium.HttpsPinTan:
          Modus = "HBCI/FinTS-PIN/TAN";

          if (Zugang.Port == 0)
            Zugang.Port = 443;

          // The PIN itself is never logged, only two lengths; for example, a 6-character PIN whose
          // EntwerteString result has 7 characters is logged as "*PIN 6/7*".
          if (!String.IsNullOrEmpty(Zugang.PIN))
          {
            Zugang.PINEntwertet = Globals.EntwerteString(Zugang.PIN);
            Zugang.PINProtokoll = "*PIN " + Zugang.PIN.Length.ToString() + "/" + Zugang.PINEntwertet.Length.ToString() + "*";
          }

          break;

        case HbMedium.Chipcard:
          Modus = "Chipkarte";
          Medium = "Chipkarte";

          if (Zugang.Port == 0)
            Zugang.Port = 3000;

          break;
      }

      Log.AddValue("Modus", Modus);
      if (!String.IsNullOrEmpty(Medium))
      {
        Log.AddValue("Medium", Medium);
        Log.AddValue("Datei", Datei);
      }

      Log.AddValue("HbciVersion", "\"" + Zugang.HbciVersion.ToString() + "\"");
      Log.AddValue("Benutzerkennung", "\"" + Zugang.Benutzerkennung + "\"");
      Log.AddValue("Kunden-ID", "\"" + Zugang.KundenID + "\"");
      Log.AddValue("BLZ", "\"" + Zugang.BLZ + "\"");
      Log.AddValue("Institut", "\"" + Zugang.BankName + "\"");
      Log.AddValue("URL", "\"" + Zugang.URL + "\"");
      Log.AddValue("Port", "\"" + Zugang.Port.ToString() + "\"");
      Log.AddValue("Konten", Zugang.Konten);

      Log.AddValue("Proxy-Typ", "0");

      // Loads cached bank parameter data for this BLZ and HBCI version from the app data folder. A
      // failed load is only logged, and the dialog goes on with the cleared BPD.
      if (Bpd.Load(Zugang.BLZ, Zugang.HbciVersion, Globals.PathAppData, true, true))
      {
        Log.AddValue("BPD", "geladen");
        string sBPD_Version = Bpd.BPDVersion.ToString();
        Log.AddValue("BPD-Version", sBPD_Version);
      }
      else
        Log.Add("Keine BPD");

      // Anonymous dialogs skip the stored IDs. For all other dialogs a missing signature ID
      // becomes 0, while a non-numeric one makes Convert.ToInt32 throw out of the constructor.
      if (type != MibelixDialogTyp.Anonym)
      {
        Zugang.KundenSystemID = HbciConfigFile.GetKundensystemID(Zugang.BLZ, Zugang.Benutzerkennung);

        string sSignaturID = HbciConfigFile.GetSignaturID(Zugang.BLZ, Zugang.Benutzerkennung);

        if (!String.IsNullOrEmpty(sSignaturID))
          Zugang.SignaturID = Convert.ToInt32(sSignaturID);
        else
          Zugang.SignaturID = 0;

      }

      Log.AddValue("KundensystemID", ">" + Zugang.KundenSystemID + "<");

      if (Zugang.Medium == HbMedium.HttpsPinTan)
      {

        if (Bpd.NeedSCAHKTAN6orHigher)
          Log.AddValue("SCA", "unterstützt (starke Kunden-Authentifizierung)");

        else
          Log.AddValue("SCA", "nicht unterstützt (starke Kunden-Authentifizierung)");

        Log.AddValue("Tan-Verfahren", Zugang.TANVerfahren);
        Log.AddValue("Tan-Verf. lang", Zugang.NameTANVerfahren);
        if ((Zugang.TanVerfErlaubt != null))
          Log.AddValue("Tan-Verf.erlaubt", Zugang.TanVerfErlaubt);
      }
      // The procedure code is parsed as a 16-bit integer, so a non-numeric code throws here. Codes
      // 900 to 998 select two-step TAN: "942" sets TANUse2Schritt and looks the procedure up in
      // the BPD, while "999" clears it. An empty code leaves TANUse2Schritt as it was.
      if (!String.IsNullOrEmpty(Zugang.TANVerfahren))
      {
        int tanVerfInt = Convert.ToInt16(Zugang.TANVerfahren);
        if (tanVerfInt >= 900 && tanVerfInt < 999)
        {
          Zugang.TANUse2Schritt = true;

          AktivesTANVerfahren = Bpd.TANVerfByNumber(Zugang.TANVerfahren);

        }
        else
          Zugang.TANUse2Schritt = false;
      }
      Log.AddNewLine();

    }

    public List<MibelixAuftrag> Auftraege
    {
      get { return m_Auftraege; }
    }

    /// <summary>
    /// The order is added to the list before it is generated. Every branch below calls
    /// GeneriereAuftrag with the shared SendData, so the mode checks do not change the outcome.
    /// </summary>
    public void AddAuftrag(MibelixAuftrag Auftrag)
    {
      m_Auftraege.Add(Auftrag);

      if (Zugang.Modus == HbSecModus.PinTan)
      {

        if (Auftrag.GVCode == GVCodes.TAN)
        {
          Auftrag.GeneriereAuftrag(SendData);
        }
        else
        {
          Auftrag.GeneriereAuftrag(SendData);
        }
      }
      else
      {
        Auftrag.GeneriereAuftrag(SendData);
      }
    }

    // ############################################################
    // Parameterabfragen

    protected void Info(string sInfo)
    {
      if (ShowInfo != null)
        ShowInfo(sInfo);
    }

    // ############################################################
    // Steuerung

    public void Cancel()
    {
      // In this class only DoSimSend reads this flag; it ends the simulation after the current
      // order instead of sending the next one.
      SendData.DialogEnde = true;
    }

    public MibelixDialogStatus GetStatus()
    {
      return Status;
    }

    public string GetLog()
    {
      return Log.GetLog();
    }

    // ############################################################
    // Socket-Events

    protected void Sock_OnError(string description, string source)
    {
      Info("Socket-Fehler: " + description);
      Log.Error("Socket-Error: " + description);

      if (String.IsNullOrEmpty(Zugang.URL))
        Error.AddError("Fehlerhafte URL", 9999);

      // Status is set to Error before SendFinished fires Finished, so handlers see the Error status.
      Status = MibelixDialogStatus.Error;

      // Finished fires inside SendFinished, so Finished handlers run before SocketFehler handlers
      // and see the Error status.
      SendFinished();

      Log.Error(source + ": " + description);

      if (SocketFehler != null)
        SocketFehler(source, description);
    }

    /// <summary>
    /// Outgoing bytes kept from the send call until Sock_OnConnect, which sends them once a
    /// connection outside PIN/TAN mode comes up.
    /// </summary>
    byte[] byteArrayToSend;
    /// <summary>
    /// Raw bytes of the reply being received. They are reset to null before each send, so
    /// ResponseReceived only gets bytes that arrived after that send.
    /// </summary>
    private List<byte> bytesReceived = null;

    private void Sock_OnSent(string data, int length)
    {
      try
      {
        Info("Nachricht gesendet");

        if (Zugang.Modus == HbSecModus.PinTan)
        {
          string gesendet = "";

          switch (AuftragAktuell.GVCode)
          {
            case GVCodes.DialogInit:
              gesendet = "Dialog-Initialisierung";
              break;
            case GVCodes.DialogEnde:
              gesendet = "Dialog-Ende";
              break;
            default:
              gesendet = AuftragAktuell.Text;
              break;
          }
        }
        else
          Log.AddSend("Unverschlüsselt", data);
      }
      catch (Exception e)
      {
        // A failure while handling the sent event disconnects the socket, if one exists, and then
        // logs the stack trace and message.
        Log.Add("OnSocketSent Exception");

        if (sock != null)
          sock.Disconnect();

        if (e != null)
        {
          Log.Error("OnSocketSent Fehler");

          if (!String.IsNullOrEmpty(e.StackTrace))
            Log.Error("OnSocketSent: " + e.StackTrace);
          if (!String.IsNullOrEmpty(e.Message))
            Log.Error("OnSocketSent: " + e.Message);
        }
      }
    }

    protected StringBuilder bytesStringBuilder = new StringBuilder();

    private void Sock_OnReceive(byte[] data)
    {
      try
      {
        Info("Nachricht empfangen: " + data.Length.ToString() + " Bytes");

        // Raw bytes and their ISO-8859-1 text are kept side by side. The byte list is reset before
        // each send, while the text buffer is cleared once a message is complete.
        if (bytesReceived == null)
          bytesReceived = new List<byte>(data);
        else
          bytesReceived.AddRange(data);

        // ISO-8859-1 maps each byte to exactly one character, so the text grows by the same count
        // as the bytes; a 120-byte chunk appends 120 characters.
        var iso_8859_14 = System.Text.Encoding.GetEncoding("iso-8859-1");
        string chars = iso_8859_14.GetString(data, 0, data.Length);

        SocketRead.Append(chars);
        Debug.WriteLine(chars);

        string msgString = SocketRead.ToString();

        // A message counts as complete only when the text ends in the segment terminator ' and
        // HNHBS appears in its last 20 characters. A chunk ending in "...HNHBS:6:1+2'" completes
        // it, while a chunk ending after an earlier segment keeps buffering.
        if (msgString.EndsWith("'"))
        {
          if (msgString.Substring(Math.Max(0, msgString.Length - 20)).Contains("HNHBS"))
          {
            Log.Read("Empfangen", msgString);
            SocketRead.Clear();
            Info("Nachricht auswerten");
            // bytesReceived is not cleared here. It holds everything received since the last send
            // and is reset by SocketSend or SocketSendDatei.
            ResponseReceived(bytesReceived.ToArray(), msgString, AuftragAktuell);
          }
        }
      }
      catch (Exception OnReceiveErr)
      {
        // Any failure while buffering or inside ResponseReceived is shown in a message box and
        // logged; the dialog is not finished from here.
        MessageBox.Show("OnReceiveError: " + OnReceiveErr.ToString(), "sock_OnReceive");

        Log.Error("OnReceive: " + OnReceiveErr.ToString());
      }
    }

    private void Sock_OnDisconnect()
    {
      Info("Verbindung beendet");
      Log.Add("OnDisconnect");
      // Only the status changes; Finished is not raised on disconnect.
      Status = MibelixDialogStatus.Disconnect;
    }

    private void Sock_OnConnect()
    {
      try
      {
        Info("Verbindung hergestellt: " + Zugang.URL);

        // In PIN/TAN mode SocketSend has already handed the bytes to sock.Send, so nothing is sent
        // here. Other modes send the buffered byteArrayToSend now that the connection exists.
        if (Zugang.IsPinTan)
        {
          /// SocketSend wird aufgerufen
        }
        else
        {
          sock.Send(byteArrayToSend);
        }
        Status = MibelixDialogStatus.Ok;
      }
      catch (Exception Ex)
      {
        Log.Error(Ex.ToString());
      }
    }

    // ############################################################
    // Sende-Vorgang

    private void AddHITAN(MibelixAuftrag Auftr)
    {
      // Wir schummeln hier natürlich:
      MibelixSegment HITAN = new MibelixSegment("HITAN", 6);

      // Builds a canned HITAN with a fixed reference, challenge text and HHD_UC challenge. It is
      // appended to the order's response segments as if the bank had sent it.
      HITAN.SetValue(Elements.SegVersion, 4); // default: =4!            
      HITAN.SetValue(Elements.Auftragsreferenz, "8JOAH9LVVmsBAABMuG9hQHZBCgQA");
      HITAN.SetValue(Elements.Challenge, "Die mobileTAN zu diesem Auftrag wird als SMS an Ihre Mobil-Telefonnummer gesendet.");
      HITAN.SetValue(Elements.ChallengeHHD_UC, "@16@CHALLENGE HHD UC");

      Auftr.AntwortSegmente.Add(HITAN);
    }

    // ############################################################

    private byte[] ConvertFromHexToBA(string sHex)
    {
      // Two hex digits make one byte, so an odd trailing digit is ignored: "0A1F" gives {0x0A,
      // 0x1F} and "ABC" gives {0xAB}. A pair that is not hex makes byte.Parse throw.
      int iLen = sHex.Length / 2;
      byte[] sBankantwort = new byte[iLen];
      int x = 0;
      for (int i = 0; i < iLen; i++)
      {
        sBankantwort[i] = byte.Parse(sHex.Substring(x, 2), System.Globalization.NumberStyles.HexNumber);
        x += 2;

      }
      return sBankantwort;
    }

    private void mibelixSocket_OnSent(String data, int length)
    {
      Status = MibelixDialogStatus.Ok;
    }

    private void Sock_OnInformation(string description)
    {
      Info(description);
    }

    /// <summary>
    /// Diese Routine muss von der abgeleiteten Klasse implementiert werden.
    /// </summary>
    public virtual void ResponseReceived(byte[] message, string msgString, MibelixAuftrag Auftr)
    {
    }

    // ############################################################
    // Control-Routinen

    protected void SendFinished()
    {
      // The socket reference is dropped without a Disconnect call, so the next SocketSend or
      // SocketSendDatei creates and wires a new socket.
      if (sock != null)
      {
        sock = null;
      }

      Info("Sendevorgang beendet");

      // The signature ID is written back for this BLZ and user ID, and the next dialog's
      // constructor reads it from there.
      if (DialogTyp != MibelixDialogTyp.Anonym)
        HbciConfigFile.SetSignaturID(Zugang.BLZ, Zugang.Benutzerkennung, Zugang.SignaturID.ToString());

      if (Status == MibelixDialogStatus.Error)
      {
        Log.Add("Dialog wurde mit Fehler unterbrochen...");
      }
      if (Finished != null)
        Finished(this);
    }

    protected void CheckDlgInitError(MibelixAuftrag Auftr)
    {
      // Segmente für Fehlerbehandlung auswerten
      foreach (MibelixStatusSegment Seg in Auftr.StatusSegmente)
      {
        // ist Auftrag ausgeführt
        foreach (MibelixStatusElement Elem in Seg.Elemente)
        {
          if (Elem.Status == MibelixAuftragsStatus.Fehlerhaft)
          {
            if (Seg.Kennung == "HIRMS")
            {
            }
          }
        }
      }
    }

    protected void StartSend()
    {
      if (Zugang.Medium == HbMedium.DiskFlat)
      {
        // File media need their security data read first. If it cannot be read, the dialog
        // finishes at once without sending anything, and Status is left unchanged.
        mDiskBase = Globals.ReadDisk(Zugang);

        if (mDiskBase == null)
        {
          SendFinished();
          return;
        }

      }

      // Starting at -1 lets the increment in SendNextAuftrag land on index 0.
      SendData.AuftragsNr = -1;
      SendNextAuftrag();
    }

    protected bool SendNextAuftrag()
    {
      try
      {
        bool bCrypt = true;

        // Moving past the last order makes the list index throw; the catch below logs it and
        // returns false.
        SendData.AuftragsNr++;

        MibelixAuftrag Auftr = m_Auftraege[SendData.AuftragsNr];

        // The socket callbacks, ResponseReceived and GetTAN all act on AuftragAktuell, so it is
        // set before anything is sent.
        AuftragAktuell = Auftr;

        if (DialogTyp == MibelixDialogTyp.Anonym)
          bCrypt = false;

        Auftr.Status = MibelixAuftragsStatus.Unbekannt;

        // Anonymous dialogs always take the unencrypted PIN/TAN text path, whatever the medium;
        // otherwise file and chipcard media go out as bytes. If neither case applies, nothing is
        // sent, yet true is still returned. True only means the send was started; the reply
        // arrives later through Sock_OnReceive.
        if (Zugang.IsPinTan || !bCrypt)
        {
          SendNextPinTan(Auftr, bCrypt);
        }
        else if (Zugang.Medium == HbMedium.DiskFlat || Zugang.Medium == HbMedium.Chipcard)
        {
          SendNextDatei(Auftr, bCrypt);
        }

        return true;
      }
      catch (Exception SendNextAuftrErr)
      {
        Log.Error("SendNextAuftrag: " + SendNextAuftrErr.ToString());
        return false;
      }
    }

    private void SendNextPinTan(MibelixAuftrag Auftr, bool bCrypt)
    {
      MibelixNachrichtPinTan PinTan_Daten = (MibelixNachrichtPinTan)Auftr.AuftragsNachricht;
      // The socket gets the generated Message, while the log gets the readable
      // PinTan_Daten.Protokoll.
      string Message = PinTan_Daten.Generate(bCrypt);

      if (Globals.SendSim)
      {
        Log.AddSend("SendSim mit PIN: " + Auftr.Text + " (#" + SendData.NachrichtenNr.ToString() + ") gesendet", PinTan_Daten.Protokoll);
        DoSimSend(Auftr);  // simulieren
      }
      else
      {
        Log.AddSend(Auftr.Text + " (#" + SendData.NachrichtenNr.ToString() + ") gesendet", PinTan_Daten.Protokoll);
        SocketSend(Message);
      }

    }

    /// <summary>
    /// Security data read by StartSend for DiskFlat media and passed to each file message's
    /// Generate.
    /// </summary>
    private MibelixDiskBase mDiskBase = null;

    private void SendNextDatei(MibelixAuftrag Auftr, bool bCrypt)
    {
      MibelixNachrichtDatei NachrData = (MibelixNachrichtDatei)Auftr.AuftragsNachricht;

      byteArrayToSend = NachrData.Generate(mDiskBase);

      // A null result ends the dialog through SendFinished, so no later order in the list is sent.
      if (byteArrayToSend == null)
      {
        Log.Add("ByteArray = null -> Sende-Vorgang abbrechen");

        SendFinished();
      }
      else
      {
        if (Globals.SendSim)
        {
          // Senden Simulieren
          DoSimSend(Auftr);
        }
        else
        {
          Log.AddSend(Auftr.Text + " (#" + SendData.NachrichtenNr.ToString() + ") gesendet", NachrData.Protokoll);
          //Bei Übertragung von Disketten schliessen wir die Socket nur, wenn auch eine TAN-Eingabe kommt - um übertragung zu sparen
          SocketSendDatei();
        }
      }
    }

    // ############################################################
    // Übertragungs- und Empfangsroutinen

    private void SocketSend(string msg)
    {
      try
      {
        // Clearing the byte buffer keeps the bytes of an earlier reply out of the next
        // ResponseReceived call.
        bytesReceived = null;

        Log.AddNewLine();
        Log.AddSend("Verbindung aufbauen", "DoConnect: " + Zugang.URL + "  Port: " + Zugang.Port.ToString());

        if (sock == null)
          SocketInit();

        byteArrayToSend = Encoding.UTF8.GetBytes(msg);

        if (Zugang.IsPinTan)
        // SocketSend wird einfach aufgerufen, erst wenn die Verbindung da ist, wird unser ByteArray gesendet
        {
          // In PIN/TAN mode the bytes go to Send without an explicit Connect call; the note above
          // says the socket sends them once connected.
          sock.Send(byteArrayToSend);
        }
        else
        {
          // An existing connection is reused. Otherwise Connect is called, and Sock_OnConnect
          // sends byteArrayToSend when it comes up.
          if (sock.Connected())
            sock.Send(byteArrayToSend);
          else
            sock.Connect();
        }
      }
      catch (Exception e)
      {
        // Errors are only logged; Finished is not raised from here.
        Log.Add("SocketSend: " + e.ToString());
      }
    }

    private void SocketInit()
    {
      try
      {
        sock = new MibelixSocket();
        sock.OnConnect += new MibelixSocket.OnConnectDel(Sock_OnConnect);
        sock.OnDisconnect += new MibelixSocket.OnDisconnectDel(Sock_OnDisconnect);
        sock.OnReceiveBytes += new MibelixSocket.OnReceiveBytesDel(Sock_OnReceive);
        sock.OnSent += new MibelixSocket.OnSentDel(Sock_OnSent);
        sock.OnError += new MibelixSocket.OnErrorDel(Sock_OnError);



        if (Zugang.Modus == HbSecModus.PinTan)
        {
          sock.UseSSL = true;
          sock.URL = "https://" + Zugang.URL;
        }
        else
        {
          sock.UseSSL = false;
          sock.URL = Zugang.URL;
        }

        sock.Port = Zugang.Port;
      }
      catch (Exception e)
      {
        Log.Add("SocketSend: " + e.ToString());
      }
    }

    private void SocketSendDatei()
    {
      // When a socket already exists but is not connected, it reconnects and Sock_OnConnect sends.
      bytesReceived = null;
      if (sock != null)
      {
        if (sock.Connected())
        {
          Log.AddSend(AuftragAktuell.Text + " (#" + SendData.NachrichtenNr.ToString() + ") gesendet", System.Text.Encoding.GetEncoding("iso-8859-1").GetString(byteArrayToSend));
          sock.Send(byteArrayToSend);
        }
        else
          sock.Connect();
      }
      else
      {
        // A new file socket always uses port 3000 without SSL, whatever Zugang.Port holds. Unlike
        // SocketInit, it also forwards socket information messages to ShowInfo.
        sock = new MibelixSocket();
        sock.TestServer = false;
        sock.UseSSL = false;
        sock.OnConnect += new MibelixSocket.OnConnectDel(Sock_OnConnect);
        sock.OnError += new MibelixSocket.OnErrorDel(Sock_OnError);
        sock.OnInformation += new MibelixSocket.OnInformationDel(Sock_OnInformation);
        sock.OnSent += new MibelixSocket.OnSentDel(Sock_OnSent);
        sock.OnReceiveBytes += new MibelixSocket.OnReceiveBytesDel(Sock_OnReceive);
        sock.URL = Zugang.URL;
        sock.Port = 3000;
        // Connect only starts the connection; Sock_OnConnect sends byteArrayToSend once it is up,
        // provided Zugang.IsPinTan is false.
        sock.Connect();
      }
    }

    // ############################################################
    // Segment-Erzeugung

    /// <summary>
    /// Erzeugt Schluß-Auftrag
    /// </summary>
    protected bool AddDlgEndAuftrag(bool Crypted)
    {
      MibelixNachricht Nachricht;

      // The closing HKEND order is built here directly, not through AddAuftrag, so
      // GeneriereAuftrag is not called for it. The dialog ID is taken from SendData at the time of
      // this call.
      if (Zugang.IsPinTan)
        Nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
      else
        Nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);

      // Segment anfügen
      MibelixSegment Schluss = new MibelixSegment("HKEND", Bpd);
      Schluss.SetValue(Elements.DialogID, SendData.DialogID);
      Nachricht.Segmente.Add(Schluss);
      Nachricht.Generate(false);

      // Auftrag anfügen
      MibelixAuftrag Auftrag = new MibelixAuftrag(Zugang);
      Auftrag.AuftragsNachricht = Nachricht;
      Auftrag.Text = "Dialog-Ende";
      Auftrag.GVCode = GVCodes.DialogEnde;

      // letzten Schlußauftrag vor Dialog-Ende.
      m_Auftraege.Add(Auftrag);

      return true;
    }

    protected bool SendDlgEnd(bool Crypted)
    {
      // The end order is appended, and SendNextAuftrag moves the cursor one step on. It is
      // therefore sent next only when AuftragsNr points at the last order from before the append.
      // True is returned either way.
      AddDlgEndAuftrag(Crypted);

      // weitersenden
      SendNextAuftrag();

      return true;
    }

    // ############################################################
    // Simulator

    private void DoSimSend(MibelixAuftrag Auftr)
    {
      MibelixSegment R_Seg;
      string s;

      string HitanNeueTANList = "";

      bool HIRMS_Gefunden = false;
      bool HIRMG_Gefunden = false;

      if (SendData.AuftragsNr == 0)
        Info("Sende-Simulation !!!!!!!!!!");

      // Waits 400 ms per simulated order before logging the send.
      Thread.Sleep(400);

      Log.AddSend("Unverschlüsselt", Auftr.AuftragsNachricht.Protokoll);
      Log.AddSend(Auftr.Text + " (#" + SendData.NachrichtenNr.ToString() + ") gesendet", Auftr.AuftragsNachricht.ProtokollCrypted);

      // Datei mit HIRMS-Liste
      string[] sLines = System.IO.File.ReadAllLines(Globals.PathAppData + "SendSim.ini");

      // Canned reply lines come from SendSim.ini in the app data folder. A missing file throws,
      // and SendNextAuftrag catches and logs it. Of several HIRMG lines, the last one wins and is
      // parsed below.
      foreach (string sLine in sLines)
      {
        if (sLine.StartsWith("HIRMG"))
        {
          HIRMG_Gefunden = true;
          HitanNeueTANList = sLine;
        }
        else if (sLine.StartsWith("HIRMS"))
        {
          HIRMS_Gefunden = true;
          s = sLine;
        }
        else if (sLine.StartsWith("HI"))
        {
          R_Seg = new MibelixSegment(sLine, true);
        }
      }

      if (HIRMS_Gefunden | HIRMG_Gefunden)
      {
        R_Seg = new MibelixSegment();
        if (HIRMG_Gefunden)
          R_Seg.Parse(HitanNeueTANList);
      }

      // TAN prompts are simulated only for two-step procedures whose BPD lists TAN procedures. If
      // the procedure number is not found there, a message box is shown instead.
      if (Zugang.TANUse2Schritt)
      {
        if (Bpd.TANVerfahren.Count > 0)
        {

          MibelixTANVerfahren AktivesTANVerf = Bpd.TANVerfByNumber(Zugang.TANVerfahren);
          if (AktivesTANVerf != null)
          {
            // For chipcard procedures, an HKTAN message prompts with fixed generator instructions
            // and a fixed challenge. An empty or null TAN records error 9000 and cancels the
            // dialog.
            if (AktivesTANVerf.Modus == MibelixTANVerfahren.eModus.Chipcard)
            {
              if (AuftragAktuell.AuftragsNachricht.Kennung == "HKTAN")
              {
                string sMsg;
                string TanText = "2908871156480950946303006975,00";

                sMsg = "1. Stecken Sie Ihre Chipkarte in den TAN-Generator und drücken \"F\"<br>" +
                "2. Halten Sie den TAN-Generator an die animierte Grafik. Dabei müssen sich die Markierungen<br>" +
                "   (Dreiecke) von der Grafik mit denen des TAN-Generators berühren<br>" +
                "3. Prüfen Sie die Anzeige auf dem Leserdisplay und drücken \"OK\"<br>" +
                "4. Prüfen Sie die Hinweise<br>" +
                "   \"Empfänger-Kontonummer (ohne führende Nullen)\", \"Bankleitzahl des Empfängers\" und \"Betrag\"<br>" +
                "   auf dem Leserdisplay und bestätigen Sie diese dann jeweils mit \"OK\" auf Ihrem TAN-Generator<br><br>" +
                "Hinweis: Überprüfen Sie die Anzeige des TAN-Generators immer anhand der Original-Transaktions-Daten - z.B. einer Rechnung<br>" +
                "Bitte geben Sie die auf ihrem TAN-Generator angezeigte TAN hier ein und bestätigen Sie diese mit \"OK\"";

                GetTAN(sMsg, TanText);
                // Wenn Auftrag mit TAN startet, dann sind die Prüfungen nach der TAN-Eingabe zu überspringen
                if (AuftragAktuell.AuftragsNachricht.Kennung == "HKTAN")
                {
                  if (String.IsNullOrEmpty(AuftragAktuell.TAN))
                  {
                    Info("keine TAN eingegeben");
                    Info("Sendevorgang wird abgebrochen");
                    Error.AddError("Benutzer-Abbruch", 9000);
                    Cancel();
                  }
                }
              }

            }
            else
            {  // Simulation
               // Prüfen ob Segmentversion von Liste mit TAN-Verfahren > 3 ist oder TAN notwendig wurde
              if ((AuftragAktuell.AuftragsNachricht != null) && Bpd.TANIsNeeded(AuftragAktuell.AuftragsNachricht.Kennung))
              {
                // Other procedures prompt whenever the BPD says the message's segment needs a TAN.
                // Only an HKTAN message is checked for an empty TAN, which records error 9000,
                // cancels the dialog and marks the order as faulty.
                GetTAN("Bitte geben Sie die 037. TAN ein (Simulierte TAN-Eingabe) Bitte verwenden Sie die TAN-Liste Nummer 12, die Sie mit Schreiben vom xx.xx.xxxx erhalten haben. Sie erhalten automatisch eine neue Liste, wenn auf der aktuellen Liste nur noch 10 Nummern verfügbar sind.", "");
                // Wenn Auftrag mit TAN startet, dann sind die Prüfungen nach der TAN-Eingabe zu überspringen
                if (AuftragAktuell.AuftragsNachricht.Kennung == "HKTAN")
                {
                  if (AuftragAktuell.TAN == "")
                  {
                    Info("keine TAN eingegeben");
                    Info("Sendevorgang wird abgebrochen");
                    Error.AddError("Benutzer-Abbruch", 9000);
                    Cancel();
                    AuftragAktuell.Status = MibelixAuftragsStatus.Fehlerhaft;
                  }
                }
              }
              else if (AuftragAktuell.HasTanSCA)
              {
                // If no TAN is required, an order flagged for SCA gets a canned HITAN parsed
                // instead of a prompt.
                R_Seg = new MibelixSegment();
                R_Seg.Parse("HITAN:5:6:4+4++123456+Challenge+");
              }
            }
          }
          else
          {
            MessageBox.Show("keine TAN-Verfahren verfügbar (keine BPD?)");
          }
        }
      }


      // The cursor is advanced only to test for the end, then stepped back, because
      // SendNextAuftrag increments it itself. With 3 orders and AuftragsNr 1, the test sees 2 < 3,
      // restores 1, and SendNextAuftrag sends index 2. At index 2 the test sees 3 and finishes,
      // and AuftragsNr stays 3.
      SendData.AuftragsNr++;

      // Cancel, including the TAN aborts above, sets DialogEnde, so the simulation finishes after
      // the current order. Each further order is sent through a nested call, so the whole
      // simulation runs on the calling thread.
      if (SendData.AuftragsNr >= m_Auftraege.Count || SendData.DialogEnde)
      {
        Log.Add("Simulation beendet");
        SendData.DialogEnde = true;
        SendFinished();
      }
      else
      {
        SendData.AuftragsNr--;
        // noch nicht fertig mit dem Senden
        // der Response-Handler kümmert sich, um den Rest
        SendNextAuftrag();
      }

    }

    private void GetTAN(string text, string challenge)
    {
      // Without an EnterTAN subscriber, the order's TAN is left unchanged.
      if (EnterTAN != null)
      {
        string TAN = EnterTAN(this, text, challenge);

        AuftragAktuell.TAN = TAN;
      }
    }
  }
}
