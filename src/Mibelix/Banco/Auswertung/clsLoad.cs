/*
 * Loads a saved evaluation and computes it. Either public entry point first passes the parameter
 * string to Global.FillParameters, which fills Global.gAusw. One entry point reads that string
 * from the Daten column of the Daten table by record ID; the other receives it directly. Next the
 * date range is resolved from Bereich and BisString. The private overload then opens the
 * transactions for the account and range, runs Berechnung.DoAuswertung and, outside budget mode,
 * draws Global.gChart. On success Global.gResult is set to "OK". Exceptions are shown in a message
 * box and return false.
 */
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using System;
using System.Windows.Forms;

namespace Mibelix.Banco.Auswertung
{
    public static class clsLoad
    {
        public static bool LoadAuswertung(int ID, UCBanco7Chart mChart)
        {
            try
            {
                RecordSet r = new($"SELECT * FROM Daten WHERE ID = {ID}", Global.gDB);
                r.MoveFirst();
                // If no record has this ID, the method returns false without calculating.
                if (!r.EOF)
                {
                    string sData = r.GetValue("Daten");

                    Global.FillParameters(sData);
                    r.Close();
                    // No accounts means nothing to compute. This counts as success, but gResult is
                    // not set to "OK".
                    if (Global.gAusw.KontoCount < 1) return true;
                    // "alle" runs from the date of the first transaction up to now.
                    if (Global.gAusw.Bereich == "alle")
                    {
                        Global.gAusw.dVon = Global.GetDateFirstUmsatz();
                        Global.gAusw.dBis = DateTime.Now;
                    }
                    else
                    {
                        // With no BisString, MibelixBereich turns the named range and the
                        // current-month flag into both dates. A BisString of "1" keeps dBis
                        // unchanged; any other value moves dBis to now.
                        if (Global.gAusw.BisString == "")
                        {
                            MibelixBereich b = new (Global.gAusw.AktMonth);
                            b.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
                            Global.gAusw.dVon = b.DatumVonAsDate;
                            Global.gAusw.dBis = b.DatumBisAsDate;
                        }
                        else
                        {
                            if (Global.gAusw.BisString != "1")
                            {
                                Global.gAusw.dBis = DateTime.Now;
                            }
                        }
                    }

                    if (LoadAuswertung())
                    {
                        Global.gResult = "OK";
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ein Fehler ist aufgetreten: {Environment.NewLine}{ex.Message}", "Lade Startauswertung");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Entry point for a parameter string that is already in hand. Unlike the ID overload, it
        /// skips all date handling in budget mode, and every non-empty BisString, including "1",
        /// sets dBis to now.
        /// </summary>
        public static bool LoadAuswertung(string sData) 
        {
            try
            {
                Global.FillParameters(sData);
                if (Global.gAusw.KontoCount < 1) return true;
                if (!Global.gbBudget)
                {
                    Global.WriteProtokoll("LoadAuswertung: Not Budget:");
                    if (Global.gAusw.Bereich == "alle")
                    {
                        Global.gAusw.dVon = Global.GetDateFirstUmsatz();
                        Global.gAusw.dBis = DateTime.Now;
                    }
                    else
                    {
                        if (Global.gAusw.BisString == "")
                        {
                            MibelixBereich b = new(Global.gAusw.AktMonth);
                            b.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
                            Global.gAusw.dVon = b.DatumVonAsDate;
                            Global.gAusw.dBis = b.DatumBisAsDate;
                        }
                        else
                        {
                            Global.gAusw.dBis = DateTime.Now;
                        }
                    }
                }

                if (LoadAuswertung())
                {
                    Global.gResult = "OK";
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ein Fehler ist aufgetreten: {Environment.NewLine}{ex.Message}", "Lade Auswertung");
                return false;
            }
            return false;
        }
        /// <summary>
        /// Shared last step, which needs gAusw and its dates to be set first. It returns false when
        /// the transactions cannot be opened, and otherwise returns the result of DoAuswertung.
        /// </summary>
        private static bool LoadAuswertung()
        {
            bool bDone = false;
            // The notes flag always comes from the current user's options and overrides any value
            // FillParameters set.
            Global.gAusw.Notizen = MibelixOption.Serializer.CurUser.Option.Flag.AuswBuchDetailNotiz;

            if (Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, false))
            {
                Global.WriteProtokoll("LoadAuswertung: DoAuswertung:");
                bDone = Berechnung.DoAuswertung();
                if (bDone)
                {
                    if (!Global.gbBudget)
                    {
                        // The chart is drawn only after a successful calculation. The second
                        // argument is true in Start and ChangeStart mode, the same modes in which
                        // clsAuswColor uses the user's Summe colour for Saldo rows.
                        Chart.ZeigeChart(true, Global.gModus == Global.eModus.Start || Global.gModus == Global.eModus.ChangeStart, 1, 0, false, null, Global.gChart);
                        // Applied after ZeigeChart, so the look-and-feel settings act on the chart
                        // just built.
                        Global.SetChartLookAndFeel();
                    }
                }
            }
            return bDone;
        }
    }
}
