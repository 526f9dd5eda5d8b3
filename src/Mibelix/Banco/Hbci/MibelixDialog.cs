/*
 * Runs one bank dialog over a socket: orders are queued in m_Auftraege, with a dialog-init order
 * put first and, in PIN/TAN mode, a dialog-end order put last, and they are sent one at a time.
 * Control passes from Send through SendAuftraege and StartSend to SendNextAuftrag, which opens a
 * connection. Sock_OnConnect writes the message. Sock_OnReceive buffers reply chunks until a
 * message is complete, hands it to ParseResponse, and then either sends the next order or calls
 * SendFinished. ParseResponse finds the order a reply belongs to from SendData.NachrichtenNr, or
 * from AuftragAktuell once AddedAuftrag is set, and updates Bpd, UPD, Zugang and SendData from the
 * reply segments. SendAuftrag and EndDialog send a single order outside the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Crypt;
using Mibelix.Banco.Logger;
using Mibelix.Banco._3DSecure;
using Mibelix.Banco.Sockets;
using Mibelix.Banco.Files;
using Mibelix.Banco.Crypt.InferDS;
using Mibelix.Banco.Crypt.Proxy;
using System.Windows;
using Mibelix.Banco.Crypt.Disk;

namespace Mibelix.Banco.Hbci
{
    public class MibelixDialog : MibelixDialogBase
    {
        private bool IsOldMode { get; set; }

        /// <summary>
        /// Dialog-wide buffers for statement data. WerteAusHIRMS appends to them on code 3040 for
        /// statement requests, and ParseUmsaetze empties them after every HIKAZ segment.
        /// </summary>
        private string _mt940 = "";
        private string _mt942 = "";

        /// <summary>
        /// Text of the current PIN/TAN message. SocketSend sets it and Sock_OnConnect encodes it.
        /// msgToSendLog keeps the same text so Sock_OnSent can write it to the send log after the
        /// send completes.
        /// </summary>
        private string msgToSend = null;
        /// <summary>
        /// Bytes written when a connection opens. In PIN/TAN mode Sock_OnConnect fills it from
        /// msgToSend just before sending. The directory branches send it as it stands.
        /// </summary>
        private byte[] byteArrayToSend = null;
        private string msgToSendLog = null;

        /// <summary>
        /// Current connection. SocketSend replaces it with a fresh socket for every message.
        /// SocketSendDatei reuses it while it is connected and only creates one when it is null.
        /// </summary>
        Mibelix.Banco.Sockets.MibelixSocket sock = null;
        
        /// <summary>
        /// Running number shown in send log entries. It starts at 1 and Sock_OnSent raises it after
        /// logging each PIN/TAN send.
        /// </summary>
        int auftragCounter = 1;
        /// <summary>
        /// All dialog state (Zugang, SendData, Bpd, UPD, m_Auftraege, Error) comes from the base
        /// class. This constructor only forwards its arguments.
        /// </summary>
        public MibelixDialog(MibelixDialogTyp type, MibelixZugang ZugangsDaten)
            : base(type, ZugangsDaten)
        {
            
        }

        MibelixAuftrag DlgInit;
        /// <summary>
        /// Once true, ParseResponse and Sock_OnSent take AuftragAktuell as the order a reply
        /// belongs to instead of indexing m_Auftraege by NachrichtenNr. SendAuftrag and EndDialog
        /// set it, and nothing in this class sets it back to false.
        /// </summary>
        bool AddedAuftrag = false; //falls DlgEnd gesendet wird

        /// <summary>
        /// Batch entry point: queues the init (and in PIN/TAN mode the end) order around the
        /// caller's orders and starts sending the first one. It returns as soon as the first
        /// connect is started; every later step runs in the socket callbacks.
        /// </summary>
        public void Send()
        {
            bool ret = false;
            IsOldMode = true;
            DlgInit = new MibelixAuftrag(Zugang);
            ret = SendAuftraege();

            
        }

        /// <summary>
        /// Sends the order after the one last sent. SendData.AuftragsNr holds the index of the
        /// previously sent order and is pre-incremented here, so StartSend's -1 yields index 0.
        /// Example: with queue [init, X, end] and AuftragsNr 0, this sends X at index 1. Any
        /// exception, including an index past the end of the queue, is logged and turns into false.
        /// </summary>
        private bool SendNextAuftrag()
        {
            try
            {
                bool crypted = true;
                MibelixAuftrag auftrag;
                SendData.AuftragsNr++;
                auftrag = this.m_Auftraege[SendData.AuftragsNr];
                // Anonymous dialogs send unencrypted messages. This also routes them through the
                // text-based SocketSend path below, whatever the Modus.
                if (DialogTyp == MibelixDialogTyp.Anonym) { crypted = false; }
                string result = "";

                auftrag.Status = MibelixAuftragsStatus.Sent;
                // PIN/TAN and unencrypted messages are generated as text here. SocketSend only
                // stores the text and connects; the bytes leave in Sock_OnConnect.
                if ((this.Zugang.Modus == HbSecModus.HttpsPinTan || !crypted))
                {
                    result = auftrag.AuftragsNachricht.Generate(crypted);
                    SocketSend(result);
                }
                else
                {
                    // Outside PIN/TAN, only Directory and CharmaxDir media send anything. For any
                    // other medium nothing is sent, yet the method still reports true.
                    if (Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir)
                    {
                        // Init and end messages were already generated unencrypted when
                        // AddDlgInit, AddDlgEnd or GetDlgEnd built them, so only the other orders
                        // are generated at this point.
                        if (auftrag.GVCode != GVCodes.DialogBeginn && auftrag.GVCode != GVCodes.DialogEnd)
                        {
                            auftrag.AuftragsNachricht.Generate(false);
                        }
                        SocketSendDatei();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("SendNextAuftrag: " + ex.ToString());
                return false;
            }
        }
        /// <summary>
        /// Sends one order outside the queued batch. It first lets the order build its transfer
        /// data when generiereAuftrag is set. It points AuftragAktuell at the order and sets
        /// AddedAuftrag, so the send log and reply parsing attach to this order. True means the
        /// send was started, not that the bank answered. On an exception the dialog status becomes
        /// Error and the exception text and stack trace go to Error.
        /// </summary>
        public bool SendAuftrag(MibelixAuftrag auftrag)
        {
            Error.AddError("First Entry");
            try
            {                
                if (auftrag.generiereAuftrag)
                {
                    auftrag.GeneriereAuftrag(this.SendData);//Transferdaten werden beim senden abgelegt.
                }

                bool crypted = true;

                if (DialogTyp == MibelixDialogTyp.Anonym) { crypted = false; }
                string result = "";

                auftrag.Status = MibelixAuftragsStatus.Sent;
                if (this.Zugang.Modus == HbSecModus.HttpsPinTan)
                {
                    result = auftrag.AuftragsNachricht.Generate(crypted);
                    // AuftragAktuell and AddedAuftrag must be set before SocketSend, because
                    // Sock_OnSent and ParseResponse read them from the callbacks that follow the
                    // connect.
                    this.AuftragAktuell = auftrag;
                    AddedAuftrag = true;
                    SocketSend(result);
                }
                else
                {
                    if (Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir)
                    {
                        if (auftrag.GVCode != GVCodes.DialogBeginn && auftrag.GVCode != GVCodes.DialogEnd)
                        {
                            auftrag.AuftragsNachricht.Generate(false);
                        }

                        AuftragAktuell = auftrag;
                        AddedAuftrag = true;
                        SocketSendDatei();
                    }
                } 
                return true;
            }
            catch (Exception ex)
            {
                this.Status = MibelixDialogStatus.Error;
                Error.AddError("Fehler SendAuftrag");
                Error.AddError("SendAuftrag: " + ex.ToString());
                Error.AddError("SendAuftrag Stacktrace: " + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Same send path as SendAuftrag, but it neither builds order data nor sets AuftragAktuell.
        /// The caller must do that first, as EndDialog does before passing the dialog-end order
        /// here. Failures are written to both Log and Error and give false.
        /// </summary>
        private bool SendDlgInit(MibelixAuftrag auftrag)
        {
            try
            {
                bool crypted = true;
                
                if (DialogTyp == MibelixDialogTyp.Anonym) { crypted = false; }
                string result = "";

                auftrag.Status = MibelixAuftragsStatus.Sent;
                if(this.Zugang.Modus == HbSecModus.HttpsPinTan)
                {
                    result = auftrag.AuftragsNachricht.Generate(crypted); 
                    SocketSend(result);
                }
                else
                {
                    if (Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir)
                    {
                        if (auftrag.GVCode != GVCodes.DialogBeginn && auftrag.GVCode != GVCodes.DialogEnd)
                        {
                            auftrag.AuftragsNachricht.Generate(false);
                        }
                        SocketSendDatei();
                    }
                } 
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("SendDlgInit: " + ex.ToString());
                Log.Error("SendDlgInit Stacktrace: " + ex.StackTrace);
                Error.AddError("Fehler SendDlgInit");
                Error.AddError("SendDlgInit: " + ex.ToString());
                Error.AddError("SendDlgInit Stacktrace: " + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Queues the init order at index 0 and, in PIN/TAN mode, a dialog-end order at the end,
        /// then starts at index 0. AddDlgInit has to run before StartSend, because StartSend always
        /// begins with the first queued order.
        /// </summary>
        private bool SendAuftraege()
        {
            AddDlgInit();

            if (this.Zugang.Modus == HbSecModus.HttpsPinTan)
            {
                AddDlgEnd(true);    
            }

            StartSend();
            return true;
        }
        /// <summary>
        /// Appends a dialog-end order and resumes sending after the last two-step TAN order instead
        /// of at the start of the queue.
        /// </summary>
        private bool SendTanAuftrag()
        {
            AddDlgEnd(true);    

            StartSendTan();
            return true;
        }

        /// <summary>
        /// Builds a dialog-end message with an HKEND segment. The Crypted argument is not read. The
        /// dialog id is copied from SendData when this method runs, not when the message is later
        /// sent, so it carries whatever DialogID is known at that moment.
        /// </summary>
        private bool AddDlgEnd(bool Crypted)
        {
            MibelixNachricht message;
            if (Zugang.IsPinTan)
            {
                message = new MibelixNachrichtPinTan(Zugang, this.SendData, this.Bpd);
            }
            else
            {
                message = new MibelixNachrichtDatei(Zugang, this.SendData, this.Bpd);
            }

            MibelixSegment info = new MibelixSegment("HKEND", Bpd);
            info.SetValue(Elements.DialogID, SendData.DialogID);
            message.Segmente.Add(info);
            // For directory media outside PIN/TAN, the message is generated unencrypted right
            // away. SendNextAuftrag skips generation for DialogEnd orders, so this is the only
            // place it happens for them.
            if (this.Zugang.Modus != HbSecModus.HttpsPinTan
                && (Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir))
            {
                message.Generate(false);
            }
            MibelixAuftrag auftr = new MibelixAuftrag(Zugang);
            auftr.AuftragsNachricht = message;
            auftr.Text = "Dialog-Ende";
            auftr.GVCode = GVCodes.DialogEnd;

            
            // Scans the queue and removes the dialog-end orders it finds, then appends the new
            // one, so dialog-end is the last order sent.
            for(int i = 0;i<m_Auftraege.Count;i++)
            {
                if (m_Auftraege[i].GVCode == GVCodes.DialogEnd)
                {
                    m_Auftraege.RemoveAt(i);
                }
            }
            
            m_Auftraege.Add(auftr);

            return true;
        }
        /// <summary>
        /// Builds the init message: an HKIDN segment with bank code, customer id and customer
        /// system id, and an HKVVB segment with the versions this client holds. It is inserted at
        /// index 0, so it is sent first and the first reply (NachrichtenNr 1) maps to it in
        /// ParseResponse.
        /// </summary>
        private bool AddDlgInit()
        {
            MibelixNachricht message;
            if (Zugang.IsPinTan)
            {
                message = new MibelixNachrichtPinTan(Zugang, this.SendData, this.Bpd);    
            }
            else
            {
                message = new MibelixNachrichtDatei(Zugang, this.SendData, this.Bpd);    
            }
            MibelixSegment segInit = new MibelixSegment("HKIDN", this.Bpd);
            segInit.SetValue(Elements.DEGDetails_Zugangsidentifikation, SubElements.DEGParts_KIK_LaenderCode, "280");
            segInit.SetValue(Elements.DEGDetails_Zugangsidentifikation, SubElements.DEGParts_KIK_Bankleitzahl, this.Zugang.BLZ);
            segInit.SetValue(Elements.Kundenidentifikation_Kundenkennung, this.Zugang.KundenID);
            // The customer system id comes from Zugang. When the bank answers with HISYN,
            // ParseResponse stores a new one there and in the config file, so later init messages
            // carry it.
            segInit.SetValue(Elements.Kundenidentifikation_KundensystemID, this.Zugang.KundenSystemID);
            segInit.SetValue(Elements.Kundensystem_Status, "1");
            message.Segmente.Add(segInit);

            MibelixSegment segVersion = new MibelixSegment("HKVVB", this.Bpd);
            // The BPD and UPD versions sent here are the ones stored locally. A reply with HIBPA
            // or HIUPA replaces Bpd or UPD, and for HIUPA also Zugang.UPDVersion, so the next init
            // reports the new values.
            segVersion.SetValue(Elements.BPDVersion, this.Bpd.BPDVersion);
            
            segVersion.SetValue(Elements.UPDVersion,this.Zugang.UPDVersion);

            segVersion.SetValue(Elements.Language, 1);
            segVersion.SetValue(Elements.ProduktName, "MIBELIX-BanCo NET");
            segVersion.SetValue(Elements.ProduktVersion, "7.0");
            message.Segmente.Add(segVersion);

            // Unlike AddDlgEnd, the init message is pre-generated for Directory and CharmaxDir
            // media without checking Modus.
            if(Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir)
            {
                message.Generate(false);
            }

            MibelixAuftrag auftr = new MibelixAuftrag(Zugang);
            auftr.AuftragsNachricht = message;
            auftr.Text = "Dialog-Initialisierung";
            auftr.GVCode = GVCodes.DialogBeginn;

            m_Auftraege.Insert(0,auftr);
            
            return true;
        }
        /// <summary>
        /// Builds the same init message as AddDlgInit but returns it as an order instead of queuing
        /// it. Outside PIN/TAN mode it also copies MibelixError's last error text and code into
        /// this dialog's Error list.
        /// </summary>
        private MibelixAuftrag GetDlgInit()
        {
            MibelixNachricht message;
            if (Zugang.IsPinTan)
            {
                message = new MibelixNachrichtPinTan(Zugang, this.SendData, this.Bpd);
            }
            else
            {
                message = new MibelixNachrichtDatei(Zugang, this.SendData, this.Bpd);
            }
            MibelixSegment segInit = new MibelixSegment("HKIDN", this.Bpd);
            segInit.SetValue(Elements.DEGDetails_Zugangsidentifikation, SubElements.DEGParts_KIK_LaenderCode, "280");
            segInit.SetValue(Elements.DEGDetails_Zugangsidentifikation, SubElements.DEGParts_KIK_Bankleitzahl, this.Zugang.BLZ);
            segInit.SetValue(Elements.Kundenidentifikation_Kundenkennung, this.Zugang.KundenID);
            segInit.SetValue(Elements.Kundenidentifikation_KundensystemID, this.Zugang.KundenSystemID);
            segInit.SetValue(Elements.Kundensystem_Status, "1");
            message.Segmente.Add(segInit);

            MibelixSegment segVersion = new MibelixSegment("HKVVB", this.Bpd);
            segVersion.SetValue(Elements.BPDVersion, this.Bpd.BPDVersion);
            
            segVersion.SetValue(Elements.UPDVersion, this.Zugang.UPDVersion);

            segVersion.SetValue(Elements.Language, 1);
            segVersion.SetValue(Elements.ProduktName,"MIBELIX-BanCo NET");
            segVersion.SetValue(Elements.ProduktVersion, "7.0");
            message.Segmente.Add(segVersion);

            if (Zugang.Modus != HbSecModus.HttpsPinTan)
            {
                Error.AddError(MibelixError.GetLastError(), MibelixError.GetLastErrorCode());
            }
            
            if (Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir)
            {
                message.Generate(false);
            }

            MibelixAuftrag auftr = new MibelixAuftrag(Zugang);
            auftr.AuftragsNachricht = message;
            auftr.Text = "Dialog-Initialisierung";
            auftr.GVCode = GVCodes.DialogBeginn;

            

            return auftr;
        }
        /// <summary>
        /// Builds a dialog-end order without touching the queue. EndDialog uses it to close a
        /// dialog that was driven with SendAuftrag. The Crypted argument is not read, and the
        /// dialog id is taken from SendData at build time.
        /// </summary>
        private MibelixAuftrag GetDlgEnd(bool Crypted)
        {
            MibelixNachricht message;
            if (Zugang.IsPinTan)
            {
                message = new MibelixNachrichtPinTan(Zugang, this.SendData, this.Bpd);
            }
            else
            {
                message = new MibelixNachrichtDatei(Zugang, this.SendData, this.Bpd);
            }

            MibelixSegment info = new MibelixSegment("HKEND",Bpd);
            info.SetValue(Elements.DialogID, SendData.DialogID);
            message.Segmente.Add(info);
            if (Zugang.Modus != HbSecModus.HttpsPinTan
                && (Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir))
            {
                message.Generate(false);
            }

            MibelixAuftrag auftr = new MibelixAuftrag(Zugang);
            auftr.AuftragsNachricht = message;
            auftr.Text = "Dialog-Ende";
            auftr.GVCode = GVCodes.DialogEnd;
            return auftr;
        }

        /// <summary>
        /// -1 makes the pre-increment in SendNextAuftrag land on index 0. It also ties the later
        /// test AuftragsNr == Count - 1 in Sock_OnReceive to the queue positions.
        /// </summary>
        private void StartSend()
        {
            SendData.AuftragsNr = -1;
            SendNextAuftrag();
        }
        /// <summary>
        /// Sets AuftragsNr to the index of the last MediumTan2Step order, so SendNextAuftrag sends
        /// the order right after it. Example: for [init, X, tan, end] AuftragsNr becomes 2 and
        /// index 3 is sent. Without any such order, AuftragsNr keeps its current value.
        /// </summary>
        private void StartSendTan()
        {
            for (int i = 0; i < Auftraege.Count; i++)
            {
                if (Auftraege[i].GVCode == GVCodes.MediumTan2Step)
                {
                    SendData.AuftragsNr = i;
                }
            }
            SendNextAuftrag();
        }

        /// <summary>
        /// Starts a new connection for every text message: it drops the old socket reference, wires
        /// all callbacks to this dialog, stores the message for Sock_OnConnect, and calls Connect.
        /// The message is not written here.
        /// </summary>
        private void SocketSend(string msg)
        {
            try
            {
            if (this.sock != null)
            {
                this.sock = null;
            }
            
                sock = new MibelixSocket();

                
                msgToSend = msg;
                msgToSendLog = msgToSend;

                sock.OnConnect += new MibelixSocket.OnConnectDel(Sock_OnConnect);
                sock.OnDisconnect += new MibelixSocket.OnDisconnectDel(Sock_OnDisconnect);
                sock.OnReceiveBytes +=new MibelixSocket.OnReceiveBytesDel(Sock_OnReceive);
                sock.OnSent += new MibelixSocket.OnSentDel(Sock_OnSent);
                sock.OnError += new MibelixSocket.OnErrorDel(Sock_OnError);
                Log.AddNewLine();
                Log.AddSend("Verbindung aufbauen", "DoConnect: " + this.Zugang.URL + "  Port: " + this.Zugang.Port);
                if (this.Zugang.Modus == HbSecModus.HttpsPinTan)
                {
                    sock.UseSSL = true;
                    
                    sock.URL = "https://" + this.Zugang.URL; 
                }
                else
                {
                    sock.UseSSL = false;
                    sock.URL = this.Zugang.URL;
                }

                sock.Port = this.Zugang.Port;
                sock.Connect();
            }
            catch (Exception)
            { 
            
            }            
        }
        /// <summary>
        /// Sending for directory media. With a connected socket, byteArrayToSend is logged (decoded
        /// as ISO-8859-1 under the current order's text) and written at once. With an existing but
        /// unconnected socket nothing happens. Without a socket, a new non-SSL one is created for
        /// Zugang.URL on port 3000 and the bytes go out in Sock_OnConnect. This socket gets
        /// OnInformation but no OnDisconnect handler.
        /// </summary>
        private void SocketSendDatei()
        {
            if (this.sock != null)
            {
                if (sock.Connected())
                {
                    Log.AddSend(this.AuftragAktuell.Text + " (#" + auftragCounter + ") gesendet",
                        Encoding.GetEncoding("iso-8859-1").GetString(byteArrayToSend));
                    sock.Send(byteArrayToSend);
                    


                }
            }
            else
            {
                sock = new MibelixSocket();
                sock.TestServer = false;
                sock.UseSSL = false;
                sock.OnConnect +=new MibelixSocket.OnConnectDel(Sock_OnConnect);
                sock.OnError +=new MibelixSocket.OnErrorDel(Sock_OnError);
                sock.OnInformation +=new MibelixSocket.OnInformationDel(Sock_OnInformation);
                sock.OnSent +=new MibelixSocket.OnSentDel(Sock_OnSent);
                sock.OnReceiveBytes +=new MibelixSocket.OnReceiveBytesDel(Sock_OnReceive);

                sock.URL = this.Zugang.URL;
                sock.Port = 3000;
                sock.Connect();
            }
        }
        
        /// <summary>
        /// Turns one complete reply into state on the order it belongs to. It decrypts in PIN/TAN
        /// mode, copies qualifying segments into AntwortSegmente, and dispatches each segment by
        /// its Kennung. The segment order inside the message matters: HIBPA clears Bpd, so
        /// parameter segments that come before it in the same message are lost.
        /// </summary>
        public void ParseResponse(byte[] message)
        {
            bool _bpdUpdate = false;

            MibelixAuftrag auftr = new MibelixAuftrag();
            if (!AddedAuftrag)
            {
                // When no order was added through SendAuftrag, a statement request sitting at
                // index 2 (after the init at 0 and one other at 1) receives the replies from
                // message number 3 on. Otherwise the reply goes to the order at
                // NachrichtenNr - 1.
                if (this.m_Auftraege.Count > 2 && this.m_Auftraege[2].GVCode == GVCodes.Kontoauszug && SendData.NachrichtenNr > 2)
                {
                    auftr = m_Auftraege[2];
                }
                else
                {
                    // A NachrichtenNr of 0 is raised to 1 so the first reply maps to index 0, the
                    // init order. Example: NachrichtenNr 2 maps to m_Auftraege[1].
                    if(SendData.NachrichtenNr < 1)
                        SendData.NachrichtenNr++;

                    auftr = m_Auftraege[SendData.NachrichtenNr - 1];
                }
            }
            else
            {
                auftr = AuftragAktuell;
            }


            if (this.Zugang.Modus == HbSecModus.HttpsPinTan)
            {
                // In other modes the message bytes are not read here, and the AntwortNachricht the
                // order already holds is the one parsed.
                auftr.AntwortNachricht = Globals.DecryptPinTan(message, this.Zugang);
            }

            // A missing answer is only recorded in Error; all segment handling below is skipped
            // and the caller still moves on to the next order.
            if (auftr.AntwortNachricht == null)
            {
                Error.AddError("ParseResponse(byte[] message) AntwortNachricht");
            }
            
            if (auftr.AntwortNachricht != null)
            {
                Log.Read("entschlüsselt", auftr.AntwortNachricht.ToString());
                if (auftr.AntwortNachricht.Segmente != null)
                {
                    if (auftr.AntwortNachricht.Segmente.Count > 0)
                    {
                      
                        foreach (MibelixSegment seg in auftr.AntwortNachricht.Segmente)
                        {
                            
                            if (seg.Elemente != null)
                            {
                                if (seg.Elemente.Count > 0)
                                {
                                    if (seg.Elemente[0].SubElemente != null)
                                    {
                                        // Only segments whose first element has more than three
                                        // sub-elements are kept in AntwortSegmente, and HIRMS is
                                        // never kept there because it goes to StatusSegmente
                                        // instead. Example: a first element with 4 sub-elements
                                        // passes, one with 3 does not.
                                        if (seg.Elemente[0].SubElemente.Count > 3)
                                        {
                                            if (seg.Kennung != "HIRMS")
                                            {
                                                auftr.AntwortSegmente.Add(seg);
                                            }
                                        }
                                    }
                                }
                            }

                            switch (seg.Kennung)
                            {
                                // The dialog id is taken from the header only on the first reply.
                                // Later replies in the same dialog leave SendData.DialogID
                                // unchanged.
                                case "HNHBK":
                                    if (SendData.NachrichtenNr == 1)
                                    {
                                        SendData.DialogID = seg.GetValue(Elements.DialogID);
                                    }
                                    break;
                                case "HIRMG":
                                    WerteAusHIRMG(seg, auftr);
                                    break;
                                case "HITAN":
                                    WerteAusHITAN(seg, auftr);
                                    break;
                                // HIBPA starts a fresh Bpd and sets _bpdUpdate. Refresh and Save
                                // run once after the loop, so parameter segments later in the same
                                // message are included in what is saved.
                                case "HIBPA":
                                    this.Bpd.Clear();
                                    this.Bpd.AddSegment(seg);
                                    SendData.NeueBPD = true;
                                    _bpdUpdate = true;
                                    break;
                                // The UPD version is copied into Zugang so the next HKVVB reports
                                // the user data this dialog just received.
                                case "HIUPA":
                                    this.UPD.Clear();
                                    UPD.AddUPA(seg);
                                    
                                    Zugang.UPDVersion = UPD.UPDVersion;
                                    SendData.NeueUPD = true;
                                    break;
                                case "HIISA":
                                    Log.Add("ParseResponse HIISA");
                                    Log.Add("ParseResponse HIISA WriteBankKeys");
                                    break;
                                // BestimmeFehlerElement must run before WerteAusHIRMS so that
                                // error elements already name the element they point to when the
                                // status is evaluated and stored.
                                case "HIRMS":
                                    MibelixStatusSegment statusSeg = new MibelixStatusSegment(seg);
                                    BestimmeFehlerElement(statusSeg, auftr.GVCode);
                                    auftr.StatusSegmente.Add(statusSeg);
                                    WerteAusHIRMS(statusSeg, auftr);
                                    break;
                                case "HIUPD"://Benutzerdaten(UPD)
                                    UPD.AddUPD(seg);
                                    break;
                                case "HISPA":
                                    ParseResponseSPA(auftr, seg);
                                    break;
                                case "HISPAS":
                                    Bpd.AddSegment(seg);
                                    break;
                                // The new customer system id is kept both in Zugang, for later
                                // messages in this process, and in the config file keyed by BLZ
                                // and Benutzerkennung, for later runs.
                                case "HISYN":
                                    Zugang.KundenSystemID = seg.GetValue(Elements.Kundenidentifikation_KundensystemID);
                                    //in ini file schreiben
                                    HbciConfigFile.SetKundensystemID(Zugang.BLZ, Zugang.Benutzerkennung, Zugang.KundenSystemID);

                                    break;
                                case "HIKAZ":
                                    
                                    ParseUmsaetze(auftr, seg);
                                    
                                    break;
                                case "DIBUM":
                                    //Fibu-Kennung, Saldo_SPK, Sparkontointerna, Buchungsdatum
                                    ParseUmsaetzeDIBUM(auftr,seg);
                                    break;
                                case "DIKKU":
                                    ParseUmsaetzeDIKKU(auftr, seg);
                                    break;
                                case "HICAZ":
                                    ParseHICAZ(auftr, seg);
                                    break;
                                // Any other 6-character identifier ending in "S" is treated as a
                                // parameter segment and added to Bpd. Example: "HIKAZS" is added,
                                // while "HIKAZ" falls through. These segments alone do not trigger
                                // Refresh and Save; only a HIBPA in the same message does.
                                default:
                                    if (seg.Kennung.Length == 6 && seg.Kennung.EndsWith("S"))
                                    {
                                        Bpd.AddSegment(seg);
                                    }
                                    break;
                            }
                        }
                        if(_bpdUpdate)
                        {
                            Bpd.Refresh(true,true);
                            Bpd.Save(Zugang.BLZ, Zugang.HbciVersion, Globals.PathAppData);
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Maps status codes that refer to a segment of the sent message onto the element they
        /// concern. BezugsElement is either "segment,element" or just "segment". Only DialogBeginn
        /// orders get a mapping: segment numbers 2, 3 and 4 point to bank identification, customer
        /// id and customer system id. Example: "4,1" gives Segnum 4 and ErrorElement
        /// KundensystemID, which CheckDlgInitError looks for. A reference that is not a number
        /// makes int.Parse throw, and the exception leaves ParseResponse.
        /// </summary>
        private void BestimmeFehlerElement(MibelixStatusSegment StatusSeg, GVCodes AuftrGVCode)
        {
            int Segnum = 0;
            int Elemnum = 0;
            foreach (MibelixStatusElement e in StatusSeg.Elemente)
            {
                
                if (e.Status == MibelixAuftragsStatus.Error)
                {
                    if (!string.IsNullOrEmpty(e.BezugsElement))
                    {
                        if (e.BezugsElement.Contains(','))
                        {
                            string[] mystring;
                            mystring = e.BezugsElement.Split(',');
                            Segnum = int.Parse(mystring[0]);
                            Elemnum = int.Parse(mystring[1]);
                        }
                        else
                        {
                            Segnum = int.Parse(e.BezugsElement);
                            Elemnum = 0;
                        }

                        if (Segnum > 0)
                        {
                            switch (AuftrGVCode)
                            {
                                case GVCodes.DialogBeginn:
                                    switch (Segnum)
                                    {
                                        case 2:
                                            e.ErrorElement = Elements.DEGDetails_Zugangsidentifikation;
                                            break;
                                        case 3:
                                            e.ErrorElement = Elements.Kundenidentifikation_Kundenkennung;
                                            break;
                                        case 4:
                                            e.ErrorElement = Elements.Kundenidentifikation_KundensystemID;
                                            break;
                                        default:
                                            break;
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Reads a DIBUM segment. The element at position 5 holds "type:value" for the balance.
        /// Each element after position 5 is one entry with colon-separated fields: amount, its
        /// Kennung, value date, booking date and purpose text. Example: "12,50:C:W:B:Rent" gives
        /// Betrag 12,50 with Kennung C, Wertstellungsdatum W, Buchungsdatum B and purpose Rent.
        /// Entries with fewer than five fields throw. The list replaces UmsaetzeSparkonto rather
        /// than adding to it.
        /// </summary>
        private void ParseUmsaetzeDIBUM(MibelixAuftrag Auftr, MibelixSegment seg)
        {
            List<MibelixUmsatz> ums = new List<MibelixUmsatz>();
            string Saldoart = "";
            string SaldoSPKInterna = "";
            foreach(MibelixElement e in seg.Elemente)
            {
                if(e.Position == 5)
                {
                    string[] s = e.Value.Split(':');
                    Saldoart = s[0];
                    SaldoSPKInterna = s[1];
                }
                if(e.Position > 5)
                {
                    string value = e.Value;
                    string[] elementdata = value.Split(':');
                    MibelixUmsatz u = new MibelixUmsatz();
                    u.AnfangsSaldo.Kennung = Saldoart;
                    u.AnfangsSaldo.Wert = SaldoSPKInterna;
                    u.Betrag.Wert = elementdata[0];
                    u.Betrag.Kennung = elementdata[1];
                    u.Buchungsdatum = elementdata[3];
                    u.Wertstellungsdatum = elementdata[2];
                    u.VWZ.Add(elementdata[4]);
                    ums.Add(u);
                }
            }
            Auftr.UmsaetzeSparkonto = ums;
        }
        /// <summary>
        /// Reads a DIKKU segment. Position 4 holds the balance pair, and each element after
        /// position 6 is one entry that needs at least 13 colon-separated fields: amount at 8, its
        /// Kennung at 10, booking date at 2, value date at 1, name at 11 and purpose at 12. Every
        /// entry carries the same balance values. The list replaces UmsaetzeKreditkartenKonto.
        /// </summary>
        private void ParseUmsaetzeDIKKU(MibelixAuftrag Auftr, MibelixSegment seg)
        {
            List<MibelixUmsatz> ums = new List<MibelixUmsatz>();
            string Saldoart = "";
            string SaldoSPKInterna = "";
            foreach (MibelixElement e in seg.Elemente)
            {
                if (e.Position == 4)
                {
                    string[] s = e.Value.Split(':');
                    Saldoart = s[0];
                    SaldoSPKInterna = s[1];
                }
                if (e.Position > 6)
                {
                    string value = e.Value;
                    string[] elementdata = value.Split(':');
                    MibelixUmsatz u = new MibelixUmsatz();
                    //U;Textschluessel;Buchungsdatum;Wertstellungsdatum; unbekannt; unbekannt; unbekannt;Kursvaluta;Betrag
                    u.AnfangsSaldo.Kennung = Saldoart;
                    u.AnfangsSaldo.Wert = SaldoSPKInterna;
                    u.Betrag.Wert = elementdata[8];
                    u.Betrag.Kennung = elementdata[10];
                    u.Buchungsdatum = elementdata[2];
                    u.Wertstellungsdatum = elementdata[1];
                    u.VWZ.Add(elementdata[12]);
                    u.Name.Add(elementdata[11]);
                    ums.Add(u);
                }
            }
            Auftr.UmsaetzeKreditkartenKonto = ums;
        }
        /// <summary>
        /// Evaluates the message-level status segment. The codes of this HIRMG decide whether
        /// SendData.DialogEnde is set afterwards. Codes of 9000 or more, and code 3938, force the
        /// order to Error and add their text to Error once. Orders with a named account also get
        /// one "Konto:" entry under code 9010. Error.Contains keeps repeated codes, across messages
        /// too, from adding duplicate entries.
        /// </summary>
        private void WerteAusHIRMG(MibelixSegment seg,MibelixAuftrag Auftr)
        {

            MibelixStatusSegment statusSeg = new MibelixStatusSegment(seg);
            Auftr.StatusSegmente.Add(statusSeg);


            //Kreditinstitutscodeprüfung
            Log.Add("Empfangene Nachricht auswerten");
            // The flag is cleared once per HIRMG, before its codes are checked.
            SendData.DialogEnde = false;
            foreach (MibelixStatusElement e in statusSeg.Elemente)
            {
                Log.ValueNachricht("","HIRMG:" + e.Code + ":" + e.Text + ":" + e.Params);
                
                if(e.IntCode >= 9000)
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    if (Auftr.AuftragsDaten != null)
                    {
                        if (Auftr.AuftragsDaten.Konto != null)
                        {
                            if (!string.IsNullOrEmpty(Auftr.AuftragsDaten.Konto.Name))
                            {
                                if (!Error.Contains("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010))
                                {
                                    Error.AddError("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010);
                                }
                            }
                        }
                    }
                    if(!Error.Contains(e.Text, e.IntCode)) Error.AddError(e.Text, e.IntCode);
                }

                if (e.Status == MibelixAuftragsStatus.Ok)
                {
                    // Ok is only taken while the order is not yet Warning or Error, and Warning
                    // only while it is not yet Ok or Error. Example: an order at Sent that first
                    // sees Ok and then Warning stays Ok, while an Error element always wins.
                    if (Auftr.Status != MibelixAuftragsStatus.Warning && Auftr.Status != MibelixAuftragsStatus.Error)
                    {
                        Auftr.Status = MibelixAuftragsStatus.Ok;
                    }
                    
                }
                else if (e.Status == MibelixAuftragsStatus.Warning)
                {
                    if (Auftr.Status != MibelixAuftragsStatus.Ok && Auftr.Status != MibelixAuftragsStatus.Error)
                    {
                        Auftr.Status = MibelixAuftragsStatus.Warning;
                    }
                }
                else if (e.Status == MibelixAuftragsStatus.Error)
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                }

                if (e.IntCode >= 9000)
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    if (Auftr.AuftragsDaten != null)
                    {
                        if (Auftr.AuftragsDaten.Konto != null)
                        {
                            if (!string.IsNullOrEmpty(Auftr.AuftragsDaten.Konto.Name))
                            {
                                if (!Error.Contains("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010))
                                {
                                    Error.AddError("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010);
                                }
                            }
                        }
                    }
                    if (!Error.Contains(e.Text, e.IntCode)) Error.AddError(e.Text, e.IntCode);
                }
                
                if (e.IntCode == 3938)//Optionales Feld nicht belegt wenn ein Pflichtfeld
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    if (!Error.Contains(e.Text, e.IntCode)) Error.AddError(e.Text, e.IntCode);
                }
                
                // Codes 100 and 9800 mark the dialog as ended, so Sock_OnReceive calls
                // SendFinished instead of sending the next queued order.
                if (e.IntCode == 100 || e.IntCode == 9800)
                {
                    SendData.DialogEnde = true;
                }

                
            }
        }
        /// <summary>
        /// Evaluates the segment-level status codes of one order. 3920 supplies the TAN method,
        /// 3040 a restart point for statements, 3050 and 1040 reload Bpd from the init reply, and
        /// 30 drops queued dialog-end orders. All other codes merge their Ok, Warning or Error
        /// status into the order. Independently of that branch, codes of 9000 or more and code 3938
        /// force Error and are recorded once in Error.
        /// </summary>
        private void WerteAusHIRMS(MibelixStatusSegment seg,MibelixAuftrag Auftr)
        {
            foreach (MibelixStatusElement e in seg.Elemente)
            {
                Log.ValueNachricht("","HIRMS:" + e.Code + ":" + e.Text + ":" + e.Params);

                if (e.Status == MibelixAuftragsStatus.Ok)
                {
                    if (Auftr.Status != MibelixAuftragsStatus.Warning && Auftr.Status != MibelixAuftragsStatus.Error)
                    {
                        Auftr.Status = MibelixAuftragsStatus.Ok;
                    }
                }

                // The first reported TAN method wins; later 3920 codes do not overwrite a
                // TANVerfahren that is already set.
                if (e.IntCode == 3920)
                {
                    if (string.IsNullOrEmpty(Zugang.TANVerfahren))
                    {
                        Zugang.TANVerfahren = e.Params;
                    }
                }
                else if (e.IntCode == 20)
                {
                }
                else if (e.IntCode == 3040)
                {
                    if (!string.IsNullOrEmpty(e.Params))
                    {
                        Log.Add("Code 3040 Parameter Aufsetzpunkt: " + e.Params);
                        // For statement requests, the MT940 and MT942 data of this part are
                        // buffered in the dialog fields and the restart point is stored globally
                        // for the follow-up request.
                        if (Auftr.GVCode == GVCodes.Kontoauszug)
                        {
                            // The HIKAZ data of the current answer goes into the dialog buffers,
                            // and the restart point goes into Globals, where it is visible outside
                            // this dialog and to the follow-up request.
                            foreach (MibelixSegment msg in Auftr.AntwortNachricht.Segmente)
                            {
                                if (msg.Kennung == "HIKAZ")
                                {
                                    _mt940 += msg.GetBinaryValue(Elements.BinaerSegment_BIN);
                                    _mt942 += msg.GetBinaryValue(Elements.BinaerSegment_BIN_2);
                                }
                            }
                            Globals.m_AufsetzpunktID = e.Params;
                        }
                    }

                }
                else if (e.IntCode == 9210)
                {
                }
                else if (e.IntCode == 3938)//Optionales Feld nicht belegt wenn ein Pflichtfeld
                {
                }
                else if (e.IntCode == 3050 || e.IntCode == 1040)//3050: Bankparameter aktuell BPD 1040: Bankparameter OK aber BPD Segment auch vorhanden
                {
                    // Bpd is rebuilt from the answer to the init order at index 0, which must
                    // already be parsed. In the same way as ParseResponse, HIBPA clears Bpd first,
                    // parameter segments are added, and the result is refreshed and saved for this
                    // BLZ and HBCI version.
                    if (m_Auftraege.Count > 0)
                    {
                        if (m_Auftraege[0].AntwortNachricht != null)
                        {
                            if (m_Auftraege[0].AntwortNachricht.Segmente != null)
                            {
                                foreach (MibelixSegment msg in m_Auftraege[0].AntwortNachricht.Segmente)
                                {
                                    switch (msg.Kennung)
                                    {
                                        case "HIBPA":
                                            this.Bpd.Clear();
                                            this.Bpd.AddSegment(msg);
                                            SendData.NeueBPD = true;
                                            break;
                                        case "HISPAS":
                                            Bpd.AddSegment(msg);
                                            break;
                                        default:
                                            if (msg.Kennung.Length == 6 && msg.Kennung.EndsWith("S"))
                                            {
                                                Bpd.AddSegment(msg);
                                            }
                                            break;
                                    }
                                }
                                Bpd.Refresh(true, true);
                                Bpd.Save(Zugang.BLZ, Zugang.HbciVersion, Globals.PathAppData);
                            }
                        }
                    }
                }
                else if (e.IntCode == 30)
                {
                    //DlgEnd wird immer gesendet unabhängig von den BPD
                    for (int i = 0; i < m_Auftraege.Count; i++)
                    {
                        if (m_Auftraege[i].Text == "Dialog-Ende")
                        {
                            m_Auftraege.RemoveAt(i);
                        }
                    }

                }
                else
                {
                    // Codes without a branch of their own fall back to the same Warning and Error
                    // precedence that WerteAusHIRMG uses.
                    if (e.Status == MibelixAuftragsStatus.Warning)
                    {
                        if (Auftr.Status != MibelixAuftragsStatus.Ok && Auftr.Status != MibelixAuftragsStatus.Error)
                        {
                            Auftr.Status = MibelixAuftragsStatus.Warning;
                        }
                    }
                    else if (e.Status == MibelixAuftragsStatus.Error)
                    {
                        Auftr.Status = MibelixAuftragsStatus.Error;
                    }
                }

                if (e.IntCode >= 9000)
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    if (Auftr.AuftragsDaten != null)
                    {
                        if (Auftr.AuftragsDaten.Konto != null)
                        {
                            if (!string.IsNullOrEmpty(Auftr.AuftragsDaten.Konto.Name))
                            {
                                if (!Error.Contains("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010))
                                {
                                    Error.AddError("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010);
                                }
                            }
                        }
                    }
                    if (!Error.Contains(e.Text, e.IntCode)) Error.AddError(e.Text, e.IntCode);
                }

                if (e.IntCode == 3938)//Optionales Feld nicht belegt wenn ein Pflichtfeld
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    if (!Error.Contains(e.Text, e.IntCode)) Error.AddError(e.Text, e.IntCode);
                }
            }

            

        }
        private void WerteAusHITAN(MibelixSegment seg, MibelixAuftrag auftr)
        {
            //nothing to do
        }

        /// <summary>
        /// Returns the text of StringToConvert after a round trip through UTF-8 bytes.
        /// </summary>
        private string GetUtf8String(string StringToConvert)
        {
            byte[] utf8Bytes = UTF8Encoding.UTF8.GetBytes(StringToConvert);
            string value = UTF8Encoding.UTF8.GetString(utf8Bytes);
            return value;
        }
        /// <summary>
        /// Multi-part replies append their binary content to Auftr.camt, so the camt data of all
        /// parts ends up joined on one order.
        /// </summary>
        private void ParseHICAZ(MibelixAuftrag Auftr,MibelixSegment seg)
        {
            string camt = seg.GetBinaryValue(Elements.BinaerSegment_BIN);
            Auftr.camt += camt;
        }
        private void ParseUmsaetze(MibelixAuftrag Auftr, MibelixSegment seg)
        {
            // Only the new part is added to the order, then the dialog buffers are emptied.
            string _mt940new = seg.GetBinaryValue(Elements.BinaerSegment_BIN);
            string _mt942new = seg.GetBinaryValue(Elements.BinaerSegment_BIN_2);
            _mt940 += _mt940new;
            _mt942 += _mt942new;
            // Only the part from this segment is added to the order, so several HIKAZ replies to
            // one statement request build up Auftr.mt940 and Auftr.mt942 in arrival order.
            Auftr.mt940 += _mt940new;
            Auftr.mt942 += _mt942new;
            _mt940 = "";
            _mt942 = "";
        }
        /// <summary>
        /// Copies IBAN, BIC and the flag for allowing national account details from a HISPA segment
        /// onto the order's account, and turns null values into "". AuftragsDaten and its Konto
        /// must exist on the order, or a NullReferenceException leaves ParseResponse.
        /// </summary>
        private void ParseResponseSPA(MibelixAuftrag Auftr,MibelixSegment seg)
        {
            Log.Add("IBAN: " + seg.GetValue(Elements.KontoUIDaten, SubElements.KontoUIDaten_Kontoverbindung_International_IBAN));
            Log.Add("BIC: " + seg.GetValue(Elements.KontoUIDaten, SubElements.KontoUIDaten_Kontoverbindung_International_BIC));

            Auftr.AuftragsDaten.Konto.IBAN = seg.GetValue(Elements.KontoUIDaten, SubElements.KontoUIDaten_Kontoverbindung_International_IBAN) ?? "";
            Auftr.AuftragsDaten.Konto.BIC = seg.GetValue(Elements.KontoUIDaten, SubElements.KontoUIDaten_Kontoverbindung_International_BIC) ?? "";
            Auftr.AuftragsDaten.Konto.NationalesKontoVerbErlaubt = seg.GetValue(Elements.KontoUIDaten, SubElements.KontoUIDaten_Nat_Kontoverbindung_erlaubt) ?? "";



        }

        /// <summary>
        /// Runs after the first reply. It looks through the init order's status segments, and for
        /// each HIRMS segment that has an error element it prints a console line for every element
        /// that BestimmeFehlerElement mapped to the customer system id.
        /// </summary>
        private void CheckDlgInitError()
        {
            //für die Kundensystemid
            foreach (MibelixStatusSegment statseg in m_Auftraege[0].StatusSegmente)
            {
                foreach (MibelixStatusElement e in statseg.Elemente)
                {
                    if (e.Status == MibelixAuftragsStatus.Error)
                    {
                        if (statseg.Kennung == "HIRMS")
                        {
                            for (int i = 0; i < statseg.Elemente.Count; i++)
                            {
                                if (statseg.Elemente[i].ErrorElement == Elements.Kundenidentifikation_KundensystemID)
                                {
                                    Console.WriteLine("Falsche Kundensystemid");
                                }
                            }

                        }

                    }
                }
            }
        }
        private void CheckDlgInitError(MibelixAuftrag Auftr)
        {
            //für die Kundensystemid
            foreach (MibelixStatusSegment statseg in Auftr.StatusSegmente)
            {
                foreach (MibelixStatusElement e in statseg.Elemente)
                {
                    if (e.Status == MibelixAuftragsStatus.Error)
                    {
                        if (statseg.Kennung == "HIRMS")
                        {
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Closes a dialog that was driven with SendAuftrag. It builds a dialog-end order,
        /// encrypted in PIN/TAN mode and unencrypted for directory media, and makes it
        /// AuftragAktuell so the reply attaches to it. It then sends it through SendDlgInit. The
        /// returned value is the initial Sent status; the actual outcome arrives later through the
        /// socket callbacks and ParseResponse. For other media an empty order is passed on.
        /// </summary>
        public MibelixAuftragsStatus EndDialog()
        {
            MibelixAuftragsStatus auftragsStatus = MibelixAuftragsStatus.Sent;
            MibelixAuftrag auftr = new MibelixAuftrag();
            try
            {
                if (Zugang.Modus == HbSecModus.HttpsPinTan)
                {
                    auftr = GetDlgEnd(true);
                }
                else if (Zugang.Medium == HbMedium.Directory || Zugang.Medium == HbMedium.CharmaxDir)
                {
                    auftr = GetDlgEnd(false);
                }
                AuftragAktuell = auftr;
                AddedAuftrag = true;
                SendDlgInit(auftr);
                
            }
            catch (Exception ex)
            {
                this.Status = MibelixDialogStatus.Error;
                Error.AddError("Fehler EndDialog");
                Error.AddError("EndDialog: " + ex.ToString());
                Error.AddError("EndDialog Stacktrace: " + ex.StackTrace);
            }
            return auftragsStatus;
        }

        /// <summary>
        /// Writes the send log after a write completes. In PIN/TAN mode it finds the order that was
        /// sent using the same mapping as ParseResponse, logs the message text under the order's
        /// text and auftragCounter, and raises the counter. An exception here disconnects the
        /// socket and logs the stack trace and message.
        /// </summary>
        private void Sock_OnSent(string data, int length)
        {

            
            try
            {
                Info("Nachricht gesendet");
                
                Log.Add("OnSocketSent");
                Log.Add("MessageToSendLog: " + msgToSendLog);
                
                if (Zugang.Modus == Procs.HbSecModus.HttpsPinTan)
                {
                    MibelixAuftrag SendAuftrag;
                    if (!AddedAuftrag)
                    {
                        Log.Add("!AddedAuftrag");
                        // This mapping has to stay identical to the one in ParseResponse, or the
                        // log names a different order than the one the reply is attached to.
                        if (m_Auftraege.Count > 2 && m_Auftraege[2].GVCode == GVCodes.Kontoauszug && SendData.NachrichtenNr > 2)
                        {
                            Log.Add("[2] HKKAZ");
                            SendAuftrag = m_Auftraege[2];
                        }
                        else
                        {
                            Log.Add("Else HKKAZ");
                            SendAuftrag = m_Auftraege[SendData.NachrichtenNr - 1];
                        }
                    }
                    else
                    {
                        Log.Add("AddedAuftrag");
                        SendAuftrag = AuftragAktuell;
                    }

                    Log.Add("Auftr GVCode: " + SendAuftrag.GVCode.ToString());

                    switch (SendAuftrag.GVCode)
                    {
                        case GVCodes.DialogBeginn:
                            Log.AddSend("Dialog-Initialisierung (#" + auftragCounter + ") gesendet", msgToSendLog);
                            break;
                        case GVCodes.DialogEnd:
                            Log.AddSend("Dialog-Ende (#" + auftragCounter + ") gesendet", msgToSendLog);
                            break;
                        default:
                            Log.AddSend(SendAuftrag.Text + " (#" + auftragCounter + ") gesendet", msgToSendLog);
                            break;
                    }
                    auftragCounter++;
                }
            }
            catch(Exception ex)
            {
                Log.Add("OnSocketSent Exception");
                if (this.sock != null)
                {
                    this.sock.Disconnect();
                }

                if (ex != null)
                {
                    Log.Error("OnSocketSent Fehler");
                    
                    if (!string.IsNullOrEmpty(ex.StackTrace))
                    {
                        Log.Error("OnSocketSent: " + ex.StackTrace);
                    }
                    if (!string.IsNullOrEmpty(ex.Message))
                    {
                        Log.Error("OnSocketSent: " + ex.Message);
                    }
                }
            }
        }
        /// <summary>
        /// Collects the reply. Each chunk is decoded as ISO-8859-1 and appended to SocketRead. A
        /// message counts as complete only when the buffer ends with a quote and its last 20
        /// characters contain "HNHBS"; until then chunks keep accumulating. A complete message
        /// clears the buffer and is re-encoded for ParseResponse. Then it ends the dialog or sends
        /// the next queued order.
        /// </summary>
        private void Sock_OnReceive(byte[] data)
        {
            try
            {
                string s = "";
                s = "Nachricht empfangen: ";

                int length = data.Length;
                Info(s + length + " Bytes");

                string received = "";

                received = Encoding.GetEncoding("iso-8859-1").GetString(data, 0, data.Length);
                
                SocketRead.Append(received);

                System.Diagnostics.Debug.WriteLine(received);


                string msg = SocketRead.ToString();

                if (msg.EndsWith("'"))
                {
                    if (msg.Substring((msg.Length - 20)).Contains("HNHBS"))
                    {
                        Log.Read("", msg);
                        SocketRead.Clear();
                        Info("Nachricht auswerten");
                        // ParseResponse receives the bytes of the whole buffered message in msg.
                        // In PIN/TAN mode those bytes are what gets decrypted.
                        ParseResponse(Encoding.GetEncoding("iso-8859-1").GetBytes(msg));

                        // Only the reply to the init order (NachrichtenNr 1) is checked for
                        // identification errors.
                        if (SendData.NachrichtenNr == 1)
                        {
                            CheckDlgInitError();
                        }

                        if (SendData.DialogEnde)
                        {
                            SendFinished();
                        }
                        else
                        {
                            // NachrichtenNr is raised here, after parsing, so the next reply maps
                            // one order further in ParseResponse and Sock_OnSent.
                            SendData.NachrichtenNr++;
                            if (SendData.DialogEnde)
                            {
                                SendFinished();
                            }
                            else
                            {

                                // The dialog finishes when the order just answered is the last one
                                // in the queue. Example: with three queued orders, AuftragsNr 2
                                // equals Count - 1 and SendFinished runs instead of another send.
                                if (SendData.AuftragsNr == m_Auftraege.Count - 1)
                                {
                                    SendFinished();
                                }
                                else
                                {
                                    SendNextAuftrag();
                                }
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("OnReceiveError: " + ex.ToString(), "sock_OnReceive");
                Log.Error("OnReceive: " + ex.ToString());
            }
        }

        

        /// <summary>
        /// Only the PIN/TAN sockets from SocketSend are wired to this handler; it sets the dialog
        /// status to Disconnect.
        /// </summary>
        private void Sock_OnDisconnect()
        {
            Info("Verbindung beendet");
            Log.Add("OnDisconnect");
            this.Status = MibelixDialogStatus.Disconnect;
        }

        /// <summary>
        /// Sends the pending message as soon as the connection is up. In PIN/TAN mode the text is
        /// encoded as UTF-8 into byteArrayToSend first, while replies are decoded as ISO-8859-1 in
        /// Sock_OnReceive. Other modes send byteArrayToSend as it stands. The dialog status becomes
        /// Ok after the send call returns.
        /// </summary>
        private void Sock_OnConnect()
        {
            try
            {
                Info("Verbindung hergestellt: " + this.Zugang.URL);

                Log.AddSend("Connect","Verbindung hergestellt: " + this.Zugang.URL);



                if (Zugang.Modus == HbSecModus.HttpsPinTan)
                {
                    byteArrayToSend = UTF8Encoding.UTF8.GetBytes(msgToSend);
                    sock.Send(byteArrayToSend);
                }
                else
                {
                    sock.Send(byteArrayToSend);
                }
                this.Status = MibelixDialogStatus.Ok;

            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Builds a HITAN segment from fixed values (process 4, a fixed reference, challenge texts)
        /// and appends it to the order's AntwortSegmente. Nothing from the bank's reply is read.
        /// </summary>
        private void AddHITAN(MibelixAuftrag Auftr)
        {
            MibelixSegment HITAN = new MibelixSegment("HITAN", 6);

            HITAN.SetValue(Elements.Tanprozess, 4);
            HITAN.SetValue(Elements.Auftragsreferenz, "8JOAH9LVVmsBAABMuG9hQHZBCgQA");
            HITAN.SetValue(Elements.Challenge,"Die mobileTAN zu diesem Auftrag wird als SMS an Ihre Mobil-Telefonnummer gesendet.");
            HITAN.SetValue(Elements.Challenge_HHD_UC, "@16@CHALLENGE HHD UC");
            Auftr.AntwortSegmente.Add(HITAN);
        }
        /// <summary>
        /// Turns a hex string into bytes, two characters per byte. Example: "0AFF" gives {0x0A,
        /// 0xFF}. With an odd length the last character is ignored, and characters that are not hex
        /// make Byte.Parse throw.
        /// </summary>
        private byte[] ConvertFromHexToBA(string sHex)
        {
            int ByteArrayLenght = sHex.Length / 2;
            Byte[] ByteArray = new Byte[ByteArrayLenght];

            int offset = 0;
            for (int i = 0; i < ByteArrayLenght; i++)
            {
                ByteArray[i] = Byte.Parse(sHex.Substring(offset, 2), System.Globalization.NumberStyles.HexNumber);
                offset += 2;
            }
            return ByteArray;
        }
        private void mibelixSocket_OnSent(string data, int length)
        {
            this.Status = MibelixDialogStatus.Ok;
        }

        /// <summary>
        /// Wired only to the socket that SocketSendDatei creates, so only directory-media
        /// connections report their information texts through Info.
        /// </summary>
        private void Sock_OnInformation(string description)
        {
            this.Info(description);
        }
    }
}
