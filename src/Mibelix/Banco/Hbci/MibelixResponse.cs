/*
 * Turns an encrypted bank reply into changes on the objects passed in. ParseResponse decrypts the
 * message, walks its segments in order and dispatches on each identifier. Header segments give the
 * dialog ID, and HIRMG and HIRMS status segments set the order status and fill the shared
 * HbciError. Parameter segments feed the BPD and UPD, and transaction segments become lists or
 * appended camt text. Nothing is returned, so the caller must read the results from the same
 * order, access, send, BPD, UPD and error objects it passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Mibelix.Banco.Hbci
{
    internal class MibelixResponse
    {
        /// <summary>
        /// If decryption returns null, this is logged as an error and only AntwortNachricht
        /// changes; a message with a null or empty segment list is logged and nothing else happens.
        /// </summary>
        public  void ParseResponse(byte[] message, MibelixAuftrag Auftr, MibelixZugang Zugang, MibelixSendData SendData, MibelixBPD Bpd, MibelixUPD UPD, HbciError Error)
        {
            bool retVal = false;
            if ((Zugang.Modus == Mibelix.Banco.Procs.HbSecModus.PinTan))
                Auftr.AntwortNachricht = Globals.DecryptPinTan(message, Zugang);
            else
                Auftr.AntwortNachricht = Globals.DecryptPinTan(message, Zugang);



            if (Auftr.AntwortNachricht == null)
                Log.Error("ParseResponse(byte[] message) AntwortNachricht");

            if (Auftr.AntwortNachricht != null)
            {
                Log.Read("entschlüsselt", Auftr.AntwortNachricht.ToString());
                if (Auftr.AntwortNachricht.Segmente != null)
                {
                    if (Auftr.AntwortNachricht.Segmente.Count > 0)
                    {
                        foreach (MibelixSegment s in Auftr.AntwortNachricht.Segmente)
                        {


                            //Anwortsegmente für Debugzwecke
                            if (s.Elemente != null)
                            {
                                if (s.Elemente.Count > 0)
                                {
                                    if (s.Elemente[0].SubElemente != null)
                                    {
                                        // A segment is copied into AntwortSegmente only when its
                                        // first element has more than three sub-elements and it is
                                        // not HIRMS; every segment still goes on to the switch
                                        // below regardless.
                                        if (s.Elemente[0].SubElemente.Count > 3)
                                        {
                                            if (s.Kennung != "HIRMS")
                                            {
                                                Auftr.AntwortSegmente.Add(s);
                                            }
                                        }
                                    }
                                }
                            }
                            //*end of debugsegments*


                            switch (s.Kennung)
                            {
                                case "HNHBK":
                                    // The dialog ID is taken only from the first message of a
                                    // dialog; headers of later messages leave SendData.DialogID
                                    // unchanged.
                                    if (SendData.NachrichtenNr == 1)
                                        SendData.DialogID = s.GetValue(Elements.DialogId);
                                    break;

                                case "HIRMG":
                                    WerteAusHIRMG(s, Auftr, Error, SendData);
                                    break;

                                case "HITAN":
                                    WerteAusHITAN(s, Auftr);
                                    break;

                                case "HIBPA":
                                    // HIBPA clears the BPD before adding itself, so parameter
                                    // segments added earlier in the same message are dropped.
                                    // Those that follow it are added on top through the HISPAS and
                                    // default branches.
                                    Bpd.Clear();
                                    Bpd.AddSegment(s);
                                    SendData.NeueBPD = true;
                                    retVal = true;
                                    break;
                                case "HIUPA":
                                    // HIUPA likewise clears the UPD first; the HIUPD segments that
                                    // follow are appended through AddUPD, and the new UPD version
                                    // is copied into the access data.
                                    UPD.Clear();
                                    UPD.AddUPA(s);
                                    Zugang.UPDVersion = UPD.UPDVersion;
                                    SendData.NeueUPD = true;
                                    break;

                                case "HIISA":
                                    Log.Add("ParseResponse HIISA");
                                    Log.Add("ParseResponse HIISA WriteBankKeys");
                                    break;

                                case "HIRMS":
                                    //Nach Initialisierungsnachricht oder Bpd Nachricht einmal in Hbci22 vorhanden
                                    MibelixStatusSegment HIRMSSeg = new MibelixStatusSegment(s);
                                    BestimmeFehlerElement(HIRMSSeg, Auftr.GVCode);
                                    Auftr.StatusSegmente.Add(HIRMSSeg);
                                    //Auswertung
                                    WerteAusHIRMS(HIRMSSeg, Auftr, Zugang, Error);
                                    break;


                                case "HIUPD":
                                    UPD.AddUPD(s);
                                    break;
                                case "HISPA":
                                    ParseResponseSPA(Auftr, s);
                                    break;
                                case "HISPAS":
                                    Bpd.AddSegment(s);
                                    break;
                                case "HISYN":
                                    // The bank-assigned system ID is kept on the access data and
                                    // also written to the configuration file, keyed by BLZ and
                                    // user ID.
                                    Zugang.KundenSystemID = s.GetValue(Elements.SystemID);
                                    HbciConfigFile.SetKundensystemID(Zugang.BLZ, Zugang.Benutzerkennung, Zugang.KundenSystemID);
                                    break;
                                case "HIKAZ":
                                    ParseUmsaetze(Auftr, s);
                                    break;
                                case "DIBUM":
                                    ParseUmsaetzeDIBUM(Auftr, s);
                                    break;
                                case "DIKKU":
                                    ParseUmsaetzeDIKKU(Auftr, s);
                                    break;
                                case "HICAZ":
                                    // camt text is appended, not assigned, so several HICAZ
                                    // segments build up one string in Auftr.camt.
                                    ParseHICAZ(Auftr, s);
                                    break;

                                default:
                                    #region Parameterdaten
                                    // Any other identifier that is six characters long and ends in
                                    // S is treated as a parameter segment; for example "HIABCS" is
                                    // added to the BPD, while "HIABC" is ignored.
                                    if ((s.Kennung.Length == 6) && (s.Kennung.EndsWith("S")))
                                    {
                                        Bpd.AddSegment(s);
                                    }
                                    #endregion
                                    break;
                            }



                        }

                        // retVal is set only by HIBPA. Because this runs after the loop, the
                        // refresh sees every parameter segment from this message before the BPD is
                        // saved under the BLZ and HBCI version.
                        if (retVal)
                        {
                            //muss refresh sein, da in der Bankendatei nur VU gelesen werden.
                            //und die anderen mit standard zu belegen.
                            //z.B HISPAS ist nicht automatisch belegt
                            Bpd.Refresh(true, true);
                            Bpd.Save(Zugang.BLZ, Zugang.HbciVersion, Globals.PathAppData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each error element that has a reference, the reference is parsed as one number or as
        /// two comma-separated numbers. Only for SEPA transaction submission is the first number
        /// mapped to the order field that caused the error; other order codes and other numbers
        /// leave ErrorElement unchanged.
        /// </summary>
        private void BestimmeFehlerElement(MibelixStatusSegment StatusSeg, GVCodes AuftrGVCode)
        {
            int intBezug1 = 0;
            int intBezug2 = 0;
            foreach (MibelixStatusElement hirms in StatusSeg.Elemente)
            {
                if (hirms.Status == MibelixAuftragsStatus.Error)
                {
                    if (!string.IsNullOrEmpty(hirms.BezugsElement))
                    {
                        // "3,1" gives intBezug1 = 3 and intBezug2 = 1, and "4" gives 4 and 0. A
                        // part that is not numeric makes int.Parse throw, and nothing in this
                        // method catches that.
                        if (hirms.BezugsElement.Contains(','))
                        {
                            string[] bezuege = hirms.BezugsElement.Split(new char[] { ',' });
                            intBezug1 = int.Parse(bezuege[0]);
                            intBezug2 = int.Parse(bezuege[1]);
                        }
                        else
                        {
                            intBezug1 = int.Parse(hirms.BezugsElement);
                            intBezug2 = 0;
                        }

                        // References of 0 or less are skipped. In the SEPA case, 2, 3 and 4 map to
                        // the international account, the creditor name and the amount, so "3,1"
                        // marks CreditName.
                        if (intBezug1 > 0)
                        {
                            switch (AuftrGVCode)
                            {
                                case GVCodes.SEPAKontoumsaetzeEinreichen:
                                    switch (intBezug1)
                                    {
                                        case 2:
                                            hirms.ErrorElement = Elements.AccountInternational; //121
                                            break;
                                        case 3:
                                            //Empfängername
                                            hirms.ErrorElement = Elements.CreditName; //126
                                            break;
                                        case 4:
                                            hirms.ErrorElement = Elements.TransferAmount; //127
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
        }

        #region Umsätze
        /// <summary>
        /// Builds the savings-account list from one DIBUM segment. The element at position 5 holds
        /// the opening balance as identifier:value. Every element after position 5 is one entry
        /// split on colons: amount, its identifier, value date, booking date and purpose text. The
        /// finished list replaces UmsaetzeSparkonto instead of extending it.
        /// </summary>
        private void ParseUmsaetzeDIBUM(MibelixAuftrag Auftr, MibelixSegment seg)
        {
            List<Mibelix.Banco.Parser.MibelixUmsatz> retVal = new List<Mibelix.Banco.Parser.MibelixUmsatz>();
            string anfSaldoKennung = "";
            string anfSaldoWert = "";

            foreach (MibelixElement e in seg.Elemente)
            {

                if (e.Position == 5)
                {
                    string[] Saldo = e.Value.Split(new char[] { ':' });
                    anfSaldoKennung = Saldo[0];
                    anfSaldoWert = Saldo[1];
                }

                // Elem[2] becomes the value date and Elem[3] the booking date; an entry with fewer
                // than five colon-separated parts throws IndexOutOfRangeException.
                if (e.Position > 5)
                {
                    string[] Elem = e.Value.Split(new char[] { ':' });
                    Mibelix.Banco.Parser.MibelixUmsatz umsatz = new Mibelix.Banco.Parser.MibelixUmsatz();
                    umsatz.AnfangsSaldo.Kennung = anfSaldoKennung;
                    umsatz.AnfangsSaldo.Wert = anfSaldoWert;
                    umsatz.Betrag.Wert = Elem[0];//Betrag
                    umsatz.Betrag.Kennung = Elem[1];//Betrag
                    umsatz.Buchungsdatum = Elem[3];
                    umsatz.Wertstellungsdatum = Elem[2];
                    umsatz.VWZ.Add(Elem[4]);//VWZ

                    retVal.Add(umsatz);
                }

            }
            Auftr.UmsaetzeSparkonto = retVal;
        }
        /// <summary>
        /// Same pattern for the credit-card list, with different positions. The opening balance is
        /// at position 4, positions 5 and 6 are skipped, and entries start after 6. Each entry
        /// needs at least 13 colon-separated parts: amount from part 8, its identifier from 10,
        /// dates from 1 and 2, name from 11 and purpose from 12.
        /// </summary>
        private void ParseUmsaetzeDIKKU(MibelixAuftrag Auftr, MibelixSegment seg)
        {
            List<Mibelix.Banco.Parser.MibelixUmsatz> retVal = new List<Mibelix.Banco.Parser.MibelixUmsatz>();

            string anfSaldoKennung = "";
            string anfSaldoWert = "";
            foreach (MibelixElement e in seg.Elemente)
            {
                if (e.Position == 4)
                {
                    string[] Saldo = e.Value.Split(new char[] { ':' });
                    anfSaldoKennung = Saldo[0];
                    anfSaldoWert = Saldo[1];
                }
                if (e.Position > 6)
                {
                    string[] Elem = e.Value.Split(new char[] { ':' });
                    Mibelix.Banco.Parser.MibelixUmsatz umsatz = new Mibelix.Banco.Parser.MibelixUmsatz();
                    umsatz.AnfangsSaldo.Kennung = anfSaldoKennung;
                    umsatz.AnfangsSaldo.Wert = anfSaldoWert;
                    umsatz.Betrag.Wert = Elem[8]; 
                    umsatz.Betrag.Kennung = Elem[10]; 
                    umsatz.Buchungsdatum = Elem[2]; 
                    umsatz.Wertstellungsdatum = Elem[1]; 
                    umsatz.VWZ.Add(Elem[12]); 
                    umsatz.Name.Add(Elem[11]); //Null

                    retVal.Add(umsatz);
                }

            }
            Auftr.UmsaetzeKreditkartenKonto = retVal;
        }

        #endregion

        #region HIRMG
        /// <summary>
        /// Stores the message-level status segment on the order, then evaluates each returned code
        /// in turn, updating SendData.DialogEnde, the order status and the shared HbciError.
        /// </summary>
        private void WerteAusHIRMG(MibelixSegment seg, MibelixAuftrag Auftr, HbciError Error, MibelixSendData SendData)
        {
            MibelixStatusSegment hirmg = new MibelixStatusSegment(seg);
            Auftr.StatusSegmente.Add(hirmg);
            Log.Add("Empfangene Nachricht auswerten");

            foreach (MibelixStatusElement err in hirmg.Elemente)
            {

                Log.ValueNachricht("", "HIRMG:" + err.Code + ":" + err.Text + ":" + err.Params);

                // Only one branch of this chain runs per code. 9800 ends the dialog and fails the
                // order, and 100 only ends the dialog. 9941 and 9942 record a fixed message and
                // end the dialog without changing the status, so 9941 adds "TAN falsch" even
                // though it is above 9000. Any other code of 9000 or more fails the order and
                // records the bank's text.
                if (err.IntCode == 9800)
                {
                    SendData.DialogEnde = true;
                    Auftr.Status = MibelixAuftragsStatus.Error;
                }
                else if (err.IntCode == 100) //Dialog beendet
                {
                    SendData.DialogEnde = true;
                }
                else if (err.IntCode == 9941) //TAN falsch
                {
                    Error.AddError("TAN falsch", err.IntCode);
                    SendData.DialogEnde = true;
                }
                else if (err.IntCode == 9942) //Zugangsberechtigung fehlt
                {
                    Error.AddError("PIN falsch", err.IntCode);
                    SendData.DialogEnde = true;
                }
                else if (err.IntCode >= 9000) //system Fehler
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    // When the order has an account with a name, one "Konto: name" entry with code
                    // 9010 is recorded ahead of the bank's message; the Contains checks stop
                    // repeated segments from adding either entry twice.
                    if (Auftr.AuftragsDaten != null)
                    {
                        //Konto
                        if (Auftr.AuftragsDaten.Konto != null)
                        {
                            if (!string.IsNullOrEmpty(Auftr.AuftragsDaten.Konto.Name))
                                if (!Error.Contains("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010))
                                    Error.AddError("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010);

                        }
                    }
                    if (!Error.Contains(err.Text, err.IntCode))
                        Error.AddError(err.Text, err.IntCode);
                }
                // Checked outside the chain above, so 3938 fails the order and records its text
                // once, even though it is below 9000.
                if (err.IntCode == 3938)
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    //muss angezeigt werden
                    if (!Error.Contains(err.Text, err.IntCode))
                        Error.AddError(err.Text, err.IntCode);

                }
            }
        }
        #endregion

        #region HIRMS
        /// <summary>
        /// Evaluates each element of a segment-level status in order. An OK element sets OK unless
        /// Warning or Error is already set. A warning sets Warning only when the status is neither
        /// OK nor Error, so codes 10 and then 3060 leave the order at OK. An error element, 3938,
        /// or any code of 9000 or more sets Error.
        /// </summary>
        private void WerteAusHIRMS(MibelixStatusSegment seg, MibelixAuftrag Auftr, MibelixZugang Zugang, HbciError Error)
        {
            foreach (MibelixStatusElement hirms in seg.Elemente)
            {
                Log.ValueNachricht("", "HIRMS:" + hirms.Code + ":" + hirms.Text + ":" + hirms.Params);

                if (hirms.Status == MibelixAuftragsStatus.OK)
                {
                    //wenn noch kein Fehler vorhanden ist. Von hier OK
                    if ((Auftr.Status != MibelixAuftragsStatus.Warning) && (Auftr.Status != MibelixAuftragsStatus.Error))
                        Auftr.Status = MibelixAuftragsStatus.OK;
                }

                // For 3920 the parameters become the TAN method only if none is set yet. This code
                // skips the warning and error ladder below, but the OK check above and the 9000
                // check below still apply.
                if (hirms.IntCode == 3920) //Startcode 3920 für Starke kundenauthentifizierung 
                {
                    if (string.IsNullOrEmpty(Zugang.TANVerfahren))
                        Zugang.TANVerfahren = hirms.Params;
                }
                else
                {
                    // Codes 20, 9210 and 3938 fall into empty branches and bypass the ladder; 9210
                    // and 3938 are still turned into errors by the checks after it.
                    if (hirms.IntCode == 20)//Auftrag noch nicht ausgeführt wird durch ein Signal ausgeführt
                    {}
                    else if (hirms.IntCode == 3040)// Aufsetzpunkt
                    {
                        // 3040 with non-empty parameters flags the order via DoAufsetzPunkt; the
                        // parameter text itself is only logged.
                        if (!string.IsNullOrEmpty(hirms.Params))
                        {
                            Log.Add("Code 3040 Parameter Aufsetzpunkt: " + hirms.Params);
                            Auftr.DoAufsetzPunkt = true;
                        }
                    }
                    else if (hirms.IntCode == 9210)
                    {}
                    else if (hirms.IntCode == 3938)
                    {}
                    else if (hirms.Status == MibelixAuftragsStatus.Warning)
                    {
                        //Fehler zwischenspeichern. Falls noch kein Fehler gesetzt ist
                        if (Auftr.Status != MibelixAuftragsStatus.OK)
                        {
                            if (Auftr.Status != MibelixAuftragsStatus.Error)
                                Auftr.Status = MibelixAuftragsStatus.Warning;
                        }
                    }
                    else if (hirms.Status == MibelixAuftragsStatus.Error)
                    {
                        Auftr.Status = MibelixAuftragsStatus.Error;
                    }
                }

                //Systemfehler setzen um die sofort erstmal checken zu können
                //und plötzlich auftauchende Fehler anzuzeigen
                if (hirms.IntCode >= 9000)
                {
                    // Any code of 9000 or more forces Error whatever the ladder decided, and
                    // records the account name and the bank's text once each, the same way
                    // WerteAusHIRMG does.
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    //Fehlermeldung für den Benutzer bezogen auf Konto
                    if (Auftr.AuftragsDaten != null)
                    {
                        //Konto
                        if (Auftr.AuftragsDaten.Konto != null)
                        {
                            if (!string.IsNullOrEmpty(Auftr.AuftragsDaten.Konto.Name))
                                if (!Error.Contains("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010))
                                    Error.AddError("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010);
                        }
                    }
                    if (!Error.Contains(hirms.Text, hirms.IntCode))
                        Error.AddError(hirms.Text, hirms.IntCode);
                }
                if (hirms.IntCode == 3938)
                {
                    Auftr.Status = MibelixAuftragsStatus.Error;
                    //muss angezeigt werden
                    if (!Error.Contains(hirms.Text, hirms.IntCode))
                        Error.AddError(hirms.Text, hirms.IntCode);
                }
            }

        }
        #endregion

        private void WerteAusHITAN(MibelixSegment seg, MibelixAuftrag auftr)
        {
        }

        private string GetUtf8String(string StringToConvert)
        {
            var utf8Bytes = System.Text.Encoding.UTF8.GetBytes(StringToConvert);
            var oldEncodingString = System.Text.Encoding.UTF8.GetString(utf8Bytes);
            return oldEncodingString;
        }


        private void ParseHICAZ(MibelixAuftrag Auftr, MibelixSegment seg)
        {

            // When Auftr.camt is still null, += treats it as empty, so the first segment's text
            // becomes the whole value.
            string retVal = seg.GetBinaryValue(Elements.CAMTData2);

            Auftr.camt += retVal;



        }
        private void ParseUmsaetze(MibelixAuftrag Auftr, MibelixSegment seg)
        {

        }



        #region HiSPA

        private void ParseResponseSPA(MibelixAuftrag Auftr, MibelixSegment seg)
        {
            //0-5 Kontoverbindungsdaten
            //6-18 Fremde Kontoverbindung
            //19-30 Euro Kontoverbindung
            //31-33 Wertpapierkonten ohne wirtsch. Eigentum
            //34-36 Wertpapierkonten mit wirtsch. Eigentum
            //37-43 Informationen für evtl Termin- und Festgeldkonten

            Log.Add("IBAN: " + seg.GetValue(Elements.AccountConnectionInternational, SubElements.IBAN));
            Log.Add("BIC: " + seg.GetValue(Elements.AccountConnectionInternational, SubElements.SwiftCode));


            // Missing values are stored as empty strings; AuftragsDaten and its Konto must be
            // non-null here or these assignments throw.
            Auftr.AuftragsDaten.Konto.IBAN = (seg.GetValue(Elements.AccountConnectionInternational, SubElements.IBAN)) ?? "";
            Auftr.AuftragsDaten.Konto.BIC = (seg.GetValue(Elements.AccountConnectionInternational, SubElements.SwiftCode)) ?? "";
            Auftr.AuftragsDaten.Konto.NationalesKontoVerbErlaubt = (seg.GetValue(Elements.AccountConnectionInternational, SubElements.NationalAccountConnectionAllowed)) ?? "";
        }



        #endregion
    }
}
