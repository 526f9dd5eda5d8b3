using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using Microsoft.Win32;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Db;
using System.Collections.Generic;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Has no instance state; the one static field is a public flag, and data comes from User.Db
    /// and User.Kategorien or from the grids passed in.
    /// </summary>
    public static class clsBudget
    {
        #region Constants

        public const int BGT_FORM_ANZEIGE = 1;
        public const int BGT_FORM_LIFETIMER = 2;
        public const int BGT_FORM_LANGFORM = 3;
        public const int BGT_FORM_SOLLIST = 4;
        public const int BGT_FORM_DETAILS = 5;
        public const int BGT_FORM_PROJEKTION = 6;
        /// <summary>
        /// Full German month names; GetDateFromColumn accepts them alongside the short forms below
        /// when it parses column headers.
        /// </summary>
        public const string EINHEIT_JANUAR = "Januar";
        public const string EINHEIT_FEBRUAR = "Februar";
        public const string EINHEIT_MAERZ = "März";
        public const string EINHEIT_APRIL = "April";
        public const string EINHEIT_MAI = "Mai";
        public const string EINHEIT_JUNI = "Juni";
        public const string EINHEIT_JULI = "Juli";
        public const string EINHEIT_AUGUST = "August";
        public const string EINHEIT_SEPTEMBER = "September";
        public const string EINHEIT_OKTOBER = "Oktober";
        public const string EINHEIT_NOVEMBER = "November";
        public const string EINHEIT_DEZEMBER = "Dezember";

        /// <summary>
        /// Short month labels as grid headers may show them; several equal the full names.
        /// GetIndividuell compares only three-letter prefixes, so it uses these constants only
        /// where they are three letters long and literals elsewhere.
        /// </summary>
        public const string EINHEIT_JANUAR_KURZ = "Jan";
        public const string EINHEIT_FEBRUAR_KURZ = "Feb";
        public const string EINHEIT_MAERZ_KURZ = "März";
        public const string EINHEIT_APRIL_KURZ = "April";
        public const string EINHEIT_MAI_KURZ = "Mai";
        public const string EINHEIT_JUNI_KURZ = "Juni";
        public const string EINHEIT_JULI_KURZ = "Juli";
        public const string EINHEIT_AUGUST_KURZ = "Aug";
        public const string EINHEIT_SEPTEMBER_KURZ = "Sept";
        public const string EINHEIT_OKTOBER_KURZ = "Okt";
        public const string EINHEIT_NOVEMBER_KURZ = "Nov";
        public const string EINHEIT_DEZEMBER_KURZ = "Dez";

        public const string EINHEIT_JEWEILS = "jeweils ";
        public const string EINHEIT_AB = "ab ";
        public const string TURNUS_INDIVIDUELL = "Individuell";
        /// <summary>
        /// Turnus code for plans with individual per-month amounts; GetAngepassteBetrag and
        /// GetSollWerte branch on it to read the blocks in the Individuell column instead of
        /// applying the plain amount.
        /// </summary>
        public const int TURNUS_INDIVIDUELL_NUM = 999;

        /// <summary>
        /// Values of Planung.Status. AddParentIfNeeded with bAuto writes STAT_AUTOLAUF, and
        /// RemoveParentIfNotNeeded, HasUntergegliedeteZeroEinträge and IsAutoBudget query only rows
        /// with that value.
        /// </summary>
        public const int STAT_MANUELL = 0;
        public const int STAT_AUTOLAUF = 1;

        public const int BG_OUTLINE_LEVEL = 17;

        public const string BGT_SOLL_IST_INFO = "Info ";

        /// <summary>
        /// Display texts of account limit kinds; GetKontoLimitArt and SetKontoLimitArt map them to
        /// and from one-letter codes, and both fall back to the first kind for anything they do not
        /// know.
        /// </summary>
        public const string KTO_LIMIT_ART_E = "Einzelauftragslimit";
        public const string KTO_LIMIT_ART_T = "Tageslimit";
        public const string KTO_LIMIT_ART_W = "Wochenlimit";
        public const string KTO_LIMIT_ART_M = "Monatslimit";
        public const string KTO_LIMIT_ART_Z = "Zeitlimit";
        public const string BG_EXPAND = "";

        #endregion

        #region Properties
        /// <summary>
        /// Being a static field, a single value is shared by every caller in the process.
        /// </summary>
        public static bool gbUnkatChange = false;
        #endregion

        #region Functions

        /// <summary>
        /// Resolves a named date range through MibelixBereich and writes its bounds into von and
        /// bis; bAktMonat is passed straight to GetBereich. The result is true whenever GetBereich
        /// does not throw, so it does not signal an unknown range name.
        /// </summary>
        public static bool UmsBereichHolen(string BereichString, ref DateTime von, ref DateTime bis, bool bAktMonat)
        {
            MibelixBereich Bereich = new MibelixBereich();

            Bereich.GetBereich(BereichString, bAktMonat);
            von = Bereich.DatumVonAsDate;
            bis = Bereich.DatumBisAsDate;

            return true;
        }

        /// <summary>
        /// Chooses how a planned amount is computed for the month of dDate: the individual-turnus
        /// path, the stepped adjustment when Turnus is non-zero and sAnpassung has five tab fields,
        /// or else the stored amount, only formatted. With Turnus 0 the stored amount comes back
        /// even if sAnpassung is filled.
        /// </summary>
        public static string GetAngepassteBetrag(DateTime dDate, string sBetrag, long Turnus, DateTime sErstmals, DateTime sletztmals, string sAnpassung, string sIndividuell,
            bool bLifetimer = false, bool bLangform = false)
        {
            // An empty sAnpassung splits into one field, so it falls through to the unadjusted
            // amount.
            string[] ss = sAnpassung.Split('\t');

            // Tested before the field count, because individual plans use a four-field adjustment
            // that the five-field test below would reject.
            if (Turnus == TURNUS_INDIVIDUELL_NUM)
                return BetragAnpassenIndividuell(dDate, sBetrag, sErstmals, sletztmals, sAnpassung, sIndividuell, bLangform);

            if (Turnus != 0 && ss.Length == 5)
                return BetragAnpassen(dDate, sBetrag, sErstmals, sletztmals, sAnpassung);

            return MibelixProcs.FormatBetragOut(sBetrag);
        }

        /// <summary>
        /// Replays a stepped adjustment from sErstmals up to dDate. sAnpassung holds five
        /// tab-separated fields: step amount, frmBudgetNeu's cboPcnt index (0 = "%", 1 = "€"),
        /// direction (0 = growing), interval, and unit (non-zero means the interval is in years). For example
        /// "10\t1\t0\t1\t0" adds 10 every month, so 100 from January becomes 130 by April.
        /// </summary>
        private static string BetragAnpassen(DateTime dDate, string sBetrag, DateTime sErstmals, DateTime sletztmals, string sAnpassung)
        {
            // bStufen is set for the growing direction (field 2 equal to 0), bPercnt for percent
            // steps.
            bool bPercnt = false, bStufen = false;
            double fBetrag = 0, fToAdd = 0;
            bool bPositiv = false;
            int iInter = 0;

            string[] ss = sAnpassung.Split('\t');
            if (ss.Length == 5)
            {
                fBetrag = MibelixProcs.BetragWert(ss[0]);
                if (Convert.ToInt64(ss[1]) == 0)
                    bPercnt = true;
                if (Convert.ToInt64(ss[2]) == 0)
                    bStufen = true;

                iInter = Convert.ToInt32(ss[3]);
                // A non-zero unit turns a year interval into months, e.g. 2 years gives iInter 24,
                // so the loop below steps in months only.
                if (ss[4] != "0")
                    iInter *= 12;

            }
            else
            {
                return MibelixProcs.FormatBetragOut(sBetrag);
            }


            // The sign of the base amount sets the direction. "Growing" raises the magnitude of a
            // negative amount: -100 with a step of 10 or of 10 % becomes -110.
            double dBetrag = MibelixProcs.BetragWert(sBetrag);
            // A base of exactly 0 is treated as negative: growing by a fixed 10 makes it -10,
            // shrinking keeps it at 0, and percent steps stay 0 because they scale the magnitude.
            if (dBetrag > 0)
                bPositiv = true;

            DateTime dErst = sErstmals;
            DateTime dLetz = sletztmals;

            int mon2 = dErst.Month;
            int yea2 = dErst.Year;
            int day2 = dErst.Day;

            // Steps are anchored to the first day of the Erstmals month, so the day of Erstmals
            // plays no part and each step date is a 1st.
            DateTime dTemp = new DateTime(yea2, mon2, 1);

            // Whole calendar months from Erstmals to dDate, ignoring days: 31 January to 1 April
            // counts 3. A dDate before Erstmals gives a negative count and the loop body does not
            // run.
            int monthsBetween = (dDate.Year - dErst.Year) * 12 + dDate.Month - dErst.Month;

            // An interval that is not positive adjusts nothing.
            for (int i0 = 0; i0 <= monthsBetween && iInter > 0; i0 += iInter)
            {
                // Offset 0 is the base amount itself; adjustments start with the first full
                // interval.
                if (i0 > 0)
                {
                    // dTemp advances by one interval per pass, in step with i0.
                    dTemp = dTemp.AddMonths(iInter);
                    // && binds tighter than ||, so the dDate test applies even when Letztmals is
                    // DateTime.MinValue, which means no end. A step after Letztmals or after dDate
                    // ends the loop, leaving the amount at its last value.
                    if (dTemp > dLetz && dLetz != DateTime.MinValue || dTemp > dDate)
                        break;

                    // Percent steps take the current magnitude, so they compound: 100 growing by
                    // 10 % becomes 110, then 121.
                    if (bPercnt)
                        fToAdd = Math.Abs(dBetrag) * fBetrag / 100;
                    else
                        fToAdd = fBetrag;

                    // Growing moves the value away from zero in the direction of its sign; the
                    // inner if/else belongs to bPositiv.
                    if (bStufen)
                        if (bPositiv)
                            dBetrag += fToAdd;
                        else
                            dBetrag -= fToAdd;
                    else
                    {
                        // A shrinking amount is held at 0: an income never turns into an expense,
                        // nor an expense into an income.
                        if (bPositiv)
                        {
                            dBetrag -= fToAdd;
                            if (dBetrag < 0)
                                dBetrag = 0;
                        }
                        else
                            dBetrag = Math.Min(dBetrag + fToAdd, 0);
                    }

                }
            }

            return MibelixProcs.FormatBetragOut(dBetrag);
        }

        /// <summary>
        /// Computes an individual plan's amount: chooses a yearly block from sIndividuell, takes
        /// its value for the Letztmals month, and replays the four-field adjustment in sAnpassung
        /// from Erstmals to Letztmals. sBetrag holds only a sign here. The block's year comes from
        /// dDate, or from Letztmals when bLangform is set, while the month is taken from Letztmals
        /// in both cases.
        /// </summary>
        private static string BetragAnpassenIndividuell(DateTime dDate, string sBetrag, DateTime sErstmals, DateTime sletztmals, string sAnpassung, string sIndividuell, bool bLangform)
        {
            bool bPercnt = false, bStufen = false;
            double fBetrag = 0, fToAdd = 0, dBetrag;
            bool bPositiv = false;
            DateTime dErst, dLetz;

            int mon2 = 0;
            int yea2 = 0;
            int day2 = 0;
            int monthsBetween = 0;
            int compLast = 0;
            List<double> arrData = new List<double>();
            int intervall;
            string[] ss;
            int k = 0;
            int j = 0;
            // j stays -1 until some block qualifies as a fallback.
            j = -1;

            // Target year for the block search.
            if (bLangform)
                yea2 = sletztmals.Year;
            else
                yea2 = dDate.Year;

            ss = sIndividuell.Split('\t');

            // Looks for a block whose last field equals the target year. Meanwhile j tracks a
            // fallback: a block before the target year that is later than the block before it, or
            // the first block if its year is after the Erstmals year. With blocks for 2022 and
            // 2023 and target 2025, j ends at 1 and the 2023 block is used.
            for (k = 0; k < ss.Length; k++)
            {
                arrData = GetInduviduelMonths(ss[k]);
                // A block that fails to parse and has fewer than 13 fields ends the whole
                // calculation with "0".
                if (arrData == null)
                    return "0";

                if (arrData[arrData.Count - 1] == yea2)
                    break;
                else if (arrData[arrData.Count - 1] < yea2 && arrData[arrData.Count - 1] > compLast)
                    j = k;
                else if (k == 0 && arrData[arrData.Count - 1] > sErstmals.Year)
                    j = k;
                compLast = Convert.ToInt32(arrData[arrData.Count - 1]);
            }

            // k equals ss.Length only when no block matched; after a break arrData already holds
            // the matching block.
            if (k == ss.Length)
            {
                if (j < 0)
                {
                    // No match and no fallback returns the text "0", not passed through
                    // FormatBetragOut.
                    return "0";
                }
                else
                    arrData = GetInduviduelMonths(ss[j]);
            }

            dErst = sErstmals;
            dLetz = sletztmals;

            // The starting value is the block's entry for the Letztmals month, e.g. index 2 for a
            // March Letztmals; a Letztmals of DateTime.MinValue reads January.
            dBetrag = arrData[dLetz.Month - 1];

            ss = sAnpassung.Split('\t');

            // Individual plans carry four fields: step amount, 1 for percent, 0 for growing, and
            // an interval in months with no year unit.
            if (ss.Length == 4)
            {
                fBetrag = MibelixProcs.BetragWert(ss[0]);
                if (Convert.ToInt64(ss[1]) == 1)
                    bPercnt = true;
                if (Convert.ToInt64(ss[2]) == 0)
                    bStufen = true;
                intervall = Convert.ToInt32(ss[3]);
            }
            else
            {
                // Without four fields the block value is returned through double.ToString rather
                // than FormatBetragOut.
                return arrData[dLetz.Month - 1].ToString();
            }

            // Only the exact text "+" marks the plan as positive; "-" or anything else counts as
            // negative.
            if (sBetrag == "+")
                bPositiv = true;

            DateTime dTemp;

            mon2 = dErst.Month;
            yea2 = dErst.Year;
            day2 = dErst.Day;
            // The span here runs from Erstmals to Letztmals, not to dDate, so dDate only chooses
            // the block and the steps cover the plan's whole run.
            monthsBetween = (dLetz.Year - dErst.Year) * 12 + dLetz.Month - dErst.Month;

            for (int i0 = 0; i0 <= monthsBetween; i0 += intervall)
            {
                if (i0 > 0)
                {
                    // Each step date is rebuilt from the Erstmals month plus i0 months, e.g.
                    // Erstmals in March with intervall 3 gives June, September and so on.
                    dTemp = new DateTime(yea2, mon2, 1).AddMonths(i0);
                    if (dTemp > dLetz)
                        break;

                    // Percent steps are taken of the current signed value, so they compound.
                    if (bPercnt)
                        fToAdd = dBetrag * fBetrag / 100;
                    else
                        fToAdd = fBetrag;

                    if (bStufen)
                        if (bPositiv)
                            dBetrag += fToAdd;
                        else
                            dBetrag -= fToAdd;
                    else
                    {
                        // A positive value is held at 0 when shrinking; a negative value growing
                        // towards zero has no such cap here.
                        if (bPositiv)
                        {
                            dBetrag -= fToAdd;
                            if (dBetrag < 0)
                                dBetrag = 0;
                        }
                        else
                            dBetrag += fToAdd;
                    }
                }
            }


            return MibelixProcs.FormatBetragOut(dBetrag);
        }

        /// <summary>
        /// Sums an individual plan over the current calendar year: chooses a block as
        /// BetragAnpassenIndividuell does, with the current year as target, adds the month values
        /// whose test date lies between Erstmals and Letztmals, then applies the four-field
        /// adjustment to that yearly sum. Dates arrive as Hbci strings read by ConvHbci2Date.
        /// </summary>
        private static double BetragAnpassenIndividuellLifetimer(string sBetrag, string sErstmals, string sletztmals, string sAnpassung, string sIndividuell)
        {
            bool bPercnt = false, bStufen = false;
            double fBetrag = 0, fToAdd = 0, dBetrag = 0;
            bool bPositiv = false;
            DateTime dErst, dLetz, d;

            int mon2 = 0;
            int yea2 = DateTime.Now.Year;
            int day2 = 0;
            int monthsBetween = 0;
            int compLast = 0;
            List<double> arrData = new List<double>();
            int intervall;
            string[] ss;
            int k = 0;
            int j = 0;
            j = -1;


            ss = sIndividuell.Split('\t');

            // Same block search and fallback as in BetragAnpassenIndividuell, with the Erstmals
            // year parsed from the string.
            for (k = 0; k < ss.Length; k++)
            {
                arrData = GetInduviduelMonths(ss[k]);
                if (arrData == null)
                    return 0;

                if (arrData[arrData.Count - 1] == yea2)
                    break;
                else if (arrData[arrData.Count - 1] < yea2 && arrData[arrData.Count - 1] > compLast)
                    j = k;
                else if (k == 0 && arrData[arrData.Count - 1] > MibelixProcs.ConvHbci2Date(sErstmals).Year)
                    j = k;
                compLast = Convert.ToInt32(arrData[arrData.Count - 1]);
            }

            if (k == ss.Length)
            {
                if (j < 0)
                {
                    return 0;
                }
                else
                    arrData = GetInduviduelMonths(ss[j]);
            }

            dErst = MibelixProcs.ConvHbci2Date(sErstmals);

            mon2 = dErst.Month;
            yea2 = dErst.Year;
            day2 = dErst.Day;

            // An empty Letztmals stands for 31 December of the current year.
            if (sletztmals == "")
                dLetz = new DateTime(DateTime.Now.Year, 12, 31);
            else
                dLetz = MibelixProcs.ConvHbci2Date(sletztmals);

            for (k = 1; k <= 12; k++)
            {
                // The test date uses the day of the first date in each month (the month's last day
                // if it is shorter). The first month therefore counts only if that day is not before
                // the start day.
                d = new DateTime(DateTime.Now.Year, k, Math.Min(day2, DateTime.DaysInMonth(DateTime.Now.Year, k)));
                // Example: Erstmals 15 March of this year and no Letztmals include March through
                // December, since each test date falls on the 15th, giving ten month values.
                if (d >= dErst && d <= dLetz)
                    dBetrag += arrData[k - 1];
            }

            ss = sAnpassung.Split('\t');

            if (ss.Length == 4)
            {
                fBetrag = MibelixProcs.BetragWert(ss[0]);
                if (Convert.ToInt32(ss[1]) == 1)
                    bPercnt = true;
                if (Convert.ToInt32(ss[2]) == 0)
                    bStufen = true;

                intervall = Convert.ToInt32(ss[3]);


            }
            else
            {
                // Without four adjustment fields the yearly sum is returned unadjusted.
                return dBetrag;
            }

            if (sBetrag == "+")
                bPositiv = true;

            DateTime dTemp;

            mon2 = dErst.Month;
            yea2 = dErst.Year;
            day2 = dErst.Day;
            // The span carries one month more than in BetragAnpassenIndividuell, e.g. January to
            // December of one year gives 12 instead of 11.
            monthsBetween = (dLetz.Year - dErst.Year) * 12 + dLetz.Month - dErst.Month + 1;

            for (int i0 = 0; i0 <= monthsBetween; i0 += intervall)
            {
                if (i0 > 0)
                {
                    dTemp = new DateTime(yea2, mon2, 1).AddMonths(i0);
                    if (dTemp > dLetz)
                        break;

                    // Percent steps apply to the running yearly sum, not to a single month value.
                    if (bPercnt)
                        fToAdd = dBetrag * fBetrag / 100;
                    else
                        fToAdd = fBetrag;

                    if (bStufen)
                        if (bPositiv)
                            dBetrag += fToAdd;
                        else
                            dBetrag -= fToAdd;
                    else
                    {
                        if (bPositiv)
                        {
                            dBetrag -= fToAdd;
                            if (dBetrag < 0)
                                dBetrag = 0;
                        }
                        else
                            dBetrag += fToAdd;
                    }
                }
            }

            return dBetrag;
        }

        /// <summary>
        /// Reads one category's row from an evaluation window and packs it into the individual-plan
        /// text: fourteen '*'-joined fields with the grid's monthly values at their calendar month
        /// index, index 12 left empty and the current year last. Returns "" when no row carries
        /// KatID as RowData.
        /// </summary>
        public static string GetIndividuell(frmAuswertung ausw, long KatID)
        {
            int row;
            int colQuery = 0, year = 0;
            string[] months;
            int monthIndex = 0, punearlier = 0;
            int row2 = 0;

            // Row 0 is skipped, so row2 == 0 after the loop also means that no row matched.
            for (row = 1; row <= ausw.Data.Rows.Count - 1; row++)
            {
                if (KatID == ausw.AuswertungData.cData.Data(row).RowData)
                {
                    row2 = row;
                    break;
                }
            }

            if (row2 == 0)
                return "";

            months = new string[14];

            months[13] = DateTime.Now.Year.ToString();

            // The newest month column is taken as two before the column count, e.g. column 13 of
            // 15.
            colQuery = ausw.AuswertungData.cData.Columns - 2;

            // Only the first three characters of that header are matched, covering German and
            // English spellings; an unrecognised header leaves monthIndex at 0 (January), and a
            // header shorter than three characters makes Substring throw.
            switch (ausw.AuswertungData.cData.Data(0).Data(colQuery).Data.Substring(0, 3))
            {
                case EINHEIT_JANUAR_KURZ:
                    monthIndex = 0;
                    break;
                case EINHEIT_FEBRUAR_KURZ:
                    monthIndex = 1;
                    break;
                case "Mär":
                case "Mrz":
                case "Mar":
                    monthIndex = 2;
                    break;
                case "Apr":
                    monthIndex = 3;
                    break;
                case "Mai":
                case "May":
                    monthIndex = 4;
                    break;
                case "Jun":
                    monthIndex = 5;
                    break;
                case "Jul":
                    monthIndex = 6;
                    break;
                case EINHEIT_AUGUST_KURZ:
                    monthIndex = 7;
                    break;
                case "Sep":
                    monthIndex = 8;
                    break;
                case EINHEIT_OKTOBER_KURZ:
                case "Oct":
                    monthIndex = 9;
                    break;
                case EINHEIT_NOVEMBER_KURZ:
                    monthIndex = 10;
                    break;
                case EINHEIT_DEZEMBER_KURZ:
                case "Dec":
                    monthIndex = 11;
                    break;
            }

            // Walks the columns backwards from the newest: values fill monthIndex down to January
            // first, then December down to monthIndex + 1. A window ending in March fills March,
            // February, January, then December, November and so on. Column 0 is never read, and
            // months without a column stay null.
            for (year = monthIndex; year >= 0; year += -1)
            {
                if (colQuery - punearlier > 0)
                {
                    months[year] = ausw.AuswertungData.cData.Data(row2).Data(colQuery - punearlier).Data;
                    punearlier++;
                }
                else
                {
                    break;
                }
            }

            for (year = 11; year >= monthIndex + 1; year += -1)
            {
                if (colQuery - punearlier > 0)
                {
                    months[year] = ausw.AuswertungData.cData.Data(row2).Data(colQuery - punearlier).Data;
                    punearlier++;
                }
                else
                {
                    break;
                }
            }

            // Null entries join as empty text, so unfilled months and index 12 appear as empty
            // fields between the asterisks.
            return string.Join("*", months);
        }

        /// <summary>
        /// Returns an individual plan's value for colDate: the single month value when bMonat is
        /// set, otherwise a sum over the block's months limited by colLast, optionally stepped by a
        /// four-field adjustment counted from datErst. The block is the one whose year equals
        /// colDate.Year.
        /// </summary>
        public static double GetIndividuelMonthlyAmount(string sIndividuell, DateTime datErst, DateTime colDate, DateTime colLast, bool bMonat, string sAnpassung, bool bFirst = false)
        {
            List<double> arrData = new List<double>();
            string[] ss;
            int j = 0;
            int k = 0;
            int yea2 = 0;
            double dBetrag = 0;

            j = 0;

            ss = sIndividuell.Split('\t');

            yea2 = colDate.Year;

            // A block that cannot be read returns 0 before any later block is considered.
            for (k = 0; k < ss.Length; k++)
            {
                arrData = GetInduviduelMonths(ss[k]);
                if (arrData == null)
                    return 0;

                if (arrData[arrData.Count - 1] == yea2)
                {
                    j = k;
                    break;
                }
            }

            if (k > ss.Length)
                j = ss.Length - 1;

            // Without a matching year j stays 0 and the first block is used, e.g. blocks for 2024
            // and 2025 give the 2024 values for a 2027 column.
            arrData = GetInduviduelMonths(ss[j]);
            if (arrData == null)
                return 0;

            if (!bMonat)
            {
                // A colLast of DateTime.MinValue means no end, so the whole year counts.
                if (colLast != DateTime.MinValue)
                {
                    // After the end year nothing is planned; in the end year only months up to
                    // colLast's month are summed, e.g. a June end adds the first six values.
                    if (yea2 > colLast.Year)
                        dBetrag = 0;
                    else if (yea2 == colLast.Year)
                    {
                        // Month k (1 to 12) is at index k - 1 of a block; the year is last.
                        for (k = 1; k <= colLast.Month; k++)
                            dBetrag += arrData[k - 1];
                    }
                    else
                    {
                        for (k = 1; k < 13; k++)
                            dBetrag += arrData[k - 1];
                    }
                }
                else
                {
                    for (k = 1; k < 13; k++)
                        dBetrag += arrData[k - 1];
                }
            }
            else
            {
                // Monthly mode takes the colDate month directly and ignores colLast; GetSollWerte
                // skips months after Letztmals on its own.
                k = colDate.Month;
                dBetrag = arrData[k - 1];
            }

            // The adjustment applies only to yearly sums, and bFirst turns it off.
            if (sAnpassung != "" && !bMonat && !bFirst)
            {
                int intervall = 0;
                bool bPercnt = false, bStufen = false;
                double fBetrag = 0, fToAdd = 0;
                bool bPositiv = false;

                ss = sAnpassung.Split('\t');

                if (ss.Length == 4)
                {
                    fBetrag = MibelixProcs.BetragWert(ss[0]);
                    if (Convert.ToInt32(ss[1]) == 1)
                        bPercnt = true;
                    if (Convert.ToInt32(ss[2]) == 0)
                        bStufen = true;
                    intervall = Convert.ToInt32(ss[3]);
                    // The step is fixed once before the loop, as a percent of the starting yearly
                    // sum or twelve times the monthly step, so every step adds the same amount and
                    // percent steps do not compound.
                    if (bPercnt)
                        fToAdd = dBetrag * fBetrag / 100;
                    else if (bMonat)
                        fToAdd = fBetrag * 12;
                    else
                        fToAdd = fBetrag * 12;

                    // Whole months from datErst to the column; one step is applied per full
                    // interval, e.g. 24 months with intervall 12 gives two steps.
                    int monthsBetween = (colDate.Year - datErst.Year) * 12 + colDate.Month - datErst.Month;

                    // The direction follows the sign of the yearly sum; a sum of 0 counts as
                    // negative.
                    if (dBetrag > 0)
                        bPositiv = true;

                    for (int i0 = 0; i0 <= monthsBetween; i0 += intervall)
                    {
                        if (i0 > 0)
                        {
                            if (bStufen)
                                if (bPositiv)
                                    dBetrag += fToAdd;
                                else
                                    dBetrag -= fToAdd;
                            else
                            {
                                if (bPositiv)
                                {
                                    dBetrag -= fToAdd;
                                    if (dBetrag < 0)
                                        dBetrag = 0;
                                }
                                else
                                    dBetrag += fToAdd;
                            }
                        }
                    }

                }

            }

            return dBetrag;
        }

        /// <summary>
        /// Turns a plain planned amount into the value of a grid column. Without a four-field
        /// sAnpassung it returns Betrag, 0 once Letztmals lies before the column, or in yearly mode
        /// Betrag times the occurrence count from GetFactor. With an adjustment it replays steps
        /// from Erstmals up to colDate; in yearly mode it totals the stepped values that fall in
        /// the column's year. sErstmals is an Hbci string, sletztmals a DateTime.
        /// </summary>
        public static double GetAngepassteMonthlyAmount(double Betrag, string sAnpassung, int Turnus, string sErstmals, DateTime sletztmals, DateTime colDate, bool bMonat)
        {
            DateTime dErst, dLetz;
            double dFaktor = 0;
            int yea2 = 0, monthIndex = 0;
            string[] ss;
            bool bPercnt = false, bStufen = false;
            double fBetrag = 0, fToAdd = 0;
            bool bPositiv = false;
            int intervall = 0;

            ss = sAnpassung.Split('\t');

            if (ss.Length == 4)
            {
                fBetrag = MibelixProcs.BetragWert(ss[0]);
                if (Convert.ToInt32(ss[1]) == 1)
                    bPercnt = true;
                if (Convert.ToInt32(ss[2]) == 0)
                    bStufen = true;

                intervall = Convert.ToInt32(ss[3]);
            }
            else
            {

                if (bMonat)
                {
                    // In monthly mode the turnus only decides whether the end is compared by year
                    // or by exact date; the amount itself is not scaled.
                    if (Turnus != 0 && Turnus != 1 && Turnus != TURNUS_INDIVIDUELL_NUM)
                    {
                        // A Letztmals year of 1920 or earlier counts as no end date, here and in
                        // the tests below.
                        if (sletztmals.Year < colDate.Year && sletztmals.Year > 1920)
                        {
                            return 0;
                        }

                        dFaktor = 1;

                        return dFaktor * Betrag;
                    }
                    else
                    {
                        if (sletztmals < colDate && sletztmals.Year > 1920)
                            return 0;
                        else
                            return Betrag;
                    }
                }
                else
                {
                    // Yearly mode scales by occurrences only for turnus values other than 0, 12
                    // and the individual code; those three return Betrag unchanged.
                    if (Turnus != 0 && Turnus != 12 && Turnus != TURNUS_INDIVIDUELL_NUM)
                    {
                        if (sletztmals.Year < colDate.Year && sletztmals.Year > 1920)
                        {
                            return 0;
                        }

                        // Pulling colDate back to Letztmals limits the count to occurrences up to
                        // the end date.
                        if (sletztmals < colDate && sletztmals.Year > 1920)
                            colDate = sletztmals;

                        // The turnus goes through clsSammel's text form and back before GetFactor
                        // counts its occurrences in the year; an unset Letztmals is passed as
                        // empty text.
                        dFaktor = GetFactor(clsSammel.GetTurnusFromText(clsSammel.GetTurnusAsText(Turnus)), MibelixProcs.ConvHbci2DateString(sErstmals), sletztmals.Year > 1920 ? MibelixProcs.ConvDate2String(sletztmals) : "", MibelixProcs.ConvDate2Hbci(colDate), bMonat);


                        return dFaktor * Betrag;
                    }
                    else
                        return Betrag;
                }
            }

            // The direction follows the sign of Betrag; 0 counts as negative.
            if (Betrag > 0)
                bPositiv = true;

            dErst = MibelixProcs.ConvHbci2Date(sErstmals);
            dLetz = colDate;

            // A column before Erstmals gets the unadjusted amount.
            if (dErst > dLetz)
            {
                return Betrag;
            }

            monthIndex = dErst.Month;
            yea2 = dErst.Year;
            int day2 = dErst.Day;

            // Steps are counted in whole months from Erstmals to the column date.
            int monthsBetween = (colDate.Year - dErst.Year) * 12 + colDate.Month - dErst.Month;
            int counter = 0;

            double pBetrag = Betrag;
            double pDiffBetrag = 0;

            // In yearly mode with Erstmals in the column's year, pDiffBetrag starts from the base
            // amount and collects each later step in that year, so the result is a yearly total
            // rather than one amount.
            if (!bMonat && dErst.Year == dLetz.Year)
                pDiffBetrag = Betrag;

            // Example, yearly mode: Betrag 100, growing by a fixed 10 every 3 months from January
            // of the column year to a December column. Steps in April, July and October give 110,
            // 120 and 130, and pDiffBetrag sums 100 + 110 + 120 + 130 = 460.
            for (int i0 = 0; i0 <= monthsBetween; i0 += intervall)
            {
                if (i0 > 0)
                {
                    // colDate is reused as the step date; dLetz keeps the original column date for
                    // the end test.
                    colDate = new DateTime(yea2, monthIndex, 1).AddMonths(i0);
                    if (colDate > dLetz && dLetz > DateTime.MinValue)
                        break;
                    counter++;

                    // Percent steps take the running total in pDiffBetrag as their base and reset
                    // pBetrag to it; while pDiffBetrag is not positive they use the current
                    // Betrag.
                    if (bPercnt)
                    {
                        if (pDiffBetrag > 0)
                        {
                            fToAdd = pDiffBetrag * fBetrag / 100;
                            pBetrag = pDiffBetrag;
                        }
                        else
                            fToAdd = Betrag * fBetrag / 100;
                    }
                    else if (bMonat)
                        fToAdd = fBetrag * counter;
                    else
                        fToAdd = fBetrag * counter;

                    // Each result starts from pBetrag, not from the previous step, and fixed steps
                    // are multiplied by counter, so they grow linearly: base + counter × step,
                    // e.g. 110, 120, 130 for a base of 100 and a step of 10.
                    if (bStufen)
                        if (bPositiv)
                            Betrag = pBetrag + fToAdd;
                        else
                            Betrag = pBetrag - fToAdd;
                    else
                    {
                        if (bPositiv)
                        {
                            Betrag = pBetrag - fToAdd;
                            if (Betrag < 0)
                                Betrag = 0;
                        }
                        else
                            Betrag = pBetrag + fToAdd;
                    }

                    // In monthly mode pDiffBetrag just holds the latest amount; in yearly mode
                    // only steps landing in the column's year are added to it.
                    if (bMonat)
                        pDiffBetrag = Betrag;
                    else
                    {
                        colDate = new DateTime(yea2, monthIndex, 1).AddMonths(i0);
                        if (colDate.Year == dLetz.Year)
                            pDiffBetrag += Betrag;
                    }
                }
            }
            // If nothing was collected, e.g. Erstmals in an earlier year and no step in the
            // column's year, the latest stepped amount is returned.
            if (pDiffBetrag == 0)
                pDiffBetrag = Betrag;
            return pDiffBetrag;
        }

        /// <summary>
        /// Parses one '*'-separated block into doubles. A fully numeric block is returned as it is,
        /// whatever its length. If any field fails to parse, a block of fewer than 13 fields gives
        /// null and a longer one keeps 0 for each unreadable field; the fourteen-field text from
        /// GetIndividuell, with its empty field, takes this second path.
        /// </summary>
        public static List<double> GetInduviduelMonths(string arr)
        {
            List<double> doubleList = new List<double>();

            try
            {
                // double.Parse uses the current culture, so the decimal separator follows the
                // user's regional settings.
                return arr.Split('*').Select(i => double.Parse(i)).ToList();
            }
            catch
            {
                string[] splittedVal = arr.Split('*');

                if (splittedVal.Length < 13)
                    return null;

                double value = 0;

                for (int x = 0; x < splittedVal.Length; x++)
                    doubleList.Add(double.TryParse(splittedVal[x], out value) ? value : 0);
            }

            return doubleList;
        }

        /// <summary>
        /// Builds German text naming the months of a recurring entry, starting from month index
        /// einheit (0 is January): Turnus 3 lists four months three apart, Turnus 6 two months six
        /// apart, any other turnus one month. einheit 1 with Turnus 3 gives "im Februar, Mai,
        /// August und November".
        /// </summary>
        public static string GetBemerkungAsText(long einheit, long Turnus)
        {
            string spretvalue;
            long nLoops;
            long nLoopIncr;

            if (Turnus == 3)
            {
                nLoops = 4;
                nLoopIncr = 3;
            }
            else if (Turnus == 6)
            {
                nLoops = 2;
                nLoopIncr = 6;
            }
            else
            {
                nLoops = 1;
                nLoopIncr = 12;
            }
            spretvalue = "im ";

            // Reduces einheit to the earliest month of its cycle, e.g. 8 with Turnus 6 becomes 2,
            // so the list starts at März.
            while (true)
            {
                if (einheit - nLoopIncr >= 0)
                    einheit -= nLoopIncr;
                else
                    break;
            }

            for (var i = 1; i <= nLoops; i++)
            {
                // A value outside 0 to 11 adds no month name but still advances.
                switch (einheit)
                {
                    case 0:
                        spretvalue += "Januar, ";
                        break;
                    case 1:
                        spretvalue += "Februar, ";
                        break;
                    case 2:
                        spretvalue += "März, ";
                        break;
                    case 3:
                        spretvalue += "April, ";
                        break;
                    case 4:
                        spretvalue += "Mai, ";
                        break;
                    case 5:
                        spretvalue += "Juni, ";
                        break;
                    case 6:
                        spretvalue += "Juli, ";
                        break;
                    case 7:
                        spretvalue += "August, ";
                        break;
                    case 8:
                        spretvalue += "September, ";
                        break;
                    case 9:
                        spretvalue += "Oktober, ";
                        break;
                    case 10:
                        spretvalue += "November, ";
                        break;
                    case 11:
                        spretvalue += "Dezember, ";
                        break;
                }

                einheit += nLoopIncr;
                if (einheit > 11)
                    einheit -= 12;

                // Before the last month the trailing ", " is replaced by " und ".
                if (nLoopIncr != 12 && i == nLoops - 1)
                    spretvalue = spretvalue.Substring(0, spretvalue.Length - 2) + " und ";
            }

            // Removes the final ", "; with a single month the result reads like "im März".
            return spretvalue.Substring(0, spretvalue.Length - 2);
        }

        /// <summary>
        /// Counts how many of iLoop occurrences, starting at month number einheit and Turnus months
        /// apart, fall in a window of months. Without bShowThisYear a month counts when it lies
        /// between dErst.Month and dLast.Month, or after dLast.Month when dLast is in a later year;
        /// with it, months outside that range count. einheit 2, Turnus 3, iLoop 4 and a
        /// February-to-August window of one year try 2, 5, 8 and 11 and give 3.
        /// </summary>
        public static int GetStepsThisYear(int einheit, int Turnus, int iLoop, DateTime dErst, DateTime dLast, bool bShowThisYear)
        {
            int k = 0;
            int countMonths = 0;
            int monthIndex = 0;

            for (k = 0; k <= iLoop - 1; k++)
            {
                monthIndex = k * Turnus + einheit;

                // Months past 12 end the count, so occurrences do not wrap into the next year.
                if (monthIndex > 12)
                    break;

                if (bShowThisYear)
                {
                    if (!(monthIndex >= dErst.Month && monthIndex <= dLast.Month))
                        countMonths += 1;
                }
                else
                {
                    if (monthIndex >= dErst.Month && monthIndex <= dLast.Month || monthIndex > dLast.Month && dLast.Year > dErst.Year)
                        countMonths += 1;
                }

                if (einheit > 11)
                    einheit -= 12;
            }

            return countMonths;
        }

        /// <summary>
        /// Turns a five-field adjustment into readable German text. Field 1 picks % (0) or EUR, field 2
        /// picks growing or shrinking, and fields 3 and 4 give the interval and whether it is in
        /// months or years. An interval of 1 is written as "jeden Monat" or "jedes Jahr".
        /// </summary>
        public static string GetAnpassungAsText(string sText)
        {
            string[] ss;
            string s = "";

            // Blank or whitespace-only text, or a count other than five fields, gives "".
            if (sText.Trim() != "")
            {
                ss = sText.Split('\t');
                if (ss.Length == 5)
                {
                    s = MibelixProcs.FormatBetragOut(ss[0]);
                    if (Convert.ToInt32(ss[1]) == 0)
                        s += " % ";
                    else
                        s += " EUR ";

                    if (Convert.ToInt32(ss[2]) == 0)
                        s += " zunehmend ";
                    else
                        s += " abnehmend ";

                    // Only the literal "1" gets the singular wording; any other interval text,
                    // "01" included, uses the "alle" form.
                    if (ss[3] == "1")
                    {
                        if (Convert.ToInt32(ss[4]) == 0)
                            s += "jeden Monat";
                        else
                            s += "jedes Jahr";
                    }
                    else
                    {
                        s = s + " alle " + ss[3];
                        if (Convert.ToInt32(ss[4]) == 0)
                            s += " Monat(e)";
                        else
                            s += " Jahr(e)";
                    }

                }
            }

            return s;
        }

        /// <summary>
        /// Labels grid column COL counted from today, either as a short German month with its year
        /// or as a year.
        /// </summary>
        public static string GetXLabel(int COL, bool bMonat)
        {
            DateTime d = DateTime.Now;

            if (bMonat)
            {
                // AddMonths also carries the year, e.g. COL 2 in November gives "Jan" with the
                // following year.
                d = d.AddMonths(COL);

                switch (d.Month)
                {
                    case 1:
                        return "Jan " + d.Year.ToString();
                    case 2:
                        return "Feb " + d.Year.ToString();
                    case 3:
                        return "März " + d.Year.ToString();
                    case 4:
                        return "April " + d.Year.ToString();
                    case 5:
                        return "Mai " + d.Year.ToString();
                    case 6:
                        return "Juni " + d.Year.ToString();
                    case 7:
                        return "Juli " + d.Year.ToString();
                    case 8:
                        return "Aug " + d.Year.ToString();
                    case 9:
                        return "Sept " + d.Year.ToString();
                    case 10:
                        return "Okt " + d.Year.ToString();
                    case 11:
                        return "Nov " + d.Year.ToString();
                    case 12:
                        return "Dez " + d.Year.ToString();
                }
            }
            else
            {
                // Yearly mode: COL 0 is the current year and COL 1 the next, unlike
                // GetDateForAuswertung, where COL 1 is the current year.
                return (d.Year + COL).ToString();
            }

            return "Dez " + d.Year.ToString();
        }

        /// <summary>
        /// Finds the earliest Buchungsdatum on or after dVon for a category, looking first in
        /// Umsätze and in UmsZusatz only when Umsätze has none; DateTime.MinValue means neither
        /// table has one.
        /// </summary>
        public static DateTime GetFirstDateForKategorie(long KatID, DateTime dVon)
        {
            RecordSet rs = null;

            rs = new RecordSet("select * from Umsätze where Kategorie = " + KatID + " and Buchungsdatum >= '" + MibelixProcs.ConvDate2Hbci(dVon) + "' order by BuchungsDatum", User.Db);
            if (rs.State() == eStates.OPEN & !rs.EOF)
            {
                // The query orders by BuchungsDatum, so the first row holds the earliest date.
                rs.MoveFirst();
                return MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum"));
            }
            else
            {
                rs.Close();
                // Same query against UmsZusatz, reached only when the first recordset is not open
                // or is empty.
                rs = new RecordSet("select * from UmsZusatz where Kategorie = " + KatID + " and Buchungsdatum >= '" + MibelixProcs.ConvDate2Hbci(dVon) + "' order by BuchungsDatum", User.Db);
                if (rs.State() == eStates.OPEN & !rs.EOF)
                {
                    rs.MoveFirst();
                    return MibelixProcs.ConvHbci2Date(rs.GetValue("Buchungsdatum"));
                }
                else
                    return DateTime.MinValue;
            }
        }

        /// <summary>
        /// If there is a Untergruppe existing, add automatically the parent if not available
        /// for Income and Expense
        /// </summary>
        /// <param name="KatID"></param>
        public static void AddParentIfNeeded(int KatID, bool bAuto = true)
        {
            int parent = User.Kategorien.ItemById(KatID).ParentID;
            // IDs are assigned from the highest existing Planung ID and advanced after each
            // insert, so several ancestors added in one call get distinct IDs.
            int iID = clsDb.FindLastID("Planung") + 1;

            // Walks up the category tree, e.g. for a category two levels deep both its parent and
            // grandparent are checked; the loop ends at a ParentID of 0 or less.
            while (parent > 0)
            {
                using (var rs = new RecordSet("select * from Planung where Typ = 0 And KatID = " + parent.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    // Only ancestors without any Typ 0 row get one; an existing row is left alone
                    // whatever its status.
                    if (rs.EOF)
                    {
                        using (RecordSet rsk = new RecordSet("Select * from Planung", User.Db))
                        {
                            rsk.AddNew();
                            rsk.SetLong("ID", iID);
                            rsk.SetLong("Typ", 0);
                            rsk.SetLong("KatID", parent);
                            // STAT_AUTOLAUF is what RemoveParentIfNotNeeded,
                            // HasUntergegliedeteZeroEinträge and IsAutoBudget look for later.
                            if (bAuto)
                                rsk.SetLong("Status", STAT_AUTOLAUF);
                            else
                                rsk.SetLong("Status", STAT_MANUELL);
                            rsk.SetLong("KontoID", 0);
                            rsk.SetLong("Turnus", -2);
                            rsk.SetValue("Betrag", "0");
                            rsk.SetValue("Letztmals", "0");
                            rsk.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(DateTime.Now));

                            // Save record
                            rsk.Update();
                            iID += 1;
                        }
                    }
                }
                parent = User.Kategorien.ItemById(parent).ParentID;
            }
        }

        /// <summary>
        /// If there is a Untergruppe, check if we have create it automaticaaly when the value is 0
        /// and remove it
        /// </summary>
        public static void RemoveParentIfNotNeeded()
        {
            // Examines the first auto-created Typ 0 row returned: if its Betrag is 0, it asks
            // HasUntergegliedeteZeroEinträge about that row's category and deletes the Planung row
            // whose ID comes back. Only the first row is examined.
            int iID;

            RecordSet rs = new RecordSet("select * from Planung where Typ = 0 and status = " + STAT_AUTOLAUF, User.Db);

            try
            {
                if (!rs.EOF)
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) == 0)
                        {
                            // The ID returned belongs to a child entry, not to the row examined: a
                            // positive value is a zero-amount auto-created child, -1 a non-zero
                            // one, 0 none.
                            iID = HasUntergegliedeteZeroEinträge(rs.GetLong("KatID"));
                            // if found, remove it
                            if (iID > 0)
                                User.Db.Execute("DELETE FROM Planung WHERE ID=" + iID.ToString());
                        }
                    }
                }
            }
            finally
            {
                rs?.Dispose();
            }
        }

        /// <summary>
        /// Check if parent categoy for current category has an entry in Planung
        /// if so, return true, else false
        /// </summary>
        /// <param name="KatID"></param>
        /// <returns></returns>
        public static bool HasUntergegliedeteEinträge(long KatID)
        {
            // IDs below 1 are answered false without a query.
            if (KatID < 1)
                return false;

            using (RecordSet rs = new RecordSet("select * from Planung where Typ = 0", User.Db))
            {
                if (rs.State() == eStates.OPEN && !rs.EOF)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        // True as soon as any Typ 0 entry belongs to a direct child of KatID;
                        // grandchildren are not looked at.
                        if (User.Kategorien.ItemById(rs.GetLong("KatID")).ParentID == KatID)
                        {
                            return true;
                        }
                        rs.MoveNext();
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Looks among auto-created Typ 0 entries for the first one whose category is a direct
        /// child of KatID: returns its ID when its Betrag is 0, -1 when it is not, and 0 when there
        /// is no such entry or KatID is below 1. Only the first matching child decides, in the
        /// query's row order.
        /// </summary>
        public static int HasUntergegliedeteZeroEinträge(long KatID)
        {
            if (KatID < 1)
                return 0;

            using (RecordSet rs = new RecordSet("select * from Planung where Typ = 0 and status = " + STAT_AUTOLAUF, User.Db))
            {
                if (rs.State() == eStates.OPEN && !rs.EOF)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        if (User.Kategorien.ItemById(rs.GetLong("KatID")).ParentID == KatID)
                        {
                            if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) == 0)
                                return rs.GetLong("ID");
                            else
                                return -1;
                        }
                        rs.MoveNext();
                    }
                }
            }
            return 0;
        }


        /// <summary>
        /// Check if current category has an automatic Planung entry in Planung table
        /// in this case the bearge field is readonly
        /// </summary>
        /// <param name="KatID"></param>
        /// <returns></returns>
        public static long IsAutoBudget(long KatID)
        {
            // Returns the ID of the first auto-created Typ 0 row for KatID, or 0 when there is
            // none, so a non-zero result doubles as the yes answer.
            using (RecordSet rs = new RecordSet("select * from Planung where Typ = 0 and status = " + STAT_AUTOLAUF + " and KatID = " + KatID, User.Db))
            {

                if (rs.State() == eStates.OPEN && !rs.EOF)
                {
                    rs.MoveFirst();
                    return rs.GetLong("ID");
                }
            }

            return 0;
        }

        /// <summary>
        /// IDs -1 and 0 are named here instead of being looked up in User.Kategorien.
        /// </summary>
        public static string GetKategorieName(int KatID)
        {
            int iKat = KatID;

            switch (iKat)
            {
                case -1:
                    return "Ausgaben ohne Kat.";
                case 0:
                    return "Einnahmen ohne Kat.";
            }

            return User.Kategorien.NameByID(KatID);
        }

        /// <summary>
        /// Maps the German range names to indexes 0 to 12. Unknown text also gives 0, so "aktuelles
        /// Kalenderjahr" and an unrecognised name give the same result.
        /// </summary>
        public static int GetBereich(string sBereich)
        {
            switch (sBereich)
            {
                case "aktuelles Kalenderjahr":
                    return 0;
                case "letztes Kalenderjahr":
                    return 1;
                case "aktueller Monat":
                    return 2;
                case "letzter Monat":
                    return 3;
                case "letzte 30 Tage":
                    return 4;
                case "aktuelles Quartal":
                    return 5;
                case "letztes Quartal":
                    return 6;
                case "letzte 3 Monate":
                    return 7;
                case "letzte 6 Monate":
                    return 8;
                case "letzte 9 Monate":
                    return 9;
                case "letzte 12 Monate":
                    return 10;
                case "alle":
                    return 11;
                case "vorletztes Kalenderjahr":
                    return 12;

            }
            return 0;
        }

        /// <summary>
        /// Unknown texts give "E", so an unknown kind ends up as Einzelauftragslimit when mapped
        /// back by SetKontoLimitArt.
        /// </summary>
        public static string GetKontoLimitArt(string sArt)
        {
            switch (sArt)
            {
                case KTO_LIMIT_ART_E:
                    return "E";
                case KTO_LIMIT_ART_T:
                    return "T";
                case KTO_LIMIT_ART_W:
                    return "W";
                case KTO_LIMIT_ART_M:
                    return "M";
                case KTO_LIMIT_ART_Z:
                    return "Z";
            }
            return "E";
        }

        /// <summary>
        /// Unknown codes give the Einzelauftragslimit text.
        /// </summary>
        public static string SetKontoLimitArt(string sArt)
        {
            switch (sArt)
            {
                case "E":
                    return KTO_LIMIT_ART_E;
                case "T":
                    return KTO_LIMIT_ART_T;
                case "W":
                    return KTO_LIMIT_ART_W;
                case "M":
                    return KTO_LIMIT_ART_M;
                case "Z":
                    return KTO_LIMIT_ART_Z;
            }
            return KTO_LIMIT_ART_E;
        }

        /// <summary>
        /// Counts how often an entry falls in the year of colDate, clipped to Erstmals and
        /// Letztmals. Both dates blank gives 1, as does the individual turnus; Turnus 0 gives 1
        /// only for a start still ahead in the current year; 1, 2, 4 and 12 count steps through
        /// GetStepsThisYear; other values and any exception give 0.
        /// </summary>
        public static double GetFactor(long Turnus, string Erstmals, string Letztmals, string colDate, bool bMonat = true)
        {
            DateTime d1;
            DateTime d2;
            DateTime dEnd = new DateTime(DateTime.Now.Year, 1, 1);
            DateTime dCol;

            try
            {
                if (Erstmals.Trim() == "" && Letztmals.Trim() == "")
                    return 1;

                // Erstmals is parsed with Convert.ToDateTime; text it cannot read leaves 31
                // December of the current year.
                d1 = ConvertDate(Erstmals, bMonat);
                // An empty Letztmals becomes 31 December of the current year.
                d2 = ConvertDate(Letztmals, true, true);

                if (colDate != "")
                    dCol = MibelixProcs.ConvHbci2Date(colDate);
                else
                    dCol = new DateTime(DateTime.Now.Year, 1, 1);

                // Clips the range to the column: in the start year, a later end is pulled back to
                // the column date. In a later column year the start moves to 1 January of the
                // current year, and the end moves to the column date as well when it lies beyond
                // the column year.
                if (dCol.Year == d1.Year)
                {
                    if (dCol.Year < d2.Year)
                        d2 = dCol;
                }
                else if (dCol.Year > d1.Year)
                {
                    if (dCol.Year < d2.Year)
                    {
                        d2 = dCol;
                        d1 = new DateTime(DateTime.Now.Year, 1, 1);
                    }
                    else if (dCol.Year == d2.Year)
                        d1 = new DateTime(DateTime.Now.Year, 1, 1);
                }

                if ((dCol.Year > d1.Year) && dCol.Year < d2.Year)
                {
                    switch (Turnus)
                    {
                        case 0:
                            return 1;
                        case 1:
                        case 2:
                        case 4:
                        case 12:
                            return Turnus;
                        case TURNUS_INDIVIDUELL_NUM:
                            return 1;
                    }
                }

                // Turnus is read as occurrences per year: 1, 2, 4 and 12 step 12, 6, 3 and 1
                // months from the start month. Turnus 4 with start 15 February and end 31 August,
                // both in the column year, counts February, May and August, giving 3.
                switch (Turnus)
                {
                    case 0:
                        // Turnus 0 counts once only when the start date is still ahead in the
                        // current year.
                        if (d1 > DateTime.Now && d1.Year == DateTime.Now.Year)
                            return 1;
                        return 0;
                    case 1:
                        return GetStepsThisYear(d1.Month, 12, 1, d1, d2, false);
                    case 4:
                        return GetStepsThisYear(d1.Month, 3, 4, d1, d2, false);
                    case 2:
                        return GetStepsThisYear(d1.Month, 6, 2, d1, d2, false);
                    case 12:
                        return GetStepsThisYear(d1.Month, 1, 12, d1, d2, false);
                    case TURNUS_INDIVIDUELL_NUM:
                        return 1;
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Calendar differences by unit: "m" counts month boundaries (31 January to 1 February is
        /// 1), "d" rounds the total days, "y" subtracts the years only; any other unit gives 0.
        /// </summary>
        public static int DateDiff(string Einheit, DateTime von, DateTime bis)
        {
            int myReturn = 0;

            switch (Einheit)
            {
                case "m":
                    myReturn = (bis.Year - von.Year) * 12 + bis.Month - von.Month;
                    break;
                case "d":
                    myReturn = Convert.ToInt32((bis - von).TotalDays);
                    break;
                case "y":
                    myReturn = bis.Year - von.Year;
                    break;
            }

            return myReturn;
        }

        /// <summary>
        /// Parses a grid column header into a date: four characters are read as a year and give 1
        /// January; otherwise the text is a month name, one separator character and a two-digit
        /// year, so "Okt 25" becomes 1 October 2025. Unknown month names fall back to January, and
        /// the century is fixed to 20.
        /// </summary>
        public static DateTime GetDateFromColumn(string sCol)
        {
            string sMonth;
            string sYear;

            // Headers shorter than three characters make the Substring calls below throw.
            if (sCol.Length == 4)
            {
                return MibelixProcs.ConvHbci2Date(sCol + "0101");
            }
            else
            {
                sMonth = sCol.Substring(0, sCol.Length - 3);
                sYear = sCol.Substring(sCol.Length - 2, 2);

                switch (sMonth)
                {
                    case EINHEIT_JANUAR_KURZ:
                    case EINHEIT_JANUAR:
                        sMonth = "01";
                        break;
                    case EINHEIT_FEBRUAR_KURZ:
                    case EINHEIT_FEBRUAR:
                        sMonth = "02";
                        break;
                    case "Mrz":
                    case "Mar":
                    case "März":
                    case "Mär":
                        sMonth = "03";
                        break;
                    case EINHEIT_APRIL:
                    case "Apr":
                        sMonth = "04";
                        break;
                    case EINHEIT_MAI:
                    case "May":
                        sMonth = "05";
                        break;
                    case EINHEIT_JUNI:
                    case "Jun":
                        sMonth = "06";
                        break;
                    case EINHEIT_JULI:
                    case "Jul":
                        sMonth = "07";
                        break;
                    case EINHEIT_AUGUST:
                    case EINHEIT_AUGUST_KURZ:
                        sMonth = "08";
                        break;
                    case EINHEIT_SEPTEMBER:
                    case EINHEIT_SEPTEMBER_KURZ:
                    case "Sep":
                        sMonth = "09";
                        break;
                    case EINHEIT_OKTOBER:
                    case EINHEIT_OKTOBER_KURZ:
                    case "Oct":
                        sMonth = "10";
                        break;
                    case EINHEIT_NOVEMBER:
                    case EINHEIT_NOVEMBER_KURZ:
                        sMonth = "11";
                        break;
                    case EINHEIT_DEZEMBER:
                    case EINHEIT_DEZEMBER_KURZ:
                    case "Dec":
                        sMonth = "12";
                        break;
                    default:
                        sMonth = "01";
                        break;
                }

                return MibelixProcs.ConvHbci2Date("20" + sYear + sMonth + "01");
            }
        }

        /// <summary>
        /// Monthly mode gives von plus COL months. Yearly mode uses neither von nor Bis and gives
        /// 31 December of the current year plus COL - 1, so COL 1 is this year's end.
        /// </summary>
        public static DateTime GetDateForAuswertung(DateTime von, DateTime Bis, bool bMonat, int COL)
        {
            if (bMonat)
                return von.AddMonths(COL);
            else
            {
                return new DateTime((COL - 1) + DateTime.Now.Year, 12, 31);
            }
        }

        /// <summary>
        /// Soll der Budget-Einträge (Planung, Typ 0) je Kategorie für iMonate Monate ab von: Spalte COL gilt dem Datum
        /// GetDateForAuswertung. Ein Eintrag zählt ab dem Monat von Erstmals bis Letztmals, einmalig nur in seinem Monat,
        /// sonst alle Turnus Monate ab Erstmals, mit dem Betrag aus GetAngepassteBetrag (die Anpassung des Formulars, fünf
        /// Felder); bei individuellem Turnus jeden Monat GetIndividuelMonthlyAmount mit dem Vorzeichen aus Betrag ("+"/"-").
        /// Einträge einer Kategorie werden addiert.
        /// </summary>
        public static Dictionary<int, double[]> GetSollWerte(DateTime von, int iMonate)
        {
            var werte = new Dictionary<int, double[]>();
            using (RecordSet rs = new RecordSet("select * from Planung where Typ = 0", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    int kat = rs.GetLong("KatID"), turnus = rs.GetLong("Turnus");
                    string betrag = rs.GetValue("Betrag");
                    DateTime letzt = MibelixProcs.ConvHbci2Date(rs.GetValue("Letztmals")), erst = MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals"));
                    // Several entries of one category add into one array, e.g. two monthly entries
                    // of 50 and 20 give 70 per month.
                    if (!werte.ContainsKey(kat)) werte[kat] = new double[iMonate];
                    for (int col = 0; col < iMonate; col++)
                    {
                        DateTime d = GetDateForAuswertung(von, von, true, col);
                        // Month offset from the Erstmals month, e.g. Erstmals in March and a June
                        // column give 3.
                        int m = (d.Year - erst.Year) * 12 + d.Month - erst.Month;
                        // Months before Erstmals and after Letztmals are skipped; && binds before
                        // ||, and a Letztmals year of 1920 or earlier counts as open-ended.
                        if (m < 0 || letzt < d && letzt.Year > 1920) continue;
                        // Individual entries contribute every month, signed by Betrag; monthly
                        // mode never applies their adjustment, with or without bFirst. Other
                        // entries count only in due months: turnus 0 only in the Erstmals month, a
                        // positive turnus every turnus months from it (3 from January hits
                        // January, April, July and October), and a negative turnus never.
                        if (turnus == TURNUS_INDIVIDUELL_NUM)
                            werte[kat][col] += (betrag == "-" ? -1 : 1) * GetIndividuelMonthlyAmount(rs.GetValue("Individuell"), erst, d, letzt, true, rs.GetValue("Anpassung"), col == 0);
                        else if (turnus == 0 ? m == 0 : turnus > 0 && m % turnus == 0)
                            werte[kat][col] += MibelixProcs.BetragWert(GetAngepassteBetrag(d, betrag, turnus, erst, letzt, rs.GetValue("Anpassung"), ""));
                    }
                    rs.MoveNext();
                }
            }
            return werte;
        }

        /// <summary>
        /// Daten des Budget-Grids (MibelixHierarchieGrid.Init): Kopf "Kategorie", die Monate ab von, "Summe"; je Kategorie
        /// eine Zeile in der Ordnung der Kategorien (RowData = KatID, eine Ebene unter der nächsten Budget-Oberkategorie)
        /// mit wert(KatID, Monat) (null bleibt leer), darunter die drei Zeilen, die doBudgetSumsVertical füllt.
        /// </summary>
        public static AuswData GetBudgetTabelle(ICollection<int> kats, DateTime von, int iMonate, Func<int, int, double?> wert)
        {
            var zeilen = new List<int[]>();
            // BudgetZeilen lists the budgeted categories in tree order together with their display
            // level.
            BudgetZeilen(User.Kategorien.Items, 0, kats, zeilen);
            // IDs in kats that are not found in the tree are appended at level 0 in the order of
            // kats.
            foreach (int k in kats)
                if (!zeilen.Exists(z => z[0] == k)) zeilen.Add(new[] { k, 0 });
            var t = new AuswDataTable();
            var kopf = new AuswDataRow();
            kopf.Add(new AuswDataCell(0, "Kategorie", 0, false, true));
            for (int col = 0; col < iMonate; col++)
                kopf.Add(new AuswDataCell(col + 1, Mibelix.Banco.Auswertung.Global.Zeitabschnitt(von.AddMonths(col), 1), 0, false, true));
            kopf.Add(new AuswDataCell(iMonate + 1, Mibelix.Banco.Auswertung.Global.COL_SUMME, 0, false, true));
            t.Add(kopf);
            foreach (int[] z in zeilen)
            {
                var r = new AuswDataRow { RowData = z[0], Outlinelevel = z[1] };
                r.Add(new AuswDataCell(0, GetKategorieName(z[0]), 0, false, false));
                for (int col = 0; col < iMonate; col++)
                {
                    double? w = wert(z[0], col);
                    r.Add(new AuswDataCell(col + 1, "", w ?? 0, w.HasValue, false));
                }
                r.Add(new AuswDataCell(iMonate + 1, "", 0, false, false));
                t.Add(r);
            }
            // doBudgetSumsVertical sums every row above the last three and writes into those
            // three, so these rows must stay last and in this order: income, expenses, balance.
            foreach (string sSumme in new[] { "Einnahmen", "Ausgaben", Mibelix.Banco.Auswertung.Global.COL_SALDO })
            {
                var r = new AuswDataRow();
                r.Add(new AuswDataCell(0, sSumme, 0, false, true));
                for (int col = 1; col <= iMonate + 1; col++) r.Add(new AuswDataCell(col, "", 0, false, false));
                t.Add(r);
            }
            return new AuswData { cData = t };
        }

        /// <summary>
        /// Depth-first over the category tree: a budgeted category is added at the current level
        /// and its children go one level deeper, while an unbudgeted one adds no row and its
        /// children keep its level. If only A and its grandchild C are budgeted, A is at level 0
        /// and C at level 1.
        /// </summary>
        private static void BudgetZeilen(List<KategorieDaten> liste, int ebene, ICollection<int> kats, List<int[]> zeilen)
        {
            foreach (KategorieDaten k in liste)
            {
                bool bBudget = kats.Contains(k.ID);
                if (bBudget) zeilen.Add(new[] { k.ID, ebene });
                BudgetZeilen(k.Childs, bBudget ? ebene + 1 : ebene, kats, zeilen);
            }
        }

        /// <summary>Ist einer Kategorie im Monat aus der Kategorien-Auswertung (Spalte Monat + 1); null ohne Buchung.</summary>
        public static double? GetIstWert(AuswDataTable ist, int KatID, int Monat)
        {
            // Row 0 is the header and is skipped; rows with a negative RowKey are not matched, and
            // the first row with this KatID wins.
            AuswDataRow r = ist == null ? null : ist.Rows.Skip(1).FirstOrDefault(z => z.RowKey >= 0 && z.RowData == KatID);
            // A missing row, a row too short for the month, or a cell not flagged as an amount all
            // give null.
            return r != null && r.Count > Monat + 1 && r.Cells[Monat + 1].IsBetrag ? r.Cells[Monat + 1].Betrag : (double?)null;
        }

        /// <summary>
        /// Fills the grid's last three rows per column with the sum of non-negative values, the sum
        /// of negative ones and their total. Columns run from 1 up to colEnd exclusive, so bLastCol
        /// includes the second-to-last column and the last is never summed.
        /// </summary>
        public static void doBudgetSumsVertical(MibelixHierarchieGrid grid, bool bLastCol)
        {
            double sum1 = 0, sum2 = 0;
            int row2 = 0, colStart = 0;
            string szVal;

            int colEnd = bLastCol ? grid.Columns - 1 : grid.Columns - 2;

            for (colStart = 1; colStart < colEnd; colStart++)
            {
                for (row2 = 0; row2 < grid.Rows - 3; row2++)
                {
                    szVal = grid.GetText(row2, colStart);
                    // The sign is decided by a "-" anywhere in the text, e.g. cells 120 and -45
                    // give rows 120, -45 and 75.
                    if (szVal.IndexOf("-") > -1)
                        sum2 += MibelixProcs.BetragWert(szVal);
                    else
                        sum1 += MibelixProcs.BetragWert(szVal);
                }

                // After the inner loop row2 equals Rows - 3, the first of the three summary rows.
                grid.SetText(row2, colStart, MibelixProcs.FormatBetragOut(sum1));
                grid.SetText(row2 + 1, colStart, MibelixProcs.FormatBetragOut(sum2));
                grid.SetText(row2 + 2, colStart, MibelixProcs.FormatBetragOut(sum1 + sum2));

                sum1 = 0;
                sum2 = 0;
            }

            grid.SetOutlineLevel(row2, 0);
            grid.SetOutlineLevel(row2 + 1, 0);
            grid.SetOutlineLevel(row2 + 2, 0);

            grid.SetBold(row2, true);
            grid.SetBold(row2 + 1, true);
            grid.SetBold(row2 + 2, true);
        }

        /// <summary>
        /// Writes one total per column into the last grid row, over every row except the last three
        /// and columns 1 to Columns - 2. In percent mode it averages the cells, empty ones counted
        /// too, e.g. 80 and 100 over two rows give 90; otherwise it adds all values.
        /// </summary>
        public static void doSollIstSumsVertical(MibelixHierarchieGrid grid, bool bPcnt)
        {
            double sum1 = 0, sum2 = 0;
            int col = 0, row2 = 0, colCount = 0;
            string szVal;

            for (col = 1; col < grid.Columns - 1; col++)
            {
                for (row2 = 0; row2 < grid.Rows - 3; row2++)
                {
                    szVal = grid.GetText(row2, col);
                    if (bPcnt)
                    {
                        colCount++;
                        sum1 += MibelixProcs.BetragWert(szVal);
                    }
                    else
                    {
                        if (szVal.IndexOf("-") > -1)
                            sum2 += MibelixProcs.BetragWert(szVal);
                        else
                            sum1 += MibelixProcs.BetragWert(szVal);
                    }
                }
                if (bPcnt)
                {
                    if (colCount > 0)
                        sum1 = sum1 / colCount;
                    grid.SetText(grid.Rows - 1, col, MibelixProcs.FormatBetragOut(sum1));
                }
                else
                    grid.SetText(grid.Rows - 1, col, MibelixProcs.FormatBetragOut(sum1 + sum2));

                sum1 = 0;
                sum2 = 0;
                colCount = 0;
            }
        }


        /// <summary>
        /// Writes each row's total of columns colStart to Columns - 3 into column Columns - 2,
        /// skipping empty cells.
        /// </summary>
        public static void doBudgetSumsHorizontal(MibelixHierarchieGrid grid, int colStart, bool bPcnt = false)
        {
            double sum1 = 0;
            int count = 0;
            int row = 0;
            int colEnd = 0;
            string szVal;

            for (row = 0; row < grid.Rows; row++)
            {
                for (colEnd = colStart; colEnd < grid.Columns - 2; colEnd++)
                {
                    szVal = grid.GetText(row, colEnd);
                    if (!String.IsNullOrEmpty(szVal))
                        sum1 += MibelixProcs.BetragWert(szVal);
                    else
                        count++;
                }
                if (count != grid.Columns)
                {
                    if (bPcnt)
                    {
                        // Divides by Columns - 3 whatever colStart is, e.g. 12 month columns in a
                        // 15-column grid are averaged over 12.
                        sum1 = sum1 / (grid.Columns - 3);
                        grid.SetText(row, grid.Columns - 2, MibelixProcs.FormatBetragOut(sum1));
                    }
                    else
                        grid.SetText(row, grid.Columns - 2, MibelixProcs.FormatBetragOut(sum1));
                }
                sum1 = 0;
                count = 0;
            }
        }

        /// <summary>
        /// Convert the date given as string to the return value of datetime 
        /// </summary>
        /// <param name="sDate"></param>
        /// <param name="Monat"></param>
        /// <param name="bLetzmalig"></param>
        /// <returns></returns>
        public static DateTime ConvertDate(string sDate, bool Monat = false, bool bLetzmalig = false)
        {
            // The default is 31 December of the current year. Without bLetzmalig the text is
            // parsed with Convert.ToDateTime and any failure keeps the default. With bLetzmalig
            // but not Monat the text is ignored; with both, empty text or "00:00:00" keeps the
            // default and unreadable text falls back to it.
            DateTime d = new DateTime(DateTime.Now.Year, 12, 31);
            try
            {
                if (bLetzmalig)
                {

                    if (Monat)
                    {

                        if (String.IsNullOrEmpty(sDate))
                            return d;

                        if (sDate != "" && sDate != "00:00:00")
                        {
                            try
                            {
                                d = Convert.ToDateTime(sDate);
                            }
                            catch
                            {
                                d = new DateTime(DateTime.Now.Year, 12, 31);
                            }
                        }
                        else if (sDate != "" && sDate != "00:00:00" && Convert.ToInt32(MibelixProcs.ConvDateString2Hbci(sDate)) > 19200000)
                        {
                            try
                            {
                                d = Convert.ToDateTime(sDate);
                            }
                            catch
                            {
                                d = DateTime.MaxValue;
                                throw;
                            }
                        }
                        else
                            d = new DateTime(DateTime.Now.Year, 12, 31);
                    }
                }
                else
                {
                    d = Convert.ToDateTime(sDate);
                }
            }
            catch
            {
            }

            return d;
        }

        /// <summary>
        /// Returns true for letter keys and for a comma or decimal key when Text already has a
        /// comma or bDecimal is false; Tab, Delete, Back, the arrow keys, digits and all other keys
        /// give false.
        /// </summary>
        public static bool CheckIsNumber(string Text, Key key, KeyEventArgs e, bool bDecimal = true)
        {
            // The period key is treated as a comma, so both separators follow the same rule.
            if (key == Key.OemPeriod)
                key = Key.OemComma;

            if (key >= Key.A && key <= Key.Z)
                return true;
            else if (key == Key.Tab || key == Key.Delete || key == Key.Left || key == Key.Right || key == Key.Back)
                return false;
            else if (key == Key.OemComma || key == Key.Decimal)
            {
                if ((Text.Contains(",")) || (!bDecimal))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Handles Ctrl+C, Ctrl+V and Ctrl+X on an MibelixTextBox. Returns true when the key was
        /// handled so the caller can stop the default action. Ctrl+X clears both the clipboard and
        /// the text.
        /// </summary>
        public static bool DoPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    // Copy
                    case Key.C:
                        MibelixTextBox ab = (MibelixTextBox)sender;
                        if (ab != null)
                        {
                            MibelixProcs.SetClipboardText(ab.Text);
                            return true;
                        }
                        break;
                    case Key.V:
                        MibelixTextBox ab1 = (MibelixTextBox)sender;
                        if (ab1 != null)
                        {
                            // Paste replaces the whole text, not only the selection.
                            ab1.Text = Clipboard.GetText();
                            return true;
                        }
                        break;
                    case Key.X:
                        // Runs before the sender is checked, so the clipboard is emptied even for
                        // a null sender.
                        Clipboard.Clear();
                        MibelixTextBox ab2 = (MibelixTextBox)sender;
                        if (ab2 != null)
                        {
                            ab2.Text = String.Empty;
                            return true;
                        }
                        break;
                    default: break;
                }
            }
            // Keys pressed without Ctrl, and unhandled Ctrl combinations, return false so default
            // handling continues.
            return false;
        }

        #endregion
    }
}
