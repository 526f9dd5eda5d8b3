/*
 * Fills data grids from database record sets: orders from Aufträge, standing and planned entries
 * from Bestand, bookings from Umsätze and OffeneUmsätze, and recipients from Empfänger. Each fill
 * method builds its SQL from the active account or a passed account ID, opens a RecordSet on
 * User.Db, sets the grid's display mode, writes cells by column index, stores record IDs as row
 * data and binds with SetItemSource at the end. Order and booking lists outside the forecast check
 * read rights per account and skip records the user may not see. The forecast GridFillUmsVor adds
 * unbooked entries first, then sent entries and open orders, then projected Bestand dates, and
 * passes income, expenses and balance through ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using System.Windows.Media.Effects;
using System.IO;
using static Mibelix.Banco.Procs.MibelixProcs;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Holds only constants, so its methods share no state except the User and MibelixOption
    /// globals they read and the ref totals passed between the forecast helpers. They can therefore
    /// be called in any order.
    /// </summary>
    static class clsGrid
    {

        #region Spaltenarten

        /// <summary>
        /// Order-grid columns as used by GridFillAuftr; numbering starts at 1 because column 0
        /// receives the date of old orders or the status of open ones. GridFillAuftr fills these
        /// slots with account name (or execution date), IBAN, recipient name, purpose and amount,
        /// so the suffixes do not name the contents there.
        /// </summary>
        public const int UMS_NEU_COL_MAR = 1;
        public const int UMS_NEU_COL_BDT = 2;
        public const int UMS_NEU_COL_KAT = 3;
        public const int UMS_NEU_COL_NAM = 4;
        public const int UMS_NEU_COL_VWZ = 5;
        public const int UMS_NEU_COL_BET = 6;
        public const int UMS_NEU_COL_SDO = 7;
        /// <summary>
        /// Forecast grid columns written by pZeigeOffenenBestand and pAddUmsOffen. GridFillUmsVor
        /// sets SummeSpalte to 5, which is UMSVOR_COL_BET, the amount column. UMSVOR_COL_SDO
        /// carries the running balance after each row.
        /// </summary>
        public const int UMSVOR_COL_TYP = 0;
        public const int UMSVOR_COL_BDT = 1;
        public const int UMSVOR_COL_KAT = 2;
        public const int UMSVOR_COL_NAM = 3;
        public const int UMSVOR_COL_VWZ = 4;
        public const int UMSVOR_COL_BET = 5;
        public const int UMSVOR_COL_SDO = 6;
        public const int UMSVOR_COL_WHR = 7;

        public const int EMP_COL_NAM = 0;
        public const int EMP_COL_NOT = 1;
        public const int EMP_COL_KTO = 2;
        public const int EMP_COL_BLZ = 3;
        public const int EMP_COL_BNK = 4;
        public const int EMP_COL_BOR = 5;
        public const int EMP_COL_STR = 6;
        public const int EMP_COL_ORT = 7;
        public const int EMP_COL_MAN = 8;
        public const int EMP_COL_SKT = 9;
        public const int EMP_COL_DAT = 10;
        public const int EMP_COL_ANZ = 11;

        /// <summary>
        /// GridFillEmpfFav writes literal indices 0 to 5 in this same order: name, note, formatted
        /// account, bank code, bank name, date.
        /// </summary>
        public const int FAV_COL_NAM = 0;
        public const int FAV_COL_NOT = 1;
        public const int FAV_COL_KTO = 2;
        public const int FAV_COL_BLZ = 3;
        public const int FAV_COL_BNK = 4;
        public const int FAV_COL_DAT = 5;


        /// <summary>
        /// GridFillEmpfZahl writes literal indices 0 to 6 in this order, with the Skonto value at 5
        /// between bank name and date.
        /// </summary>
        public const int EMP_Z_COL_NAM = 0;
        public const int EMP_Z_COL_NOT = 1;
        public const int EMP_Z_COL_KTO = 2;
        public const int EMP_Z_COL_BLZ = 3;
        public const int EMP_Z_COL_BNK = 4;
        public const int EMP_Z_COL_SKT = 5;
        public const int EMP_Z_COL_DAT = 6;

        /// <summary>
        /// GridFillBestand and GridFillLast write literal indices that match these positions:
        /// category 0, account 1, name 2, currency 3, amount 4, first or execution date 5, next
        /// date 6, interval text 7, status text 8.
        /// </summary>
        public const int COL_BE_KAT = 0;
        public const int COL_BE_KTO = 1;
        public const int COL_BE_NAM = 2;       
        public const int COL_BE_WHR = 3;
        public const int COL_BE_BET = 4;
        public const int COL_BE_AUS = 5;
        public const int COL_BE_NXT = 6;
        public const int COL_BE_TUR = 7;
        public const int COL_BE_STA = 8;




        /// <summary>
        /// Planning grid columns for pGridFillPlanung. Column 0 receives a numeric status code that
        /// is computed per row, not the stored status.
        /// </summary>
        public const int COL_PL_STA = 0;
        public const int COL_PL_KTO = 1;
        public const int COL_PL_NAM = 2;
        public const int COL_PL_VWZ = 3;
        public const int COL_PL_BET = 4;
        public const int COL_PL_NXT = 5;
        public const int COL_PL_TUR = 6;
        public const int COL_PL_KAT = 7;

        /// <summary>
        /// Columns for the list that pGridFillLegitimierteEmpf builds from Bestand entries of Typ
        /// 48.
        /// </summary>
        public const int COL_PL_EMP_KTO = 0;
        public const int COL_PL_EMP_NAM = 1;
        public const int COL_PL_EMP_KAT = 2;
        public const int COL_PL_EMP_BET = 3;
        public const int COL_PL_EMP_VWZ = 4;


        #endregion

        #region Grid-Namen im MibelixGridMemo
        public const string GRID_AUFT = "Aufträge";
        public const string GRID_LAST = "Lastschrift";
        public const string GRID_UMSN = "UmsNeu";
        public const string GRID_UMSV = "UmsVor";
        public const string GRID_UMSA = "Ums";
        public const string GRID_UMSM = "UmsMonate";
        public const string GRID_UMS24 = "Ums24";
        #endregion
                     
        /// <summary>
        /// GridFillUmsDetails shows this in place of the amount, name, account and purpose rows
        /// when the booking date is before the cut-off returned by clsHbSubs.UmsDoHide.
        /// </summary>
        public const string UMS_HIDE_TEXT = "Umsatz vorhanden, aber in der kostenlosen Basis-Version nicht sichtbar";

        /// <summary>
        /// Convenience overload that discards the report flag. It passes no oldID, so no row is
        /// reselected, and it leaves the single-order and start-page modes off.
        /// </summary>
        public static bool GridFillAuftr(MibelixDataGrid grdDaten, ref RecordSet rsDaten, bool AlteAufträge, bool AlleKonten, string Kennung)
        {
            bool b;
            return (GridFillAuftr(grdDaten, ref rsDaten, AlteAufträge, AlleKonten, Kennung, out b));
        }

        /// <summary>
        /// Passes a null record set, which GridFillAuftr replaces with a fresh one that is dropped
        /// on return. AlteAufträge and AlleKonten set to true, plus showAtEinzelauftr set to true,
        /// select the newest 60 sent orders of all accounts by descending ID.
        /// </summary>
        public static bool GridFillZahlAuftr(MibelixDataGrid grdDaten, string Kennung)
        {
            bool bBericht;
            RecordSet rsDaten = null;
            return (GridFillAuftr(grdDaten, ref rsDaten, true, true, Kennung, out bBericht, 0, true));
        }

        /// <summary>
        /// Same as the full overload but discards bBericht. A positive oldID makes GridFillAuftr
        /// select the row carrying that ID after binding.
        /// </summary>
        public static bool GridFillAuftr(MibelixDataGrid grdDaten, ref RecordSet rsDaten, bool AlteAufträge, bool AlleKonten, string Kennung, int oldID = 0)
        {
            bool b;
            return (GridFillAuftr(grdDaten, ref rsDaten, AlteAufträge, AlleKonten, Kennung, out b, oldID));
        }

		/// <summary>
		/// Lists open orders without a Kennung filter. The empty Kennung falls into the default
		/// grid-mode branch, where showAtStartSeite picks Start_Aufträge instead of Auf_Offen_Alle.
		/// </summary>
		public static bool GridFillAuftrStartSeite(MibelixDataGrid grdDaten, ref RecordSet rsDaten, bool AlleKonten)
		{
			bool b;
			return (GridFillAuftr(grdDaten, ref rsDaten, false, AlleKonten, "", out b, 0, false, true));
		}




        /// <summary>
        /// Aufträge ins Grid füllen
        /// übergibt den gefundenen RS außerdem in den bereits erstellen rs der aufrufenden Routine. In Loop kann rs selbst nicht erstellt werden.
        /// </summary>
        /// <param name="oldID">ID, wenn nicht 0 dann rows nach Anzeigen aktualisieren, Row mit der ID wird aktiviert</param>
		public static bool GridFillAuftr(MibelixDataGrid grdDaten, ref RecordSet rsDaten, bool AlteAufträge,
			bool AlleKonten, string Kennung, out bool bBericht, int oldID = 0, bool showAtEinzelauftr = false, bool showAtStartSeite = false, string von = "", string bis = "")
        {
            // Assigned before the try block because an out parameter must be set on every path,
            // including the catch that returns false.
            bBericht = false;
            try
            {
				// A null reference is replaced and handed back through ref. The caller then holds
				// the record set this method opened, positioned at its end after the loop.
				if (rsDaten == null)
					rsDaten = new RecordSet();

				// The same record set is reused between fills, so one still open from an earlier
				// query must be closed before Open can run again.
				if (rsDaten.State() == Db.RecordSet.OPENED)
					rsDaten.Close();

				// str first collects only the WHERE conditions, each starting with ' AND', and is
				// later wrapped into the full SELECT. For example, AlleKonten false with active
				// account 7 and Kennung 'HKAUB' yields ' AND KontoID = 7 AND (Kennung = 'HKAUB' OR
				// Kennung = 'HKAUP')'.
				string str = "";
                if (!AlleKonten)
                    str = str + " AND KontoID = " + User.AktivKontoId.ToString();
                // Several filter values stand for a group of codes. An exact match extends the
                // condition to the listed sibling codes. 'HKTU%' and 'HKDA%' are LIKE patterns
                // that also take 'HKCS%' or 'HKCD%' but exclude two codes each. Any other value is
                // used as a LIKE pattern with single quotes doubled. An empty Kennung adds no code
                // filter.
                if (Kennung != "")
                {
                    if (Kennung == "HKSUB")
                        str += " AND (Kennung = 'HKSUB' OR Kennung = 'HKCCM'  OR Kennung = 'HKCME')";
                    else if (Kennung == "HKSLA")
                        str += " AND (Kennung = 'HKSLA' OR Kennung = 'HKDME'  OR Kennung = 'HKBME' OR Kennung = 'HKDMC')";
					else if (Kennung == "HKAUB")
						str += " AND (Kennung = 'HKAUB' OR Kennung = 'HKAUP')";
					else if (Kennung == "HKKAZ")
                        str += " AND (Kennung = 'HKKAZ' OR Kennung = 'HKSAL' OR Kennung = 'HKWPD' OR Kennung = 'HKDAB' OR Kennung = 'HKTUB' OR Kennung = 'HKEKA' OR Kennung = 'HKKAU' OR Kennung = 'DKKKU' OR Kennung = 'DKKKS' OR Kennung = 'DKBUM' OR Kennung = 'DKBKU' OR Kennung = 'HKCSB' OR Kennung = 'HKCDB'  OR Kennung = 'HKDBS' OR Kennung = 'HKCAZ')";
                    else if (Kennung == "HKCCS")
                        // Auch Gruppenüberweisungen auflisten
                        str += " AND (Kennung = 'HKUEB' OR Kennung = 'HKCCS' OR Kennung = 'HKIPZ')";
					else if (Kennung == "HKLAS")
						str += " AND (Kennung = 'HKLAS' OR Kennung = 'HKDSE' OR Kennung = 'HKDSC' OR Kennung = 'HKBSE')";
					else if (Kennung == "HKTU%")
                        str = str + " AND (Kennung LIKE '" + Kennung + "' OR Kennung LIKE 'HKCS%') AND Kennung <> 'HKTUB' AND Kennung <> 'HKCSB'";
                    else if (Kennung == "HKDA%")
                        str = str + " AND (Kennung LIKE '" + Kennung + "' OR Kennung LIKE 'HKCD%') AND Kennung <> 'HKDAB' AND Kennung <> 'HKCDB'";
                    else if (Kennung == "HKCUM")
                        str += " AND (Kennung = 'HKCUM' OR Kennung = 'HKUMB')";
					else
						str = str + " AND Kennung LIKE '" + Kennung?.Replace("'", "''") + "'";
                }
                // Old orders (Typ ciAltAuftrag) have three query forms and open orders (Typ
                // ciAuftrag) have one. In every form the collected conditions follow the Typ test.
                if (AlteAufträge)
                {

					if (showAtEinzelauftr)
					{
						if (User.IsSqlServer)
						{
							// SQL Server takes the row cap as TOP, the other engine as LIMIT; both
							// return the 60 highest IDs, newest first.
							str = "SELECT TOP 60 * FROM Aufträge WHERE Typ = " + Procs.Auftr.ciAltAuftrag.ToString() + str + " ORDER BY ID DESC";
						}
						else
						{
							str = "SELECT * FROM Aufträge WHERE Typ = " + Procs.Auftr.ciAltAuftrag.ToString() + str + " ORDER BY ID DESC LIMIT 60";
						}
					}
					else
					{
						// The date range applies only when both von and bis are given, and both
						// bounds are inclusive. A single bound is ignored, and then all old orders
						// are listed by Datum.
						if (String.IsNullOrEmpty(von) || String.IsNullOrEmpty(bis))
						{
							str = "SELECT * FROM Aufträge WHERE Typ = " + Procs.Auftr.ciAltAuftrag.ToString() + str + " ORDER BY Datum";
						}
						else
						{
							// Single quotes in the bounds are doubled before they are placed
							// inside the quoted literals.
							str = "SELECT * FROM Aufträge WHERE Typ = " + Procs.Auftr.ciAltAuftrag.ToString() + str + " AND Datum >= '" + von.Replace("'", "''") + "' AND Datum <= '" + bis.Replace("'", "''") + "' ORDER BY Datum";
						}
					}

                    rsDaten.Open(str, User.Db);
                }
                else
                {
                    // Open orders are not limited or date-filtered and come in ascending ID order.
                    str = "SELECT * FROM Aufträge WHERE Typ = " + Procs.Auftr.ciAuftrag.ToString() + str + " ORDER BY ID";
                    rsDaten.Open(str, User.Db);
                }

                grdDaten.Clear();
                grdDaten.Images = Global.Images;

                // The grid mode depends on the Kennung filter passed in, not on the codes of the
                // records found. In the branches that test showAtEinzelauftr it selects a sent
                // mode. For open orders only the default branch honours showAtStartSeite.
                switch (Kennung)
                {
                    case "HKUEB":
                    case "HKAOM":
                    case "HKCCS":
                    case "HKDSE":
                    case "HKCUM":

						if (showAtEinzelauftr)
						{
							grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Einzel_Ueb);
						}
						else if (AlteAufträge)
							grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Einzel_Ueb);
						else grdDaten.Init(MibelixGridBase.eModus.Auf_Offen_Einzel_Ueb);
                        break;
                    case "HKTU%":
                    case "HKCSE":
                        if (AlteAufträge)
                            grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Termin_Ändern);
                        else grdDaten.Init(MibelixGridBase.eModus.Auf_Offen_Termin_Ändern);
                        break;
                    case "HKLAS":
						if (showAtEinzelauftr)
						{
							grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Alle);
						}
						else if (AlteAufträge) 
                            grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Alle);
                        else grdDaten.Init(MibelixGridBase.eModus.Auf_Offen_Alle);
                        break;
					case "HKAUB":
						if (showAtEinzelauftr)
						{
							grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Alle);
						}
						else if (AlteAufträge)
							grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Einzel_Ueb);
						else grdDaten.Init(MibelixGridBase.eModus.Auf_Offen_Einzel_Ueb);
						break;

                    default:
                        if (AlteAufträge)
                            grdDaten.Init(MibelixGridBase.eModus.Auf_Sent_Alle);
                        else
                        {
							if (showAtStartSeite)
							{
								grdDaten.Init(MibelixGridBase.eModus.Start_Aufträge);
							}
							else
							{
								grdDaten.Init(MibelixGridBase.eModus.Auf_Offen_Alle);
							}
                        }
                        break;
                }


                // r counts only the rows actually added, so records skipped for lack of rights
                // leave no gaps. The grid grows one row at a time before that row's cells are
                // written.
                if (!rsDaten.EOF)
                {
                    rsDaten.MoveFirst();
                    int r = 0;
                    while (!rsDaten.EOF)
                    {
                        string buf = "";
                        int kontoID = rsDaten.GetLong("KontoID");
                        // The single | evaluates all three right checks. The user needs at least
                        // one of them and, in the next test, also ReadAccount for the record's
                        // account.
                        bool bHasRightRead = Option.MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadAcknowledgment, kontoID)
                            | Option.MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.SendAllowed, kontoID)
                            | Option.MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.InputAllowed, kontoID);

                        if (bHasRightRead & Option.MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadAccount, kontoID))
                        {
                            grdDaten.Rows = r + 1;
                            KontoDaten ktod = User.Konten.ItemByID(kontoID);

                            // An account missing from the loaded list is looked up in the database
                            // to tell an inactive account from a deleted one. The label then takes
                            // the place of the account name.
                            if (ktod == null)
                            {
                                if (clsDb.KontoExists(kontoID))
                                {
                                    buf = "(Konto inaktiv)";
                                }
                                else
                                {
                                    buf = "(Konto nicht mehr vorhanden)";
                                }
                            }
                            else
                            {
                                buf = ktod.KontoName;
                            }
                            // The row layout again follows the filter Kennung. Transfer-like
                            // filters show account name, IBAN, first name part, purpose and
                            // amount. The future-transfer filters show the execution date in the
                            // first column instead of the account name.
                            switch (Kennung)
                            {
                                case "HKUEB":
                                case "HKCCS":  // SEPA-Überweisung 
                                case "HKDSE":                                
                                case "HKCUM":
                                    grdDaten.SetText(r, UMS_NEU_COL_MAR, buf);                                    
                                    grdDaten.SetText(r, UMS_NEU_COL_BDT, clsSepa.FormatIBAN(rsDaten.GetValue("EmpfKonto")));
                                    grdDaten.SetText(r, UMS_NEU_COL_KAT, clsDb.DbSplitWert(rsDaten.GetValue("Name"), 1));
									// Tabs and line breaks become spaces so the purpose fits on
									// one grid line; the future-transfer branch below replaces
									// only tabs.
									grdDaten.SetText(r, UMS_NEU_COL_NAM, rsDaten.GetValue("Vwz").Replace('\t', ' ').Replace('\n', ' '));
                                    grdDaten.SetText(r, UMS_NEU_COL_VWZ, rsDaten.GetValue("Betrag"));
                                    
                                    // This call is keyed by the record ID and stores the amount
                                    // string, while SetRowData is keyed by the row index r. Both
                                    // are set for each row here.
                                    grdDaten.SetRowDataAsObject(rsDaten.GetLong("ID"), rsDaten.GetValue("Betrag"));
                                    grdDaten.SetRowData(r, rsDaten.GetLong("ID"));
                                    break;

                                case "HKTU%":
                                case "HKCSE":       // Überweisung in Zukunft
                                    grdDaten.SetText(r, UMS_NEU_COL_MAR, rsDaten.GetValue("AusfDatum"));                                   
                                    grdDaten.SetText(r, UMS_NEU_COL_BDT, clsSepa.FormatIBAN(rsDaten.GetValue("EmpfKonto")));
                                    grdDaten.SetText(r, UMS_NEU_COL_KAT, clsDb.DbSplitWert(rsDaten.GetValue("Name"), 1));


                                    grdDaten.SetText(r, UMS_NEU_COL_NAM, rsDaten.GetValue("Vwz").Replace('\t', ' '));
                                    grdDaten.SetText(r, UMS_NEU_COL_VWZ, rsDaten.GetValue("Betrag"));


                                    grdDaten.SetRowDataAsObject(rsDaten.GetLong("ID"), rsDaten.GetValue("Betrag"));
                                    grdDaten.SetRowData(r, rsDaten.GetLong("ID"));
                                    break;

                                default:
                                    // 'HKAUB' uses the transfer layout unless it is listed in
                                    // single-order mode. All other filters show a text built by
                                    // clsHbSubs.HbAuftragsText, placed in the BDT column for old
                                    // orders and the KAT column for open ones.
                                    if (Kennung == "HKAUB" && !showAtEinzelauftr)
                                    {
                                        grdDaten.SetText(r, UMS_NEU_COL_MAR, buf);
                                        grdDaten.SetText(r, UMS_NEU_COL_BDT, clsSepa.FormatIBAN(rsDaten.GetValue("EmpfKonto")));
                                        grdDaten.SetText(r, UMS_NEU_COL_KAT, clsDb.DbSplitWert(rsDaten.GetValue("Name"), 1));
                                        grdDaten.SetText(r, UMS_NEU_COL_NAM, rsDaten.GetValue("Vwz").Replace('\t', ' ').Replace('\n', ' '));
                                        grdDaten.SetText(r, UMS_NEU_COL_VWZ, rsDaten.GetValue("Betrag"));

                                        grdDaten.SetRowDataAsObject(rsDaten.GetLong("ID"), rsDaten.GetValue("Betrag"));
                                        grdDaten.SetRowData(r, rsDaten.GetLong("ID"));
                                    }
                                    else
                                    {
                                        string auftrText = clsHbSubs.HbAuftragsText(rsDaten);
                                        grdDaten.SetText(r, UMS_NEU_COL_MAR, buf);
                                        // This overload addresses the column by its name rather
                                        // than by an index.
                                        grdDaten.SetText(r, "Notiz", rsDaten.GetValue("Notiz"));
                                        if (AlteAufträge)
                                            grdDaten.SetText(r, UMS_NEU_COL_BDT, auftrText);
                                        else
                                            grdDaten.SetText(r, UMS_NEU_COL_KAT, auftrText);

                                        grdDaten.SetRowData(r, rsDaten.GetLong("ID"));

                                        // Blank amounts get no amount object. For the listed codes
                                        // the amount is stored with a leading minus, so a record
                                        // with Kennung 'HKLAS' and Betrag '12,50' is stored as
                                        // '-12,50'. Every other code keeps its stored sign.
                                        if (!String.IsNullOrWhiteSpace(rsDaten.GetValue("Betrag")))
                                        {
                                            switch (rsDaten.GetValue("Kennung"))
                                            {
                                                case "HKLAS":
                                                case "HKSLA":
                                                case "HKDSE":
                                                case "HKBSE":
                                                case "HKBME":
                                                case "HKDME":
                                                case "HKDMC":
                                                case "HKDSC":
                                                    grdDaten.SetRowDataAsObject(rsDaten.GetLong("ID"), "-" + rsDaten.GetValue("Betrag"));
                                                    break;
                                                default:
                                                    grdDaten.SetRowDataAsObject(rsDaten.GetLong("ID"), rsDaten.GetValue("Betrag"));
                                                    break;
                                            }
                                        }
                                    }
									break;

                            }

                            // Datum eintragen
                            if (AlteAufträge)
                            {
                                // Column 0 holds the order date for old orders and the numeric
                                // status for open ones. For open orders, the lowest bit of Flags
                                // on any displayed row turns bBericht true.
                                grdDaten.SetText(r, 0, rsDaten.GetValue("Datum"));
                            }
                            else
                            {
                                grdDaten.SetText(r, 0, rsDaten.GetLong("Status").ToString());
                                if ((rsDaten.GetLong("Flags") & 1) == 1)
                                    bBericht = true;
                            }
                            r++;

                        }

                        // MoveNext sits outside the rights test so that skipped records still
                        // advance the cursor.
                        rsDaten.MoveNext();
                    }

                }

                // Binding happens only after all rows exist, and reselection by oldID runs only
                // after binding.
                grdDaten.SetItemSource();
                // Suche nach Spalte, bei der der Wert der ID entspricht
                if (oldID > 0)
				{
					grdDaten.SelectRowWithID(oldID);
                }
                return (true);
            }
            catch (Exception ex)
            {
                // Any failure is shown in a message box and reported as false. Rows written before
                // the failure stay in the grid without a rebind, and rsDaten may remain open.
                MessageBox.Show(ex.Message, "GridFillAuftr");
                return (false);
            }
        }


        /// <summary>
        /// MibelixGrid bei Auswahl in grdAuftr mit Details füllen
        /// </summary>
        public static void GridFillAuftrDetails(MibelixDataGrid grdDetails, RecordSet rsDaten)
        {

            // Builds a two-column label/value list for the current record of rsDaten. Every row is
            // appended through AddGridRow, and binding happens only at the end.
            string buf;
            bool berichtVorhanden = false;

            try
            {
                grdDetails.Clear();


                int kontoID = rsDaten.GetLong("KontoID");
                KontoDaten ktoD = User.Konten.ItemByID(kontoID);

                // Typ 1 is labelled as sent and any other Typ as created.
                if (rsDaten.GetLong("Typ") == 1)
                    buf = "Auftrag gesendet am ";
                else
                    buf = "Auftrag erstellt am ";

                AddGridRow(grdDetails, buf, ConvHbci2DateString(rsDaten.GetValue("Datum")) + " um " + ConvTime2String(rsDaten.GetValue("Zeit")));

                // Statuses 2, 3 and 4 also add the feedback row from ErrText. Any status outside 0
                // to 4 leaves buf holding the date prefix from above, which then shows as the
                // status text.
                switch (rsDaten.GetLong("Status"))
                {
                    case 4:
                        buf = "ausgeführt";
                        berichtVorhanden = true;
                        break;
                    case 0:
                        buf = "sendebereit";
                        break;
                    case 1:
                        buf = "zurückgestellt";
                        break;
                    case 2:
                        buf = "Warnung";
                        berichtVorhanden = true;
                        break;
                    case 3:
                        buf = "Fehler!";
                        berichtVorhanden = true;
                        break;
                }
                AddGridRow(grdDetails, "Status", buf);

                if (berichtVorhanden)
                {
                    buf = "";
                    // Stored feedback messages are tab-separated, so turning tabs into line breaks
                    // puts each message on its own line in the value cell.
                    buf = rsDaten.GetValue("ErrText").Replace('\t', '\n');
                    AddGridRow(grdDetails, "Rückmeldungen", buf);
                }
                if (rsDaten.GetValue("TAN") != "")
                    AddGridRow(grdDetails, "TAN", rsDaten.GetValue("TAN"));

                // Combines the account number, an optional name and the bank. For example, number
                // '123', name 'Giro', bank 'Sparbank' and bank code '12345678' give '123 (Giro)
                // bei: Sparbank(BLZ: 12345678)'. An empty name drops the bracketed part.
                if (ktoD == null)
                {
                    buf = "(Konto inaktiv oder nicht vorhanden)";
                }
                else
                {
                    buf = ktoD.KontoNummer + " ";
                    if (ktoD.KontoName != "")
                        buf = buf + "(" + ktoD.KontoName + ") ";
                    buf = buf + "bei: " + ktoD.BankName + "(BLZ: " + ktoD.BLZ_Konto + ")";
                }

                AddGridRow(grdDetails, "Konto: ", buf);

                string betrag;
                betrag = rsDaten.GetValue("Betrag");
                string auftrKennung = rsDaten.GetValue("Kennung");
                // Four codes get fixed labels, and HKKDM shows its memo text. Other codes show the
                // generic order text when no amount is stored, and the segment name from
                // clsGVs.SegmentText when one is.
                switch (auftrKennung)
                {
                    case "HKUEB":
                        buf = "Einzelüberweisung";
                        break;                    
                    case "HKTUE":
                        buf = "Terminüberweisung einrichten";
                        break;
                    case "HKKDM":
                        buf = "Meldung:\n" + rsDaten.GetValue("Memo");
                        break;
                    case "HKCCS":
                        buf = "SEPA-Überweisung";
                        break;
                    default:
                        if (betrag == "")
                            buf = clsHbSubs.HbAuftragsText(rsDaten);
                        else
                            buf = clsGVs.SegmentText(auftrKennung);    // GV-Code holen
                        break;
                }
                AddGridRow(grdDetails, "Auftrag", buf);

                // Records with a SammelID or SendDirekt show a summary in which Turnus is
                // displayed as the order count. The execution date appears only when it has the
                // full 8 characters. Otherwise only records with an amount get recipient, account
                // and purpose rows.
                if (rsDaten.GetLong("SammelID") != 0 || rsDaten.GetLong("SendDirekt") != 0)
                {
                    AddGridRow(grdDetails, "Betrag", rsDaten.GetValue("Währung") + " " + betrag);
                    AddGridRow(grdDetails, "Aufträge", rsDaten.GetLong("Turnus").ToString());
                    AddGridRow(grdDetails, "Name", rsDaten.GetValue("Name"));
                    string ausfDatum = rsDaten.GetValue("AusfDatum");
                    if( ausfDatum.Length == 8 )
                        AddGridRow(grdDetails, "Datum", ConvHbci2DateString(ausfDatum));
                }
                else if (betrag != "")
                {
                    AddGridRow(grdDetails, "Empfänger", rsDaten.GetValue("Name").Replace('\t', ' '));

                    buf = rsDaten.GetValue("EmpfKonto");
                    if (buf != "")
                    {
                        // clsSepa.IsIBAN decides the labels: IBAN and BIC for SEPA numbers,
                        // account and bank code for others. The second row is added only if
                        // EmpfBLZ is not empty.
                        if (clsSepa.IsIBAN(buf))
                        {
                            AddGridRow(grdDetails, "IBAN", clsSepa.FormatIBAN(buf));
                            if (rsDaten.GetValue("EmpfBLZ") != "")
                                AddGridRow(grdDetails, "BIC", rsDaten.GetValue("EmpfBLZ"));
                        }
                        else
                        {
                            AddGridRow(grdDetails, "Konto", buf);
                            if (rsDaten.GetValue("EmpfBLZ") != "")
                                AddGridRow(grdDetails, "Bankleitzahl", rsDaten.GetValue("EmpfBLZ"));
                        }
                    }


                    AddGridRow(grdDetails, "Betrag", rsDaten.GetValue("Währung") + " " + betrag);

                    string vwz = rsDaten.GetValue("Vwz");
                    AddGridRow(grdDetails, "Verwendungszweck", vwz.Replace('\t', ' '));
                }

                // clsUserSave.AuftrGetSavedUser decodes the Signatur value into the creating user
                // and the sending user. Each gets a row only if it is not empty.
                buf = rsDaten.GetValue("Signatur");
                if (buf != "")
                {
                    string sigUser, sendUser;
                    clsUserSave.AuftrGetSavedUser(buf, out sigUser, out sendUser);
                    if (sigUser != "")
                        AddGridRow(grdDetails, "Auftrag erstellt", sigUser);
                    if (sendUser != "")
                        AddGridRow(grdDetails, "Auftrag gesendet", sendUser);
                }

                string id = rsDaten.GetValue("EndToEndId");
                if (id != "")
                    AddGridRow(grdDetails, "Referenz (EndToEndID)", id);

                if (rsDaten.GetValue("Notiz") != "")
                    AddGridRow(grdDetails, "Notiz", rsDaten.GetValue("Notiz"));

                // Only for these three codes are the creditor ID and the parts of the mandate
                // reference shown. GetMandatsRef splits the stored MandatsRef into reference,
                // issue date and sequence.
                if (auftrKennung == "HKDSE" || auftrKennung == "HKBSE" || auftrKennung == "HKDSC") // speziell bei Einrichtung/Änderung SEPA-Lastschrift
                {
                    AddGridRow(grdDetails, "Gläubiger-ID", rsDaten.GetValue("GläubigerID"));
                    string mandatRef, ausstellDatum, sequenz;
                    mandatRef = clsSepa.GetMandatsRef(rsDaten.GetValue("MandatsRef"), out ausstellDatum, out sequenz);

                    AddGridRow(grdDetails, "Mandatsref", mandatRef);
                    AddGridRow(grdDetails, "Ausstellungsdatum", ausstellDatum);
                    AddGridRow(grdDetails, "Sequenz", sequenz);
                }

				// AuftragsID anzeigen, die vom Bank generiert wird
				if (rsDaten.GetValue("AuftragsID") != "")
				{
					AddGridRow(grdDetails, "AuftragsID", rsDaten.GetValue("AuftragsID"));
				}

                grdDetails.SetItemSource();
            }
            catch (Exception ex)
            {
                // On failure the message is shown, and the grid keeps the rows added so far
                // without a rebind.
                MessageBox.Show(ex.Message, "GridFillAuftrDetails");
            }
        }


        /// <summary>
        /// zusätzliche Zeile dem MibelixGrid hinzufügen
        /// </summary>
        public static void AddGridRow(MibelixDataGrid grid, string text1, string text2)
        {
            // Appends one label/value row. The old row count is the index of the new row, so on an
            // empty grid the row lands at index 0. Rows must grow before SetText can address the
            // new index.
            int ro = grid.Rows;
            grid.Rows = ro + 1;
            grid.SetText(ro, 0, text1);
            grid.SetText(ro, 1, text2);
        }


        /// <summary>
        /// MibelixGrid im Bestand Starteite füllen
        /// </summary>
        /// <param name="KontoID">-1 wenn alle Konten, sonst nur für bestimmtes Konto füllen</param>
        /// <param name="AddToGrid">wenn true nicht mit Grid.Init anfangen</param>
        public static bool GridFillBestand(MibelixDataGrid grd, ref RecordSet rsTemp, int GrundTyp = 0, int Typ = 0, int ID = 0, int KontoID = -1, bool AddToGrid = false)
        {
            // Fills the Bestand list for one account or for all accounts, or appends to an
            // existing list when AddToGrid is set. Returns true only if the query found rows.
            int i;
            string str = "";
            int actualRow = 0;
            bool bFilled = false;
            try
            {

                // -1 is replaced by the active account, so only KontoID 0 removes the account
                // filter and lists every account.
                if (KontoID == -1)
                {
                    KontoID = User.AktivKontoId;
                }

                // A nonzero Typ selects one exact type and takes precedence over GrundTyp, which
                // picks a group. For example, GrundTyp 2 with KontoID 7 gives 'select * FROM
                // Bestand where (KontoID = 7) AND (Typ = 2 OR Typ = 9)'. A GrundTyp not in the
                // list adds no type condition. With KontoID 0 the group form still requires
                // KontoID > 0.
                if (GrundTyp == 0 & Typ == 0)
                {
                    if (KontoID == 0)
                        str = "select * FROM Bestand";
                    else
                        str = "select * FROM Bestand where KontoID = " + KontoID;
                }
                else if (Typ == 0)
                {
                    if (GrundTyp == 1)
                        str = " AND (Typ = 1 OR Typ = 8 OR Typ = 12)";
                    else if (GrundTyp == 2)
                        str = " AND (Typ = 2 OR Typ = 9)";
                    else if (GrundTyp == 16)
                        str = " AND (Typ = 16 OR Typ = 17)";
                    else if (GrundTyp == 32)
                        str = " AND Typ >= 32";
                    else if (GrundTyp == 6)
                        str = " AND (Typ = 6 OR Typ = 12 OR Typ = 1 OR Typ = 8)";
                    else if (GrundTyp == 4)
                        str = " AND (Typ = 0 OR Typ = 4 OR Typ = 13 OR Typ = 2 OR Typ = 9)";
                    else if (GrundTyp == 5)
                        str = " AND (Typ = 5 OR Typ = 14 OR Typ = 15 OR Typ = 16 OR Typ = 17)";

                    if (KontoID == 0)
                        str = "select * FROM Bestand where (KontoID > 0)" + str;
                    else
                        str = "select * FROM Bestand where (KontoID = " + KontoID + ")" + str;
                }
                else if (KontoID == 0)
                    str = "select * FROM Bestand where Typ = " + Typ;
                else
                    str = "select * FROM Bestand where (KontoID = " + KontoID + ") AND Typ = " + Typ;

                // rsTemp must be a live object, since its State is read directly. One left open by
                // an earlier fill is closed first.
                if (rsTemp.State() == Db.RecordSet.OPENED)
                    rsTemp.Close();

                rsTemp.Open(str, User.Db);
                // Without AddToGrid the grid is reinitialised and emptied, and every GrundTyp case
                // picks the same Sammelbestand mode. With AddToGrid the existing rows stay and new
                // ones are appended after them, because i starts at grd.Rows.
                if (! AddToGrid)
                {
                    switch (GrundTyp)
                    {
                        case 2:
                        case 4:
                            grd.Init(MibelixGridBase.eModus.Sammelbestand);
                            break;
                        case 1:
                        case 6:
                            grd.Init(MibelixGridBase.eModus.Sammelbestand);
                            break;
                        default:
                            grd.Init(MibelixGridBase.eModus.Sammelbestand);
                            break;
                    }

                    grd.Clear();
                    grd.Rows = 0;
                }
                if (!rsTemp.EOF)
                {
                    rsTemp.MoveFirst();
                    i = grd.Rows;

                    while (!rsTemp.EOF)
                    {
                        grd.Rows = i + 1;

                        grd.SetText(i, 0, User.Kategorien.NameByID(rsTemp.GetLong("Kategorie")));
                        grd.SetText(i, 1, rsTemp.GetValue("EmpfKonto"));
						grd.SetText(i, 2, clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));
						grd.SetText(i, 3, rsTemp.GetValue("Währung"));
                        grd.SetText(i, 4, rsTemp.GetValue("Betrag"));

                        grd.SetRowData(i, rsTemp.GetLong("ID"));
                        // Remembers the row of the record whose ID matches the ID argument. A
                        // match on row 0 is not applied, since the selection below requires
                        // actualRow > 0.
                        if (ID == rsTemp.GetLong("ID"))
                        {
                            actualRow = i;
                        }
                        // The date columns depend on Typ. Types 1, 6, 8 and 12 show the first
                        // date, a next date from pDAFirstTermin and the interval text. Types 2, 4,
                        // 9 and 13 show the execution date as one-off. Typ 48 leaves these columns
                        // empty. Any other type shows the execution date, and shows 'einmalig'
                        // only when Turnus is 0.
                        switch (rsTemp.GetLong("Typ"))
                        {
                            case 1:
                            case 6:
                            case 8:
                            case 12:
                                grd.SetText(i, 5, rsTemp.GetValue("Erstmals"));
                                grd.SetText(i, 6, ConvDate2Hbci(pDAFirstTermin(rsTemp)));
                                grd.SetText(i, 7, clsHbSubs.HbDATurnusText(rsTemp.GetValue("ZeitEinheit"), rsTemp.GetLong("Turnus")));
                                break;
                            case 2:
                            case 4:
                            case 9:
                            case 13:
                                grd.SetText(i, 5, rsTemp.GetValue("AusfDatum"));
                                grd.SetText(i, 7, "einmalig");
                                break;
                            case 48:
                                break;
                            default:
                                str = "";
                                str = rsTemp.GetValue("AusfDatum");
                                grd.SetText(i, 5, str);
                                if (rsTemp.GetLong("Turnus") == 0)
                                    grd.SetText(i, 7, "einmalig");
                                else
                                    grd.SetText(i, 7, clsHbSubs.HbDATurnusText(rsTemp.GetValue("ZeitEinheit"), rsTemp.GetLong("Turnus")));
                                break;
                        }
                        // Status values without a case leave column 8 empty.
                        switch (rsTemp.GetLong("Status"))
                        {
                            case 0:
                                grd.SetText(i, 8, "aktuell");
                                break;
                            case 1:
                                grd.SetText(i, 8, "neu");
                                break;
                            case 2:
                                grd.SetText(i, 8, "geändert");
                                break;
                            case 3:
                                grd.SetText(i, 8, "gelöscht");
                                break;
                            case 4:
                                grd.SetText(i, 8, "erledigt");
                                break;
                            case 8:
                                grd.SetText(i, 8, "manuell");
                                break;
                        }

                        rsTemp.MoveNext();
                        i++;
                    }
                    if (actualRow > 0)
                    {
                        grd.Row = actualRow;
                    }

                    // SetItemSource runs for empty results as well. Only a non-empty result
                    // returns true, and an exception returns false after the message.
                    bFilled = true;
                }
                grd.SetItemSource();

                return (bFilled);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GridFillBestand");
            }

            return (false);

        }

        /// <summary>
        /// Shows the details of the current Bestand record. The grid is initialised before the EOF
        /// test, so an empty record set ends with an empty, bound grid.
        /// </summary>
        public static void GridFillBestandDetails(MibelixDataGrid grdDetails, RecordSet rsDetails)
        {
            string buf = "";
            string typ = "";
            string wennDaten = "";
            grdDetails.Init(MibelixGridBase.eModus.Details);

            if (rsDetails.EOF)
            {
                grdDetails.SetItemSource();
                return;
            }
            string kennung = rsDetails.GetValue("Kennung");
            // typ names the order kind, and buf supplies the article ending for the hint sentences
            // below. 'Diese' + 'r ' + 'Dauerauftrag' gives 'Dieser Dauerauftrag', and 'Diese' + '
            // ' + 'Terminüberweisung' gives 'Diese Terminüberweisung'. Other codes leave typ, buf
            // and the execution text empty.
            switch (kennung)
            {
                case "HIDAB":
                    typ = "Dauerauftrag";
                    buf = "r ";
                    wennDaten = "ab " + ConvHbci2DateString(rsDetails.GetValue("Erstmals")) + " " + clsHbSubs.HbDATurnusText(rsDetails.GetValue("ZeitEinheit"), rsDetails.GetLong("Turnus"));
                    break;
                case "HITUB":
                    buf = " ";
                    typ = "Terminüberweisung";
                    wennDaten = ConvHbci2DateString(rsDetails.GetValue("AusfDatum"));
                    break;
            }

            grdDetails.Clear();
            grdDetails.Rows = 0;
            AddGridRow(grdDetails, "Kategorie", User.Kategorien.NameByID(rsDetails.GetLong("Kategorie")));
            AddGridRow(grdDetails, "Auftragsart", typ);
            AddGridRow(grdDetails, "ausführen", wennDaten);

            // Only standing orders show an end date, which is 'unbegrenzt' when Letztmals is
            // empty, and the next execution date from AusfDatum.
            if (kennung == "HIDAB")
            {
                if (rsDetails.GetValue("Letztmals") == "")
                    AddGridRow(grdDetails, "Enddatum", "unbegrenzt");
                else
                    AddGridRow(grdDetails, "Enddatum", ConvHbci2DateString(rsDetails.GetValue("Letztmals")));
                AddGridRow(grdDetails, "nächste Ausführung", ConvHbci2DateString(rsDetails.GetValue("AusfDatum")));
            }
            wennDaten = rsDetails.GetValue("Name").Replace('\t', ' ');
            AddGridRow(grdDetails, "Name", wennDaten);
            AddGridRow(grdDetails, "Kontonummer", rsDetails.GetValue("EmpfKonto"));
            AddGridRow(grdDetails, "Bankleitzahl", rsDetails.GetValue("EmpfBLZ"));
            AddGridRow(grdDetails, "Betrag (" + rsDetails.GetValue("Währung") + ")", FormatBetragOut(rsDetails.GetValue("Betrag")));
            AddGridRow(grdDetails, "Auftrags-ID", rsDetails.GetValue("AuftragsID").Trim());
            wennDaten = rsDetails.GetValue("Vwz").Replace('\t', ' ');
            AddGridRow(grdDetails, "Verwendungszweck", wennDaten);
            int actStatus = rsDetails.GetLong("Status");
            // Status 0 adds no hint. Statuses below 8 with an empty AuftragsID add a second hint
            // asking the user to fetch the Bestand again before changing or deleting.
            if (actStatus > 0)
            {
                switch (actStatus)
                {
                    case 1:
                        wennDaten = "Diese" + buf + typ + " wurde neu angelegt.";
                        break;
                    case 2:
                        wennDaten = "Diese" + buf + typ + " wurde geändert.";
                        break;
                    case 3:
                        wennDaten = "Diese" + buf + typ + " wurde gelöscht.";
                        break;
                    case 4:
                        wennDaten = "Diese" + buf + typ + " wurde ausgeführt.";
                        break;
                    case 8:
                        wennDaten = "Manuelle Ausführung durch BanCo. (Diese" + buf + typ + " wird bei Fälligkeit automatisch der Auftragsliste als Überweisung hinzugefügt.)";
                        break;
                }

                AddGridRow(grdDetails, "Hinweis", wennDaten);
                if (actStatus < 8 && string.IsNullOrWhiteSpace(rsDetails.GetValue("AuftragsID")))
                    AddGridRow(grdDetails, "Hinweis", "Sie müssen den Bestand neu holen, bevor Sie diesen Auftrag ändern oder wieder löschen können.");

            }

            grdDetails.SetItemSource();

        }
        /// <summary>
        /// Returns the next execution date of a recurring Bestand entry, no earlier than today. It
        /// starts from AusfDatum and falls back to Erstmals. For monthly entries it forces the day
        /// to AusfTag. It then steps forward by the interval until today is reached.
        /// </summary>
        private static DateTime pDAFirstTermin(RecordSet rs)
        {

            DateTime Datum;
            string AusfDatum;
            int DatumTag;
            int AusfTag = rs.GetLong("AusfTag");
            string ZeitEinheit = rs.GetValue("ZeitEinheit").Trim();
            string ersterTermin = rs.GetValue("Erstmals");
            int turnus = rs.GetLong("Turnus");

            AusfDatum = rs.GetValue("AusfDatum");

            // AusfDatum is an 8-character date string whose last two characters are the day, as
            // the comparison with '19990101' below implies. A shorter value takes the day from
            // AusfTag instead.
            if (AusfDatum.Length == 8)
            {
                DatumTag = StringToInt(AusfDatum.Substring(6, 2));
            }
            else
            {
                DatumTag = AusfTag;
            }

            // An empty or pre-1999 AusfDatum is replaced by Erstmals. For a monthly entry with
            // AusfTag between 1 and 31, a stored date whose day differs from AusfTag is also
            // replaced by Erstmals.
            if (AusfDatum == "" || AusfDatum.CompareTo("19990101") < 0)
            {
                AusfDatum = ersterTermin;
            }
            else if (ZeitEinheit == "M")
            {
                if (AusfTag > 0 && AusfTag < 32)
                {
                    if (AusfTag != DatumTag)
                        AusfDatum = ersterTermin;
                }
            }
            if (AusfDatum.Length == 8)
            {
                DatumTag = StringToInt(AusfDatum.Substring(6, 2));
            }

            // Testen ob erster Termin am gleichen Tag wie der letzte Termin
            if (ZeitEinheit == "M")
            {
                if (DatumTag > 0 & DatumTag < 32)
                {
                    if (AusfTag > 0 && AusfTag < 32)
                    {
                        if (DatumTag != AusfTag)
                        AusfDatum = Left(AusfDatum,6) + AusfTag.ToString().PadLeft(2,'0');
                    }
                }
            }

            Datum = ConvHbci2Date(AusfDatum);

            // A past date is moved forward. Monthly entries move in steps of turnus months; other
            // units always move in 7-day steps, regardless of turnus. A monthly entry with turnus
            // 0 stays in the past. AddMonths clamps to shorter months, so a 31st stepped one month
            // into a 29-day February continues on the 29th.
            if (Datum < DateTime.Today)      // Datum nicht älter als heute!
            {
                // Datum in die Zukunft setzen
                if (ZeitEinheit == "M")
                {
                    if (turnus > 0)
                    {
                        do
                        {
                            Datum = Datum.AddMonths(turnus);
                        } while (Datum < DateTime.Today);
                    }
                }
                else
                {
                    do
                    {
                        Datum = Datum.AddDays(7);
                    } while (Datum < DateTime.Today);

                }
            }

            return (Datum);

        }


        /// <summary>
        /// Shows the details of the current booking. With Alle false, only the rows from
        /// Buchungstext on are shown. With Alle true, account, dates and the booking body are
        /// added, and the body is replaced by a notice when the booking is older than the hide
        /// cut-off.
        /// </summary>
        public static void GridFillUmsDetails(MibelixDataGrid grdDetails, RecordSet rsUms, bool Offene, bool Alle)
        {
            string buf;
            bool hideDetails = false;
            bool bSaldo;
            string hideDate;
            int kto;
            Procs.mibelixKontoTyp kontoTyp = 0;
            try
            {

                #region prüfe hideDetails und mibelixStatus

                // UmsDoHide returns true along with a cut-off date. The dates are compared as
                // strings, and a booking dated before the cut-off is hidden.
                if (clsHbSubs.UmsDoHide(out hideDate))
                {
                    if (string.Compare(rsUms.GetValue("Buchungsdatum"), hideDate) < 0)
                        hideDetails = true;
                    else
                        hideDetails = false;
                }

                #endregion

                kto = rsUms.GetLong("KontoID");
                // The ReadBalance right decides whether the balance rows before and after the
                // booking appear.
                bSaldo = Option.MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadBalance, kto);

                KontoDaten ktoD = User.Konten.ItemByID(kto);
                if (ktoD != null)
                    kontoTyp = ktoD.KontoTyp;

                grdDetails.Init(MibelixGridBase.eModus.Details);
                grdDetails.Clear();

                string kontoNummer = rsUms.GetValue("KontoNummer");
                if (Alle)
                {
                    if (ktoD == null)
                    {
                        AddGridRow(grdDetails, "Konto", "<inaktives Konto>");
                    }
                    else
                    {
                        AddGridRow(grdDetails, "Konto", ktoD.KontoName);
                    }
                    AddGridRow(grdDetails, "Buchungsdatum", ConvHbci2DateString(rsUms.GetValue("Buchungsdatum")));
                    AddGridRow(grdDetails, "Wertstellungsdatum", ConvHbci2DateString(rsUms.GetValue("WertstellungsDatum")));
                    if (hideDetails)
                    {
                        AddGridRow(grdDetails, "", "");
                        AddGridRow(grdDetails, "Basis-Version", UMS_HIDE_TEXT);
                        AddGridRow(grdDetails, "", "");
                    }
                    else
                    {
                        buf = rsUms.GetValue("Währung");
                        // A booking without a currency is labelled in EUR; FormatBetragOut formats
                        // the amount itself.
                        if (buf == "")
                            buf = "EUR";
                        AddGridRow(grdDetails, "Betrag in " + buf, FormatBetragOut(rsUms.GetValue("Betrag")));
                        AddGridRow(grdDetails, "Name", rsUms.GetValue("Name").Replace('\t', ' '));
                        // Accounts of type PayPalAccount skip the counterparty account and purpose
                        // rows. Other accounts label the number as IBAN/BIC or account/BLZ, as
                        // clsSepa.IsIBAN decides.
                        if (kontoTyp != Procs.mibelixKontoTyp.PayPalAccount)
                        {
                            if (clsSepa.IsIBAN(kontoNummer))
                            {
                                AddGridRow(grdDetails, "IBAN", clsSepa.FormatIBAN(kontoNummer));
                                AddGridRow(grdDetails, "BIC", rsUms.GetValue("BLZ_Konto"));
                            }
                            else
                            {
                                AddGridRow(grdDetails, "Kontonummer", kontoNummer);
                                AddGridRow(grdDetails, "BLZ", rsUms.GetValue("BLZ_Konto"));
                            }
                            bool ersterEintrag = true;
                            // The purpose is stored in tab-separated parts. Each non-empty part
                            // gets its own row, and only the first carries the label. For example,
                            // 'A\t\tB' gives 'Verwendungszweck: A' and a second unlabelled row
                            // 'B'.
                            string[] vwzArr = rsUms.GetValue("Vwz").Split('\t');
                            for (int j = 0; j < vwzArr.Length; j++)
                            {
                                buf = "";
                                buf = vwzArr[j];

                                if (buf != "")
                                {
                                    if (ersterEintrag)
                                    {
                                        AddGridRow(grdDetails, "Verwendungszweck", buf);
                                        ersterEintrag = false;
                                    }
                                    else
                                    {
                                        AddGridRow(grdDetails, "", buf);
                                    }
                                }
                            }
                        }
                        AddGridRow(grdDetails, "Notiz", rsUms.GetValue("Notiz"));
                        AddGridRow(grdDetails, "Kategorie", User.Kategorien.NameByID(rsUms.GetLong("Kategorie")));
                        AddGridRow(grdDetails, "Kostenstelle", User.Kostenstellen.NameById(rsUms.GetLong("Kostenstelle")));

                        if (!string.IsNullOrWhiteSpace(rsUms.GetValue("Datei")))
                        {
                            var dateiName = rsUms.GetValue("Datei");
                            // A relative file name is resolved against clsUms.UmsRootPath; a
                            // rooted path is shown as stored.
                            if (!Path.IsPathRooted(dateiName)) dateiName = MibelixOption.GetFullPath(clsUms.UmsRootPath, dateiName);
                            AddGridRow(grdDetails, "Datei / Dokument", dateiName);
                        }

                        if (rsUms.GetLong("Steuer") == 1)
                            AddGridRow(grdDetails, "Steuer-Relevant", "ja");
                        else
                            AddGridRow(grdDetails, "Steuer-Relevant", "nein");
                    }
                }
                AddGridRow(grdDetails, "Buchungstext", rsUms.GetValue("Buchungstext"));
                if (bSaldo)
                {
                    AddGridRow(grdDetails, "Saldo davor", FormatBetragOut(rsUms.GetValue("SaldoVor")));
                    AddGridRow(grdDetails, "Saldo danach", FormatBetragOut(rsUms.GetValue("SaldoNach")));
                }
                // PayPalAccount bookings show the fee, the net amount and Primanota as the
                // transaction code, with Referenz and BankReferenz joined and trimmed as the time
                // stamp. Other accounts show the bank reference fields instead.
                if (kontoTyp == Procs.mibelixKontoTyp.PayPalAccount) // PayPal
                {
                    AddGridRow(grdDetails, "Gebühr", FormatBetragOut(rsUms.GetValue("Gebuehr")));
                    AddGridRow(grdDetails, "Netto-Betrag", FormatBetragOut(rsUms.GetValue("Netto")));
                    AddGridRow(grdDetails, "Transaktionscode", rsUms.GetValue("Primanota"));
                    AddGridRow(grdDetails, "TimeStamp", (rsUms.GetValue("Referenz") + rsUms.GetValue("BankReferenz")).Trim());
                }
                else
                {
                    AddGridRow(grdDetails, "Primanota", rsUms.GetValue("Primanota"));
                    AddGridRow(grdDetails, "Kunden-Referenz", rsUms.GetValue("Referenz") + " / " + rsUms.GetValue("BankReferenz"));
                    AddGridRow(grdDetails, "Referenz (EndToEndID)", rsUms.GetValue("EndToEndId"));
                    AddGridRow(grdDetails, "Buchungsschlüssel", rsUms.GetValue("BuchungsSchlüssel"));
                    AddGridRow(grdDetails, "Auszug", "Auszug " + rsUms.GetLong("AuszugNummer").ToString() + "  Seite " + rsUms.GetLong("SeitenNummer").ToString());
                    AddGridRow(grdDetails, "GV-Code", rsUms.GetValue("GVCode"));
                    AddGridRow(grdDetails, "Mandatsreferenz", rsUms.GetValue("MandatsRef"));
                    AddGridRow(grdDetails, "Gläubiger-ID", rsUms.GetValue("GläubigerID"));
                }

                AddGridRow(grdDetails, "Interne Buchungs-ID", rsUms.GetValue("BuchungsID"));

                grdDetails.SetItemSource();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GridFillUmsDetails");
            }
        }

        /// <summary>
        /// MibelixGrid der letzten Umsätze auf Startseite füllen für Lastschrift
        /// </summary>
        public static void GridFillLast(MibelixDataGrid grd)
        {
            // Lists the open direct-debit orders of the active account in the Bestand layout, then
            // appends the account's upcoming debit entries from Bestand.
            string str;
            int row = 0;


            // Lastschriften
            str = "SELECT * FROM Aufträge WHERE Typ = " + Procs.Auftr.ciAuftrag + " AND (Kennung = 'HKDSE' OR Kennung = 'HKBSE' OR Kennung = 'HKDSC' OR Kennung = 'HKLAS') " +
                "AND KontoID = " + User.AktivKontoId;

            // The constructor that takes SQL opens the record set directly. The order rows come
            // first, and GridFillBestand later appends to the same grid.
            RecordSet rs = new RecordSet(str, User.Db);
            grd.Init(MibelixGridBase.eModus.Sammelbestand);

            if (!rs.EOF)
            {

                rs.MoveFirst();
                while (!rs.EOF)
                {
                    grd.Rows = row + 1;

                    grd.SetText(row, 0, User.Kategorien.NameByID(rs.GetLong("KategorieID")));
                    grd.SetText(row, 1, rs.GetValue("EmpfKonto"));
                    grd.SetText(row, 2, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
					grd.SetText(row, 4, rs.GetValue("Betrag"));
                    grd.SetText(row, 5, "offener Auftrag");
                    grd.SetText(row, 3, rs.GetValue("Währung"));
                    // The order ID is stored negated, so these rows carry negative row data while
                    // the Bestand rows appended afterwards carry positive IDs.
                    grd.SetRowData(row, -rs.GetLong("ID"));
                    // Statuses other than 0, 1 and 3 leave the status column empty.
                    switch (rs.GetLong("Status"))
                    {
                        case 0:
                            grd.SetText(row, 8, "offen");
                            break;
                        case 1:
                            grd.SetText(row, 8, "zurückgestellt");
                            break;
                        case 3:
                            grd.SetText(row, 8, "Fehler");
                            break;
                    }

                    row++;
                    rs.MoveNext();
                }
            }


            // zukünftige Lastschriften
            RecordSet rsBest = new RecordSet();
            // GrundTyp 5 selects Typ 5, 14, 15, 16 and 17, KontoID -1 resolves to the active
            // account, and AddToGrid true keeps the order rows. GridFillBestand binds the grid
            // itself, and the second SetItemSource below rebinds after it.
            GridFillBestand(grd, ref rsBest, 5, 0, 0, -1, true);
            rsBest.Close();
            rsBest = null;

            grd.SetItemSource();
        }


        /// <summary>
        /// Loads one Bestand type for the active account or all accounts into rsTemp and fills the
        /// grid. Typ 48 goes to the recipient list, and every other type goes to the planning list
        /// with the given filters. Returns true when at least one row was added.
        /// </summary>
        public static bool GridFillPlanung(MibelixDataGrid grdDaten, RecordSet rsTemp, int Typ, bool bOffene = false,
            bool bFaellige = false, bool bErledigte = false, bool bAlleKonten = false)
        {
            int i = 0;
            string str;

            string buf2 = "Typ = " + Typ.ToString();
            if (bAlleKonten)
                str = "select * FROM Bestand where " + buf2;
            else
                str = "select * FROM Bestand where (KontoID = " + User.AktivKontoId.ToString() + ") AND " + buf2;

            if (rsTemp.State() == Db.RecordSet.OPENED)
                rsTemp.Close();

            rsTemp.Open(str, User.Db);

            if (Typ == 48)
            {
                i = pGridFillLegitimierteEmpf(grdDaten, rsTemp);
            }
            else
            {
                i = pGridFillPlanung(grdDaten, rsTemp, Typ, bOffene, bFaellige, bErledigte);
            }

            return i > 0;
        }


        /// <summary>
        /// Fills the planning grid from an already opened record set and returns the number of rows
        /// added. Only one filter applies, checked in the order due, done, open; with none set,
        /// every record is shown.
        /// </summary>
        private static int pGridFillPlanung(MibelixDataGrid grdDaten, RecordSet rsTemp, int Typ, bool bOffene = false,
            bool bFaellige = false, bool bErledigte = false, bool bMarkFaelligAsShown = false)
        {

            string buf;
            long sapStatusN;
            bool bAddRow;
            int count = 0;
            try
            {

                grdDaten.Clear();
                // Only types 41, 32 and 40 set a mode; any other Typ leaves the grid in the mode
                // it already had.
                switch (Typ)
                {
                    case 41:
                        grdDaten.Init(MibelixGridBase.eModus.Planung_Umsatz);
                        break;
                    case 32:
                    case 40:
                        grdDaten.Init(MibelixGridBase.eModus.Planung_Geplante_Zahlung);
                        break;
                }
                grdDaten.Images = Global.Images;


                if (rsTemp.State() == Db.RecordSet.OPENED)
                {

                    // The condition is true when the record set is not empty, and the loop then
                    // starts from the first record.
                    if (!rsTemp.BOF | !rsTemp.EOF)
                    {
                        rsTemp.MoveFirst();
                        int row = grdDaten.Rows;

                        while (!rsTemp.EOF)
                        {
                            buf = "";

                            // Typ 48 records use an empty date string, and others use AusfDatum,
                            // which is converted once for the comparisons below.
                            if (rsTemp.GetLong("Typ") != 48)
                                buf = rsTemp.GetValue("AusfDatum");

                            DateTime dAusf = ConvHbci2Date(buf);

                            bAddRow = false;
                            // Due: no date and status 16, or a past date and a status other than
                            // 4. Done: status 4. Open: with no date or Turnus 0, any status other
                            // than 4; otherwise a date of today or later. The single | evaluates
                            // both sides.
                            if (bFaellige)      // letztes Datum überschritten
                            {
                                if (buf == "")
                                {
                                    if (rsTemp.GetLong("Status") == 16)
                                        bAddRow = true;
                                }
                                else if (dAusf < DateTime.Today)
                                {
                                    if (rsTemp.GetLong("Status") != 4)
                                        bAddRow = true;
                                }
                            }
                            else if (bErledigte)
                            {
                                if (rsTemp.GetLong("Status") == 4)
                                    bAddRow = true;
                            }
                            else if (bOffene)      // letztes Datum nicht überschritten
                            {
                                if (buf == "" | rsTemp.GetLong("Turnus") == 0)
                                {
                                    if (rsTemp.GetLong("Status") != 4)
                                        bAddRow = true;
                                }
                                else if (dAusf >= DateTime.Today)
                                    bAddRow = true;
                            }
                            else
                                bAddRow = true;

                            if (bAddRow)
                            {
                                count++;
                                grdDaten.Rows = row + 1;

                                grdDaten.SetText(row, COL_PL_KTO, rsTemp.GetValue("EmpfKonto"));
                                grdDaten.SetText(row, COL_PL_NAM, clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));
                                grdDaten.SetText(row, COL_PL_VWZ, rsTemp.GetValue("Vwz"));
                                grdDaten.SetText(row, COL_PL_KAT, User.Kategorien.NameByID(rsTemp.GetLong("Kategorie")));

                                string betrag = FormatBetragOut(rsTemp.GetValue("Betrag"));
                                grdDaten.SetText(row, COL_PL_BET, betrag);
                                
                                grdDaten.SetRowData(row, rsTemp.GetLong("ID"));

                                grdDaten.SetText(row, COL_PL_NXT, buf);
                                if (rsTemp.GetLong("Turnus") == 0)
                                    grdDaten.SetText(row, COL_PL_TUR, "");
                                else
                                    grdDaten.SetText(row, COL_PL_TUR, clsHbSubs.HbDATurnusText(rsTemp.GetValue("ZeitEinheit"), rsTemp.GetLong("Turnus")));
                                // The shown status is derived, not stored. A date from today on
                                // gives 0 for types 32 and 40 unless the status is 4 or 16, and
                                // gives 4 for other types. A past date with a status other than 4
                                // gives 0 when the date is empty and the status is not 16, and 16
                                // otherwise. For example, Typ 32 with status 1 dated yesterday
                                // shows 16, and dated tomorrow shows 0.
                                sapStatusN = rsTemp.GetLong("Status");

                                if (dAusf >= DateTime.Today)
                                {
                                    if (Typ == 32 | Typ == 40)
                                    {
                                        if (sapStatusN != 4 && sapStatusN != 16)
                                            sapStatusN = 0;
                                    }
                                    else
                                        sapStatusN = 4;
                                }
                                else if (sapStatusN != 4)
                                {
                                    if (buf == "" && sapStatusN != 16)
                                        sapStatusN = 0;
                                    else
                                        sapStatusN = 16;
                                }

                                grdDaten.SetText(row, COL_PL_STA, sapStatusN.ToString());

                                row++;
                            }

                            // With bMarkFaelligAsShown, every visited record, shown or not, gets
                            // Flags 2 and is saved. GridFillPlanungEingang's query with Flags <> 2
                            // then leaves such records out.
                            if (bMarkFaelligAsShown)
                            {
                                rsTemp.SetLong("Flags", 2);
                                rsTemp.Update();
                            }

                            rsTemp.MoveNext();

                        }

                    }

                }

                grdDaten.SetItemSource();

                return count;
            }
            catch (Exception ex)
            {
                // Errors are shown and reported as zero rows.
                MessageBox.Show(ex.Message, "GridFillPlanung");
                return 0;
            }
        }



        /// <summary>
        /// Lists every record of the record set without filtering and returns how many rows were
        /// written.
        /// </summary>
        private static int pGridFillLegitimierteEmpf(MibelixDataGrid grdDaten, RecordSet rsTemp)
        {
            string buf;
            int count = 0;

            try
            {

                grdDaten.Clear();
                grdDaten.Init(MibelixGridBase.eModus.Planung_Legit_Empf);

                if (rsTemp.State() == Db.RecordSet.OPENED)
                {

                    if (!rsTemp.BOF || !rsTemp.EOF)
                    {
                        rsTemp.MoveFirst();
                        int row = grdDaten.Rows;

                        while (!rsTemp.EOF)
                        {
                            buf = "";
                            if (rsTemp.GetLong("Typ") != 48)
                                buf = rsTemp.GetValue("AusfDatum");

                            DateTime dAusf = ConvHbci2Date(buf);

                            grdDaten.Rows = row + 1;

                            grdDaten.SetText(row, COL_PL_EMP_KTO, rsTemp.GetValue("EmpfKonto"));
                            grdDaten.SetText(row, COL_PL_EMP_NAM, clsDb.DbSplitWert(rsTemp.GetValue("Name"), 1));
                            grdDaten.SetText(row, COL_PL_EMP_VWZ, rsTemp.GetValue("Vwz"));
                            grdDaten.SetText(row, COL_PL_EMP_KAT, User.Kategorien.NameByID(rsTemp.GetLong("Kategorie")));
                            buf = FormatBetragOut(rsTemp.GetValue("Betrag"));
                            grdDaten.SetText(row, COL_PL_EMP_BET, buf);

                            grdDaten.SetRowData(row, rsTemp.GetLong("ID"));


                            row++;
                            count++;
                            rsTemp.MoveNext();
                        }

                    }

                }

                grdDaten.SetItemSource();

                return count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "GridFillLegitimierteEmpf");
                return 0;
            }
        }


        /// <summary>
        /// Reads Typ 32 Bestand records of all accounts. bNeue limits the query to Flags 1 and
        /// lists those records unfiltered. Otherwise the due filter applies, and bNeueFaellige also
        /// excludes records with Flags 2. Returns the row count from pGridFillPlanung.
        /// </summary>
        public static int GridFillPlanungEingang(MibelixDataGrid grdDaten, RecordSet rsTemp, bool bNeue = false, bool bNeueFaellige = false)
        {
            string str = "select * FROM Bestand where Typ = " + 32;
            if (bNeue)
                str = str + " AND Flags = " + 1;
            else if (bNeueFaellige)
                str = str + " AND Flags <> " + 2;

            if (rsTemp.State() == Db.RecordSet.OPENED)
                rsTemp.Close();

            rsTemp.Open(str, User.Db);
            return pGridFillPlanung(grdDaten, rsTemp, 32, false, !bNeue);
        }


        /// <summary>
        /// MibelixGrid der letzten Umsätze auf Startseite füllen für Umsatzvormerkungen
        /// </summary>
        public static void GridFillUmsEingang(RecordSet rs, MibelixHierarchieGrid grd, out int AnzNeu)
        {
            // Fills a grouped list from a record set supplied by the caller, counts the rows shown
            // in AnzNeu, and closes that record set at the end. A header row is added whenever
            // KontoID changes, so the caller's record set must be ordered by account for each
            // account to get a single header.
            int LastKonto = 0;
            int row = 0;
            AnzNeu = 0;

            rs.MoveFirst();

            grd.Init(MibelixGridBase.eModus.Umsatz);

            if (!rs.EOF)
            {
                bool addRow;
                while (!rs.EOF)
                {
                    int kto = rs.GetLong("KontoID");
                    // A record needs the ReadTransactions right and an account present in the
                    // loaded list. For PayPalAccount accounts, entries with a negative AuftID are
                    // also dropped unless UmsPayPalShowAll is set.
                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadTransactions, kto))
                    {
                        addRow = true;
                        KontoDaten ktd = User.Konten.ItemByID(kto);
                        if (ktd == null)
                        {
                            addRow = false; // keine Berechtigung für nicht vorhandenes oder inaktives Konto
                        }
                        else if (ktd.KontoTyp == Procs.mibelixKontoTyp.PayPalAccount
                            && !MibelixOption.Flag.UmsPayPalShowAll)   // PayPal
                        {
                            if (rs.GetLong("AuftID") < 0) // nicht unter Schreibarchiv holen
                            {
                                addRow = false;
                            }
                        }
                        if (addRow)
                        {
                            AnzNeu = AnzNeu + 1;
                            if (kto != LastKonto)
                            {
                                LastKonto = kto;
                                row = grd.Rows;
                                grd.Rows = row + 1;
                                // Header rows take the account name, merged across the row, at
                                // outline level 0. Bookings follow at level 1, with the Flags
                                // value in column 1.
                                grd.SetText(row, 0, User.Konten.ItemByID(kto).KontoName);
                                grd.MergeRow(row, User.Konten.ItemByID(kto).KontoName);
                                grd.SetOutlineLevel(row, 0);
                            }
                            row = grd.Rows;
                            grd.Rows = row + 1;
                            grd.SetText(row, 2, rs.GetValue("Buchungsdatum"));
                            grd.SetText(row, 3, User.Kategorien.NameByID(rs.GetLong("Kategorie")));
                            grd.SetText(row, 4, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
                            grd.SetText(row, 5, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
                            grd.SetText(row, 6, rs.GetValue("Betrag"));
                            grd.SetRowData(row, rs.GetLong("ID"));
                            grd.SetOutlineLevel(row, 1);
                            double d = BetragWert(rs.GetValue("Betrag"));
                            grd.SetText(row, 1, rs.GetLong("Flags").ToString());
                        }
                    }
                    rs.MoveNext();
                }
            }
            rs.Close();
            grd.Expanded = true;
            grd.SetItemSource();

            return;

        }



        /// <summary>
        /// Aktuelle Umsätze in grdUmsV füllen 
        /// </summary>
        public static void GridFillUmsAkt(MibelixHierarchieGrid grd, int KontoID = -1)
        {

            // Reads the 60 newest bookings. For one account they are ordered by BuchungsID; for
            // all accounts, by booking date and then BuchungsID. The default -1 queries all
            // accounts, but pGridFillUmsStart builds account headers only for KontoID 0.
            RecordSet rsTemp = new RecordSet();
            if (User.IsSqlServer)
            {
                if (KontoID > 0)
                    rsTemp.Open("SELECT TOP 60 * FROM Umsätze WHERE KontoID = " + KontoID + " ORDER BY BuchungsID DESC", User.Db);
                else
                    rsTemp.Open("SELECT TOP 60 * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC", User.Db);
            }
            else
            {
                if (KontoID > 0)
                    rsTemp.Open("SELECT * FROM Umsätze WHERE KontoID = " + KontoID + " ORDER BY BuchungsID DESC LIMIT 60", User.Db);
                else
                    rsTemp.Open("SELECT * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC LIMIT 60", User.Db);
            }

            pGridFillUmsStart(grd, rsTemp, KontoID, 60);

            rsTemp.Close();
            rsTemp = null;
        }

        /// <summary>
        /// Uses the same query as GridFillUmsAkt, shown in the flat Zahl_Umsätze layout.
        /// pGridFillUmsZahl checks rights and account type only for the KontoID passed, not for
        /// each record.
        /// </summary>
        public static void GridFillUmsAktZahl(MibelixDataGrid grd, int KontoID)
        {

            RecordSet rsTemp = new RecordSet();
            if (User.IsSqlServer)
            {
                if (KontoID > 0)
                    rsTemp.Open("SELECT TOP 60 * FROM Umsätze WHERE KontoID = " + KontoID + " ORDER BY BuchungsID DESC", User.Db);
                else
                    rsTemp.Open("SELECT TOP 60 * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC", User.Db);
            }
            else
            {
                if (KontoID > 0)
                    rsTemp.Open("SELECT * FROM Umsätze WHERE KontoID = " + KontoID + " ORDER BY BuchungsID DESC LIMIT 60", User.Db);
                else
                    rsTemp.Open("SELECT * FROM Umsätze ORDER BY Buchungsdatum DESC, BuchungsID DESC LIMIT 60", User.Db);
            }

            pGridFillUmsZahl(grd, rsTemp, KontoID);

            rsTemp.Close();
            rsTemp = null;
        }




        public static void GridFillUmsMonate(MibelixHierarchieGrid grd, int Monate, int KontoID = -1)
        {

            RecordSet rsTemp = new RecordSet();
            // The start date is today minus Monate months, converted by ConvDate2Hbci, and the >
            // comparison excludes bookings on that exact day. The query has no row cap, and 999 is
            // passed as the display limit.
            string DatumVon = ConvDate2Hbci(DateTime.Today.AddMonths(-Monate));

            if (KontoID > 0)
                rsTemp.Open("SELECT * FROM Umsätze WHERE KontoID = " + KontoID + " AND Buchungsdatum > '" + DatumVon + "' ORDER BY BuchungsID DESC", User.Db);
            else
                rsTemp.Open("SELECT * FROM Umsätze WHERE Buchungsdatum > '" + DatumVon + "' ORDER BY Buchungsdatum DESC, BuchungsID DESC", User.Db);

            pGridFillUmsStart(grd, rsTemp, KontoID, 999);

            rsTemp.Close();
            rsTemp = null;
        }

        /// <summary>
        /// Fills the start-page booking list. With KontoID 0, records are grouped under one header
        /// per account; with any other value they are listed flat in query order. The Rows test
        /// runs before each record and counts header rows as well.
        /// </summary>
        private static void pGridFillUmsStart(MibelixHierarchieGrid grd, RecordSet rs, int KontoID, int maxAnzahl = 999)
        {
            int LastKonto = 0;
            int row = 0;
            int lastGrp = 0;

            grd.Init(MibelixGridBase.eModus.Start_Umsatz);
            grd.Images = Global.Images;

            if (!rs.EOF)
            {

                while (!rs.EOF && grd.Rows <= maxAnzahl)
                {
                    int kto = rs.GetLong("KontoID");
                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadTransactions, kto))
                    {


                        bool addRow = true;
                        KontoDaten ktd = User.Konten.ItemByID(kto);
                        if (ktd != null)
                        {
                            if (ktd.KontoTyp == Procs.mibelixKontoTyp.PayPalAccount
                            && !MibelixOption.Flag.UmsPayPalShowAll)   // PayPal
                            {
                                if (rs.GetLong("AuftID") < 0) // nicht unter Schreibarchiv holen
                                    addRow = false;
                            }
                            if (addRow)
                            {
                                // When the account changes, the grid is searched for that
                                // account's header, a row at outline 0 whose row data is the
                                // account ID. lastGrp becomes the header's first child row, where
                                // the new record is inserted. If no header is found, a header is
                                // appended and lastGrp points past it.
                                if (KontoID == 0)
                                {
                                    if (kto != LastKonto)
                                    {
                                        LastKonto = kto;
                                        lastGrp = 0;
                                        for (int i = 0; i < grd.Rows; i++)
                                        {
                                            if (grd.GetOutlineLevel(i) == 0)
                                            {
                                                if (LastKonto == grd.GetRowData(i))
                                                {
                                                    lastGrp = grd.Rows;
                                                    for (int j = i + 1; j < grd.Rows; j++)
                                                    {
                                                        if (grd.GetOutlineLevel(j) > 0)
                                                        {
                                                            lastGrp = j;
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                        if ((lastGrp > 0) && (lastGrp < grd.Rows))
                                        {

                                        }
                                        else
                                        {
                                            row = grd.Rows;
                                            grd.Rows = row + 1;
                                            grd.SetText(row, 0, ktd.KontoName);
                                            grd.SetOutlineLevel(row, 0);
                                            grd.SetRowData(row, LastKonto);

                                            grd.SetImage(row, 0, ktd.Icon);
                                            grd.MergeRow(row, ktd.KontoName);

                                            row = grd.Rows;
                                            lastGrp = row;
                                        }
                                    }
                                }
                                // InsertRow at lastGrp followed by lastGrp++ keeps consecutive
                                // records of one account in query order. Without grouping, lastGrp
                                // starts at 0, so records are inserted at 0, 1, 2 and so on.
                                grd.InsertRow(lastGrp);
                                row = lastGrp;
                                lastGrp++;

                                if (KontoID == 0)
                                {
                                    grd.SetOutlineLevel(row, 1);
                                }
                                // Column 2 shows the BuchungsID, not the date. Column 1 carries
                                // the Flags value, and rows with LeseStatus 1 are set bold.
                                grd.SetText(row, 2, rs.GetValue("BuchungsID"));
                                grd.SetText(row, 3, User.Kategorien.NameByID(rs.GetLong("Kategorie")));
                                grd.SetText(row, 4, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
								grd.SetText(row, 5, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
								grd.SetText(row, 6, rs.GetValue("Betrag"));
								grd.SetText(row, 7, rs.GetValue("SaldoNach"));
								grd.SetRowData(row, rs.GetLong("ID"));
								int doStatus = rs.GetLong("Flags");		// Flags
								grd.SetText(row, 1, doStatus.ToString());
                                if (rs.GetLong("LeseStatus") == 1)
                                {
                                    grd.SetBold(row, true);
                                }
                            }
                        }
                    }
                    rs.MoveNext();
                }
            }

            grd.SetItemSource();
        }

        /// <summary>
        /// The flat layout stops once the grid passes 54 rows, so at most 55 bookings appear; rows
        /// skipped for PayPalAccount do not count toward that limit.
        /// </summary>
        private static void pGridFillUmsZahl(MibelixDataGrid grd, RecordSet rs, int KontoID)
        {
            int row = 0;

            grd.Init(MibelixGridBase.eModus.Zahl_Umsätze);

            if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadTransactions, KontoID))
            {

                if (!rs.EOF)
                {

                    while (!rs.EOF && grd.Rows <= 54)
                    {
                        bool addRow = true;
                        KontoDaten ktd = User.Konten.ItemByID(KontoID);
                        if (ktd != null)
                        {
                            if (ktd.KontoTyp == Procs.mibelixKontoTyp.PayPalAccount
                            && !MibelixOption.Flag.UmsPayPalShowAll)   // PayPal
                            {
                                if (rs.GetLong("AuftID") < 0) // nicht unter Schreibarchiv holen
                                    addRow = false;
                            }
                            if (addRow)
                            {
                                grd.Rows = row + 1;
                                grd.SetText(row, 0, rs.GetValue("Buchungsdatum"));
								grd.SetText(row, 1, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
								grd.SetText(row, 2, clsDb.DbSplitWert(rs.GetValue("Vwz"),1));
								grd.SetText(row, 3, rs.GetValue("Notiz"));
								grd.SetText(row, 4, rs.GetValue("Betrag"));
								grd.SetText(row, 5, rs.GetValue("SaldoNach"));
								grd.SetRowData(row, rs.GetLong("ID"));
								row++;
							}
                        }
                        rs.MoveNext();
                    }
                }
            }

            grd.SetItemSource();
            return;

        }

        public static void GridFillEmpfFav(MibelixDataGrid grdDaten)
        {
            // Takes only recipients with a positive Anzahl, most used first, and shows at most 50
            // rows.
            string sql = "SELECT * FROM Empfänger WHERE Anzahl > 0 ORDER BY Anzahl DESC";

            RecordSet rsTemp = new RecordSet(sql, User.Db);

            // If the query did not open, the grid is left untouched and unbound.
            if (rsTemp.State() != Db.RecordSet.OPENED)
                return;

            grdDaten.Init(MibelixGridBase.eModus.Zahl_Favoriten);
            grdDaten.Clear();
            grdDaten.Rows = 0;
            int row = 0;

            rsTemp.MoveFirst();

            if (!rsTemp.EOF | !rsTemp.BOF)
            {
                while (!rsTemp.EOF && row < 50)
                {

                    grdDaten.Rows = row + 1;
                    grdDaten.SetText(row, 0, rsTemp.GetValue("Name").Replace('\t', ' '));
                    grdDaten.SetText(row, 1, rsTemp.GetValue("Notiz"));
                    grdDaten.SetText(row, 2, clsSepa.FormatIBAN(rsTemp.GetValue("KontoNummer")));
                    grdDaten.SetText(row, 3, rsTemp.GetValue("Bankleitzahl"));
                    grdDaten.SetText(row, 4, rsTemp.GetValue("BankName"));                    
                    grdDaten.SetText(row, 5, rsTemp.GetValue("Datum"));
                    grdDaten.SetRowData(row, rsTemp.GetLong("ID"));

                    rsTemp.MoveNext();
                    row++;
                }
            }

            grdDaten.SetItemSource();
        }

        /// <summary>
        /// MibelixGrid für Empfänger zahlen füllen
        /// </summary>
        public static void GridFillEmpfZahl(MibelixDataGrid grdDaten)
        {

            int row = 0;
            grdDaten.Init(MibelixGridBase.eModus.Zahl_Empfaenger);
            grdDaten.Clear();
            // Lists all recipients without a limit; binding happens only when the record set
            // opened.
            RecordSet rsTemp = new RecordSet("SELECT * FROM Empfänger", User.Db);

            if (rsTemp.State() == Db.RecordSet.OPENED)
            {

                rsTemp.MoveFirst();

                if (!rsTemp.EOF | !rsTemp.BOF)
                {
                    while (!rsTemp.EOF)
                    {
                        grdDaten.Rows = row + 1;
						grdDaten.SetText(row, 0, rsTemp.GetValue("Name").Replace('\t', ' '));
						grdDaten.SetText(row, 1, rsTemp.GetValue("Notiz"));
						grdDaten.SetText(row, 2, clsSepa.FormatIBAN(rsTemp.GetValue("KontoNummer")));
						grdDaten.SetText(row, 3, rsTemp.GetValue("Bankleitzahl"));
						grdDaten.SetText(row, 4, rsTemp.GetValue("BankName"));
						grdDaten.SetText(row, 5, rsTemp.GetValue("Skonto"));

						grdDaten.SetText(row, 6, rsTemp.GetValue("Datum"));
						grdDaten.SetRowData(row, rsTemp.GetLong("ID"));
						rsTemp.MoveNext();
						row++;
                    }
                }

                grdDaten.SetItemSource();
            }

        }




        /// <summary>
        /// Lists new bookings grouped by account. LeseStatus true selects bookings with LeseStatus
        /// 1 in the Umsatz mode; false selects those with Status 1 in the NeueUmsätze mode. AnzNeu
        /// counts the rows shown, Anz942 counts the unbooked entries, and AnzLas stays 0.
        /// </summary>
        public static void GridFillUmsNeu(MibelixHierarchieGrid grd, bool LeseStatus, out int AnzNeu, out int Anz942, out int AnzLas, int KontoID = -1)
        {
            RecordSet rsUmsNeu = new RecordSet();
            RecordSet rsGVs = new RecordSet();
            int LastKonto = 0;
            double d;
            int row = 0;
            string sqlBuf = "";
            Anz942 = 0;
            AnzNeu = 0;
            AnzLas = 0;

			if (KontoID > 0)
                sqlBuf = " AND KontoID = " + KontoID.ToString();

            if (LeseStatus)
            {
                // Ordered by KontoID so that each account gets one header row when several
                // accounts are listed.
                rsUmsNeu.Open("SELECT * FROM Umsätze WHERE LeseStatus = " + 1 + sqlBuf + " ORDER BY KontoID, BuchungsID", User.Db);
                grd.Init(MibelixGridBase.eModus.Umsatz);
            }
            else
            {
                rsUmsNeu.Open("SELECT * FROM Umsätze WHERE Status = " + 1 + sqlBuf + " ORDER BY KontoID, BuchungsID", User.Db);
                grd.Init(MibelixGridBase.eModus.NeueUmsätze);
            }

			// Unbooked entries (OffeneUmsätze Typ 1, Status 0) are loaded only for the
			// new-bookings view with UmsShowMT942 set; otherwise rsGVs stays an unopened object.
			if (Option.MibelixOption.Flag.UmsShowMT942 && !LeseStatus)
			{
				rsGVs.Open("SELECT * FROM OffeneUmsätze WHERE Typ = " + 1 + " AND Status = " + 0 + " ORDER BY KontoID", User.Db);
			}
			rsUmsNeu.MoveFirst();
			grd.Clear();
            grd.Expanded = true;
            if (!rsUmsNeu.EOF || !rsGVs.EOF)
            {
                int actR = rsUmsNeu.RecordCount;

                while (!rsUmsNeu.EOF)
                {
                    int kto = rsUmsNeu.GetLong("KontoID");
                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadTransactions, kto))
                    {
                        bool addRow = true;
                        KontoDaten ktd = User.Konten.ItemByID(kto);
                        if (ktd != null )
                        {
                            if (ktd.KontoTyp == Procs.mibelixKontoTyp.PayPalAccount
                            && !MibelixOption.Flag.UmsPayPalShowAll)   // PayPal
                            {
                                if (rsUmsNeu.GetLong("AuftID") < 0) // nicht unter Schreibarchiv holen
                                    addRow = false;
                            }
                            if (addRow)
                            {
                                AnzNeu = AnzNeu + 1;
                                // Headers appear only when no single account was requested.
                                // Bookings go to outline level 1, with the balance after booking
                                // and Flags in column 1.
                                if (KontoID <= 0 && kto != LastKonto)
                                {
                                    LastKonto = kto;
                                    grd.Rows = row + 1;
                                    grd.SetText(row, 0, ktd.KontoName);
                                    grd.MergeRow(row, ktd.KontoName);
                                    grd.SetImage(row, 0, ktd.Icon);
                                    grd.SetOutlineLevel(row, 0);
                                    row++;
                                }
                                grd.Rows = row + 1;
                                grd.SetText(row, 2, rsUmsNeu.GetValue("Buchungsdatum"));
                                grd.SetText(row, 3, User.Kategorien.NameByID(rsUmsNeu.GetLong("Kategorie")));
                                grd.SetText(row, 4, clsDb.DbSplitWert(rsUmsNeu.GetValue("Name"), 1));
                                grd.SetText(row, 5, clsDb.DbSplitWert(rsUmsNeu.GetValue("Vwz"), 1));
                                grd.SetText(row, 6, rsUmsNeu.GetValue("Betrag"));
                                grd.SetText(row, 7, rsUmsNeu.GetValue("SaldoNach"));
                                grd.SetRowData(row, rsUmsNeu.GetLong("ID"));
                                grd.SetOutlineLevel(row, 1);
                                d = BetragWert(rsUmsNeu.GetValue("Betrag"));
                                int doFlags = rsUmsNeu.GetLong("Flags");
                                grd.SetText(row, 1, doFlags.ToString());
                                row++;
                            }
                        }
                    }
                    rsUmsNeu.MoveNext();
                }

                // The unbooked block is appended below the bookings, and its record set is closed
                // here.
                if (Option.MibelixOption.Flag.UmsShowMT942 & !LeseStatus)
                {
                    if (!rsGVs.EOF)
                    {
                        GridFillUmsNeu942(grd, rsGVs, out Anz942);
                        rsGVs.Close();
                    }

                }

                bool bBuf = grd.RowVirtualization;
            }
            grd.SetItemSource();
            rsUmsNeu.Close();
        }


        /// <summary>
        /// Appends a 'Ungebuchte Umsätze' header at level 0, one account header per account change
        /// at level 1, and the entries at level 2. Entries with Status 0 are set to 1 and saved
        /// with one Update after the loop. Since GridFillUmsNeu queries Status 0, entries saved
        /// with Status 1 no longer match that query.
        /// </summary>
        private static void GridFillUmsNeu942(MibelixHierarchieGrid grd, RecordSet rs, out int Anz942)
        {
            int actKto = 0;

            bool SaveMT942 = false;
            Anz942 = 0;
            if (rs.RecordCount > 0)
            {
                int rrr = grd.Rows;
                grd.Rows = rrr + 1;
                grd.SetText(rrr, 0, "Ungebuchte Umsätze");
                grd.SetOutlineLevel(rrr, 0);
                grd.MergeRow(rrr, "Ungebuchte Umsätze");

                rs.MoveFirst();

                while (!rs.EOF)
                {
                    int kto = rs.GetLong("KontoID");
                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadTransactions, kto))
                    {
                        Anz942 = Anz942 + 1;
                        if (kto != actKto)
                        {
                            actKto = kto;
                            rrr++;
                            grd.Rows = rrr + 1;
                            KontoDaten ktd = User.Konten.ItemByID(actKto);
                            // An account that is not in the loaded list still gets a level-1
                            // header row, which is left empty.
                            if( ktd != null )
                            {
                                grd.SetText(rrr, 0, ktd.KontoName);
                                grd.MergeRow(rrr, ktd.KontoName);
                                grd.SetImage(rrr, 0, ktd.Icon);
                            }
                            grd.SetOutlineLevel(rrr, 1);
                        }

                        rrr++;
                        grd.Rows = rrr + 1;

                        grd.SetText(rrr, 2, rs.GetValue("Buchungsdatum"));
                        grd.SetText(rrr, 4, clsDb.DbSplitWert(rs.GetValue("Name"), 1));
                        grd.SetText(rrr, 5, clsDb.DbSplitWert(rs.GetValue("Vwz"), 1));
                        grd.SetText(rrr, 6, rs.GetValue("Betrag"));
                        grd.SetOutlineLevel(rrr, 2);
                        if (rs.GetLong("Status") == 0)
                        {
                            rs.SetLong("Status", 1);    // genutzt
                            SaveMT942 = true;
                        }
                    }
                    rs.MoveNext();
                }

                if (SaveMT942)
                {
                    rs.Update();
                }
            }
        }


        /// <summary>
        ///  MibelixGrid für nicht abgeholte Lastschrifteingang füllen
        /// </summary>
        public static void GridFillLasWarn(MibelixHierarchieGrid grd, bool NurNeue, out int AnzLas, int KontoID = -1, bool startSeite = false)
        {

            // Lists bookings with Flags 1. With KontoID -1, all accounts are read and NurNeue also
            // requires Status 1; with an account ID, NurNeue is not applied. AnzLas is the number
            // of records returned, including ones later skipped for missing rights.
            int LastKonto = 0;
            double d;
            AnzLas = 0;
           
			RecordSet rsLas;
			if (KontoID == -1)
			{
				if (NurNeue)
					rsLas = new RecordSet("SELECT * FROM Umsätze WHERE Status = " + 1 +
						" AND Flags = " + 1 +
						" ORDER BY KontoID, BuchungsID", User.Db );
				else
					rsLas = new RecordSet("SELECT * FROM Umsätze WHERE Flags = " + 1 +
						" ORDER BY KontoID, BuchungsID", User.Db);
			}
			else
			{
				rsLas = new RecordSet("SELECT * FROM Umsätze WHERE Flags = " + 1 + " AND KontoID = " + KontoID +
					" ORDER BY KontoID, BuchungsID", User.Db);
			}
			AnzLas = rsLas.RecordCount;
            if( rsLas.RecordCount > 0 )
                rsLas.MoveFirst();
            // The start page uses its own grid mode; otherwise the NeueLastschriften mode is used.
            if (startSeite)
            {
                grd.Init(MibelixGridBase.eModus.Start_Lastschrift);
            }
            else
            {
                grd.Init(MibelixGridBase.eModus.NeueLastschriften);
            }
            if (AnzLas > 0)
            {
                int rrr = 0;
                while (!rsLas.EOF)
                {
                    int kto = rsLas.GetLong("KontoID");
                    if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.ReadTransactions, rsLas.GetLong("KontoID")))
                    {

                        // A header row is written when the account changes and no single account
                        // was requested; entries follow at outline level 1.
                        if (KontoID <= 0 && kto != LastKonto)
                        {
                            LastKonto = kto;
                            int row = grd.Rows;
                            grd.Rows = rrr + 1;
                            KontoDaten ktd = User.Konten.ItemByID(kto);
                            if (ktd != null)
                            {
                                grd.SetText(row, 0, ktd.KontoName);
                                grd.MergeRow(row, ktd.KontoName);
                            }


                            grd.SetOutlineLevel(row, 0);

                            rrr++;
                        }


                        grd.Rows = rrr + 1;


                        grd.SetOutlineLevel(rrr, 1);

                        grd.SetText(rrr, 2, rsLas.GetValue("Buchungsdatum"));

                        grd.SetText(rrr, 4, clsDb.DbSplitWert(rsLas.GetValue("Name"), 1));
                        grd.SetText(rrr, 5, clsDb.DbSplitWert(rsLas.GetValue("Vwz"), 1));
                        grd.SetText(rrr, 6, rsLas.GetValue("Betrag"));
                        grd.SetRowData(rrr, rsLas.GetLong("ID"));
                        d = BetragWert(rsLas.GetValue("Betrag"));

                        rrr++;

                    }
                    rsLas.MoveNext();

                }
            }
            rsLas.Close();

            grd.SetItemSource();

        }


		/// <summary>
		/// UmsVorSent, UmsVor942 und Offene Aufträge füllen
		/// Gesamtsaldo zurückgeben + Einnahmen + Ausgaben
		/// </summary>
		public static bool GridFillUmsVor(MibelixDataGrid grd, ref double Saldo, out double Einnahmen, out double Ausgaben, bool startSeite = false)
        {

            // Builds the forecast for the active account: unbooked entries first if UmsShowMT942
            // is set, then sent entries and open orders, then projected Bestand dates. Saldo comes
            // in as the starting balance and leaves as the projected one. EndRow942 stays -1 when
            // no unbooked rows were added, which turns off the duplicate checks.
            int EndRow942 = -1;

            Procs.KontoDaten kto = User.AktivKonto;

            if (startSeite)
            {
                grd.Init(MibelixGridBase.eModus.Start_UmsVorschau);
            }
            else
            {
                grd.Init(MibelixGridBase.eModus.UmsVorschau);
                // Only the full view sets the account type and the category lookup on the grid.
                grd.AktivKontoTyp = User.AktivKonto.KontoTyp;
                grd.InitKategorieGrid(User.Kategorien);
            }
            Einnahmen = 0;
            Ausgaben = 0;

            if (Option.MibelixOption.Flag.UmsShowMT942)  // ungebuchte Umsätze Anzeigen
            {
                // EndRow942 is passed by ref and receives the index of the last unbooked row.
                GridFillUms942(grd, kto, ref EndRow942, ref Einnahmen, ref Ausgaben, ref Saldo);
            }

			pFillUmsVorAuftraege(grd, kto, EndRow942, ref Einnahmen, ref Ausgaben, ref Saldo);

			pFillUmsVorBestand(grd, EndRow942, ref Einnahmen, ref Ausgaben, ref Saldo);

			grd.SetItemSource();
            // SummeSpalte 5 is UMSVOR_COL_BET, and it is set after binding.
            grd.SummeSpalte = 5;

			// Returns false only when both totals are zero. This includes a forecast made only of
			// sent, unbooked or order rows in a foreign currency, since pAddUmsOffen counts those
			// as 0.
			if (Einnahmen == 0 & Ausgaben == 0)
                return false;
            else
                return true;

        }

        /// <summary>
        /// Daueraufträge, SBETUE, Termin, Jahresgrundbuch füllen
        /// </summary>
        /// <param name="EndRowMT942">Letztes Row des Elements, auf dem die Anzeige sich beziehen muss, wenn vorhanden</param>
        private static bool pFillUmsVorBestand(MibelixDataGrid grdDaten, int EndRowMT942, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
        {
            // Loads every Bestand record of the active account and projects each one up to a
            // horizon of UmsVorZeitraum months. Returns whether any record exists.
            string sqlBuf;
            RecordSet rsTemp;
            bool inhalt = false;

            rsTemp = new RecordSet();
            sqlBuf = "select * FROM Bestand where KontoID = " + User.AktivKontoId;
            rsTemp.Open(sqlBuf, User.Db);
            if (rsTemp.State() == Db.RecordSet.OPENED)
                if (!rsTemp.EOF)
                {
                    inhalt = true;
                }

            if (inhalt)
            {
                if (rsTemp.State() == Db.RecordSet.OPENED)
                {
                    int uvZeitraum = StringToInt(MibelixOption.Setting.UmsVorZeitraum);
                    // Values outside 0 to 12 fall back to 1.
                    if (uvZeitraum < 0 | uvZeitraum > 12) uvZeitraum = 1;
                    DateTime bisDatum;
                    bool lastDayOfMonth = MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmsVorLetzterTagDesMonats);
                    // With the month-end flag, the horizon is the first day of the month
                    // uvZeitraum months ahead. Because the loop stops before Bis, a value of 2
                    // covers dates up to the last day of next month. Without the flag, the horizon
                    // is today plus uvZeitraum months; a value of 0 makes Bis equal to today,
                    // which pFillOffenenBestand reads as one entry per record.
                    if (lastDayOfMonth)
                    {
                        DateTime d1 = DateTime.Today.AddMonths(uvZeitraum);
                        bisDatum = new DateTime(d1.Year, d1.Month, 1);
                    }
                    else
                    {
                        bisDatum = DateTime.Today.AddMonths(uvZeitraum);
                    }

                    pFillUmsVorBestand(grdDaten, rsTemp, EndRowMT942, bisDatum, ref Einnahmen, ref Ausgaben, ref Saldo);
                   

                    rsTemp.Close();
                }
            }
            rsTemp = null;

            return (inhalt);
        }

        /// <summary>
        /// Gibt true zurück bei vorhandenen Buchungen
        /// </summary>
        /// <param name="EndRowMT942">Letztes Row des Elements, auf dem die Anzeige sich beziehen muss, wenn vorhanden</param>
        private static bool pFillUmsVorAuftraege(MibelixDataGrid grdDaten, Procs.KontoDaten kto, int EndRowMT942, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
		{
			// Adds the sent entries (OffeneUmsätze Typ 0) and the open transfer orders (HKUEB,
			// HKCCS) of the active account, in that order. Returns whether either record set has
			// rows.
			string sqlBuf;
			RecordSet rsTemp;
			RecordSet rsDAs;
            bool inhalt = false;

            rsTemp = new RecordSet();
            rsDAs = new RecordSet();

			// Offene Umsätze
			sqlBuf = "select * FROM OffeneUmsätze WHERE KontoID = " + User.AktivKontoId + " AND Typ = " + 0;
			rsTemp.Open(sqlBuf, User.Db);

			// Offene Aufträge
			sqlBuf = "select * FROM Aufträge where Typ = " + Procs.Auftr.ciAuftrag.ToString();
			sqlBuf += " AND (Kennung = 'HKUEB' OR Kennung = 'HKCCS') AND KontoID = " + User.AktivKontoId.ToString();
			rsDAs.Open(sqlBuf, User.Db);

            if (rsTemp.State() == Db.RecordSet.OPENED)
			{
				if (!rsTemp.EOF)
				{
					inhalt = true;
				}
			}

			if (rsDAs.State() == Db.RecordSet.OPENED)
			{
				if (!rsDAs.EOF)
				{
					inhalt = true;
				}

			}
			if (inhalt)
			{
				if (rsTemp.State() == Db.RecordSet.OPENED)
				{
					while (!rsTemp.EOF)
					{
						// Sent entries are checked against the unbooked rows up to EndRowMT942;
						// open orders are added without that check.
						pAddUmsVorSent(grdDaten, rsTemp, kto, EndRowMT942, ref Einnahmen, ref Ausgaben, ref Saldo);
						rsTemp.MoveNext();

					}
					rsTemp.Close();
				}
				if (rsDAs.State() == Db.RecordSet.OPENED)
                {
					while (!rsDAs.EOF)
					{
						pZeigeOffenenAuftrag(grdDaten, rsDAs, kto, ref Einnahmen, ref Ausgaben, ref Saldo);
						rsDAs.MoveNext();
					}


					rsDAs.Close();
				}
			}
            rsTemp = null;
            rsDAs = null;
            return (inhalt);
		}

        /// <summary>
        /// Ungebuchte Umsätze (MT942) des aktiven Kontos füllen
        /// </summary>
        /// <param name="row">Letzte Zeile der ungebuchten Umsätze, wenn vorhanden</param>
        private static bool GridFillUms942(MibelixDataGrid grdDaten, Procs.KontoDaten kto, ref int row, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
        {
            // Adds the unbooked entries of the active account in booking-date order. row receives
            // the index of the last row added and is left unchanged when nothing was added. The
            // later duplicate checks scan rows 0 to row, which match these entries when they are
            // the first rows written after Init.
            RecordSet rsTemp = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + User.AktivKontoId + " AND Typ = " + 1 + " ORDER BY Buchungsdatum", User.Db);
            int startRow = grdDaten.Rows;

            if (rsTemp.State() == Db.RecordSet.OPENED)
            {
                while (!rsTemp.EOF)
                {
                    pAddUmsVor942(grdDaten, rsTemp, kto, ref Einnahmen, ref Ausgaben, ref Saldo);
                    rsTemp.MoveNext();
                }
                rsTemp.Close();
            }

            if (grdDaten.Rows > startRow)
            {
                row = grdDaten.Rows - 1;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Offene Bestände bis zum Datum Bis sortiert anzeigen
        /// </summary>
        /// <param name="rsBestand">Bestand</param>
        /// <param name="EndRowMT942">Letztes Row des Elements, auf dem die Anzeige sich beziehen muss, wenn vorhanden</param>
        private static void pFillUmsVorBestand(MibelixDataGrid grd, RecordSet rsBestand, int EndRowMT942, DateTime Bis, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
        {
            // Collects projected dates for records that are not status 3 or 4 and not Typ 48,
            // sorts them by their date string, then writes them. List.Sort is not stable, so
            // entries on the same date may appear in any order.
            List<UmsVorData> data = new List<UmsVorData>();

            while (!rsBestand.EOF)
            {
                if (rsBestand.GetLong("Status") != 4 && rsBestand.GetLong("Status") != 3 && rsBestand.GetLong("Typ") != 48)
                {
                    pFillOffenenBestand(rsBestand, Bis, data);
                }
                rsBestand.MoveNext();
            }

            data.Sort((x, y) => x.Datum.CompareTo(y.Datum));

            pZeigeOffenenBestand(grd, data, EndRowMT942, ref Einnahmen, ref Ausgaben, ref Saldo);
        }


		/// <summary>
		/// Aufträge im Status Offen anzeigen
		/// </summary>
		private static void pZeigeOffenenAuftrag(MibelixDataGrid grd, RecordSet rs, Procs.KontoDaten kto, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
		{
			// Appends one row for an open order. For the listed outgoing codes the amount gets a
			// leading minus; for example, '50,00' for HKCCS becomes '-50,00'. pAddUmsOffen keeps
			// this signed amount for orders and counts 50 as an expense.
			int Zeile = grd.Rows;
			grd.Rows = Zeile + 1;

			string AuftrKennung = rs.GetValue("Kennung");
			string BetragString = rs.GetValue("Betrag");

			switch (AuftrKennung)
			{
				case "HKUEB":
				case "HKAOM":
				case "HKSTP":
				case "HKAUB":
				case "HKAUP":
				case "HKSUB":
				case "HKCCS":
					BetragString = "-" + BetragString;
					break;
				default:
					break;
			}

			grd.SetText(Zeile, UMSVOR_COL_BDT, "offen");

			UmsVorData k = new UmsVorData();
			k.Typ = UmsVorData.etyp.Auftrag;
			k.TypString = "Auftrag";
			k.Betrag = BetragString;


			pAddUmsOffen(grd, rs, kto, Zeile, k, ref Einnahmen, ref Ausgaben, ref Saldo);
		}

        /// <summary>
        /// Termine eines Bestands bis zum Datum Bis in die Liste eintragen
        /// </summary>
        private static void pFillOffenenBestand(RecordSet rs, DateTime Bis, List<UmsVorData> data)
        {
            // Adds one forecast item for each execution date of a Bestand record before Bis. When
            // Bis is today, exactly one item is made from the first date. An empty Letztmals sets
            // an end date far in the future, and a non-recurring record without AusfDatum adds
            // nothing.
            string betrag;
            DateTime datum;
            int typ;
            string typText;
            bool nurEinmal = false;
            DateTime letztmals;
            string buf;
            bool bUltimo = false;

            KontoDaten ktoD = User.Konten.ItemByID(rs.GetLong("KontoID"));
            typ = rs.GetLong("Typ");
            betrag = rs.GetValue("Betrag");

            if (Bis == DateTime.Today)
                nurEinmal = true;

            buf = rs.GetValue("Letztmals");
            if (buf != "")
                letztmals = ConvHbci2Date(buf);
            else
                letztmals = new DateTime(2099, 1, 1);

            // Types 1 and 6 start at the next date from pDAFirstTermin, which is today or later.
            // All other types start at their stored AusfDatum, even if it is in the past.
            if (typ == 1 || typ == 6)
            {
                datum = pDAFirstTermin(rs);
            }
            else
            {
                string ausfDatum = rs.GetValue("AusfDatum");
                if (ausfDatum == "")
                    return;
                datum = ConvHbci2Date(ausfDatum);
            }

            // Sign and label depend on the type. DA and TA amounts become negative unless the
            // account is a CreditCard account, and Sammel amounts become negative only for Kennung
            // 'HICMB'. All others keep their stored sign, and unknown types are labelled 'Typ='
            // plus the number.
            switch (typ)
            {
                case 1:
                case 6:
                case 8:
                case 12:
                    typText = "DA";
                    if (ktoD.KontoTyp != Procs.mibelixKontoTyp.CreditCard)
                        betrag = "-" + betrag;
                    break;
                case 2:
                case 4:
                case 9:
                case 13:
                    typText = "TA";
                    if (ktoD.KontoTyp != Procs.mibelixKontoTyp.CreditCard)
                        betrag = "-" + betrag;
                    break;
                case 16:
                    typText = "Last DA";
                    break;
                case 17:
                    typText = "Last TA";
                    break;
                case 32:
                case 40:
                    typText = "Plan";
                    break;
                case 41:
                    typText = "Last";
                    break;
                case 5:
                case 14:
                case 15:
                    typText = "Last";
                    break;
                case 24:
                    typText = "Sammel";
                    if (rs.GetValue("Kennung") == "HICMB")
                        betrag = "-" + betrag;
                    break;
                default:
                    typText = "Typ=" + typ;
                    break;
            }

            // The loop ends when a date passes Letztmals, after one item in the today-only case,
            // when the year is before 1990, or when the next date reaches Bis. For example, a
            // monthly DA with Turnus 1 first due on the 5th, with Bis two months ahead, yields
            // items on the 5th of each month before Bis.
            while (datum < Bis | nurEinmal)
            {
                if (datum > letztmals)
                    return;

                UmsVorData k = new UmsVorData();
                k.Typ = UmsVorData.etyp.Bestand;
                k.TypString = typText;
                k.Datum = ConvDate2Hbci(datum);
                k.Betrag = betrag;
                k.BetragWert = BetragWert(k.Betrag);
                k.Name = clsDb.DbSplitWert(rs.GetValue("Name"), 1);
                k.Vwz = rs.GetValue("Vwz").Replace('\t', ' ');
                k.Kontonummer = rs.GetValue("EmpfKonto");
                k.ID = rs.GetLong("ID");
                k.Kategorie = User.Kategorien.NameByID(rs.GetLong("Kategorie"));
                k.Waehrung = rs.GetValue("Währung");
                data.Add(k);
                k = null;

                if (nurEinmal)
                    return;
                if (datum.Year < 1990)
                    return;

                // Only recurring types with Turnus > 0 step to the next date through pNextTermin.
                // Everything else, including types 4 and 13, jumps to Bis and ends after one item.
                switch (typ)
                {
                    case 1:
                    case 6:
                    case 8:
                    case 12:
                        if (rs.GetLong("Turnus") > 0)
                            datum = pNextTermin(rs, datum, ref bUltimo);
                        else
                            datum = Bis;
                        break;
                    case 2:
                    case 9:
                    case 17:
                        datum = Bis;
                        break;
                    case 16:
                        if (rs.GetLong("Turnus") > 0)
                            datum = pNextTermin(rs, datum, ref bUltimo);
                        else
                            datum = Bis;
                        break;
                    case 32:
                    case 40:
                    case 41:
                        if (rs.GetLong("Turnus") > 0)
                            datum = pNextTermin(rs, datum, ref bUltimo);
                        else
                            datum = Bis;
                        break;
                    default:
                        datum = Bis;
                        break;
                }
            }
        }

        /// <summary>
        /// nächsten Ausführungstermin nach Turnus und Zeiteinheit bestimmen
        /// </summary>
        /// <param name="bUltimo">wird gesetzt, wenn der Termin auf das Monatsende fällt</param>
        private static DateTime pNextTermin(RecordSet rs, DateTime Datum, ref bool bUltimo)
        {
            // Steps a date by the record's interval. A Turnus outside 1 to 24 moves one day ahead,
            // so every day up to Bis gets an item. Monthly units add Turnus months; other units
            // add Turnus weeks for values 2 to 8 and one week otherwise. bUltimo is shared across
            // the calls for one record, and once set it keeps later monthly dates on the month
            // end.
            int turnus = rs.GetLong("Turnus");
            if (turnus < 1 || turnus > 24)
                return Datum.AddDays(1);

            if (rs.GetValue("ZeitEinheit").Trim() == "M")
            {
                Datum = Datum.AddMonths(turnus);
                // AusfTag 99, or an earlier month-end result, moves the date to the last day of
                // the month reached.
                if (rs.GetLong("AusfTag") == 99 | bUltimo)
                {
                    DateTime naechsterMonat = Datum.AddMonths(1);
                    Datum = new DateTime(naechsterMonat.Year, naechsterMonat.Month, 1).AddDays(-1);
                }
                else if (rs.GetLong("Typ") >= 8)
                {
                    // For types 8 and up, a 29th to 31st day from Erstmals is restored when the
                    // month has room. Example with Erstmals on the 31st and AusfTag other than 99:
                    // stepping into a 28-day February gives the 28th, which is not past 28, so
                    // bUltimo stays off. The next step gives the 28th of March, Erstmals restores
                    // the 31st, and because that is the month's last day, bUltimo is set.
                    if (Datum.Day >= 28)
                    {
                        string erstmals = rs.GetValue("Erstmals");
                        if (erstmals.Length == 8)
                        {
                            int tag = ConvHbci2Date(erstmals).Day;
                            if (tag > 28 && tag < 32)
                            {
                                if (tag > Datum.Day && tag <= DateTime.DaysInMonth(Datum.Year, Datum.Month))
                                {
                                    Datum = new DateTime(Datum.Year, Datum.Month, tag);
                                }
                            }
                        }
                    }
                    if (Datum.Day > 28)
                    {
                        int tageImMonat = DateTime.DaysInMonth(Datum.Year, Datum.Month);
                        if (Datum.Day >= tageImMonat)
                        {
                            bUltimo = true;
                            Datum = new DateTime(Datum.Year, Datum.Month, tageImMonat);
                        }
                    }
                }
            }
            else
            {
                if (turnus > 1 && turnus < 9)
                    Datum = Datum.AddDays(turnus * 7);
                else
                    Datum = Datum.AddDays(7);
            }

            return Datum;
        }

        /// <summary>
        /// Termine aus dem Bestand anzeigen, sofern sie nicht schon als ungebuchter Umsatz vorhanden sind
        /// </summary>
        /// <param name="EndRowMT942">Letztes Row des Elements, auf dem die Anzeige sich beziehen muss, wenn vorhanden</param>
        private static void pZeigeOffenenBestand(MibelixDataGrid grd, List<UmsVorData> data, int EndRowMT942, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
        {
            // Writes the sorted items, skipping any that match an unbooked row in rows 0 to
            // EndRowMT942. A match needs the same amount and dates less than 10 days apart. It
            // also needs the same account number when both have one; otherwise, an empty name on
            // either side or equal names ignoring case. For example, a Bestand item of -50 on the
            // 10th is hidden by an unbooked -50 on the 3rd with the same account number.
            foreach (UmsVorData item in data)
            {
                bool anzeigen = true;
                for (int i = 0; i <= EndRowMT942; i++)
                {
                    UmsVorData vorhanden = grd.GetRowDataAsObject(i) as UmsVorData;
                    if (vorhanden != null && item.BetragWert == vorhanden.BetragWert)
                    {
                        DateTime datumVorhanden = ConvHbci2Date(vorhanden.Datum);
                        DateTime datumItem = ConvHbci2Date(item.Datum);
                        if (Math.Abs((datumVorhanden - datumItem).Days) < 10)
                        {
                            if (!string.IsNullOrEmpty(vorhanden.Kontonummer) && !string.IsNullOrEmpty(item.Kontonummer))
                            {
                                if (vorhanden.Kontonummer == item.Kontonummer)
                                {
                                    anzeigen = false;
                                    break;
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(item.Name) || string.IsNullOrEmpty(vorhanden.Name))
                                {
                                    anzeigen = false;
                                    break;
                                }
                                if (item.Name.ToUpper() == vorhanden.Name.ToUpper())
                                {
                                    anzeigen = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (anzeigen)
                {
                    int row = grd.Rows;
                    grd.Rows = row + 1;
                    grd.SetText(row, UMSVOR_COL_TYP, item.TypString);
                    grd.SetText(row, UMSVOR_COL_BDT, item.Datum);
                    grd.SetText(row, UMSVOR_COL_KAT, item.Kategorie);
                    grd.SetText(row, UMSVOR_COL_NAM, item.Name);
                    grd.SetText(row, UMSVOR_COL_VWZ, item.Vwz);
                    grd.SetText(row, UMSVOR_COL_BET, item.Betrag);
                    grd.SetText(row, UMSVOR_COL_WHR, item.Waehrung);

                    // Positive amounts add to Einnahmen, and others subtract their negative value
                    // into Ausgaben, so Ausgaben grows as a positive sum. Here Saldo is not
                    // rounded, unlike in pAddUmsOffen.
                    if (item.BetragWert > 0)
                        Einnahmen = Einnahmen + item.BetragWert;
                    else
                        Ausgaben = Ausgaben - item.BetragWert;

                    Saldo = Saldo + item.BetragWert;
                    item.Saldo = Saldo;
                    grd.SetText(row, UMSVOR_COL_SDO, FormatBetragOut(item.Saldo));
                    // Row data is the row index, and the item object stays on the row for later
                    // duplicate checks.
                    grd.SetRowData(row, row);
                    grd.SetRowDataAsObject(row, item);
                }
            }
        }

        /// <summary>
        /// Appends an unbooked entry dated by its value date; its amount keeps the stored sign.
        /// </summary>
        private static void pAddUmsVor942(MibelixDataGrid grd, RecordSet rs, Procs.KontoDaten kto, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
        {
            int row = grd.Rows;
            grd.Rows = row + 1;
            grd.SetText(row, UMSVOR_COL_BDT, rs.GetValue("WertstellungsDatum"));

            UmsVorData k = new UmsVorData();
            k.Typ = UmsVorData.etyp.MT942;
            k.TypString = "ungebucht";
            k.Datum = rs.GetValue("WertstellungsDatum");

            pAddUmsOffen(grd, rs, kto, row, k, ref Einnahmen, ref Ausgaben, ref Saldo);
        }

        /// <summary>
        /// Gesendete Umsätze anzeigen, sofern sie nicht schon als ungebuchter Umsatz vorhanden sind
        /// </summary>
        /// <param name="EndRowMT942">Letztes Row des Elements, auf dem die Anzeige sich beziehen muss, wenn vorhanden</param>
        private static void pAddUmsVorSent(MibelixDataGrid grd, RecordSet rs, Procs.KontoDaten kto, int EndRowMT942, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
        {
            // Appends a sent entry unless an unbooked row up to EndRowMT942 already matches it.
            // The stored amount is negated, since sent entries are outgoing.
            UmsVorData k;
            double betragWert = -BetragWert(rs.GetValue("Betrag"));

            if (EndRowMT942 >= 0)
            {
                for (int i = 0; i <= EndRowMT942; i++)
                {
                    k = grd.GetRowDataAsObject(i) as UmsVorData;
                    if (k != null)
                    {
                        if (betragWert == k.BetragWert)
                        {
                            // When both sides have account numbers, those decide alone. Otherwise
                            // an unbooked row without a name counts as a match. Names are compared
                            // in upper case, and when both exceed 3 characters the longer one is
                            // first trimmed to the shorter length. For example, 'STADTWERK NORD'
                            // and 'Stadtwerk' both become 'STADTWERK' and match.
                            if (!string.IsNullOrEmpty(k.Kontonummer) && rs.GetValue("KontoNummer") != "")
                            {
                                if (k.Kontonummer == rs.GetValue("KontoNummer"))
                                    return;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(k.Name))
                                    return;

                                string name1 = k.Name.ToUpper();
                                string name2 = clsDb.DbSplitWert(rs.GetValue("Name"), 1).ToUpper();
                                if (name1.Length != name2.Length)
                                {
                                    if (name1.Length > 3 && name2.Length > 3)
                                    {
                                        if (name1.Length > name2.Length)
                                            name1 = Left(name1, name2.Length);
                                        else
                                            name2 = Left(name2, name1.Length);
                                    }
                                }
                                if (name1 == name2)
                                    return;
                            }
                        }
                    }
                }
            }

            int row = grd.Rows;
            grd.Rows = row + 1;

            k = new UmsVorData();
            k.Typ = UmsVorData.etyp.Sent;
            k.TypString = "gesendet";
            k.Datum = rs.GetValue("Buchungsdatum");

            pAddUmsOffen(grd, rs, kto, row, k, ref Einnahmen, ref Ausgaben, ref Saldo);
        }

        /// <summary>
        /// Zeile der Umsatzvorschau füllen und Einnahmen, Ausgaben und Saldo fortschreiben
        /// </summary>
        private static void pAddUmsOffen(MibelixDataGrid grd, RecordSet rs, Procs.KontoDaten kto, int row, UmsVorData data, ref double Einnahmen, ref double Ausgaben, ref double Saldo)
        {
            // Completes the forecast row. It takes the category from KategorieID for orders and
            // from Kategorie otherwise, negates the amounts of sent entries, and keeps the pre-set
            // amount of orders. It then fills all cells and updates the totals.
            int kategorie = 0;

            if (data.Typ == UmsVorData.etyp.Auftrag)
            {
                kategorie = rs.GetLong("KategorieID");
            }
            else
            {
                kategorie = rs.GetLong("Kategorie");
                if (data.Typ == UmsVorData.etyp.Sent)
                    data.Betrag = "-" + rs.GetValue("Betrag");
                else
                    data.Betrag = rs.GetValue("Betrag");
            }

            data.BetragWert = BetragWert(data.Betrag);
            data.ID = rs.GetLong("ID");
            data.Name = clsDb.DbSplitWert(rs.GetValue("Name"), 1);
            data.Vwz = rs.GetValue("Vwz").Replace('\t', ' ').Replace('\n', ' ');
            data.Kontonummer = rs.GetValue("KontoNummer");
            data.Kategorie = User.Kategorien.NameByID(kategorie);
            data.Waehrung = rs.GetValue("Währung");

            grd.SetText(row, UMSVOR_COL_TYP, data.TypString);
            grd.SetText(row, UMSVOR_COL_KAT, data.Kategorie);
            grd.SetText(row, UMSVOR_COL_NAM, data.Name);
            grd.SetText(row, UMSVOR_COL_VWZ, data.Vwz);
            grd.SetText(row, UMSVOR_COL_BDT, data.Datum);
            grd.SetText(row, UMSVOR_COL_BET, data.Betrag);
            grd.SetText(row, UMSVOR_COL_WHR, data.Waehrung);

            // Fremdwährungen gehen nicht in den Saldo ein
            if (data.Waehrung != kto.KontoWährung)
            {
                // The amount is zeroed after the cells are written. A foreign-currency row
                // therefore still shows its amount but adds nothing to the totals, and the stored
                // object carries 0 for later duplicate checks.
                data.BetragWert = 0;
            }

            if (data.BetragWert > 0)
                Einnahmen = Einnahmen + data.BetragWert;
            else
                Ausgaben = Ausgaben - data.BetragWert;

            // The balance is rounded to 2 decimals at each step. For example, a balance of 1000
            // and an amount of -49.99 give 950.01, and 49.99 is added to Ausgaben.
            Saldo = Math.Round(Saldo + data.BetragWert, 2);
            grd.SetText(row, UMSVOR_COL_SDO, FormatBetragOut(Saldo));
            grd.SetRowData(row, row);
            grd.SetRowDataAsObject(row, data);
        }
	}
}
