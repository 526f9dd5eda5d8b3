/*
 * Keeps the shared static state of the evaluation module: the current evaluation `gAusw`, the
 * database `gDB`, the account list, the chart, and the mode and variant. `FillParameters` parses a
 * NUL-separated parameter string into `gAusw`, rebuilds its accounts and applies the chart look.
 * `GetDataFromParameters` and `SaveAuswertung` turn that state back into a string and store it,
 * with per-cell SQL and key strings, in table Daten. The other helpers query first and last
 * booking dates, open the transaction record set, label time intervals and build descriptive
 * strings. Nearly every method reads `gDB` or `gAusw`, so both must be assigned before these
 * methods are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Data;
using System.Globalization;
using Mibelix.Banco.Db;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;
using System.IO;
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;


namespace Mibelix.Banco.Auswertung
{
    public static class Global
    {
        #region member

        // RowKeys
        public const int ROWKEY_SALDO = -2;
        public const int ROWKEY_EMPTY = -3;
        public const int ROWKEY_SUMME = -4;
        public const int ROWKEY_ZWISCH_SALDO = -5;

        public const string AUSW_KEINE_DATEN = "Diese Auswertung ergab keine Daten!";

        public const string EIN_OHNE_KAT = "Einnahmen ohne Kategorie";
        public const string AUS_OHNE_KAT = "Ausgaben ohne Kategorie";

        public static MibelixKategorien   mKat   = null;

        public static List<clsChartIntervals> cIntervals;

        public const string COL_PCNTKAT = "% OberKat.";
        public const string COL_SUMME = "Summe";
        public const string COL_PCNTSUMME = "% Summe";
        public const string COL_SALDO = "Saldo";
        public const string COL_MEAN = "Durchschnitt";

        static object mfrmAusw;             // als object gehalten: die Klasse lädt ohne WPF (Tests unter Mono)
        public static frmAuswertung gfrmAusw { get { return (frmAuswertung)mfrmAusw; } set { mfrmAusw = value; } }
        /// <summary>
        /// The evaluation being edited or shown; most methods here read or overwrite its fields, so
        /// it must be set before `FillParameters`, `FillKonten`, the string properties or
        /// `SaveAuswertung` run.
        /// </summary>
        public static AuswData gAusw = null;

        public static  eVariante gVariante = eVariante.EinAus;
        public static  eModus    gModus    = eModus.Normal;

        public const string RESULT_OK = "OK";
        public const string RESULT_NOK = "";

        public static Connection gDB = null;
        /// <summary>
        /// Replaced by each `OpenUmsatzRecordset` call, which closes the previous set first if it
        /// is still open.
        /// </summary>
        public static RecordSet rsUms = null;
        /// <summary>
        /// `UpdateUmsZusatz` declares its own local of the same name, so it does not touch this
        /// field.
        /// </summary>
        public static RecordSet rsZus = null;

        public static MibelixKonten gKonten = null;

        /// <summary>
        /// `WriteProtokoll` appends to the file at this path.
        /// </summary>
        public static string sCurUserPath = "";   // Speicherort der curUser

        static StreamWriter sr = null;

        public static bool   SaveSQL      = true;
        public static bool   Busy         = false;
        public static bool   Cancel       = false;
        public static bool   ShowProgress = true;
        public static string WizardTitle = "Auswertungs-Assistent";
        public static bool gbLoad = false;
        public static string gResult = "";
        public static string gAuswData = "";
        public static bool gbBudget = false;
        public static int  AnzahlNonDepotKonten = 0;
        public static string gLastBuchID = "";
        public static bool bOK = false;

        public static DateTime   gMinDateVon;
        public static DateTime   gMinDateBis;

#region modus auswertung

        /// <summary>
        /// `Start` and `ChangeStart` make `SaveAuswertung` target the single Typ 2 row, and `Start`
        /// suppresses the no-data message in `OpenUmsatzRecordset`.
        /// </summary>
        public enum eModus { Normal, Zeitraum, Auswahl, Change, Start, ChangeStart, Load, SaveSitzung };

        /// <summary>Typ of the saved evaluations in table Daten (SaveAuswertung: 1 evaluation, 2 start chart).</summary>
        public enum eTyp { Auswertung = 1, AuswStart = 2 };

        #endregion modus auswertung

#region var auswertung

        // The names from Auswahl on are those that frmAuswertung, the main program, the controls and the grids
        // test for; Berechnung computes none of them.
        public enum eVariante { EinAus, Kontostand, KategorieVergleich, KategorieUmsätze, EmpfängerVergleich, 
          EmpfängerUmsätze, Suche, Umsätze, KategorieEmpfänger, EmpfängerKategorie, Ein, Aus, Auswahl, UmsatzkategorieVergleich,
          Bilanz, Budget, Konten, Konten2, EinAusgaben, EinAusMehrKonten, eEntwicklung, eKabSummen, eKabUmsaetze,
          eKatSubSummen, eKatSubUmsaetze, eKatUmsaetze, eKontenSummen, eKontenUmsaetze };

        #endregion var auswertung

        /// <summary>
        /// When non-null, `FillParameters` applies the saved look to it. `GetChartLookAndFeel`
        /// reads from it without a null check.
        /// </summary>
        public static UCBanco7Chart gChart = null;

        #endregion member

        /// <summary>
        /// Loads `gKonten` from `gDB` only on first use, then marks the evaluation as covering all
        /// accounts (`KontoID` -1) and passes a copy of each account's ID, name and balance to
        /// `KontoSet`. `KontenClear` is not called here.
        /// </summary>
        public static void FillKonten()
        {
            if (gKonten == null)
            {
                gKonten = new MibelixKonten();
                gKonten.Fill(gDB);
            }

            gAusw.KontoID = -1;
            clsKonto s = new clsKonto();

            foreach (KontoDaten kd in gKonten.Items)
            {
                s = new clsKonto();
                s.KontoID = kd.KontoID;
                s.Kontoname = kd.KontoName;
                s.Saldo = kd.Saldo;
                gAusw.KontoSet(s);
            }
        }

        /// <summary>
        /// Completes `UmsZusatz` rows of Typ 0 whose booking date is empty. Both date fields take
        /// the first eight characters of `BuchungsID`, and `Betrag` is copied from the Umsätze row
        /// with the same `BuchungsID` and `KontoID`. All edits run inside one transaction.
        /// </summary>
        public static void UpdateUmsZusatz()
        {
            RecordSet rsZus = new RecordSet("Select * from UmsZusatz where Typ = 0 and Buchungsdatum = ''", gDB);
            try
            {
                string s = "";

                if (rsZus.RecordCount > 0)
                {
                    // A notice appears first only when more than 100 rows need the one-time check.
                    if (rsZus.RecordCount > 100)
                        MessageBox.Show("Bitte beachten Sie, dass die Umsatzdaten einmalig geprüft werden. \nDies kann bis zu einer Minute dauern.");

                    Mouse.OverrideCursor = Cursors.Wait;
                    gDB.BeginTrans();
                    RecordSet rsUms = new RecordSet("Select * from Umsätze", gDB);
                    rsZus.MoveFirst();
                    while (!rsZus.EOF)
                    {
                        // A `BuchungsID` shorter than eight characters makes `Substring` throw,
                        // which ends the loop in the catch below.
                        s = rsZus.GetValue("BuchungsID").Substring(0, 8);   // Datum ist immer gleich
                        rsZus.SetValue("Buchungsdatum", s);
                        rsZus.SetValue("AuswDatum", s);

                        rsUms.MoveFirst();
                        // Single quotes are doubled so the ID stays one literal inside the filter
                        // expression; the second `MoveFirst` positions on the first filtered row.
                        rsUms.Filter("BuchungsID = '" + rsZus.GetValue("BuchungsID").Replace("'", "''") + "' AND KontoID = " + rsZus.GetLong("KontoID").ToString());
                        rsUms.MoveFirst();
                        if (!rsUms.EOF)
                            rsZus.SetValue("Betrag", rsUms.GetValue("Betrag"));

                        rsZus.MoveNext();
                    }
                }
                // `Update` and `CommitTrans` also run when no rows matched, pairing the commit
                // with the `BeginTrans` only reached inside the if.
                rsZus.Update();
                gDB.CommitTrans();
                rsZus.Close();
            }
            catch
            {
                // On any error the transaction is committed and the set closed; exceptions from
                // these two calls are ignored. The wait cursor is reset afterwards on both paths.
                try
                {
                    gDB.CommitTrans();
                    rsZus.Close();

                }
                catch { }
            }
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Reads the NUL-separated string written by `GetDataFromParameters`, one field per index:
        /// 0 name, 1 account, 2 variant, 3 display code, 4–5 dates, 6 show-transactions flag, 7
        /// selection, 9 range, 10 account list, 11 graph settings, 12 end text, 13–16 flags, 17
        /// cost centre. Field 8 and field 18 are not read. A missing index falls back to the
        /// default shown beside it. An empty string changes nothing.
        /// </summary>
        public static void FillParameters(string sData)
        {
            if (sData != "")
            {
                string[] sa = sData.Split('\0');

                gAusw.Name = sa.Length > 0 ? sa[0] : "Neue Auswertung";
                // `Convert.ToInt16` throws on a non-numeric field, and nothing here catches it.
                gAusw.KontoID = (short)(sa.Length > 1 ? Convert.ToInt16(sa[1]) : -1);
                gAusw.Variante = (eVariante)(sa.Length > 2 ? Convert.ToInt16(sa[2]) : (int)eVariante.Kontostand);
                gAusw.Darstellung = (short)(sa.Length > 3 ? Convert.ToInt16(sa[3]) : 12);
                gAusw.dVon = sa.Length > 4 ? MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(sa[4])) : DateTime.Now;
                gAusw.dBis = sa.Length > 5 ? MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(sa[5])) : DateTime.Now;
                // In budget mode, an end date past the fixed cutoff is replaced by the account's
                // real first and last booking dates.
                if (gbBudget && gAusw.dBis > new DateTime(2030, 1, 1))
                {
                                                            // gültiges ENDE-Datum schon da
                    gAusw.dVon = GetFirstDateForKonto(gAusw.KontoID);
                    gAusw.dBis = GetLastDateForKonto(gAusw.KontoID);
                }
                gAusw.AnzeigeUms = sa.Length > 6 ? GetAsBool(sa[6]) : false;

                // The selection is tab-separated. The test reduces to: the variant is
                // `KategorieEmpfänger`, `KategorieVergleich` or `KategorieUmsätze`. Those variants
                // get numeric category IDs; all others get recipient names. For
                // `KategorieVergleich`, "12\t7\t" gives IDs 12 and 7, and the trailing empty piece
                // fails `TryParse` and is skipped. When field 7 is empty, the lists from earlier
                // calls stay as they were.
                if (sa.Length > 7 && sa[7].Length > 0)
                {
                    gAusw.AuswahlIDs   = new List<int>();
                    gAusw.AuswahlEmpf  = new List<string>();
                    gAusw.AuswahlEmpfUpper = new List<string>();
                   
                    short s;
                    string[] sva = sa[7].Split('\t');
                    foreach (string sd in sva)
                    {
                        if (!((gAusw.Variante != eVariante.KategorieEmpfänger) && 
                                (gAusw.Variante != eVariante.KategorieVergleich)) ||
                             gAusw.Variante == eVariante.KategorieUmsätze)
                        {
                            if(Int16.TryParse(sd, out s))
                                gAusw.AuswahlIDs.Add((int)s);
                        }
                        else
                        {
                            if (sd.Trim().Length > 0)
                            {
                                gAusw.AuswahlEmpf.Add(sd);
                                // The upper-case copy is kept in step with `AuswahlEmpf`, one
                                // entry per non-blank name.
                                gAusw.AuswahlEmpfUpper.Add(sd.ToUpper());
                            }
                        }
                    }
                }

                // Field 9 may read "code~text". Code -1 builds the range from `dVon` and `dBis`
                // (e.g. "01.02.2024 - 31.03.2024"); any other code uses the text. A field without
                // '~' is taken whole.
                if (sa.Length > 9)
                {
                    string[] sva = sa[9].Split('~');
                    if (sva.Length > 1)
                    {
                        if (sva[0] == "-1")
                        {
                            gAusw.Bereich = gAusw.dVon.ToString("dd.MM.yyyy") + " - " + gAusw.dBis.ToString("dd.MM.yyyy"); ;
                        }
                        else
                            gAusw.Bereich = sva[1];
                    }
                    else
                    {
                        gAusw.Bereich = sa.Length > 9 ? sa[9] : "";
                    }
                }

                // For a range ending today or earlier, a `Bereich` of fewer than three characters
                // is treated as a numeric index. For example, "4" becomes "letzte 30 Tage".
                if (gAusw.dBis <= DateTime.Today)
                {
                    if (gAusw.Bereich.Length < 3)
                        GetBereichFromIndex();
                }
                gAusw.GraphSettings = sa.Length > 11 ? sa[11] : "";
                if (gChart != null)
                    SetChartLookAndFeel();

                // The end text is taken from field 12 only while it is still empty or null, so a
                // value already set survives a reload.
                if (gAusw.BisString == "" || gAusw.BisString == null)
                    gAusw.BisString = sa.Length > 12 ? sa[12] : "";

                gAusw.AktMonth = sa.Length > 13 ? GetAsBool(sa[13]) : true;
                gAusw.Umbuchung = sa.Length > 14 ? GetAsBool(sa[14]) : false;
                gAusw.HauptKatSumme = sa.Length > 15 ? GetAsBool(sa[15]) : false;
                gAusw.EinzelKto = sa.Length > 16 ? GetAsBool(sa[16]) : false;
                // With no field 10, `"".Split` yields one empty string, so the length check alone
                // is not enough; the condition below also requires `sa[10]` to be non-empty.
                gAusw.AuswKonto = sa.Length > 10 ? sa[10].Split(';') : "".Split('\0');

                // With a specific account and a stored list such as "3;5", the account set is
                // rebuilt from accounts 3 and 5. The currency comes from the first account found
                // while it is still empty. Otherwise `FillKonten` loads every account and resets
                // `KontoID` to -1.
                if (gAusw.KontoID != -1 && gAusw.AuswKonto.Length > 0 && sa.Length > 10 && sa[10].Length > 0)
                {
                    if (gKonten == null)
                    {
                        gKonten = new MibelixKonten();
                        gKonten.Fill(gDB);
                    }

                    string s = "";
                    clsKonto cK = new clsKonto();
                    KontoDaten kd = new KontoDaten();
                    gAusw.KontenClear();
                    for (int i = 0; i < gAusw.AuswKonto.Length; i++)
                    {
                        s = gAusw.AuswKonto[i].Trim();
                        if (s != "") 
                        {
                            // Non-numeric list entries make `Convert.ToInt16` throw; IDs not found
                            // in `gKonten` return null and are skipped.
                            kd = gKonten.ItemByID(Convert.ToInt16(s));
                            if (kd != null)
                            {
                                cK = new clsKonto();
                                cK.KontoID = kd.KontoID;
                                cK.Kontoname = kd.KontoName;
                                cK.Saldo = kd.Saldo;
                                gAusw.KontoSet(cK);
                                if (gAusw.Waehrung == "")
                                    gAusw.Waehrung = kd.KontoWährung;
                            }
                        }
                    }
                }
                else 
                    FillKonten();

                 // Without field 17 the cost centre stays -1, but a present field that fails
                 // `TryParse` sets `iKst` to 0.
                 short iKst = -1;
                 if (sa.Length > 17)
                     Int16.TryParse(sa[17], out iKst);
                 gAusw.Kostenstelle = iKst;
            }
        }

        /// <summary>
        /// Turns a numeric `Bereich` of 0–11 into its period name; other numbers give "aktuelles
        /// Kalenderjahr". Text that is not a number makes `Convert.ToInt16` throw, and the catch
        /// sets "letzte 12 Monate".
        /// </summary>
        static void GetBereichFromIndex()
        {
            try
            {
                switch (Convert.ToInt16(gAusw.Bereich))
                {
                    case  0: gAusw.Bereich = "aktuelles Kalenderjahr"; break;
                    case  1: gAusw.Bereich = "letztes Kalenderjahr";   break;
                    case  2: gAusw.Bereich = "aktueller Monat";        break;
                    case  3: gAusw.Bereich = "letzter Monat";          break;
                    case  4: gAusw.Bereich = "letzte 30 Tage";         break;
                    case  5: gAusw.Bereich = "aktuelles Quartal";      break;
                    case  6: gAusw.Bereich = "letztes Quartal";        break;
                    case  7: gAusw.Bereich = "letzte 3 Monate";        break;
                    case  8: gAusw.Bereich = "letzte 6 Monate";        break;
                    case  9: gAusw.Bereich = "letzte 9 Monate";        break;
                    case 10: gAusw.Bereich = "letzte 12 Monate";       break;
                    case 11: gAusw.Bereich = "alle";                   break;

                    default: gAusw.Bereich = "aktuelles Kalenderjahr"; break;
                }
            }
            catch
            {
                gAusw.Bereich = "letzte 12 Monate";
            }
        }

        /// <summary>
        /// Accepts the German and English words for true and false in any case, plus "1" and "0".
        /// Any other text goes to `Convert.ToBoolean`, and whatever that rejects yields false. A
        /// null argument throws at `ToUpper`, before the try.
        /// </summary>
        static bool GetAsBool(string s)
        {
            //wahr - falsch
            string sUp = s.ToUpper();
            if (sUp == "FALSCH")
                return false;
               
            else if (sUp == "FALSE")
                return false;
                
            else if (sUp == "WAHR")
                  return true;
                
            else if (sUp == "TRUE")
                    return true;

            else if (sUp == "0")
                     return false;

            else if (sUp == "1")
                    return true;
            else
            {
                try
                {
                    return Convert.ToBoolean(s);
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses the `ChartBkg` colour from the option serializer, or white when there is none. The
        /// hex text is parsed as unsigned and cast to `Int32`, so "FFFFFFFF" becomes -1. Any
        /// exception, including a null `gChart`, is ignored and leaves the chart colour unchanged.
        /// </summary>
        public static void SetChartBackground()
        {
            try
            {
                string sColor = "FFFFFF";
                Int32 iTmp = 0;

                Serialize.MibelixSerializer s = MibelixOption.Serializer;
                if (s != null)
                {
                    sColor = s.Colors.Farben.GetColorAsHex(Serialize.BanCoColors.eColors.ChartBkg);
                    iTmp = (Int32)Convert.ToUInt32(sColor, 16);
                }
                else
                {
                      iTmp = (Int32)Convert.ToUInt32(sColor, 16);
                }

                gChart.BackgroundColorAreaAsRgb = iTmp;
            }
            catch
            {
            }
        }


        /// <summary>
        /// Applies `gAusw.GraphSettings`, a semicolon list in the layout written by
        /// `GetChartLookAndFeel`. Empty settings, or any exception (null settings, fewer than six
        /// fields), leave the chart in its plain default state.
        /// </summary>
        public static void SetChartLookAndFeel()
        {
            try
            {
                SetChartBackground();
                if (String.IsNullOrEmpty(gAusw.GraphSettings.Trim()))
                {
                    gChart.BlackAndWhite = false;
                    gChart.ShowLegend = false;
                    gChart.ShowLabels = false;
                    gChart.ShowPercent = false;
                    gChart.ChartTypeAsInt = 0;
                }
                else
                {
                    string[] sField = gAusw.GraphSettings.Split(';');

                    // "0" here means black-and-white, the same inverted coding that
                    // `GetChartLookAndFeel` writes, so a round trip keeps the value.
                    gChart.BlackAndWhite = sField[3] == "0" ? true : false;
                    gChart.ShowLegend = GetAsBool(sField[4]);
                    gChart.ShowLabels = GetAsBool(sField[5]);

                    short iChartType = 0;
                    // The chart type is assigned only when it parses and differs from the current
                    // one; an unparsable field keeps the current type.
                    if (Int16.TryParse(sField[2], out iChartType))
                    {
                        if(iChartType != gChart.ChartTypeAsInt)
                             gChart.ChartTypeAsInt = (int)iChartType;
                    }

                    // Fields 7 and 8 are optional so shorter strings still load. Field 8 is also
                    // mirrored into the form's checkbox when the form exists.
                    if (sField.Length > 7)
                        gAusw.NurSumme = sField[7] == "1" ? true : false;

                    if (sField.Length > 8)
                        gAusw.NoSaldo = sField[8] == "1" ? true : false;

                    if (gfrmAusw != null)
                        gfrmAusw.vo.chkNoSaldo.IsChecked = gAusw.NoSaldo;
                }
            }
            catch
            {
                gChart.BlackAndWhite = false;
                gChart.ShowLegend = false;
                gChart.ShowLabels = false;
                gChart.ShowPercent = false;
                gChart.ChartTypeAsInt = 0;
            }


            // "0;1;0;0;1;1;0"
            // 0 - SetLookAndFeel, 
            // 1 - SetCategoryColors,
            // 2 - ChartType
            // 3 - BlackAndWhite
            // 4 - ShowLegend
            // 5 - ShowLabels
            // 6 - ShowPercent
            // 7 - NurSumme
        }

        /// <summary>
        /// Reverse of `SetChartLookAndFeel`: fields 0, 1 and 6 are fixed values and the others come
        /// from the chart and `gAusw`. For example, chart type 2, colour, legend on, labels off,
        /// `NurSumme` off and `NoSaldo` on give "0;1;2;1;1;0;0;0;1".
        /// </summary>
        public static void GetChartLookAndFeel()
        {
            string[] saField = new string[9];
            // "0;1;0;0;1;1;0"
            // 0 - SetLookAndFeel, 
            // 1 - SetCategoryColors,
            // 2 - ChartType
            // 3 - BlackAndWhite
            // 4 - ShowLegend
            // 5 - ShowLabels
            // 6 - ShowPercent
            // 7 - NurSumme

            saField[0] = "0";
            saField[1] = "1";
            saField[2] = gChart.ChartTypeAsInt.ToString();
            saField[3] = gChart.BlackAndWhite ? "0" : "1";
            saField[4] = gChart.ShowLegend ? "1" : "0";
            saField[5] = gChart.ShowLabels ? "1" : "0";
            saField[6] = "0";
            saField[7] = gAusw.NurSumme ? "1" : "0";
            saField[8] = gAusw.NoSaldo ? "1" : "0";

            gAusw.GraphSettings = String.Join(";", saField);
        }

        /// <summary>
        /// Builds the column label for the interval starting at `von`, using the same codes as
        /// `Darstellung`. Codes 1, 12, 365 and 52 get their own format, and any other code
        /// (including 3) falls through to a quarter label. For example, month 5 gives (4/3)+1 = 2,
        /// so the label is "Quartal 2 - " plus the two-digit year.
        /// </summary>
        public static string Zeitabschnitt(DateTime von, int iInterval)
        {
            // Monate
            // 365  Tage
            // 52   Wochen
            // 12   Jahre
            switch (iInterval)
            {
                case 1:   // Monate
                    return String.Format("{0:MMMM yy}", von);

                case 12:   // Jahre
                    return String.Format("{0:yyyy}", von);

                case 365:   // Tage
                    return String.Format("{0:dd-MM-yy}", von);

                case 52:   // Wochen
                    // The week number follows the German culture's calendar rule and first
                    // weekday, whatever the current culture is.
                    CultureInfo ci = new CultureInfo("de-DE");
                    var cal = ci.Calendar;
                    var rule = ci.DateTimeFormat.CalendarWeekRule;
                    var firstDayOfWeek = ci.DateTimeFormat.FirstDayOfWeek;

                    var woy = cal.GetWeekOfYear(von, rule, firstDayOfWeek);

                    string sRes = "KW " + woy;

                    // A January date in week 52 or 53 belongs to the previous year's week, so the
                    // year is taken from eight days earlier.
                    if (woy >= 52 && von.Month == 1)
                        sRes += String.Format(" - {0:yy}", von.AddDays(-8));
                    else
                          sRes += String.Format(" - {0:yy}", von);

                    return sRes;
            }

            // Quartal UND Jahr mit zweistelliger Jahreszahl für dieses Feld vereint

            int q1 = ((von.Month - 1) / 3) + 1;

            return ("Quartal " + q1.ToString() + String.Format(" - {0:yy}", von));
        }

        /// <summary>
        /// Closes any open `rsUms`, then reopens it for the account and period through
        /// `SQL.MakeSelectString`. Returns true only when rows exist. Without `gDB` it returns
        /// false silently. The message text depends on `gAusw.KontoID`, not on the `iKontoID`
        /// argument.
        /// </summary>
        public static bool OpenUmsatzRecordset(int iKontoID, DateTime dVon, 
                                                            DateTime dBis, bool bShow = true)
        {
            if (rsUms != null && rsUms.State() > 0)
                rsUms.Close();

            if (gDB != null)
            {
                string qs = SQL.MakeSelectString(iKontoID, dVon, dBis);
                rsUms = new RecordSet(qs, gDB);
                if (rsUms.RecordCount > 0)
                    return true;

                if (bShow && gModus != eModus.Start)
                {
                    if (gAusw.KontoID > 0)
                        System.Windows.Forms.MessageBox.Show("Zu diesem Konto gibt es keine Umsätze!", WizardTitle);
                    else
                        System.Windows.Forms.MessageBox.Show("In diesem Zeitraum (" + dVon.ToShortDateString() + " bis " + dBis.ToShortDateString() +
                                        ") gibt es keine Umsätze!", WizardTitle);
                }
            }
            return false;
        }

        /// <summary>
        /// Earliest booking date via `SQL.MakeMinString`, or `DateTime.MinValue` when there is no
        /// row or no value, so callers must check for that value. SQLite results are read by column
        /// name: first "MIN (Buchungsdatum)", then "Buchungsdatum". Other engines are read by the
        /// first field.
        /// </summary>
        public static DateTime GetFirstDateForKonto(int iKontoID)
        {
            string qs = SQL.MakeMinString(iKontoID);
            RecordSet rs = new RecordSet(qs, gDB);
            rs.MoveFirst();
            if (!rs.EOF)
            {
                if(gDB.IsSQLite())
                {
                    if(!string.IsNullOrEmpty(rs.GetValue("MIN (Buchungsdatum)")))
                        return MibelixProcs.ConvHbci2Date(rs.GetValue("MIN (Buchungsdatum)"));
                        else
                        if(!string.IsNullOrEmpty(rs.GetValue("Buchungsdatum")))
                            return MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum"));
                }
                else
                {
                    if (rs.GetField(0) != null)
                        return MibelixProcs.ConvHbci2Date(rs.GetField(0));
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Latest booking date, with the same `DateTime.MinValue` fallback. The SQLite branch reads
        /// only "Buchungsdatum" and tests it for null, not for empty.
        /// </summary>
        public static DateTime GetLastDateForKonto(int iKontoID)
        {
            string qs = SQL.MakeMaxString(iKontoID);
            RecordSet rs = new RecordSet(qs, gDB);
            rs.MoveFirst();
            if (!rs.EOF)
            {
                if (gDB.IsSQLite())
                {
                    if (rs.GetValue("Buchungsdatum") != null)
                        return MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum"));
                }
                else
                {
                    if (rs.GetField(0) != null)
                        return MibelixProcs.ConvHbci2Date(rs.GetField(0));
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Earliest booking date over all transactions, or only over the stored account list when
        /// `KontoID` is not -1. The list ["3", " 5"] gives "in (3,5)". An unparsable last entry
        /// leaves a trailing comma, which `TrimEnd` removes.
        /// </summary>
        public static DateTime GetDateFirstUmsatz()
        {
            string qs = "Select MIN(Buchungsdatum) from Umsätze";

            if (gAusw.KontoID != -1 && gAusw.AuswKonto.Length > 0)
            {
                qs = "Select MIN(Buchungsdatum) from Umsätze where KontoId in (";

                for (int i = 0; i < gAusw.AuswKonto.Length; i++)
                {
                    int iKto;
                    if (int.TryParse(gAusw.AuswKonto[i].Trim(), out iKto))
                        qs += iKto.ToString();

                    if (i < gAusw.AuswKonto.Count() - 1)
                        qs += ",";
                }

                qs = qs.Trim();
                qs = qs.TrimEnd(',');
                qs += ")";
            }

            using (RecordSet rs = new RecordSet(qs, gDB))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    if (rs.GetValue("MIN(Buchungsdatum)") != null)
                        return MibelixProcs.ConvHbci2Date(rs.GetValue("MIN(Buchungsdatum)"));
                }
            }
            return DateTime.MinValue;
        }


        /// <summary>
        /// Stores the current evaluation in table Daten. `Start` and `ChangeStart` update the
        /// single Typ 2 row; other modes update the row with `gAusw.ID`. When no row matches, a new
        /// one gets the highest ID plus one and Typ 2 or 1. `gResult` reports OK, or empty after an
        /// error, which is also shown in a message box.
        /// </summary>
        public static void SaveAuswertung(bool bChartLookAndFeel = true)
        {
            try
            {
                string s = Global.GetDataFromParameters(bChartLookAndFeel);

                string key = "";
                string sZusatz = "";


                string sQry = GetAuswSQL_Key(ref key, ref sZusatz);

                int iRows = gAusw.cData.Rows.Count;
                int iCols = gAusw.cData.Columns;

                // The key starts with the horizontal sum, the vertical sum and the last booking
                // ID, followed by a tab and the per-row keys from `GetAuswSQL_Key`. For example,
                // sums 2 and 1 with booking ID "B" give "2;1;B\t…".
                key = gAusw.cData.SumHoriz().ToString() + ";" + gAusw.cData.SumVert().ToString() + ";" + gLastBuchID + '\t' + key;

                // Daten holds the parameter string, a line break, then the grid text built by
                // `GetAuswSQL_Key`.
                s = s + "\r\n" + sZusatz;

                string qs = "SELECT * FROM Daten";
                if (gModus == eModus.ChangeStart || gModus == eModus.Start)
                    qs += " WHERE Typ = " + 2.ToString();
                else
                    qs += " WHERE ID = " + gAusw.ID.ToString();

                RecordSet rs = new RecordSet(qs, gDB);
                rs.MoveFirst();
                if (rs.EOF)
                {
                    RecordSet r1 = new RecordSet();
                    int id = r1.GetMax("ID", "Daten", gDB) + 1;
                    rs.AddNew();
                    rs.SetLong("ID", id);
                    if (gModus == eModus.ChangeStart || gModus == eModus.Start)
                        rs.SetLong("Typ", 2);
                    else
                        rs.SetLong("Typ", 1);
                }
                rs.SetValue("Titel", gAusw.Name);
                rs.SetValue("SQL", sQry);
                rs.SetValue("KEY", key);
                rs.SetValue("Daten", s);
                // Datum is the last booking date of the evaluated account, converted to HBCI
                // format.
                rs.SetValue("Datum", MibelixProcs.ConvDate2Hbci(Global.GetLastDateForKonto(gAusw.KontoID)));
                rs.Update();
                rs.Close();

                gResult = RESULT_OK;
            }
            catch (Exception ex)
            {
                gResult = RESULT_NOK;
                System.Windows.Forms.MessageBox.Show("Konnte Auswertung nicht speichern" + Environment.NewLine + ex.Message,
                                                        "Auswertung speichern");
            }
        }

        /// <summary>
        /// Writes 19 NUL-separated fields in the order `FillParameters` reads them; field 8 is
        /// always empty. Dates use the current culture's short format, and booleans are written as
        /// "True"/"False", which `GetAsBool` accepts. With `bChartLookAndFeel`, the graph settings
        /// are first refreshed from `gChart`, which then must not be null.
        /// </summary>
        public static string GetDataFromParameters(bool bChartLookAndFeel = true)
        {
            string[] s = new string[19];

            s[0] = gAusw.Name;
            s[1] = gAusw.KontoID.ToString();
            s[2] = ((int)gAusw.Variante).ToString();
            s[3] = gAusw.Darstellung.ToString();
            s[4] = gAusw.dVon.ToShortDateString();
            s[5] = gAusw.dBis.ToShortDateString();
            s[6] = gAusw.AnzeigeUms.ToString();
            s[7] = GetAuswahl();
            s[8] = "";
            s[9] = gAusw.Bereich;
            s[10] = GetKonten();
            if (bChartLookAndFeel)
               GetChartLookAndFeel();
            s[11] = gAusw.GraphSettings;
            s[12] = gAusw.BisString;
            s[13] = gAusw.AktMonth.ToString();
            s[14] = gAusw.Umbuchung.ToString();
            s[15] = gAusw.HauptKatSumme.ToString();
            s[16] = gAusw.EinzelKto.ToString();
            s[17] = gAusw.Kostenstelle.ToString();
            s[18] = gAusw.NoSaldo.ToString();

            return string.Join("\0", s);
        }

        /// <summary>
        /// Walks every row of `cData` and appends to the caller's strings. `sZusatz` gets the cell
        /// texts, NUL-separated, each row ending in CRLF. `sKey` gets "RowKey;0;RowData" plus a tab
        /// per row. The return value holds "SQL;SQLZusatz;Filter" per cell, NUL-separated, each row
        /// ending in a tab. One row of two cells gives "a;b;c\0d;e;f\t".
        /// </summary>
        private static string GetAuswSQL_Key(ref string sKey, ref string sZusatz)
        {
            string sQry = "";

            for (int iRow = 0; iRow < gAusw.cData.Rows.Count; iRow++)
            {
                sZusatz = sZusatz + gAusw.Data(iRow, 0);
                sQry   = sQry   + gAusw.cData.Rows[iRow].Data(0).SQL + ";" + gAusw.cData.Rows[iRow].Data(0).SQLZusatz;
                sQry   = sQry   + ";" + gAusw.cData.Rows[iRow].Data(0).Filter;
                sKey   = sKey   + gAusw.cData.Rows[iRow].RowKey.ToString() + ";0;" + gAusw.cData.Rows[iRow].RowData.ToString() + '\t';

                for (int iCol = 1; iCol < gAusw.cData.Columns; iCol++)
                {
                    sZusatz = sZusatz + "\0" + gAusw.Data(iRow, iCol);
                    sQry = sQry + "\0" + gAusw.cData.Rows[iRow].Data(iCol).SQL + ";" + gAusw.cData.Rows[iRow].Data(iCol).SQLZusatz;

                    sQry   = sQry   + ";" + gAusw.cData.Rows[iRow].Data(iCol).Filter;
                }
                sZusatz = sZusatz + "\r\n";
                sQry += '\t';           
            }

            return (sQry);
        }

        /// <summary>
        /// Maps the display code to its name and stores it in `DarstellungString`; any other code
        /// yields an empty string, which `VariantenString` then leaves out.
        /// </summary>
        public static string GetDarstellung()
        {
            string s = "";

            switch (gAusw.Darstellung)
            {
                case 1:  s = "Monatsvergleich"; break;
                case 3:  s = "Quartalsvergleich"; break;
                case 12: s = "Jahresvergleich"; break;
                case 52: s = "Wochenvergleich"; break;
                case 365: s = "Tagesvergleich"; break;
            }

            gAusw.DarstellungString = s;
            return s;
        }

        /// <summary>
        /// A positive `KontoID` gives that account's name, and a lookup miss throws; a negative one
        /// gives "alle Konten". Zero lists the names of `gAusw.Konten` by index, each followed by
        /// ", ", the last one included. The result is also stored in `Kontonamen`.
        /// </summary>
        public static string GetKontoNamen()
        {
            string s = "";
            int i = 0;
            if (gAusw.KontoID > 0)
                s = gKonten.ItemByID(gAusw.KontoID).KontoName;
            else if (gAusw.KontoID < 0)
                s = "alle Konten";
            else
            {
                foreach (clsKonto cb in gAusw.Konten)
                {
                    s += gAusw.KontoGet(i++).Kontoname + ", ";
                }
            }
            gAusw.Kontonamen = s;
            return s;
        }

        /// <summary>
        /// Joins the selected account IDs with ';' and drops the final separator, so IDs 3 and 5
        /// give "3;5", the form `FillParameters` splits again.
        /// </summary>
        private static string GetKonten()
        {
            string s = "";

            foreach (clsKonto cb in gAusw.Konten)
            {
                s += cb.KontoID.ToString() + ";";
            }

            if(s.Length > 0)
                s = s.Substring(0, s.Length - 1);
            return s;
        }

        /// <summary>
        /// Each value ends in a tab: recipient names for the three recipient variants, category IDs
        /// for the three category variants, and an empty string otherwise. This matches how
        /// `FillParameters` decides between IDs and names.
        /// </summary>
        private static string GetAuswahl()
        {
            string s = "";

            switch (gAusw.Variante)
            {
                case eVariante.EmpfängerVergleich:
                case eVariante.EmpfängerUmsätze:
                case eVariante.EmpfängerKategorie:
                    foreach (string cb in gAusw.AuswahlEmpf)
                    {
                        s += cb + '\t';
                    }
                    break;

                case eVariante.KategorieVergleich:
                case eVariante.KategorieUmsätze:
                case eVariante.KategorieEmpfänger:
                    foreach (int cb in gAusw.AuswahlIDs)
                    {
                        s += cb.ToString() + "\t";
                    }
                    break;
            }     

            
            return s;
        }

        /// <summary>
        /// Only delegates to `FillParameters`, with all its side effects on `gAusw`, the accounts
        /// and the chart.
        /// </summary>
        public static void ChangeAuswertung(string sData)
        {
            FillParameters(sData);
        }

        /// <summary>
        /// Fills the combo box with chart-able columns from header row 0. First come the interval
        /// columns before `iEdge`, then the trailing `mSumHoriz` sum columns except the percent
        /// columns. The last column is the fallback when nothing qualifies. For seven columns, two
        /// of them sums, and a variant other than `EmpfängerUmsätze`: `iEdge` is 4, so columns 1–3
        /// are added, then 5 and 6 unless they are percent columns.
        /// </summary>
        public static void FillChartBereich(MibelixComboBox cbo)
        {
            int iStart = 0;
            string s = "";
            cIntervals = new List<clsChartIntervals>();
            
            cIntervals.Clear();

            clsChartIntervals i;
            int iEdge = 0;

            // `EmpfängerUmsätze` has no sum and percent columns, so fewer trailing columns are cut
            // off.
            if (gAusw.Variante == eVariante.EmpfängerUmsätze)   // keine Summe und %
                iEdge = gAusw.cData.Columns == 3 ? gAusw.cData.Columns - 1 : gAusw.cData.Columns - 2;
            else
                iEdge = gAusw.cData.Columns == 4 ? gAusw.cData.Columns - 1 : gAusw.cData.Columns - 3;

            for (iStart = 1; iStart < iEdge; iStart++)
            {
                i = new clsChartIntervals();
                i.Interval = gAusw.Data(0, iStart);
                i.Index = iStart;
                cIntervals.Add(i);
            }

            for (iStart = gAusw.cData.Columns - gAusw.cData.mSumHoriz; iStart < gAusw.cData.Columns; iStart++)
            {
                s = gAusw.Data(0, iStart);

                if (s != COL_PCNTSUMME && s != COL_PCNTKAT)
                {
                    i = new clsChartIntervals();
                    i.Interval = gAusw.Data(0, iStart);
                    i.Index = iStart;
                    cIntervals.Add(i);
                }
            }

            if (cIntervals.Count < 1)
            {
                i = new clsChartIntervals();
                i.Interval = gAusw.Data(0, gAusw.cData.Columns - 1);
                i.Index = gAusw.cData.Columns - 1;
                cIntervals.Add(i);
            }

            // Items show `Interval`, `SelectedValue` is the column index, and the first entry is
            // preselected.
            cbo.ItemsSource = cIntervals;
            cbo.DisplayMemberPath = "Interval";
            cbo.SelectedValuePath = "Index";
            cbo.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds "Titel - Bereich - Darstellung - Kontonamen", leaving out the display part when
        /// it is empty. It also updates `Kontonamen` and `DarstellungString`. Any exception returns
        /// just the title.
        /// </summary>
        public static string VariantenString
        {
            get
            {
                try
                {
                    string sRes = "";
                    string sBeschreibung = gAusw.Titel;
                    string sKonten = "";
                    string sCategories = gAusw.Bereich;

                    sKonten = GetKontoNamen();
                    sRes = GetDarstellung();

                    if (sRes != "")
                        return (sBeschreibung + " - " + sCategories + " - " + sRes + " - " + sKonten);
                    else
                        return (sBeschreibung + " - " + sCategories + " - " + sKonten);
                }
                catch
                {
                    return gAusw.Titel;
                }
            }
        }

        /// <summary>
        /// Like `VariantenString`, but it adds the category IDs, each ending in ','. The four flags
        /// and the cost centre follow with no separators, e.g. "TrueFalseFalseTrue-1". A null ID
        /// list throws and returns the title.
        /// </summary>
        public static string VariantenInfoString   // wird zur Konfliktprüfung mit hinterlegten Auswertungen verwendet
        {
            get
            {
                try
                {
                    string sRes = "";
                    string sBeschreibung = gAusw.Titel;
                    string sKonten = "";
                    string sKategorien = "";
                    string sCategories = gAusw.Bereich;
                    string sRes2 = "";

                    sKonten = GetKontoNamen();
                        sRes = GetDarstellung();

                        if (gAusw.AuswahlIDs.Count > 0)
                        {
                            foreach (int i2 in gAusw.AuswahlIDs)
                            {
                                sKategorien += i2.ToString() + ",";
                            }
                        }

                    if (sRes != "")
                        sRes2 = (sBeschreibung + " - " + sCategories + " - " + sRes + " - " + sKonten + " - " + sKategorien);
                    else
                        sRes2 = (sBeschreibung + " - " + sCategories + " - " + sKonten + " - " + sKategorien);

                    sRes2 += gAusw.AktMonth.ToString();
                    sRes2 += gAusw.Umbuchung.ToString();
                    sRes2 += gAusw.EinzelKto.ToString();
                    sRes2 += gAusw.HauptKatSumme.ToString();
                    sRes2 += gAusw.Kostenstelle.ToString();

                    return sRes2;
                }
                catch
                {
                    return gAusw.Titel;
                }
            }
        }
         
        /// <summary>
        /// Opens the file at `sCurUserPath` in append mode for every call, writes one time-stamped
        /// line and closes it. IO errors reach the caller.
        /// </summary>
        public static void WriteProtokoll(string sText)
        {
                sr = new StreamWriter(sCurUserPath, true);
                sr.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss : ") + sText);
                sr.Close();
        }
         
    }
}
