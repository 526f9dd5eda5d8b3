/*
 * Runs an anonymous HBCI dialog. Send sets a placeholder order as current, then SendAnonym builds
 * one PIN/TAN message containing an HKIDN with a fixed customer ID and an HKVVB, queues it in
 * m_Auftraege and starts sending through the base class. ResponseReceived parses each reply into
 * SendData, Bpd, UPD and Error, appends a dialog-end order after the first message, and then
 * either finishes or sends the next queued order.
 */
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Hbci
{
    public class MibelixDialogAnonym : MibelixDialogBase
    {
        private MibelixAuftrag DlgInit;

        /********************************************/
        /****                                    ****/
        /****       Klasse MibelixDialogAnonym       ****/
        /****                                    ****/
        /********************************************/


        public MibelixDialogAnonym(MibelixZugang ZugangsDaten)
            : base(MibelixDialogTyp.Anonym, ZugangsDaten)
        {

        }

        public void Send()
        {
          bool erfolg = false;

          // DlgInit only serves as AuftragAktuell; the message itself travels in the order that
          // SendAnonym queues.
          DlgInit = new MibelixAuftrag(Zugang);
          AuftragAktuell = DlgInit;
          erfolg = SendAnonym();
        }


        private bool SendAnonym()
        {
            MibelixNachricht Nachricht;
            MibelixSegment SegH, SegR;
            MibelixAuftrag Auftrag;
            bool ok = true;

            Nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            Nachricht.Zugang = Zugang;

            SegH = new MibelixSegment("HKIDN", Bpd);
            SegH.SetValue(BMP_Elements.BBMIdentifikation.Bankleitzahl, BMP_SubElements.Creditor.KreditinstitutsKennung, "280");
            SegH.SetValue(BMP_Elements.BBMIdentifikation.Bankleitzahl, BMP_SubElements.Creditor.BankLeitZahl, Zugang.BLZ);
            // A fixed customer ID is sent instead of Zugang.KundenID, with customer system ID and
            // status both "0".
            SegH.SetValue(BMP_Elements.BBMIdentifikation.KundenID, "9999999999");
            SegH.SetValue(BMP_Elements.BBMIdentifikation.KundenSystemID, "0");
            SegH.SetValue(BMP_Elements.BBMIdentifikation.KundenSystemStatus, "0");
            Nachricht.Segmente.Add(SegH);

            SegR = new MibelixSegment("HKVVB", Bpd);
            // Both parameter versions are sent as 0, unlike the sync dialog, which sends Zugang's
            // stored BPD and UPD versions.
            SegR.SetValue(BMP_Elements.Vorbereitung.BPDVersion, 0);
            SegR.SetValue(BMP_Elements.Vorbereitung.UPDVersion, 0);
            SegR.SetValue(BMP_Elements.Vorbereitung.Sprache, 1);
            SegR.SetValue(BMP_Elements.Mix.ProduktBezeichnung, "PRODUCT_REGISTRATION_ID");
            SegR.SetValue(BMP_Elements.Mix.ProduktVersion, Globals.Produktversion);
            Nachricht.Segmente.Add(SegR);

            Auftrag = new MibelixAuftrag(Zugang);
            Auftrag.AuftragsNachricht = Nachricht;
            Auftrag.Text = "Anonymer Dialog";
            m_Auftraege.Add(Auftrag);
            StartSend();
            return true;
        }

         
        public override void ResponseReceived(byte[] data, string msg, MibelixAuftrag Auftr)
        {
            MibelixResponse Response = new MibelixResponse();
            Response.ParseResponse(data, Auftr, Zugang, SendData, Bpd, UPD, Error);


            // The HKEND order is built only now, after the first reply has been parsed, so it
            // carries SendData.DialogID as it stands at this point.
            if (SendData.NachrichtenNr == 1)
            {
                AddDlgEndAuftrag(false);
            }

            if (SendData.DialogEnde)
            {
                SendFinished();
            }
            else 
            {
              SendData.NachrichtenNr++;
              // Example: with the init order and the appended dialog end queued, Count-1 is 1, so
              // AuftragsNr 0 sends the next order and AuftragsNr 1 finishes.
              if (SendData.AuftragsNr >= m_Auftraege.Count-1)
              {
                 SendFinished();
              }
              else
              {
                 SendNextAuftrag();
              }
            }
        }



        /// <summary>
        /// Only queues an HKEND order with GVCode DialogEndenInit and the current dialog ID;
        /// ResponseReceived decides when it is sent.
        /// </summary>
        protected bool AddDlgEndAuftrag(bool Crypted)
        {
           MibelixNachrichtPinTan Nachricht = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
           Nachricht.Zugang = Zugang;
           MibelixSegment SegH = new MibelixSegment("HKEND", Bpd);
           SegH.SetValue(BMP_Elements.BBMAbsolut.DialogID, SendData.DialogID);
           Nachricht.Segmente.Add(SegH);

           MibelixAuftrag Auftrag = new MibelixAuftrag(Zugang);
           Auftrag.AuftragsNachricht = Nachricht;
           Auftrag.Text = "Dialog-Ende";
           Auftrag.GVCode = GVCodes.DialogEndenInit;
           m_Auftraege.Add(Auftrag);
           return true;
        }

 
    }
}
