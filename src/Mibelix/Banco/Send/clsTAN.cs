/*
 * Shows the TAN dialog for the current HBCI request and stores the entered TAN on it. The GetTAN
 * entry points all pick the request number the same way: RequestSendNr() plus one when the user's
 * TANProzess is 1. Most of them split their challenge in their own format and call ShowTANWindow
 * with a matching dialog mode. ShowTANWindow takes the label and maximum length from the user's
 * TAN method in the BPD, shows frmTAN modally and writes the TAN into the order data. GetTANOptic
 * can hand off to chipTAN USB through ConvertOpticToChipTANUSB, and LastBankIDInsertMedium limits
 * the insert-card prompt to once per bank change.
 */
using System;

using System.Windows;

using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

using EvviDex;
using DrateNia;
using RenneDor;
using Mibelix.Banco.Hbci;


namespace Mibelix.Banco.Send
{
    static class clsTAN
    {
        /// <summary>
        /// Bank ID at the last insert-card prompt. It starts at 0, so the first chip-card request
        /// for a bank with a nonzero ID shows the prompt.
        /// </summary>
        private static int LastBankIDInsertMedium = 0;
        /// <summary>
        /// Returns true only when the dialog reports success with a non-empty TAN; otherwise the
        /// out TAN is empty. On success the TAN is also written to the request's order data, so
        /// callers that then assign Request.TAN store it in both places.
        /// </summary>
        public static bool ShowTANWindow(int ReqNr, frmTAN.eModus TanModus, out string TAN, string Text = "", string ChallengeHHD = "", string CardNr="")
        {
            TAN = "";
            int BankID = Global.BankId;
            clsRequestDaten Req = Global.Hb.Request[ReqNr];
            clsBPD BPD = Global.Hb.Parameter.BPD();
            clsTANVerfahren TanVer = null;
            clsAuftragsDaten Daten = Req.get_AuftragDaten();
            Log.Add(" ShowTANWindow: Start");
            Log.Add(" ShowTANWindow: TANModus = " + TanModus);
            Log.Add(" ShowTANWindow: ChallengeHHD=" + ChallengeHHD);
            Log.Add(" ShowTANWindow: Text=" + Text);
            Log.Add(" ShowTANWindow: CardNr=" + CardNr);
            
            frmTAN tan = new frmTAN();
            tan.BankID = BankID;
            tan.Challenge = "";

            tan.Challenge = Text;
            tan.CardNr = CardNr;

            // BPD methods are numbered from 1. The first one whose Verfahren matches the user's
            // TANVerfahren supplies the label text and maximum TAN length; if none matches, the
            // dialog keeps its own defaults.
            for (int j = 1; j <= BPD.TANVerfahrenCount(); j++)
            {
                if (BPD.TANVerfahren(j).Verfahren == Global.Hb.User.TANVerfahren)
                {
                    TanVer = BPD.TANVerfahren(j);
                    break;
                }
            }

            if (TanVer != null)
            {
                tan.ChaText = TanVer.Text;
                tan.TANMaxLen = TanVer.TANMaxLen;
            }

            tan.ChaHHD = ChallengeHHD;
            tan.Modus = TanModus;
            tan.AuftrDaten = Daten;
            Log.Add("  ShowTANWindow .Show");
            tan.ShowDialog();

            Log.Add("  Result = " + tan.Result.ToString() + " / TAN = " + (string.IsNullOrEmpty(tan.TAN) ? "" : "***"));
            if (tan.Result && tan.TAN != "")
            {
                Log.Add(" ShowTANWindow: SetTAN");
                Daten.TAN = tan.TAN;
                TAN = tan.TAN;

                // For HKTSY an ATC is asked for as well and stored in TextSchlStr only when one is
                // entered. Leaving it empty still returns true.
                if (Daten.Kennung == "HKTSY")
                {
                    string ATC = MibelixOption.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", HbciSegmente.GetSegmentText(Daten.Kennung),false);
                    if (ATC != "")
                    {
                        Log.Add("  ShowTANWindow ATC = " + ATC);
                        Daten.TextSchlStr = ATC;
                    }
                }
                Log.Add("  ShowTANWindow Return true");
                return true;
            }
            else
            {
                Log.Add("  ShowTANWindow Return false");
                return false;
            }
        }



        /*
         *  TAN-Abfrage Standard
         */
        public static void GetTAN2Schritt(string Challenge)
        {
            int ReqNr;
            string TAN;
            // With TANProzess 1 the TAN belongs to the next request to be sent, otherwise to the
            // current one. The result of ShowTANWindow is ignored, so a cancelled dialog writes an
            // empty TAN onto the request.
            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            ShowTANWindow(ReqNr, frmTAN.eModus.Zweischritt, out TAN, Challenge);
            Global.Hb.Request[ReqNr].TAN = TAN;

        }

        /*
         *  TAN-Abfrage Optic
         */
        public static void GetTANOptic(string Challenge)
        {
            Log.Add(" GetTANOptic: BankFlags = " + Global.BankFlags);
            // When bank flag 32 is set, the challenge is first tried as chipTAN USB. Only a false
            // result falls back to the optical dialog.
            if ((Global.BankFlags & 32) == 32)
            {
                if (ConvertOpticToChipTANUSB(Challenge))
                {
                    Log.Add(" erfolgreich -> return");
                    return;
                }
                else Log.Add(" nicht erfolgreich -> Optische Anzeige");
            }

            string TAN;
            string CardNr = "";
            // The parts are separated by NUL: text, HHD challenge and an optional card number.
            // With fewer than two parts no dialog is shown, and the request's TAN stays as it was.
            string[] sArr = Challenge.Split('\0');
            Log.Add(" sArr.Length = " + sArr.Length);
            if (sArr.Length > 1)
            {
                int ReqNr;
                if (Global.Hb.User.TANProzess == 1)
                    ReqNr = Global.Hb.RequestSendNr() + 1;
                else
                    ReqNr = Global.Hb.RequestSendNr();
                if (sArr.Length > 2) {
                    CardNr = sArr[2];
                    Log.Add("CardNr = " + CardNr);
                    }
                ShowTANWindow(ReqNr, frmTAN.eModus.Optic, out TAN, sArr[0], sArr[1],CardNr);
                Global.Hb.Request[ReqNr].TAN = TAN;
            }
            else
            {
                Log.Add("GetTANOptic: sArr < 2");
            }

        }

        public static void GetTANPhoto(string Challenge)
        {
            Log.Add(" GetTANPhoto: Start, Len Challenge = " + Challenge.Length);
            string ChHHD, ChText;
            // The NUL must follow at least one character. 'abc\0XYZ' gives text 'abc' and HHD
            // 'XYZ', while a leading or missing NUL returns without a dialog.
            int n = Challenge.IndexOf('\0');
            if (n > 0)
            {
                ChText = Challenge.Substring(0, n);
                ChHHD = Challenge.Substring(n + 1);
            }
            else
            {
                Log.Add(" n = " + n);
                return;
            }
            Log.Add(" ChText: " + ChText);
            Log.Add(" ChHHD: >" + ChHHD + "<");

            int ReqNr;
            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            string TAN;
            // Without an HHD part the whole challenge, separator included, goes to the dialog, and
            // the TAN reaches only the order data, not Request.TAN.
            if (string.IsNullOrEmpty(ChHHD))
            {
                Log.Add(" kein Challenge HHD");
                ShowTANWindow(ReqNr, frmTAN.eModus.Photo, out TAN, Challenge);
            }
            else
            {
                ShowTANWindow(ReqNr, frmTAN.eModus.Photo, out TAN, ChText, ChHHD);
                Global.Hb.Request[ReqNr].TAN = TAN;
            }

        }

        public static void GetTANQR(string Challenge)
        {
            Log.Add(" GetTANQR: Start, Len Challenge = " + Challenge.Length);
            string ChHHD, ChText;
            int n = Challenge.IndexOf('\0');
            Log.Add(" Challenge: " + Challenge);
            Log.Add(" n = " + n);
            ChText = Challenge.Substring(0, n - 1);
            ChHHD = Challenge.Substring(n + 1);
            Log.Add(" Len ChHHD = " + ChHHD.Length);
            Log.Add(" ChHHD = " + MibelixProcs.Left(ChHHD, 20));

            int ReqNr;
            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            string TAN;
            // Without an HHD part the whole challenge is shown, and Request.TAN isn't set from the
            // result.
            if (string.IsNullOrEmpty(ChHHD))
            {
                Log.Add(" kein Challenge HHD");
                ShowTANWindow(ReqNr, frmTAN.eModus.QR, out TAN, Challenge);
            }
            else
            {
                ShowTANWindow(ReqNr, frmTAN.eModus.QR, out TAN, ChText, ChHHD);
                // Logs, masked, whether ShowTANWindow already put a TAN into the order data.
                Log.Add(" TAN: " + (string.IsNullOrEmpty(Global.Hb.Request[ReqNr].get_AuftragDaten().TAN) ? "" : "***"));
                Global.Hb.Request[ReqNr].TAN = TAN;
            }
        }

        public static bool GetTANChipUSB (string Challenge)
        {
            string TAN;
            int ReqNr;
            string CardNr = "";
            string ChaHHD = "";
            Log.Add(" GetTANChipUSB: Start, Len Challenge = " + Challenge.Length);
            Log.Add(" Challenge: " + Challenge);

            // Tab-separated: the HHD challenge comes first and the card number second; without a
            // tab the whole string is the challenge. The challenge is passed to the dialog as both
            // the text and the HHD.
            string[] sArr = Challenge.Split('\t');
            if (sArr.Length > 1)
            {
                CardNr = sArr[1];
                Log.Add("CardNr = " + CardNr);
                ChaHHD = sArr[0];
                Log.Add("ChaHHD = " + ChaHHD);
            }
            else {
                ChaHHD = Challenge;
            }

            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();
            Log.Add("GetTANChipUSB: ReqNr = " + ReqNr);

            // Auf inneren Wunsch des Nutzers
            //Prüfen inner Optionspeicherung des Nutzers, Dialog anzeigen
            //oder nicht
            if (MibelixOption.Flag.ShowInsertMedium && Global.BankId != LastBankIDInsertMedium)
            {
                Log.Add("GetTANChipUSB: InsertMedium: Show");
                Log.Add("GetTANChipUSB: LastBankID: " + LastBankIDInsertMedium);
                MessageBox.Show("Bitte stecken Sie Ihre Chipkarte für " + Global.Hb.User.BankName + " ins Lesegerät.", "Chipkarte", MessageBoxButton.OK);
                LastBankIDInsertMedium = Global.BankId;
            }
            ShowTANWindow(ReqNr, frmTAN.eModus.ChipUsb, out TAN, ChaHHD, ChaHHD, CardNr);
            Log.Add("GetTANChipUSB: TAN zurückgegeben = " + (string.IsNullOrEmpty(TAN) ? "" : "***"));
            Global.Hb.Request[ReqNr].TAN = TAN;
            // True only for a non-empty TAN; ConvertOpticToChipTANUSB passes this result on to
            // GetTANOptic.
            return TAN != "";
        }
        /*
         *  alte FintsV3 - keine Challenge-Klassen
         */
        public static bool GetTANChipUSB_old(string Challenge)
        {
            string TAN = "";
            string ChaHHD;
            Log.Add("GetTANChipUSB: Challenge = " + MibelixProcs.Left(Challenge, 60));
            
            int ReqNr;
            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            int ReqID;
            // Fetch orders use -1 as the request ID, and an ID of 0 also becomes -1 when running
            // as admin.
            if (Global.Hb.Request[ReqNr].Auftrag == eAuftragTyp.aufAbhol)
                ReqID = -1;
            else ReqID = Global.Hb.Request[ReqNr].RequestId;
            Log.Add("GetTANChipUSB: ReqID = " + Convert.ToString(ReqID));
            if (ReqID == 0 && clsHbciAdmin.IsAdmin) {
                ReqID = -1;
                Log.Add("GetTANChipUSB: Admin-Auftrag: ReqID = " + ReqID);
            }

            ChaHHD = Challenge + "\t" + ReqID;
            Log.Add("GetTANChipUSB: TAN zurückgegeben = " + TAN);
            Global.Hb.Request[ReqNr].TAN = TAN;
            Global.Hb.Request[ReqNr].get_AuftragDaten().TAN = TAN;
            return TAN != "";
        }



        public static bool ConvertOpticToChipTANUSB(string Challenge)
        {
            string ChaHHD, ChaText;
            Log.Add(" ConvertOpticToChipTANUSB: Start");
            string[] sArr = Challenge.Split('\0');
            Log.Add(" sArr.Length = " + sArr.Length);
            if (sArr.Length > 1)
            {
                ChaText = sArr[0];
                ChaHHD = sArr[1];
                Log.Add(" sChHHD = " + ChaHHD);
                // Version 3 challenges carry the text between offset 8 and the CHLGTEXT marker:
                // 'CHLGUC00ABCDCHLGTEXT' gives n = 12 and 'ABCD'. If the marker is missing or
                // starts at offset 8 or earlier, the whole HHD part is used. The text before the
                // NUL is never passed on.
                if (MibelixProcs.Left(ChaHHD, 6) == "CHLGUC") // Version 3
                {
                    int n = ChaHHD.IndexOf("CHLGTEXT");
                    if (n > 8)
                    {
                        ChaText = ChaHHD.Substring(8, n - 8);
                    }
                    else
                    {
                        ChaText = ChaHHD;
                    }
                }
                else
                {
                    ChaText = ChaHHD;  //V2
                }

                // GetTANChipUSB splits this string again on tabs, so a card number after a tab is
                // still picked up.
                return GetTANChipUSB(ChaText);
            }
            else
            {
                Log.Add("Length < 2");
                return false;
            }
        }

    } // class
}
