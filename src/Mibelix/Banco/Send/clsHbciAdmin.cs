/*
 * Runs one bank-administrative HBCI job for Global.BankId, chosen by the code string in AdminGV.
 * DoHbciAdmin first normalizes that code and initializes the shared Global.Hb dialog when the job
 * needs it. It then checks the job against the bank parameters through CheckGVAllowed and passes
 * the order data to one of the Do… helpers or straight to Hb.SendAdmin. Each branch reports
 * success only through Global.Result, which DoHbciAdmin then uses to refresh parameters, write
 * logs, finish via clsSend.SendOver and close Global.frmConn. CheckTANMediumBez is called from
 * outside before TAN-requiring orders and can fetch and store a TAN medium name through the same
 * dialog objects.
 */
using System;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Send
{
    static partial class clsHbciAdmin
    {
        /// <summary>
        /// Set by Global.ShowNewConnWin: true only in HbciAdmin mode, false in FirstInit and
        /// Freischalt modes; Normal mode leaves it unchanged.
        /// </summary>
        public static bool IsAdmin = false;
        /// <summary>
        /// Job code read by DoHbciAdmin, e.g. "HKPAE", "Sync…", "Anon" or "Anon&lt;n&gt;",
        /// "Name_HKTAB", "Param", "Profil" or "DKBKU"; codes not starting with "HK" are checked
        /// against the bank parameters as HKISA.
        /// </summary>
        public static string AdminGV; // Kennung des aktuellen Vorgangs
        /// <summary>
        /// True when the TAN medium list is fetched to pick a name (Name_HKTAB in DoHbciAdmin, and
        /// CheckTANMediumBez); every other DoHbciAdmin job resets it to false.
        /// </summary>
        public static bool bTABName = false;
        /// <summary>
        /// Chosen TAN medium name; CheckTANMediumBez reads it after the medium dialog closes and
        /// stores a non-empty value in the bank, in Hb.User and in the database.
        /// </summary>
        public static string sTABName;
        /// <summary>
        /// Card number for HKTSY; when it is empty, DoHKTSY asks the user for one, but only if the
        /// bank parameters require card number input.
        /// </summary>
        public static string TSYCardNr;

        /// <summary>
        /// Bankadministratives ausführen Parameter: ID der Bank und bestimmter administrativer Begriff
        /// weitere Hbci-Queries können über die Parameter darauf abgestimmt werden
        /// </summary>
        public static void DoHbciAdmin()
        {
            Log.Add("DoHbciAdmin: Start BankID = " + Global.BankId);

            string gv;
            bool AnonDialog = false;
            int AnonLoop = 1;
            // A bank missing from BankSend is replaced by a blank clsBank carrying only the ID, so
            // the later uses of Bank.BankID (HKTSY, parameter update) still see Global.BankId.
            clsBank Bank = Global.BankSend.ItemByid(Global.BankId);
            if (Bank == null)
            {
                Log.Add("DoHbciAdmin: Bank = null");
                Bank = new clsBank();
                Bank.BankID = Global.BankId;
            }

            gv = AdminGV;

            Log.Add("DoHbciAdmin: GV = " + gv);

            // Worked example: "Anon3" gives Substring(4) = "3", so three anonymous dialogs run and
            // gv becomes "Anon"; "Anon0" and "Anon150" fall outside 1 to 99 and run once.
            // AnonDialog later suppresses the parameter update and the database log.
            if (gv.StartsWith("Anon"))
            {
                // anon dialog
                AnonDialog = true;
                AnonLoop = 1;
                if (gv != "Anon")
                {
                    // Anon<x> times loop anon dialog ; if x > 99 -> 1 times
                    AnonLoop = Mibelix.Banco.Procs.MibelixProcs.StringToInt(gv.Substring(4));
                    if (AnonLoop < 1 | AnonLoop > 99) AnonLoop = 1;
                    gv = "Anon";
                }
            }
            // Name_HKTAB is sent as an ordinary HKTAB; only bTABName keeps the fact that a medium
            // name is wanted.
            if (gv == "Name_HKTAB")
            {
                bTABName = true;
                gv = "HKTAB";
            }
            else bTABName = false;

            // Reset before any early return, so an Init failure is reported to SendOver as a
            // failed send.
            Global.SendFinished = false;
            Global.Result = false;
            // Init, wenn DLL HBCI-Objekt verwaltet
            if (gv != "Anon" & gv != "HKDSB")
            {
                // Anonymous dialogs and HKDSB skip this Init; every other job needs the
                // initialized dialog, and on failure the run ends here with Result false.
                if (!Global.Hb.Init())
                {
                    clsSend.SendOver(Global.Result);
                    return;
                }
            }

            // send query
            string Kennung = gv;
            // Example: gv "Param" or "Sync1" is checked as HKISA, which CheckGVAllowed accepts
            // without loading the bank parameters; this Kennung is also what Daten.Kennung carries
            // into SendAdmin.
            if (!gv.StartsWith("HK")) Kennung = "HKISA";

            // CheckGVAllowed may rewrite Kennung to its D-prefixed variant, which is why
            // Daten.Kennung is set only after this check.
            if (CheckGVAllowed(ref Kennung))
            {
                Global.Connected = true;
                
                RenneDor.clsAuftragsDaten Daten = new RenneDor.clsAuftragsDaten();
                Daten.Kennung = Kennung;

                // At most one branch runs; each one sets Global.Result to true only when its send
                // succeeded, and otherwise the HBCI error is shown and Result stays false.
                if (gv == "HKDSB")
                {
                    DoHKDSB(Daten);
                }
                // Online PIN-Änderung                
                else if (gv == "HKPAE")
                {
                    Log.Titel = "Online PIN-Änderung";
                    Log.Aktion("Online PIN-Änderung");

                    Daten.Name[1] = "Online-PIN-Änderung";
                    if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixAktBankAdm, ref Daten))
                        Global.Result = true;
                    else Global.Hb.Fehler.Show();
                }
                // PIN-Sperrung aufheben
                else if (gv == "HKPSA")
                {
                    Log.Aktion("PIN-Sperre aufheben");
                    if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixBankAdmPINSichAuf, ref Daten))
                        Global.Result = true;
                    else Global.Hb.Fehler.Show();
                }
                // PIN sperren
                else if (gv == "HKPSP")
                {
                    Log.Aktion("PIN sperren");
                    Daten.Name[1] = "PIN sperren";

                    if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixBankAdmPINSichern, ref Daten))
                        Global.Result = true;
                    else Global.Hb.Fehler.Show();
                }
                // Schlüssel sperren
                else if (gv == "HKSSP")
                {
                    Log.Aktion("Schlüssel sperren");
                    if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixBankAdmSchlSichern, ref Daten))
                        Global.Result = true;
                    else Global.Hb.Fehler.Show();
                }
                // Schlüssel ändern
                else if (gv == "HKSAK")
                {
                    Log.Aktion("Schlüssel ändern");
                    if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixNeueBankSchluessel, ref Daten))
                        Global.Result = true;
                    else Global.Hb.Fehler.Show();
                }
                // Profilwechsel für ZKA-ChipCard
                else if (gv == "Profil")
                {
                    DoProfilWechsel(Global.BankId, Daten);
                }
                // HKTAB senden
                else if (gv == "HKTAB")
                {
                    DoHKTAB(Daten, true);
                }
                // HKTSY senden
                else if (gv == "HKTSY")
                {
                    DoHKTSY(Bank.BankID, Daten);
                }
                // HKISA senden
                else if (gv == "HKISA")
                {
                    DoHKISA(Daten);
                }
                // Synchronisierung
                else if (gv.StartsWith("Sync"))
                {
                    Log.Add("DoHbciAdmin: Sync");
                    Log.Titel = "Synchronisierung";
                    Log.Aktion("Synchronisierung");

                    // Every Sync… code is sent the same way, with TextSchl 0; the variants are not
                    // told apart here.
                    int TAN = 0;
                    Daten.TextSchl = TAN;
                    Log.Add("DoHbciAdmin: Hb.SendAdmin");
                    if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixSynchronisierung, ref Daten))
                    {
                        Log.Add("DoHbciAdmin: Result = true");
                        Global.Result = true;
                    }
                    else Global.Hb.Fehler.Show();
                }
                // Bankparameter holen
                else if (gv == "Param")
                {
                    Log.Titel = "Parameter aktualisieren";
                    Log.Aktion("Parameter aktualisieren");
                    // The only send in this method that passes the extra true argument to
                    // SendAdmin.
                    if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixParameter, ref Daten, true))
                        Global.Result = true;
                    else
                        Global.Hb.Fehler.Show();
                }
                // Anonymer Abruf
                else if (gv == "Anon")
                {
                    AnonDialog = true;
                    Log.Titel = "Anonymer Dialog";
                    Log.Aktion("Anonymer Dialog");
                    // Result reflects only the last of the AnonLoop dialogs; with three runs, a
                    // failure in the second is overwritten by a success in the third.
                    while (AnonLoop > 0)
                    {
                        if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixVKA, ref Daten))
                            Global.Result = true;
                        else Global.Result = false;
                        AnonLoop--;
                    }
                }
                // DKBKU
                else if (gv == "DKBKU")
                {
                    DoDKBKU(Daten);
                }

                // ************************************************************
                // Ende
                // ************************************************************

                // Parameter aktualisieren falls durch Mehrfacheinreichung verlangt
                if (!AnonDialog & (Global.Result || gv == "Param"))
                    clsParams.HbCheckParamUpdate(Bank.BankID);

                // Logdatei schreiben
                Log.HbciLogAdd();
                // log out the database errors
                if (!AnonDialog) clsDb.WriteLogToDb();
            }
            else Mibelix.Banco.Option.MibelixOption.MsgBox("Dieser Auftrag wird von Ihrem Institut nicht unterstützt!");

            // weiter bei nächster Bank !
            if (gv == "Anon")
            {
                // The anonymous path finishes the dialog itself and always closes the window,
                // without calling SendOver.
                Global.Connected = false;
                Log.Aktion("Sendevorgang beendet");
                Log.Status("");
                Global.SendFinished = true;
                Global.frmConn.DoClose();
            }
            else
            {
                // For all other jobs, SendOver receives the result; a failed job leaves the window
                // open.
                clsSend.SendOver(Global.Result);

                // bei erfolgreichem Send Fenster im Sendemodus Normal schliessen
                if (Global.Result == true)
                {
                    Global.frmConn.DoClose();
                }
            }
        }

        /// <summary>
        /// Check whether GV is allowed/possible to use
        /// change GV from DHBCITAN... to DHBCITANOP1
        /// </summary>
        /// <param name="Kennung"></param>
        /// <returns></returns>
        private static bool CheckGVAllowed(ref string Kennung)
        {
            // HKISA and HKSAK are accepted without loading the bank parameters.
            if (Kennung == "HKISA" | Kennung == "HKSAK") return true;
            else
            {

                Mibelix.Banco.Hbci.MibelixBPD bpd = new Mibelix.Banco.Hbci.MibelixBPD();
                bpd.Load(Global.Hb.User.BLZOnline, Global.Hb.User.HbciVersion, MibelixOption.GetSetting(MibelixOption.mibelixSettings.MsgBitLenPath), false, false);

                bool allowed = bpd.GVs.IsAllowed(Kennung);
                if (!allowed)
                {
                    // Falls back to the D-prefixed variant: if "HKTAB" is not allowed but "DKTAB"
                    // is, the method returns true and hands "DKTAB" back through the ref
                    // parameter.
                    string kennung2 = "D" + Kennung.Substring(1);
                    allowed = bpd.GVs.IsAllowed(kennung2);
                    if (allowed) Kennung = kennung2;
                }

                bpd = null;
                return allowed;
            }
        }

        /// <summary>
        /// Do a change of AuthMode/ SecModus 
        /// </summary>
        /// <param name="BankID"></param>
        /// <param name="Daten"></param>
        private static void DoHKTSY(long BankID, RenneDor.clsAuftragsDaten Daten)
        {
            string atc, tan, cardnr, folge;

            // read BPD
            Mibelix.Banco.Hbci.MibelixBPD bpd = new Mibelix.Banco.Hbci.MibelixBPD();
            bpd.Load(Global.Hb.User.BLZOnline, Global.Hb.User.HbciVersion, MibelixOption.GetSetting(MibelixOption.mibelixSettings.MsgBitLenPath), false, false);

            string segText = Mibelix.Banco.Hbci.HbciSegmente.GetSegmentText("HKTSY");
            Log.Aktion(segText);
            Daten.Name[1] = segText;

            // show input dialogues for parameters
            if (TSYCardNr == "")
            {
                // The card number prompt appears only when TSYCardNr is empty and the bank
                // parameter value is "J"; a preset TSYCardNr is used as it is.
                if (Global.Hb.Parameter.BPD().GetValue(DrateNia.enBPDValues.mibelixBPDEingabeKartennr) == "J")
                {
                    cardnr = MibelixOption.InputBox("Bitte geben Sie die Karten-Nummer ein", segText, false);
                    // An empty answer to any prompt leaves the method before sending, so Result
                    // stays false.
                    if (cardnr == "") return;
                    Daten.RefNr = cardnr;
                }
            }
            else Daten.RefNr = TSYCardNr;

            if (Global.Hb.Parameter.BPD().GetValue(DrateNia.enBPDValues.mibelixBPDEingKartenFolge) == "J")
            {
                folge = MibelixOption.InputBox("Bitte geben Sie die Karten-Folgenummer ein", segText, false);
                if (folge == "") return;
                Daten.AuftragsId = folge;
            }

            atc = MibelixOption.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", segText, false);
            if (atc == "") return;
            // The order fields are reused as carriers: card number in RefNr, card sequence number
            // in AuftragsId, the ATC as an integer in TextSchl and the TAN in AusfDatum.
            Daten.TextSchl = Mibelix.Banco.Procs.MibelixProcs.StringToInt(atc);

            tan = MibelixOption.InputBox("Bitte geben Sie die zugehörige TAN ein", segText, false);
            if (tan == "") return;
            Daten.AusfDatum = tan;

            if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixChipTAN2Step, ref Daten))
                Global.Result = true;
            else Global.Hb.Fehler.Show();
        }

        /// <summary>
        ///  Profilwechsel für ZKA-ChipCard
        /// </summary>
        /// <param name="BankID"></param>
        /// <param name="Daten"></param>
        private static void DoProfilWechsel(long BankID, RenneDor.clsAuftragsDaten Daten)
        {
            Log.Add("Starte Profilwechsel");
            Log.Aktion("Profilwechsel");

            Mibelix.Banco.Procs.HbSecModus Modus;
            string chipKardNr = "";

            // The new security profile travels to SendAdmin as an integer in TextSchl.
            Daten.TextSchl = (int)Global.NeuesProfil;
            Log.Add("Hb.SendAdmin(ProfilWechsel)");
            if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixProfilWechsel, ref Daten))
            {
                Log.Add("Hb.SendProfilwechsel erfolgreich");
                Global.Result = true;

                // Only a chip medium passes the new card number on; for other media chipKardNr
                // stays empty.
                if (Global.Hb.User.Medium == EvviDex.HbMedium.HB_CHIP)
                {
                    Log.Add("neue CardNr = " + Global.ProfilCardNr);
                    chipKardNr = Global.ProfilCardNr;
                }

                // Länge und Version in Ini schreiben
                clsFirstInit.WriteKeyLen(Mibelix.Banco.Procs.MibelixProcs.StringToInt(Daten.Turnus), chipKardNr, (int)Global.NeuesProfil);
                // Dateien auf Disk umbenennen
                if (Global.Hb.User.Medium == EvviDex.HbMedium.HB_DISK)
                {
                    Log.Add("Dateien umbenennen");
                    // File.Move throws when the target exists, so an earlier .old copy is deleted
                    // first. The current file must then move to .old before the .neu file can take
                    // its name.
                    if (System.IO.File.Exists(Global.Hb.User.DiskFileName + ".old"))
                    {
                        Log.Add(".old-Datei existierte -> wird überschrieben");
                        System.IO.File.Delete(Global.Hb.User.DiskFileName + ".old");
                    }
                    System.IO.File.Move(Global.Hb.User.DiskFileName, Global.Hb.User.DiskFileName + ".old");
                    System.IO.File.Move(Global.Hb.User.DiskFileName + ".neu", Global.Hb.User.DiskFileName);
                }

            }
            else
            {
                Log.Add("HbSend.SendProfilwechsel = False !!!");
                Global.Hb.Fehler.Show();
            }
            Log.Add("Profilwechsel beendet");
        }

        /// <summary>
        /// Bankschlüssel aktualisieren
        /// </summary>
        /// <param name="Daten"></param>
        /// <param name="bDoValidate">initialisiert nur wenn true</param>
        /// <returns></returns>
        private static bool DoHKISA(RenneDor.clsAuftragsDaten Daten, bool bDoValidate=true)
        {
            Log.Aktion("Bankschlüssel aktualisieren");

            if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixBankSchlAdmin, ref Daten))
            {
                // Without validation the method returns true but leaves Global.Result untouched;
                // DoHbciAdmin always calls it with the default true.
                if (bDoValidate)
                {
                    //--- Flags Korrektur für evtl falsches Settings
                    Global.Hb.User.Flags = Global.Hb.User.Flags & 0xfffd;

                    // Validate BankKeyFile
                    if (clsFirstInit.HbValidateBankKey())
                    {
                        Global.Result = true;
                        return true;
                    }
                    else return false;
                }
                else return true;
            }
            else
            {
                Global.Hb.Fehler.Show();
                return false;
            }
        }

        /// <summary>
        /// HKTAB senden = TAN-Medium via Hbci holen
        /// </summary>
        public static void DoHKTAB(RenneDor.clsAuftragsDaten Daten, bool doClose)
        {
            Log.Titel = "TAN-Medien abrufen";
            Log.Aktion("TAN-Medien abrufen");
            Daten.Name[1] = "TAN-Medien abrufen";

            // On success the dialog is marked disconnected and the medium list opens modally, so
            // the caller continues only after the user closes it.
            if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixTANMediumListe, ref Daten))
            {
                Global.Result = true;
                Global.Connected = false;
                Log.Aktion("Sendevorgang beendet");
                Log.Status("");

                // Starte Wahl des TANMediums im Abruf
                frmTANMedien TANMed = new frmTANMedien();
                TANMed.ShowDialog();
            }
            else Global.Hb.Fehler.Show();
        }

        /// <summary>
        /// SEPA Update of DSB/PSB Lastschriften ; HKDSB
        /// </summary>
        private static void DoHKDSB(RenneDor.clsAuftragsDaten Daten)
        {
            try
            {   // Daten für Abruf sichern
                Mibelix.Banco.Procs.KontoDaten Konto;
                // The active account's number, bank code, sub-account, IBAN and BIC are copied
                // into the order before it is sent.
                Konto = Global.Konten.ItemByID(Global.Konten.AktivKontoID);
                Daten.Konto.Nummer = Konto.KontoNummer;
                Daten.Konto.BLZ = Konto.BLZ_Konto;
                Daten.Konto.UnterKonto = Konto.UnterKonto;
                Daten.Konto.IBAN = Konto.IBAN;
                Daten.Konto.BIC = Konto.BIC;

                Log.Titel = "Bestand Lastschriften abrufen";
                Log.Aktion("Bestand rückgabefähiger SEPA-Lastschriften holen");

                if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixDeletedSEPADebits, ref Daten))
                {
                    Global.Result = true;
                    Global.Connected = false;
                    Log.Aktion("Sendevorgang beendet");
                    Log.Status("");

                    // starte das Fenster mit der Bestandsliste 'DSB'
                    frmBestandLast BestandLast = new frmBestandLast();
                    BestandLast.ShowDialog();
                }
                else Global.Hb.Fehler.Show();
            }
            catch (Exception ex)
            {
                // Any exception here is shown and swallowed, so DoHbciAdmin still reaches SendOver
                // with whatever Result was set so far.
                System.Windows.MessageBox.Show(ex.ToString(), "DoHKDSB");
            }
        }

        /// <summary>
        /// before sending Tan required GV, check whether TAN medium description is set/ valid, otherwise get it online
        /// </summary>
        /// <param name="Bank"></param>
        public static void CheckTANMediumBez(clsBank Bank, bool bFehler9955)
        {
            // TAN method numbers below 900 return at once, as does a method that the bank
            // parameters do not contain.
            if (Mibelix.Banco.Procs.MibelixProcs.StringToInt(Bank.TANVerf) < 900) return;

            // get BPD and security function
            Mibelix.Banco.Hbci.MibelixBPD bpd = new Mibelix.Banco.Hbci.MibelixBPD();
            bpd.Load(Global.Hb.User.BLZOnline, Global.Hb.User.HbciVersion, MibelixOption.GetSetting(MibelixOption.mibelixSettings.MsgBitLenPath), true, false);

            Mibelix.Banco.Hbci.MibelixTANVerfahren tVerfahren = bpd.TANVerfByNumber(Bank.TANVerf);
            if (tVerfahren == null) return;

            // A name is fetched only when the method requires a medium name and either more than
            // one active medium exists or error 9955 was reported; one active medium without 9955
            // skips everything.
            if ((tVerfahren.AnzAktTANMedien > 1 | bFehler9955) && tVerfahren.BezTANMediumErf)
            {
                // Schauen, ob Telefonbezeichnung oder TAN-Med-Bez.
                string sTANMed = tVerfahren.TechID == "smsTAN" ? "Telefonbezeichnung" : "TAN-Medium-Bezeichnung";

                // After error 9955 the user may decline; otherwise the fetch is only announced and
                // always happens.
                if (bFehler9955)
                {
                    if (System.Windows.MessageBox.Show("Ihre " + sTANMed + " ist nicht mehr gültig.\nMöchten Sie die Liste der gültigen Bezeichnungen jetzt abrufen, um ggf. eine neue zu verwenden?", "Fehler 9955", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    {
                        return;
                    }
                }
                else
                {
                    Mibelix.Banco.Option.MibelixOption.MsgBox("Für TAN-pflichtige Aufträge benötigen Sie bei " + Bank.BankName + " eine " + sTANMed + Environment.NewLine + "Diese wird nun online abgerufen.", sTANMed + " fehlt");
                }

                Log.Aktion("TAN-Medien abrufen");

                RenneDor.clsAuftragsDaten Daten;
                Daten = new RenneDor.clsAuftragsDaten();
                Daten.Name[1] = "TAN-Medien abrufen";

                // Kein connect nötig, da online
                if (Global.Hb.SendAdmin(EvviDex.HbSendeModus.mibelixTANMediumListe, ref Daten))
                {
                    Global.Result = true;

                    // Set the same way as in the Name_HKTAB case before the medium dialog opens.
                    bTABName = true;
                    frmTANMedien frmTAN = new frmTANMedien();
                    frmTAN.ShowDialog();

                    // Wenn OK dann in DB schreiben
                    if (sTABName != "")
                    {
                        Mibelix.Banco.Db.RecordSet Rst = new Mibelix.Banco.Db.RecordSet();
                        // The name reaches Bank, Hb.User and the database only when the bank
                        // record is found.
                        if (Mibelix.Banco.Send.clsDb.SucheBankByID(Bank.BankID, Rst))
                        {
                            // Werte in Bank-Class und HBCI-Object setzen
                            Bank.TANMedBez = sTABName;
                            Global.Hb.User.TANMediumBez = sTABName;
                            Rst.SetValue("TANMediumBez", sTABName);
                            Rst.Update();
                            Rst.Close();
                        }
                    }

                    // reconnect
                    Global.Hb.Init(true);
                }
                else Global.Hb.Fehler.Show();
            }
        }
    }
}
