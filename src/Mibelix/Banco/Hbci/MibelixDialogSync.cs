/*
 * Runs the HKSYN synchronisation dialog. SendSync resets Zugang's customer system ID and signature
 * ID. It then builds one message, PIN/TAN or file-based according to Zugang.IsPinTan, holding
 * HKIDN, HKVVB, an optional HKTAN and HKSYN. It queues that message followed by a dialog-end order
 * and starts sending. ResponseReceived parses each reply, checks the first one for dialog-init
 * errors and then finishes.
 */
using System;

namespace Mibelix.Banco.Hbci
{
    public class MibelixDialogSync : MibelixDialogBase
    {
        MibelixAuftrag DlgInit;

        /********************************************/
        /****                                    ****/
        /****         Klasse MibelixDialogSync       ****/
        /****                                    ****/
        /********************************************/


        public MibelixDialogSync(MibelixZugang ZugangsDaten)
            : base(MibelixDialogTyp.Sync, ZugangsDaten)
        {

        }

        public void Send()
        {
          bool erfolg = false;

          DlgInit = new MibelixAuftrag(Zugang);
          AuftragAktuell = DlgInit;
          erfolg = SendSync();
        }


        /// <summary> 
        /// Synchronisieren des Kundensystem ID  -->> "HKSYN"-Segment
        /// </summary>
        private bool SendSync()
        {
            MibelixNachricht Nachricht;
  
            // The reset happens before any segment is built, so the message and anything reading
            // Zugang afterwards see "0" and 0.
            Zugang.KundenSystemID = "0";
            Zugang.SignaturID = 0;
            if (Zugang.IsPinTan)    
            {
                Nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            }
            else
            {
                Nachricht = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
            }
            MibelixSegment IdEntry = new MibelixSegment("HKIDN", Bpd);
            IdEntry.SetValue(BMP_Elements.BBMIdentifikation.Bankleitzahl, BMP_SubElements.Creditor.KreditinstitutsKennung, "280");
            IdEntry.SetValue(BMP_Elements.BBMIdentifikation.Bankleitzahl, BMP_SubElements.Creditor.BankLeitZahl, Zugang.BLZ);
            // Unlike the anonymous dialog, the real Zugang.KundenID is sent, with customer system
            // status "1".
            IdEntry.SetValue(BMP_Elements.BBMIdentifikation.KundenID, Zugang.KundenID);
            IdEntry.SetValue(BMP_Elements.BBMIdentifikation.KundenSystemID, "0");
            IdEntry.SetValue(BMP_Elements.BBMIdentifikation.KundenSystemStatus, "1");
            Nachricht.Segmente.Add(IdEntry);

            MibelixSegment VorbereitungEntry = new MibelixSegment("HKVVB", Bpd);
            // HBCI versions below 300 send HKVVB as segment version 2; otherwise it keeps the
            // version it was created with.
            if (Zugang.HbciVersion < 300) VorbereitungEntry.Version = 2;
            VorbereitungEntry.SetValue(BMP_Elements.Vorbereitung.BPDVersion, Zugang.BPDVersion);
            VorbereitungEntry.SetValue(BMP_Elements.Vorbereitung.UPDVersion, Zugang.UPDVersion);
            VorbereitungEntry.SetValue(BMP_Elements.Vorbereitung.Sprache, 1);
            VorbereitungEntry.SetValue(BMP_Elements.Mix.ProduktBezeichnung, "PRODUCT_REGISTRATION_ID");
            VorbereitungEntry.SetValue(BMP_Elements.Mix.ProduktVersion, Globals.Produktversion);
            Nachricht.Segmente.Add(VorbereitungEntry);

            // HKTAN is added only when the BPD call for HKTAN version 6 or higher and Zugang uses
            // two-step TAN with a method other than "999" or empty.
            if (Bpd.NeedSCAHKTAN6orHigher)
            {
                if (Zugang.TANUse2Schritt && (Zugang.TANVerfahren != "999" && Zugang.TANVerfahren != ""))
                {
                    Info("HKTAN6: SCA: TAN-Anfrage generieren");
                    AuftragAktuell.HasTanSCA = true;
                    string SegmentID = "HKSYN";
                    // For this one bank code the TAN segment refers to HKIDN instead of HKSYN.
                    if (Zugang.BLZ == "70020270")
                    {
                        Log.Add("Sync für Hypo - HKIDN statt HKSYN");
                        SegmentID = "HKIDN";
                    }

                    // If MakeHKTAN4 returns null, the message goes out without HKTAN and with only
                    // a log entry, although HasTanSCA is already set.
                    MibelixSegment HKTAN = clsTAN.MakeHKTAN4(Bpd, SegmentID, AktivesTANVerfahren, Zugang);
                    if (HKTAN == null)
                    {
                        Log.Add("HKTAN-Segment = null !!");
                    }
                    else
                    {
                        Log.Add(" Sync: TAN-Verfahren = >" + Zugang.TANVerfahren + "<");
                        Log.Add(" Sync: TAN-VerfahrenCount = " + Bpd.TANVerfahren.Count.ToString());
                        Nachricht.Segmente.Add(HKTAN);
                    }
                }
            }

            MibelixSegment SyncEntry = new MibelixSegment("HKSYN", Bpd);
            // Example: HBCI version 300 gives HKSYN version 3, while 220 or lower gives version 2.
            if (Zugang.HbciVersion > 220)
            {
                SyncEntry.Version = 3;
            }
            else
            {
                SyncEntry.Version = 2;
            }
            // Mode 0 is the only synchronisation mode this dialog ever sends.
            SyncEntry.SetValue(BMP_Elements.Synchronisation.Synchronisierungsmodus, 0);
            if (Zugang.Medium == Procs.HbMedium.PinTan || Zugang.Medium == Procs.HbMedium.PinTanFlickercode)
            {
                SyncEntry.Position = 5; // --> Hypo-Bank
            }
            Nachricht.Segmente.Add(SyncEntry);
            
            MibelixAuftrag Auftrag = new MibelixAuftrag(Zugang);
            Auftrag.AuftragsNachricht = Nachricht;
            Auftrag.GVCode = Procs.GVCodes.DialogSynchron;
            Auftrag.Text = "Synchronisierung";
            Auftrag.AuftragsDaten.Kennung = "HKTAN";
            m_Auftraege.Add(Auftrag);
            // Unlike the anonymous dialog, the dialog end is queued up front, directly after the
            // sync order.
            AddDlgEndAuftrag(true);
            StartSend();
            return true;
        }

        public override void ResponseReceived(byte[] data, string msg, MibelixAuftrag Auftr)
        {
            MibelixResponse Response = new MibelixResponse();

            Response.ParseResponse(data, Auftr, Zugang, SendData, Bpd, UPD,Error);


            // Only the reply to message 1 is checked for dialog-init errors.
            if (SendData.NachrichtenNr == 1)
            {
                CheckDlgInitError(Auftr);
            }


            if (SendData.DialogEnde)
            {
                SendFinished();
            }
            else
            {
                // Example: after the first reply, NachrichtenNr goes from 1 to 2 and SendFinished
                // runs. SendDlgEnd(true) is reached only if the counter was 0 or less before this
                // increment.
                SendData.NachrichtenNr++;
                if (SendData.NachrichtenNr > 1)
                {
                    SendFinished();
                }
                else
                {
                    SendDlgEnd(true);
                }
            }
  
        
        }

    }
}
