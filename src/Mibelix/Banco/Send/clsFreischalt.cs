/*
 * Handles the Freischaltung payment and the basic-version account check around sending.
 * CommCheckNew and CommSendPay run Global.Comm in a set mode, route its progress text to the log
 * and keep CommConnect true while they run. CheckPay reports a finished Freischaltung transfer
 * through CommSendPay, or shows a failure message. ContinueSendFreischalt sends the bank jobs with
 * retry and closes the connection window. CheckBasisVersion picks the single active account that
 * CheckKontoInactive compares against.
 */
using System;
using System.Linq;
using Mibelix.Banco;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send
{
    static class clsFreischalt
    {

        public static MibelixAuftrag Auftrag;
        public static int KontoID;
        public static string ReturnMsg;
        /// <summary>
        /// CheckPay does nothing unless IsFreischaltung is true; Success then chooses between
        /// reporting the payment and the failure message.
        /// </summary>
        public static bool IsFreischaltung;
        public static bool Success;


        public static void CommCheckNew()
        {
            if (Global.Comm.DoCheck)
            {
                CommConnect = true;
                Log.CommAktion("auf neue Nachrichten prüfen");
                gardaRiaState ok = Global.Comm.User.State;
                Global.Comm.Progress += new GardaRia.DelProgress(Comm_Progress);
                Global.Comm.Modus = gardaRiaModus.mibelixCheckComm;
                Global.Comm.Send();
                // Removing a new delegate for the same static method detaches the handler added
                // above, because delegates compare equal by method and target.
                Global.Comm.Progress -= new GardaRia.DelProgress(Comm_Progress);
                CommConnect = false;
            }
        }

        private static void Comm_Progress(string Text)
        {
            Log.Out(Text);
        }

        public static void CommSendPay()
        {
            CommConnect = true;
            Log.CommAktion("Freischaltung überprüfen");
            gardaRiaState ok = Global.Comm.User.State;
            Global.Comm.Progress += new GardaRia.DelProgress(Comm_Progress);
            Global.Comm.Modus = gardaRiaModus.mibelixCheckPay;
            Global.Comm.Send();
            // User data is sent in a second call only when the pay check answers NewPay.
            if (Global.Comm.Result == gardaRiaResult.NewPay)
            {
                Global.Comm.Modus = gardaRiaModus.mibelixSendUserData;
                Global.Comm.Send();
            }
            Global.Comm.Progress -= new GardaRia.DelProgress(Comm_Progress);
            Log.CommAktion("");
            CommConnect = false;
        }

        public static void CheckPay()
        {
            if (IsFreischaltung)
            {
                if (Success)
                {
                    // The payment date is set to today through TodayHbci before reporting; after a
                    // failed transfer it is emptied instead.
                    Global.Comm.ZahlDatum = MibelixProcs.TodayHbci();
                    CommSendPay();
                }
                else
                {
                    Global.Comm.ZahlDatum = "";
                    MibelixOption.MsgBox("Die Überweisung zur Freischaltung ist fehlgeschlagen", "Freischaltung");
                }
            }
        }

        public static void ContinueSendFreischalt()
        {
            Log.Add("ContinueSendFreischalt");
            bool NeuVersuch;
            do
            {
                Global.LastErrorCode = 0;
                NeuVersuch = false;
                Log.Aktion("Aufträge senden");
                // Each attempt sends the banks again, and CheckAndAskConnRetry decides whether
                // another round runs.
                clsSend.SendBanken(5, false);

                NeuVersuch = clsSend.CheckAndAskConnRetry();
            } while (NeuVersuch);

            // SendOver is given the Success field, which this loop does not set.
            clsSend.SendOver(Success);
            Global.frmConn.DoClose();
            Global.frmConn = null;
            Global.BankSend.Clear();


        }

        public static bool CheckBasisVersion()
        {
            long Cnt;
            bool SetKonto = false;
            bool CkOK = true;
            // && binds tighter than ||, so the check passes for the Basiskundenummer state, or for
            // ZugangOK when TestVer is Basiskundenummer. Otherwise the method returns true without
            // touching AktivKontoId.
            if (Global.Comm.User.State == gardaRiaState.Basiskundenummer || Global.Comm.User.State == gardaRiaState.ZugangOK && Global.Comm.User.TestVer == gardaRiaState.Basiskundenummer)
            {
                // -1 means no account has been found yet; the final check accepts only IDs above
                // 0.
                Global.AktivKontoId = -1;

                Log.Add("CheckBasisVersion: Start");
                if (Global.Comm.User.BasisKonto == "")
                {
                    Log.Add("CheckBasisVersion: noch kein Konto gewählt");
                    Global.AktivKontoId = 0;
                    frmKontoWahl KontoWahl = new frmKontoWahl();
                    KontoWahl.ShowDialog();
                    // A dialog result of 0 aborts. A negative result is stored but then fails the
                    // final check.
                    if (KontoWahl.Result != 0)
                    {
                        Global.AktivKontoId = KontoWahl.Result;
                        if (Global.AktivKontoId > 0) Global.Comm.BasisKonto = Global.Konten.ItemByID(Global.AktivKontoId).KontoNummer;
                        Log.Add("CheckBasisVersion: Setze BasisKonto = " + Global.Comm.User.BasisKonto);
                    }
                    else CkOK = false;
                }
                else
                {
                    Cnt = 0;
                    Log.Add("CheckBasisVersion: BasisKonto = " + Global.Comm.User.BasisKonto);
                    string KontoNr;
                    Db.RecordSet r = new Db.RecordSet("SELECT * FROM Konten", Global.Db);
                    if (r.State() == 1)
                    {
                        r.MoveFirst();
                        while (!r.EOF)
                        {
                            KontoNr = r.GetValue("KontoNummer");
                            // Account numbers of two characters or fewer are skipped, and the rest
                            // match by substring. With BasisKonto 0012345, both 12345 and 2345
                            // match, but only the first row read sets AktivKontoId.
                            if (KontoNr.Length > 2)
                            {
                                if (Global.Comm.User.BasisKonto.Contains(KontoNr))
                                {
                                    Cnt = Cnt + 1;
                                    if (Cnt == 1)
                                    {
                                        Global.AktivKontoId = r.GetLong("ID");
                                        Log.Add("CheckBasisVersion: Konto gesetzt = " + KontoNr);
                                    }
                                }
                            }
                            r.MoveNext();
                        }
                    }
                }
                if (Global.AktivKontoId > 0)
                {
                    Log.Out("Basis-Version. Aktives Konto = " + Global.Konten.ItemByID(Global.AktivKontoId).KontoName);
                }
                else
                {
                    Log.Out("Basis-Version. Kein aktives Konto gesetzt!!!!!");
                    CkOK = false;
                }

            }
            return CkOK;
        }

        /// <summary>
        /// Returns true for any account other than Global.AktivKontoId, so while AktivKontoId is -1
        /// every account counts as inactive.
        /// </summary>
        public static bool CheckKontoInactive(int KontoID)
        {
            if (KontoID != Global.AktivKontoId)
            {
                Log.Add("CheckKontoInactive: KontoID = " + KontoID + " / AktivKontoID = " + Global.AktivKontoId);
                return true;
            }
            else return false;
        }


        /// <summary>
        /// Set to true at the start of CommCheckNew and CommSendPay, and back to false at their
        /// end.
        /// </summary>
        public static bool CommConnect = false;



    }
}
