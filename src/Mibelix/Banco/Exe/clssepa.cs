/*
 * Provides the SEPA helpers of the banking program: looking up a BIC by bank code, filtering text
 * to the characters allowed in SEPA files, splitting the tab-separated mandate reference, counting
 * business days back from a collection date, and making sure a stored account has an IBAN and a
 * BIC. Format and check-digit work is handed to SepaCheck, so most of the small public methods are
 * one-line delegates. The date path runs from SEPACheckLastDatum to SEPAGetManuellVorlaufDatum,
 * which picks a lead time by transaction code, and then to SEPAVorlaufDatum, which counts the
 * business days. CheckAndGetIbanBic reads the account record and may fetch parameters online or
 * fall back to pEnterIbanBic for calculated or manual values. It then reads the record again to
 * decide its result, and a bit in the account's Flags column can turn the check off for good.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Holds no state besides the flag constant; the methods work on their arguments, the database
    /// and the User account list.
    /// </summary>
    public static class clsSepa
    {
        /// <summary>
        /// Bit 4096 (0x1000) of an account's Flags value; when it is set, CheckAndGetIbanBic
        /// returns true at once without looking at IBAN or BIC. It is tested with AND and set with
        /// OR, so the other bits stay untouched.
        /// </summary>
        private const int K_SEPACHECKOFF = 4096;

        /// <summary>
        /// Ermittelt den BIC aus der Bankliste
        /// </summary>
        /// <param name="sBLZ"></param>
        /// <returns></returns>
        public static string GetBICFromBLZ(string sBLZ, Connection dbBLZ)
        {
            // Stays empty when the bank code is not found, so callers get an empty string rather
            // than null.
            string sBIC = "";
            // A null code becomes an empty one, and single quotes are doubled before the code is
            // placed in the SQL literal; for example 12'3 is searched as '12''3'.
            RecordSet rsBLZ = new RecordSet("SELECT * FROM banken8 WHERE [BLZ] = '" + (sBLZ ?? "").Replace("'", "''") + "'", dbBLZ);
            if (rsBLZ.RecordCount > 0)
            {
                // Only the first matching row is read; further rows with the same code are
                // ignored.
                rsBLZ.MoveFirst();
                sBIC = rsBLZ.GetValue("BIC");
            }
            rsBLZ.Close();
            return sBIC;
        }

        /// <summary>
        /// SEPA-Lastschrift IBAN-Fomat prüfen
        /// </summary>
        /// <param name="sIBAN"></param>
        /// <returns></returns>
        public static bool IsIBAN(string sIBAN)
        {
            return SepaCheck.IsIBAN(sIBAN);
        }

        /// <summary>
        /// SEPA-Lastschrift BIC-Fomat prüfen
        /// </summary>
        /// <param name="sBIC"></param>
        /// <returns></returns>
        public static bool IsBIC(string sBIC)
        {
            return SepaCheck.IsBIC(sBIC);
        }

        /// <summary>
        /// Überprüft die Ok-Zeichen für SEPA XML-Dateien
        /// </summary>
        /// <param name="Text">Zu prüfender Text</param>
        /// <param name="lenText">Länge des Textes</param>
        /// <param name="AllowDbSplit">Optionales Trennzeichen für Datenbank</param>
        /// <returns></returns>
        public static string SEPACheckZeichen(string Text, int lenText = 0, bool AllowDbSplit = false)
        {
            int i;
            string Returntext = "";

            // Each character is filtered on its own, so disallowed characters are dropped rather
            // than replaced; with AllowDbSplit false, a tab between two words disappears and the
            // words run together.
            for (i = 0; i < Text.Length; i++)
            {
                Returntext += GetGueltigeZeichenAsString(Text[i],AllowDbSplit);
            }
            // A lenText of 0 means no limit; otherwise the filtered text, not the input, is cut
            // and then trimmed, so the result may be shorter than lenText. Example: "Straße 5"
            // with lenText 7 is cut to "Straße " and trimmed to "Straße".
            if (lenText != 0)
                Returntext = Returntext.Substring(0, Math.Min(lenText, Returntext.Length)).Trim();
            return Returntext;
        }

        /// <summary>
        /// Erlaubt das Tippen von bestimmten Zeichen-Tasten für IBAN/BIC
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsKeyValidForIbanBic(Key key)
        {
            // Relies on the WPF Key enum keeping digits, numpad digits and letters as contiguous
            // ranges; the shift state is not looked at, so any letter key passes.
            if (key >= Key.D0 && key <= Key.D9)
                return true;
            else if (key >= Key.NumPad0 && key <= Key.NumPad9)
                return true;
            else if (key >= Key.A && key <= Key.Z)
                return true;
            // Every other key, including space and punctuation, is refused.
            return false;
        }

        /// <summary>
        /// Prüft und ersetzt den String zu einem gültigen SEPA Text
        /// </summary>
        /// <param name="zeichen"></param>
        /// <param name="AllowDbSplit"></param>
        /// <returns></returns>
        private static string GetGueltigeZeichenAsString(char zeichen, bool AllowDbSplit)
        {
            var ret = zeichen.ToString();
            // Has no anchors and tests a single character: space, the listed punctuation, the
            // German umlauts and ß pass.
            var reg = new Regex(@"[ /?+\-\.():&*$%äÄöÖüÜß]");
            if (reg.IsMatch(ret))
                return ret;
            // Only ASCII letters and digits pass here; other accented letters such as é fall
            // through and are dropped.
            reg = new Regex(@"^[a-zA-Z0-9]+$");
            if (reg.IsMatch(ret))
                return ret;
            // Tab is the only character kept beyond the two patterns, and only when AllowDbSplit
            // is true; it is the field separator that GetMandatsRef and GetSequenzFromMandRef
            // split on.
            if (zeichen != (char)9) //http://stackoverflow.com/questions/7232836/how-to-disallow-tab-from-using-in-regexp
                return "";
            else if (AllowDbSplit)
                return ret;
            else
                return "";
        }

        /// <summary>
        /// Zerlegt die Mandatsreferenz aus der Datenbank für das gleicnamige Feld an Ausgabekomponenten
        /// </summary>
        /// <param name="MandRef">Mandatsreferenz in der Form: "MandatsRef \t ErstellDatum \t Sequenz(FRST/RCUR/FNAL/OOFF)</param>
        /// <param name="Datum">out: dd.MM.yyyy (optional)</param>
        /// <param name="Sequenz">FRST, RCUR, FNAL oder OOFF (optional)</param>
        /// <returns>Mandatsreferenz ohne Datum und Sequenz</returns>
        public static string GetMandatsRef(string MandRef, out string Datum, out string Sequenz)
        {
            // A value without tabs yields the whole string as the reference, with an empty date
            // and an empty sequence.
            var arr = MandRef.Split('\t');
            string Ref = arr[0];
            Datum = "";
            if (arr.Length > 1)
                Datum = arr[1];
            Sequenz = "";
            if (arr.Length > 2)
                Sequenz = arr[2];
            // Known codes become German labels for display, and any other value, including an
            // empty one, is returned unchanged. Example: a third part RCUR yields Wiederkehrend.
            switch (Sequenz)
            {
                case "FRST":
                    Sequenz = "Erstmalig";
                    break;
                case "RCUR":
                    Sequenz = "Wiederkehrend";
                    break;
                case "FNAL":
                    Sequenz = "Letztmalig";
                    break;
                case "OOFF":
                    Sequenz = "Einmalig";
                    break;
            }
            return Ref;
        }

        /// <summary>
        /// Liest die Sequenz aus der Mandatsreferenz vna
        /// </summary>
        /// <param name="MandRef">Mandatsreferenz in der Form: "MandatsRef \t ErstellDatum \t Sequenz(FRST/RCUR/FNAL/OOFF)</param>
        /// <returns>Sequenz(FRST/RCUR/FNAL/OOFF)</returns>
        public static string GetSequenzFromMandRef(string MandRef)
        {
            // Returns the raw code, not the label from GetMandatsRef; this raw form is what
            // SEPAGetManuellVorlaufDatum compares with FRST and OOFF.
            var arr = MandRef.Split('\t');
            if (arr.Length > 2)
                return arr[2];
            else
                return "";
        }

        public static string FormatIBAN(string sIBAN)
        {
            // The second argument is fixed to false for every caller of this wrapper.
            return SepaCheck.FormatIBAN(sIBAN, false);
        }

        /// <summary>
        /// Berechnet ein valides SEPA-Vorlaufdatum. (SEPA-Lastschrift = datum - Vorlauf)
        /// </summary>
        /// <param name="Datum">Das gewünschte Datum</param>
        /// <param name="Vorlauf">Arbeitstage nach denen das analysierte SEPA-Datum landen muss. (negativ = Tage zurück)</param>
        /// <returns></returns>
        public static DateTime SEPAVorlaufDatum(DateTime Datum, long Vorlauf)
        {
            DateTime x;
            long dir, tage;
            // The sign of Vorlauf only picks the direction; its magnitude is the number of
            // business days counted.
            if (Vorlauf < 0)
            {
                tage = -Vorlauf;
                dir = -1;
            }
            else
            {
                tage = Vorlauf;
                dir = 1;
            }

            x = Datum;
            // Dates with a year of 2000 or earlier, such as DateTime.MinValue, are returned
            // unchanged.
            if (x.Year > 2000)
            {
                // This is a do-while loop, so a Vorlauf of 0 still moves one business day forward.
                do
                {
                    //Datum + 1/-1 Tag für Vorlauf in Richtung gewünschtes Datum erhöhen
                    x = x.AddDays(dir);
                    // Weekends are skipped in the counting direction: going back, Sunday moves 2
                    // days and Saturday 1, both landing on Friday; going forward, both land on
                    // Monday. Example: counting 2 days back from a Monday, step one hits Sunday
                    // and jumps to Friday, and step two lands on Thursday.
                    if (x.DayOfWeek == DayOfWeek.Sunday)
                    {
                        if (dir == 1)
                            x = x.AddDays(1);
                        else
                            x = x.AddDays(-2);
                    }
                    else if (x.DayOfWeek == DayOfWeek.Saturday)
                    {
                        if (dir == 1)
                            x = x.AddDays(2);
                        else
                            x = x.AddDays(-1);
                    }

                    //Feiertage aufrechnen
                    if (x.Month == 1 & x.Day == 1)          //1. Januar
                        x = x.AddDays(dir);
                    else if (x.Month == 5 & x.Day == 1)     //1. Mai
                        x = x.AddDays(dir);
                    else if (x.Month == 12 & x.Day == 25)   //1. Weihnachten
                    {
                        // Going back from Christmas Day lands on 24 December; going forward steps
                        // over both Christmas days to 27 December.
                        if (dir == -1)
                            x = x.AddDays(-1);
                        else
                            x = x.AddDays(2);
                    }
                    else if (x.Month == 12 & x.Day == 26)   //2. Weihnachten
                    {
                        // From 26 December, going back steps over Christmas Day to 24 December,
                        // and going forward lands on 27 December.
                        if (dir == -1)
                            x = x.AddDays(-2);
                        else
                            x = x.AddDays(1);
                    }
                    // A holiday step may land on a weekend, which is skipped in the same direction.
                    if (x.DayOfWeek == DayOfWeek.Sunday)
                        x = x.AddDays(dir == 1 ? 1 : -2);
                    else if (x.DayOfWeek == DayOfWeek.Saturday)
                        x = x.AddDays(dir == 1 ? 2 : -1);
                    // One business day is counted per pass, after the weekend and holiday skips,
                    // so tage passes give the result.
                    tage--;
                } while (tage > 0);
                return x;
            }
            else
                return Datum;
        }

        /// <summary>
        /// Überprüft das aus dem Ausführungsdatum eingegebene Einreichungsdatum für die Bank
        /// </summary>
        /// <param name="AusfDatum">Das Datum an dem die Lastschriftenzahlung erfolgen soll</param>
        /// <param name="Kennung">Die KZ des GV</param>
        /// <param name="Sequenz">Sequenz für Basis-Lastschrift, wegen abweichenden Vorlaufzeiten</param>
        /// <returns></returns>
        public static bool SEPACheckLastDatum(DateTime AusfDatum, string Kennung, string Sequenz = "")
        {
            // For a Kennung that is not listed, SEPAGetManuellVorlaufDatum returns today's date,
            // so the check passes.
            var LastDatum = SEPAGetManuellVorlaufDatum(AusfDatum, Kennung, Sequenz);
            // A submission day equal to today still passes; only a day already past is refused,
            // with a message naming both dates.
            if (LastDatum < DateTime.Today)
            {
                MibelixOption.MsgBox("Bei SEPA-Lastschriften gibt es je nach Institut und Lastschrift-Art verschiedene Vorlaufzeiten." +
                    "\nSie möchten, dass diese Lastschrift am " + MibelixProcs.ConvDate2String(AusfDatum) + " eingezogen wird." +
                    "\nDafür müsste die Lastschrift spätestens am " + MibelixProcs.ConvDate2String(LastDatum) + " an das Institut gesendet werden." +
                    "\nBitte korrigieren Sie das Einzugsdatum.");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Ermittelt das spätestens einzureichende Datum anhand der unterstützten SEPA-Lastschrift-Art
        /// </summary>
        /// <param name="Datum">Gewünschtes Ausführungsdatum für die Lastschrift</param>
        /// <param name="Kennung">HBCI-Kennung für die SEPA-Lastschrift</param>
        /// <param name="Sequenz">Sequenz o. Vorlaufzeit-Ausnahmefall</param>
        /// <returns></returns>
        public static DateTime SEPAGetManuellVorlaufDatum(DateTime Datum, string Kennung, string Sequenz = "")
        {
            // Today is the fallback for transaction codes that are not listed below.
            DateTime x = DateTime.Today;
            switch (Kennung)
            {
                case "HKDSE":   //!!Ausnahme erster/einmaliger/sonstiger Einzug
                case "HKDME":
                    // FRST and OOFF need six business days before the collection date and other
                    // sequences need three; the raw code is expected here, not the German label.
                    // Example: a Wednesday collection with RCUR steps back to Tuesday, then
                    // Monday, then over the weekend to Friday.
                    if (Sequenz == "FRST" | Sequenz == "OOFF")
                        x = SEPAVorlaufDatum(Datum, -6);
                    else
                        x = SEPAVorlaufDatum(Datum, -3);
                    break;
                // This pair and the next both use two business days, and Sequenz is not consulted
                // for them.
                case "HKBSE":
                case "HKBME":
                    x = SEPAVorlaufDatum(Datum, -2);
                    break;
                case "HKDSC":
                case "HKDMC":
                    x = SEPAVorlaufDatum(Datum, -2);
                    break;
                default:
                    break;
            }
            return x;
        }

        /// <summary>
        /// Prüft die übergebene Glaeubiger-ID auf Korrektheit
        /// </summary>
        /// <param name="ID">the glaeubiger ID</param>
        /// <returns>true wenn korrekt</returns>
        public static bool CheckGlaeubigerID(string ID)
        {
            return SepaCheck.CheckGlaubigerID(ID);
        }

        public static string GetIBANandBICFromKonto(string BLZ, string Konto, ref string BIC, string sErrText = "")
        {
            // The IBAN starts empty and BIC is passed through by reference, so an empty result
            // means SepaCheck set no IBAN; pEnterIbanBic relies on that.
            var sIBAN = "";
            SepaCheck.GetIBANandBICFromKonto(BLZ, Konto, ref sIBAN, ref BIC);
            return sIBAN;
        }

        public static void GetIBANAndBIC(ref string sKontoOrIBAN, ref string sBLZorBIC)
        {
            SepaCheck.GetIBANandBIC(ref sKontoOrIBAN, ref sBLZorBIC);
        }

        public static bool GetKontoFromIBAN(string sIBAN, out string sBLZ, out string sKtoNr)
        {
            sBLZ = "";
            sKtoNr = "";
            // SepaCheck receives the account number before the bank code, the reverse of the order
            // of the out parameters here.
            return SepaCheck.GetKontoNrFromIBAN(sIBAN, ref sKtoNr, ref sBLZ);
        }

        /// <summary>
        /// Returns true when checking is switched off for the account or when the account ends up
        /// with a non-empty IBAN and BIC; it returns false when the account is not found, when a
        /// value is still empty after the repair steps, or when an exception occurs.
        /// </summary>
        public static bool CheckAndGetIbanBic(int KontoID, bool bShowKtoDetails = true)
        {
            try
            {
                string sIBAN, sBIC = "", err = "";
                bool doCheck = false;
                bool bRet = false;
                RecordSet rs = new RecordSet();
                if (clsDb.SucheKontoByID(KontoID, rs))
                {
                    // With the check-off bit set, nothing else is read and the call succeeds.
                    if ((rs.GetLong("Flags") & K_SEPACHECKOFF) == K_SEPACHECKOFF)
                    {
                        bRet = true;
                        rs.Close();
                        rs = null;
                        return bRet;
                    }
                    sIBAN = rs.GetValue("IBAN");
                    sBIC = rs.GetValue("BIC");
                    rs.Close();
                    // Missing values and a failed check both lead to the same repair path below;
                    // only the message differs.
                    if (sIBAN == "" || sBIC == "")
                    {
                        err = "Für SEPA-Zahlungen benötigen Sie IBAN und BIC Ihres Kontos.\n";
                        doCheck = true;
                    }
                    else
                    {
                        // CheckIBANBIC may change sBIC by reference; the recomputed value is not
                        // written back to the record here.
                        if (!SepaCheck.CheckIBANBIC(sIBAN, ref sBIC)) // berechnet BIC neu
                        {
                            err = "Ihre für Ihr Konto hinterlegte IBAN ist nicht korrekt.\n";
                            doCheck = true;
                        }
                    }
                    if (doCheck)
                    {
                        // The online query is offered only when transaction HKSPA is allowed for
                        // this account; otherwise, or when the user says no, the user goes
                        // straight to pEnterIbanBic.
                        if (clsGVs.HbGVErlaubt("HKSPA", false, KontoID))
                        {
                            if (MibelixOption.MsgBox(err + "Möchten Sie diese nun online abfragen?", Global.ProgrammName, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                // After a successful parameter fetch the record is read again,
                                // since the stored values may have changed. Values that are still
                                // empty fall back to manual entry, and filled ones refresh the
                                // account list.
                                if (clsHbciAdmin.HbciAdmin("Param", User.Konten.ItemByID(KontoID).BankID, false))
                                {
                                    if (clsDb.SucheKontoByID(KontoID, rs))
                                    {
                                        sIBAN = rs.GetValue("IBAN");
                                        sBIC = rs.GetValue("BIC");
                                        rs.Close();
                                        if (sIBAN == "" | sBIC == "")
                                        {
                                            pEnterIbanBic(KontoID, "IBAN und BIC konnten online nicht abgerufen werden.", bShowKtoDetails);
                                        }
                                        else
                                        {
                                            User.FillKonten();
                                        }
                                    }
                                }
                                else
                                {
                                    pEnterIbanBic(KontoID, "Abruf online ist fehlgeschlagen.", bShowKtoDetails);
                                }
                            }
                            else
                            {
                                pEnterIbanBic(KontoID, err, bShowKtoDetails);
                            }
                        }
                        else
                        {
                            pEnterIbanBic(KontoID, err, bShowKtoDetails);
                        }
                        // Whichever path ran, the record is read once more and only its contents
                        // decide the result, so declining every dialog leaves bRet false while a
                        // value is still empty.
                        if (clsDb.SucheKontoByID(KontoID, rs))
                        {
                            sIBAN = rs.GetValue("IBAN");
                            sBIC = rs.GetValue("BIC");
                            if (sIBAN != "" && sBIC != "")
                            {
                                // Filled but still invalid values count as success; the user may
                                // then set the check-off bit so that later calls skip the check.
                                if (!SepaCheck.CheckIBANBIC(sIBAN, ref sBIC))
                                {
                                    if (MibelixOption.MsgBox("Möchten Sie IBAN und BIC für dieses Konto zukünftig weiter prüfen lassen?", "IBAN-Prüfung",
                                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                    {
                                        // OR keeps the other Flags bits, and the update is made on
                                        // the record still open from the lookup above.
                                        rs.SetLong("Flags", rs.GetLong("Flags") | K_SEPACHECKOFF);
                                        rs.Update();
                                    }
                                }
                                bRet = true;
                            }
                            rs.Close();
                        }
                    }
                    else
                    {
                        bRet = true;
                    }
                }
                return bRet;
            }
            catch (Exception e)
            {
                // Errors end in false, including those that pEnterIbanBic rethrows after showing
                // its own message.
                MessageBox.Show(e.Message, "CheckAndGetIban");
                return false;
            }
        }

        /// <summary>
        /// Offers an IBAN and BIC calculated from the account's stored bank code and account
        /// number, appending the outcome to sMsg. OK stores the calculated values, if there are
        /// any, and may open the account edit dialog for manual entry; Cancel changes nothing.
        /// </summary>
        private static void pEnterIbanBic(int KontoID, string sMsg = "", bool bShowKtoDetails = true)
        {
            try
            {
                string sIBAN = "";
                string BIC = "";
                string BLZ = "";
                string KtoNr = "";
                BLZ = User.Konten.ItemByID(KontoID).BLZ_Konto;
                KtoNr = User.Konten.ItemByID(KontoID).KontoNummer;
                sIBAN = GetIBANandBICFromKonto(BLZ, KtoNr, ref BIC);
                if (sIBAN == "")
                    sMsg += "IBAN und BIC konnten nicht berechnet werden. Bitte geben Sie diese selbst ein.";
                else
                    sMsg += "IBAN und BIC für Ihr Konto wurden berechnet. Bitte prüfen Sie die Werte.";
                if (MibelixOption.MsgBox(sMsg, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // Calculated values are written only after OK and only when the IBAN is
                    // non-empty; an empty calculation leaves the record as it was and leaves entry
                    // to the dialog.
                    if (sIBAN != "")
                    {
                        var rs = new RecordSet();
                        if (clsDb.SucheKontoByID(KontoID, rs))
                        {
                            rs.SetValue("IBAN", sIBAN);
                            rs.SetValue("BIC", BIC);
                            rs.Update();
                            rs.Close();
                        }
                    }
                    if (bShowKtoDetails)
                    {
                        // The dialog opens with account data access enabled and the PIN/TAN area
                        // hidden.
                        var KtoDet = new frmKontoEdit(false, false, User.Konten.ItemByID(KontoID).KontoTyp, false, KontoID, User.Konten.ItemByID(KontoID).BankID);
                        KtoDet.Zugang.KontoDaten = true;
                        KtoDet.ShowPinTan = false;
                        KtoDet.ShowDialog();
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is shown here and then rethrown, so the caller's own handler shows
                // a second message.
                MessageBox.Show(e.Message, "pEnterIbanBic");
                throw;
            }
        }
    }
}
