using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    /// <summary>
    /// Entry of the send part for the main program (036), the bank-access wizard (009), the licence payment (005)
    /// and the NetApi (008): sets the shared state in Global for one run and starts the matching job of clsSend,
    /// clsFirstInit, clsHbciAdmin, clsFreischalt or clsEbics.
    /// </summary>
    public class MibelixSend
    {
        public event clsEvents.ProgressEventDel Progress;
        public clsUser User = new clsUser();
        public bool IsSqlServer { get => Global.IsSqlServer; set => Global.IsSqlServer = value; }
        public bool Is4Augen { get => UserSave.Is4AugenPrinzip; set => UserSave.Is4AugenPrinzip = value; }

        void Start(Connection Db, MibelixKonten Konten = null, GardaRia Comm = null, Window Owner = null)
        {
            Global.Db = Db;
            if (Konten != null) Global.Konten = Konten;
            else if (Global.Konten == null && Db != null) Global.Konten = new MibelixKonten(Db);
            if (Comm != null) Global.Comm = Comm;
            if (Owner != null) Global.Owner = Owner;
            if (Global.BankSend == null) Global.BankSend = new colBanken();
            Global.BankSend.Clear();
            Global.Sent = false;
            Global.Result = false;
            Global.MT940Results.Clear();
        }

        void OnProgress(int prozent) => Progress?.Invoke(prozent);

        /// <summary>A fresh HBCI object with the user data of the bank access, which becomes the send list's one bank.</summary>
        static bool HbUserByID(int BankID)
        {
            Global.InitHb();
            clsBank bank = Global.BankSend.Add();
            bank.BankID = BankID;
            return clsDb.HbSetUserByID(bank);
        }

        /// <summary>
        /// Sends the queued orders (NurNeue: only the new ones, status NewOpen) and fetches the accounts.
        /// bHbciMsg: a bank dialog took place; bGvBeleg: nothing was sent that needs a receipt.
        /// </summary>
        public bool Send(Connection Db, MibelixKonten Konten, GardaRia Comm, Window Owner, bool NurNeue, out bool bHbciMsg, out bool bGvBeleg,
            bool bDelete, bool bAskIfSend, int UserId, bool SaveSend, string UserName)
        {
            Start(Db, Konten, Comm, Owner);
            UserSave.UserId = UserId;
            UserSave.SaveSend = SaveSend;
            UserSave.Name = UserName;
            clsEvents.ProgressEvent += OnProgress;
            try
            {
                int status = NurNeue ? (int)MibelixOption.mibelixStatus.NewOpen : (int)MibelixOption.mibelixStatus.NewAuftrag;
                bool ok = clsSend.DoSend(status, out bool bNurAbruf, bDelete, bAskIfSend);
                bHbciMsg = Global.Sent || Global.EbicsOrderSent;
                bGvBeleg = bNurAbruf;
                return ok;
            }
            finally { clsEvents.ProgressEvent -= OnProgress; }
        }

        /// <summary>NetApi: sends the orders marked for it (status 256) and hands back the fetched MT940 texts by order ID.</summary>
        public bool SendX(Connection Db, MibelixKonten Konten, out bool bUserAbort, bool bAskIfSend, bool bAutoClose, out Dictionary<int, string> MT940Results)
        {
            Start(Db, Konten);
            Global.IsActiveX = true;
            bool ok = clsSend.DoSendX(bAskIfSend, bAutoClose);
            bUserAbort = Global.AbortSend;
            MT940Results = new Dictionary<int, string>(Global.MT940Results);
            return ok;
        }

        /// <summary>Pays the licence fee with one transfer from the chosen account (005 clsOnline.DoZahlung).</summary>
        public bool SendFreischalt(Connection Db, MibelixKonten Konten, GardaRia Comm, Window Owner, MibelixAuftrag Auftrag, int KontoID,
            out bool bOnlineModus, out string sErrMsg)
        {
            Start(Db, Konten, Comm, Owner);
            clsFreischalt.Auftrag = Auftrag;
            clsFreischalt.KontoID = KontoID;
            clsFreischalt.Success = false;
            clsFreischalt.ReturnMsg = "";
            KontoDaten kto = Global.Konten.ItemByID(KontoID);
            bOnlineModus = kto != null;
            sErrMsg = "";
            if (kto == null) return false;
            clsSend.DoSendFreischalt(kto.BankID, KontoID);
            clsFreischalt.IsFreischaltung = false;
            sErrMsg = clsFreischalt.ReturnMsg;
            return clsFreischalt.Success;
        }

        /// <summary>Runs one administrative job (HKISA, HKPAE, HKTAB, Name_HKTAB, Sync, Param, Anon, HKDSB, DKBKU …) for the bank.</summary>
        public bool HbciAdmin(string Kennung, int BankID, Connection Db, MibelixKonten Konten, GardaRia Comm, Window Owner)
        {
            Start(Db, Konten, Comm, Owner);
            if (!HbUserByID(BankID)) return false;
            clsHbciAdmin.AdminGV = Kennung;
            Global.ShowNewConnWin(Global.eSendModus.HbciAdmin);
            clsHbciAdmin.IsAdmin = false;
            return Global.Result;
        }

        /// <summary>As above; Wert is the new PIN (HKPAE) or the chosen TAN medium (Name_HKTAB).</summary>
        public bool HbciAdmin(string Kennung, int BankID, Connection Db, MibelixKonten Konten, GardaRia Comm, Window Owner, out string Wert)
        {
            bool ok = HbciAdmin(Kennung, BankID, Db, Konten, Comm, Owner);
            Wert = !ok ? "" : Kennung == "HKPAE" ? Global.Hb.User.PIN : clsHbciAdmin.sTABName;
            return ok;
        }

        /// <summary>Changes the PIN of the bank access's security medium.</summary>
        public bool HbciChangeMediumPin(int BankID, Connection Db) => HbciAdmin("HKPAE", BankID, Db, null, null, null);

        /// <summary>Shows the INI letter of the bank access's keys.</summary>
        public void HbciZeigeIniBrief(int BankID, Connection Db)
        {
            Start(Db);
            if (HbUserByID(BankID) && Global.Hb.Init(false))
            {
                if (!Global.Hb.PrintIniBrief(true)) Global.Hb.Fehler.Show("INI-Brief");
            }
            else Global.Hb.Fehler.Show("INI-Brief");
        }

        /// <summary>First initialisation of a bank access (sync, keys, BPD/UPD, accounts); FalschElement names wrong user data.</summary>
        public bool HbciFirstInit(int BankID, Connection Db, Window Owner, bool bNewKeys, bool bKeysFree, out int FalschElement)
        {
            Start(Db, null, null, Owner);
            Global.BankId = BankID;
            FalschElement = 0;
            clsFirstInit.IsInit = true;     // a new key file need not exist yet
            if (!HbUserByID(BankID)) { clsFirstInit.IsInit = false; return false; }
            bool ok = clsFirstInit.DoHbciFirstInit(bNewKeys, bKeysFree, out FalschElement);
            clsFirstInit.IsInit = false;
            return ok;
        }

        /// <summary>Profile change of a bank access (new security mode).</summary>
        public bool HbciProfil(string Kennung, HbSecModus NeuesProfil, int BankID, Connection Db, string CardNr, int Flags)
        {
            Global.NeuesProfil = NeuesProfil;
            Global.ProfilCardNr = CardNr;
            return HbciAdmin(Kennung, BankID, Db, null, null, null);
        }

        /// <summary>Fetches the bank parameters anonymously for the connection data in User.</summary>
        public bool HoleBPD(Connection Db)
        {
            Start(Db);
            EvviDex.MibelixHbci hb = InitHb();
            hb.User.BLZOnline = User.BLZOnline;
            hb.User.BankName = User.BankName;
            hb.User.HbciVersion = User.HBCIVersion;
            hb.User.IPAddress = User.IPAddress;
            hb.User.Port = User.Port;
            hb.User.SecModus = (EvviDex.HbSecModus)User.SecModus;
            hb.User.Medium = (EvviDex.HbMedium)User.Medium;
            hb.User.KeyLen = User.KeyLen;
            bool ok = hb.Init(false) && hb.SendAdmin(EvviDex.HbSendeModus.mibelixVKA, null, true);
            if (!ok) hb.Fehler.Show("Bankparameter holen");
            return ok;
        }

        /// <summary>Reads the connection data of the key file in Global.Hb.User (009 wizard).</summary>
        public bool HbciReadDisk()
        {
            if (Global.Hb == null) return false;
            string datei = Global.Hb.User.DiskFileName;
            return Global.Hb.DiskFormat(ref datei) != EvviDex.mibelixDiskFormat.HbDFormatUnknown && Global.Hb.Init(false);
        }

        /// <summary>Puts the bank access's data into the HBCI user (PIN preset: Pin when given).</summary>
        public bool SetUser(Connection Db, int BankID, string Pin)
        {
            Start(Db);
            if (!HbUserByID(BankID)) return false;
            if (!string.IsNullOrEmpty(Pin)) Global.Hb.User.PIN = Pin;
            return true;
        }

        /// <summary>A fresh HBCI object for the wizard's medium checks.</summary>
        public EvviDex.MibelixHbci InitHb() => Global.InitHb();

        public string GetLog() => Log.GetLog();

        /// <summary>
        /// Shows the TAN window of the given kind with a test challenge: an HHD 1.3 challenge (start code, account of the
        /// recipient, amount; each after its length, the whole after the length of the rest) for the flicker code or the
        /// chipTAN-USB reader, and the sample transfer it stands for.
        /// </summary>
        public void TestTan(frmTAN.eModus Modus)
        {
            frmTAN tan = new frmTAN();
            tan.Modus = Modus;
            tan.Challenge = "Test der TAN-Anzeige";
            tan.ChaHHD = "30" + "0891717556" + "107110500000" + "06100,00";
            tan.AuftrDaten = new RenneDor.clsAuftragsDaten { Kennung = "HKCCS" };
            tan.AuftrDaten.Konto.KontoName = "Testkonto";
            tan.AuftrDaten.GegenName.set_Item(1, "Test-Empfänger");
            tan.AuftrDaten.GegenKonto.Nummer = "DE02100100107110500000";
            tan.AuftrDaten.GegenKonto.BLZ = "TESTDEFFXXX";
            tan.AuftrDaten.Betrag.set_Wert("100,00");
            tan.AuftrDaten.Vwz.set_Item(1, "Test der TAN-Anzeige");
            tan.ShowDialog();
        }

        public bool EbicsAdmin(EbicsAdm modus, int BankID, Connection Db, string von, string bis) => clsEbics.EbicsAdmin(modus, BankID, Db, von, bis);
    }
}
