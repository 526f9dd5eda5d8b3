/*
 * Calculates the result tables of an evaluation from bookings in the database and stores them in
 * Global.gAusw. DoAuswertung runs one calculation: it opens an optional progress window, picks a
 * variant method from gAusw.Variante and EinzelKto, and hands it a new AuswDataTable with the
 * interval code and date range. The period variants split the range with GetIntervals and
 * GetNextInterval, query Global.rsUms and sometimes Global.rsZus, and append rows of AuswDataCell
 * values that carry query and filter text for drill-down. The detail variants list single records
 * instead. Static fields and Global share the progress window, the progress threshold, the
 * first-interval flag and the Cancel flag that every loop polls.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung {
	public static class Berechnung  {

		/// <summary>
		/// Progress threshold for SetProgress. An update is shown only when the new percentage
		/// reaches it, and each shown update raises it by 10. DoAuswertung resets it to 0 whenever
		/// it creates a progress window.
		/// </summary>
		static double dLastProgress = 0;
		/// <summary>
		/// Set true by DoAuswertung and cleared by every GetNextInterval call, so only the first
		/// GetNextInterval call of a run sees it. The monthly case uses it to choose its
		/// calendar-month start branch.
		/// </summary>
		static bool bFirstInterval = true;
		static object mPrg;                 // als object gehalten: die Klasse lädt ohne WPF (Tests unter Mono)
		/// <summary>
		/// Typed view of mPrg; the cast runs on each access, so null passes through and any other
		/// object type would throw InvalidCastException.
		/// </summary>
		static MibelixProgress prg { get { return (MibelixProgress)mPrg; } set { mPrg = value; } }

		#region methoden
		// Auswertung durchfuehren
		public static bool DoAuswertung() {

			// Stays false unless the chosen variant returns true. It is also what the method
			// returns after the catch block.
			bool bRetVal = false;
			AuswDataTable clsD;

			try {
				bFirstInterval = true;
				// There is no progress window in budget mode or when ShowProgress is off. prg is
				// then null, so SetProgress and the closing calls do nothing.
				if (!Global.gbBudget && Global.ShowProgress) {
					prg = new MibelixProgress();
					dLastProgress = 0;
					prg.MinWidth = 400;
					try {
						prg.Show("Auswertung", "Ergebnis berechnen", false);
					} catch (Exception) {
						prg.Close();
						prg = null;
						prg = new MibelixProgress();
						prg.MinWidth = 400;
						prg.Show("Auswertung", "Ergebnis berechnen", false);
					}
					// Cancel on the window sets Global.Cancel, which the variant loops check
					// before each step.
					prg.Cancel += CancelAuswertung;
				} else {
					prg = null;
				}

				Mouse.OverrideCursor = Cursors.Wait;
				// The fresh table is assigned to cData before the calculation, so the variant
				// fills the object the evaluation already references.
				clsD = new AuswDataTable();
				Global.gAusw.cData = clsD;
				// SaveSQL is switched on here. The detail variants KatUmsaetze and EmpfUmsaetze
				// switch it off again for their run.
				Global.SaveSQL = true;

				// A Variante value without a case leaves bRetVal false.
				switch (Global.gAusw.Variante) {
					case Global.eVariante.Ein:
						// EinzelKto selects the per-account methods, which emit one row per
						// account instead of one total row.
						if (Global.gAusw.EinzelKto) {
							bRetVal = DoAuswertungEinKonten(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						} else {
							bRetVal = DoAuswertungEin(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						}
						break;
					case Global.eVariante.Aus:
						if (Global.gAusw.EinzelKto) {
							bRetVal = DoAuswertungAusKonten(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						} else {
							bRetVal = DoAuswertungAus(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						}
						break;
					case Global.eVariante.EinAus:
						if (Global.gAusw.EinzelKto) {
							bRetVal = DoAuswertungEinAusKonten(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						} else {
							bRetVal = DoAuswertungEinAus(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						}
						break;
					case Global.eVariante.Kontostand:
						// The Kontostand variant always takes the per-period balance method;
						// EinzelKto plays no part here.
						bRetVal = DoAuswertungKontostand(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						break;
					case Global.eVariante.KategorieVergleich:
						bRetVal = DoAuswertungKatVergleich(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						break;
					case Global.eVariante.KategorieUmsätze:
						bRetVal = DoAuswertungKatUmsaetze(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						break;
					case Global.eVariante.EmpfängerVergleich:
						bRetVal = DoAuswertungEmpfVergleich(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						break;
					case Global.eVariante.EmpfängerUmsätze:
						bRetVal = DoAuswertungEmpfUmsaetze(Global.gAusw, clsD, Global.gAusw.Darstellung, Global.gAusw.dVon, Global.gAusw.dBis);
						break;
				}
				// The window is closed before the results are published, so it also closes after a
				// cancel or a false result.
				if (prg != null) prg.Close();
				// On success the table is assigned to cData again and the variant strings are
				// copied from Global. On failure cData still holds the partly filled table created
				// above.
				if (bRetVal) {
					Global.gAusw.cData = clsD;
					Global.gAusw.VariantenString = Global.VariantenString;
					Global.gAusw.VariantenInfoString = Global.VariantenInfoString;
				}
				// IsDirty mirrors the result, so a failed or cancelled run leaves it false.
				Global.gAusw.IsDirty = bRetVal;
				// The shared recordsets are closed only when open (State above 0), because a
				// variant may have opened one, both or neither.
				if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
				if (Global.rsZus != null && Global.rsZus.State() > 0) Global.rsZus.Close();
				Mouse.OverrideCursor = null;
				return bRetVal;
			} catch (Exception Exc) {
				Mouse.OverrideCursor = null;
				if (prg != null) prg.Close();
				System.Windows.Forms.MessageBox.Show("Ein Fehler ist aufgetreten:" + Environment.NewLine + Exc.Message
						, "Auswertung: " + Global.gAusw.Variante.ToString());
			}
			return bRetVal;
		}
		// -- ein --
		private static bool DoAuswertungEin(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds income-only totals: a header row with "Ein" and one label per period, and an
			// "Einnahmen" row with the income sum of each period. Each period gets its own query
			// from MakeSelectString over the period bounds, and BerechneSumme sums it. den
			// receives the income part; dAus receives the expense part, which this variant does
			// not use.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			// The loop stops after this many periods even if GetNextInterval would go on, so the
			// column count equals GetIntervals for the range.
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			string sSQL = "";
			double den = 0;
			double dAus = 0;
			int iCol = 0;

			Global.gAusw.Titel = "Gesamte Einnahmen";
			AuswDataRow rowAus = new AuswDataRow();
			AuswDataRow rowEin = new AuswDataRow();
			rowAus.Add(new AuswDataCell(iCol, "Ein", 0, false, ""));
			rowEin.Add(new AuswDataCell(iCol++, "Einnahmen", 0, false, true));

			// A full-range recordset is opened before the loop. The first loop pass closes it and
			// opens the period query in its place.
			sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, vonStart, bisEnde);
			if (!Global.gAusw.Umbuchung) sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
			if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
			Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
			// The return value of this first call is ignored, so the first period is always
			// processed, even when its start lies past bisEnde.
			GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			while (bNext) {
				if (Global.Cancel) return DoCancel();
				// iCol is at least 1 here, so the first report is 100/iIntervals percent. Integer
				// division truncates: column 1 of 3 gives 33.
				SetProgress(iCol * 100 / iIntervals, "Ergebnis berechnen");
				rowAus.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));
				sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, von, bis);
				if (!Global.gAusw.Umbuchung) sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
				if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
				Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
				BerechneSumme(ref den, ref dAus);
				// The cell stores the period query and a LIKE filter that keeps amounts whose text
				// does not start with a minus sign. Drill-down therefore lists only the income
				// records behind den.
				AuswDataCell cell = new AuswDataCell(iCol++, "", den, true, false, "");
				cell.SQL = sSQL;
				cell.Filter = "Betrag not like '-%'";
				rowEin.Add(cell);
				if (++iCount >= iIntervals) break;
				bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			}

			clsD.Add(rowAus);
			clsD.Add(rowEin);
			clsD.SummeHorizontal();
			return true;
		}
		private static bool DoAuswertungEinKonten(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds income per account: one row per account, with the account ID in RowData and
			// in each cell, plus a header row of period labels. Every account restarts von and the
			// interval cursor at vonStart, so all rows cover the same periods. When gAusw.KontoID
			// is set, only KontoGet(0) is evaluated; otherwise each entry of gAusw.Konten is
			// evaluated in turn.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			int iKtoInd = 0;
			int iKnt = 0;
			int iAnzKto = 0;
			string sSQL = "";
			double den = 0;
			double dAus = 0;
			int iCol = 0;
			int iCur = 0;
			int iTotal = 0;

			if (Global.gAusw.KontoID > 0) iAnzKto = 1; else iAnzKto = Global.gAusw.Konten.Count;
			Global.gAusw.Titel = "Gesamte Einnahmen";
			AuswDataRow rowEin = new AuswDataRow();
			AuswDataRow rowKto = new AuswDataRow();
			rowEin.Add(new AuswDataCell(iCol, "Ein", 0, false, true, ""));
			// Progress is measured over accounts times periods. For example, 3 accounts and 12
			// months give 36 steps, and iCur advances once per period.
			iTotal = iAnzKto * iIntervals;
			while (iKtoInd < iAnzKto) {
				iCount = 0;
				if (Global.Cancel) return DoCancel();
				SetProgress(iCur * 100 / iTotal, "Ergebnis berechnen");
				rowKto = new AuswDataRow();
				von = vonStart;
				vonStartLast = vonStart;
				bis = DateTime.Now;
				GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
				iCol = 0;
				iKnt = Global.gAusw.KontoGet(iKtoInd).KontoID;
				rowKto.Add(new AuswDataCell(iCol++, Global.gAusw.KontoGet(iKtoInd).Kontoname, 0, false, true, "", iKnt));
				rowKto.RowData = iKnt;
				bNext = true;
				while (bNext) {
					if (Global.Cancel) return DoCancel();
					SetProgress(iCur++ * 100 / iTotal, "Ergebnis berechnen");
					// Only the first account adds period labels, so the header gets exactly one
					// label per column.
					if (iKtoInd < 1) rowEin.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, false));
					sSQL = SQL.MakeSelectString(iKnt, von, bis);
					if (!Global.gAusw.Umbuchung) sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
					if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
					Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
					BerechneSumme(ref den, ref dAus);
					// This overload takes the query and the account ID directly, so drill-down can
					// restrict to the account.
					AuswDataCell cell = new AuswDataCell(iCol++, "", den, true, false, sSQL, iKnt);
					cell.Filter = "Betrag not like '-%'";
					cell.RowData = iKnt;
					rowKto.Add(cell);
					if (++iCount >= iIntervals) break;
					bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
				}
				iCount = 0;
				iKtoInd++;
				clsD.Add(rowKto);
			}

			// The header row is inserted at index 0 after all account rows. When SummeVertical
			// starts at row 1, that row is the first account.
			clsD.Insert(0, rowEin);
			clsD.SummeHorizontal();
			// The empty row is appended after the horizontal sums and before SummeVertical.
			clsD.AddEmptyRow();
			clsD.SummeVertical(-1, false, 1, true, true, 0);

			return true;
		}
		// -- aus --
		private static bool DoAuswertungAus(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Expense counterpart of DoAuswertungEin. The "Ausgaben" row takes dAus from
			// BerechneSumme, and its cells filter on amounts whose text starts with a minus sign.
			// Unlike the income variant, it opens no full-range recordset before the loop.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			string sSQL = "";
			double den = 0;
			double dAus = 0;
			int iCol = 0;

			Global.gAusw.Titel = "Gesamte Ausgaben";
			AuswDataRow rowAus = new AuswDataRow();
			AuswDataRow rowAusgaben = new AuswDataRow();
			rowAus.Add(new AuswDataCell(iCol, "Aus", 0, false, ""));
			rowAusgaben.Add(new AuswDataCell(iCol++, "Ausgaben", 0, false, true));

			GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			while (bNext) {
				if (Global.Cancel) return DoCancel();
				SetProgress(iCol * 100 / iIntervals, "Ergebnis berechnen");
				rowAus.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));
				sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, von, bis);
				if (!Global.gAusw.Umbuchung) sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
				if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
				Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
				BerechneSumme(ref den, ref dAus);
				// dAus is the rounded sum of the negative amounts, so expense cells carry negative
				// values; bookings of -20 and -5.5 give -25.5.
				AuswDataCell cell = new AuswDataCell(iCol++, "", dAus, true, false, "");
				cell.SQL = sSQL;
				cell.Filter = "Betrag like '-%'";
				rowAusgaben.Add(cell);
				if (++iCount >= iIntervals) break;
				bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			}

			clsD.Add(rowAus);
			clsD.Add(rowAusgaben);
			clsD.SummeHorizontal();
			return true;
		}
		private static bool DoAuswertungAusKonten(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds per-account expense rows in the same way as DoAuswertungEinKonten, but with
			// dAus values and a filter on amounts beginning with a minus sign.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			int iKtoInd = 0;
			int iKnt = 0;
			int iAnzKto = 0;
			string sSQL = "";
			double den = 0;
			double dAus = 0;
			int iCol = 0;
			int iCur = 0;
			int iTotal = 0;

			if (Global.gAusw.KontoID > 0) iAnzKto = 1; else iAnzKto = Global.gAusw.Konten.Count;
			Global.gAusw.Titel = "Gesamte Ausgaben";
			AuswDataRow rowAus = new AuswDataRow();
			AuswDataRow rowKto = new AuswDataRow();
			rowAus.Add(new AuswDataCell(iCol, "Aus", 0, false, ""));
			iTotal = iAnzKto * iIntervals;
			while (iKtoInd < iAnzKto) {
				iCount = 0;
				if (Global.Cancel) return DoCancel();
				SetProgress(iCur * 100 / iTotal, "Ergebnis berechnen");
				rowKto = new AuswDataRow();
				von = vonStart;
				vonStartLast = vonStart;
				bis = DateTime.Now;
				GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
				iCol = 0;
				iKnt = Global.gAusw.KontoGet(iKtoInd).KontoID;
				rowKto.Add(new AuswDataCell(iCol++, Global.gAusw.KontoGet(iKtoInd).Kontoname, 0, false, true, "", iKnt));
				rowKto.RowData = iKnt;
				bNext = true;
				while (bNext) {
					if (Global.Cancel) return DoCancel();
					SetProgress(iCur++ * 100 / iTotal, "Ergebnis berechnen");
					if (iKtoInd < 1) rowAus.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));
					sSQL = SQL.MakeSelectString(iKnt, von, bis);
					if (!Global.gAusw.Umbuchung) sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
					if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
					Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
					BerechneSumme(ref den, ref dAus);
					AuswDataCell cell = new AuswDataCell(iCol++, "", dAus, true, false, "", iKnt);
					cell.SQL = sSQL;
					cell.Filter = "Betrag like '-%'";
					rowKto.Add(cell);
					if (++iCount >= iIntervals) break;
					bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
				}
				iCount = 0;
				iKtoInd++;
				clsD.Add(rowKto);
			}

			clsD.Insert(0, rowAus);
			clsD.SummeHorizontal();
			clsD.AddEmptyRow();
			clsD.SummeVertical(-1, false, 1, true, true, 0);

			return true;
		}
		// -- ein-aus --
		private static bool DoAuswertungEinAus(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds income and expenses side by side: a header row labelled "Ein - Aus" and one
			// row each for income and expenses. Both rows are filled from a single BerechneSumme
			// pass per period.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			string sSQL = "";
			double den = 0;
			double dAus = 0;
			int iCol = 0;

			Global.gAusw.Titel = "Gesamte Einnahmen und Ausgaben";
			AuswDataRow rowEinAus = new AuswDataRow();
			AuswDataRow rowEin = new AuswDataRow();
			AuswDataRow rowAus = new AuswDataRow();
			rowEinAus.Add(new AuswDataCell(iCol, "Ein - Aus", 0, false, ""));
			rowEin.Add(new AuswDataCell(iCol, "Einnahmen", 0, false, true));
			rowAus.Add(new AuswDataCell(iCol++, "Ausgaben", 0, false, true));

			GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			while (bNext) {
				if (Global.Cancel) return DoCancel();
				SetProgress(iCol * 100 / iIntervals, "Ergebnis berechnen");
				rowEinAus.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));
				sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, von, bis);
				if (!Global.gAusw.Umbuchung) sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
				if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
				Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
				BerechneSumme(ref den, ref dAus);
				// Both cells of a period share the column index and the query; only the LIKE
				// filter differs. iCol advances on the second cell only.
				AuswDataCell cell = new AuswDataCell(iCol, "", den, true, false, sSQL);
				cell.Filter = "Betrag not like '-%'";
				rowEin.Add(cell);
				cell = new AuswDataCell(iCol++, "", dAus, true, false, sSQL);
				cell.Filter = "Betrag like '-%'";
				rowAus.Add(cell);
				if (++iCount >= iIntervals) break;
				bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			}

			clsD.Add(rowEinAus);
			clsD.Add(rowEin);
			clsD.Add(rowAus);
			clsD.SummeHorizontal();
			// The vertical sum starts at row 1, so the header row is left out.
			clsD.SummeVertical(-1, false, 1, true, false, 0);
			return true;
		}
		private static bool DoAuswertungEinAusKonten(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds per-account income and expense rows. Each account adds an "Einnahmen:" and an
			// "Ausgaben:" row, sums those two rows vertically and appends an empty separator row.
			// Progress here advances once per account, not once per period.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			int iKnt = 0;
			int iAnzKto = 0;
			int iKtoInd = 0;
			string sSQL = "";
			double den = 0;
			double dAus = 0;
			int iCol = 0;

			if (Global.gAusw.KontoID > 0) iAnzKto = 1; else iAnzKto = Global.gAusw.Konten.Count;
			Global.gAusw.Titel = "Gesamte Einnahmen und Ausgaben";
			AuswDataRow rowEinAus = new AuswDataRow();
			AuswDataRow rowKtoEin = new AuswDataRow();
			AuswDataRow rowKtoAus = new AuswDataRow();
			rowEinAus.Add(new AuswDataCell(iCol, "Ein - Aus", 0, false, ""));
			while (iKtoInd < iAnzKto) {
				iCount = 0;
				if (Global.Cancel) return DoCancel();
				// Percentage of accounts done; the second of 4 accounts (index 1) reports 25.
				SetProgress(iKtoInd * 100 / iAnzKto, "Ergebnis berechnen");
				rowKtoEin = new AuswDataRow();
				rowKtoAus = new AuswDataRow();
				von = vonStart;
				vonStartLast = vonStart;
				bis = DateTime.Now;
				GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
				iCol = 0;
				iKnt = Global.gAusw.KontoGet(iKtoInd).KontoID;
				rowKtoEin.Add(new AuswDataCell(iCol, "Einnahmen:" + Global.gAusw.KontoGet(iKtoInd).Kontoname, 0, false, true, "", iKnt));
				rowKtoAus.Add(new AuswDataCell(iCol++, "Ausgaben:" + Global.gAusw.KontoGet(iKtoInd).Kontoname, 0, false, true, "", iKnt));
				rowKtoEin.RowData = iKnt;
				rowKtoAus.RowData = iKnt;
				bNext = true;
				while (bNext) {
					if (Global.Cancel) return DoCancel();
					if (iKtoInd < 1) rowEinAus.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));
					sSQL = SQL.MakeSelectString(iKnt, von, bis);
					if (!Global.gAusw.Umbuchung) sSQL = SQL.MakeSelectString_Umbuchung(sSQL);
					if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
					Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
					BerechneSumme(ref den, ref dAus);
					AuswDataCell cell = new AuswDataCell(iCol, "", den, true, false, sSQL, iKnt);
					cell.Filter = "Betrag not like '-%'";
					rowKtoEin.Add(cell);
					cell = new AuswDataCell(iCol++, "", dAus, true, false, sSQL, iKnt);
					cell.Filter = "Betrag like '-%'";
					rowKtoAus.Add(cell);
					if (++iCount >= iIntervals) break;
					bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
				}
				iKtoInd++;
				clsD.Add(rowKtoEin);
				clsD.Add(rowKtoAus);
				// clsD.Count - 2 is the index of the income row just added, so this vertical sum
				// covers only the current account's two rows.
				clsD.SummeVertical(-1, false, clsD.Count - 2, true, false, -5);
				clsD.AddEmptyRow();
			}

			// Inserting the header shifts every account block down by one row, after their
			// per-account sums were already built.
			clsD.Insert(0, rowEinAus);
			clsD.SummeHorizontal();
			clsD.SummeVertical(-1, true, 1, false, true, 0);
			return true;
		}
		// -- kontostand --
		private static bool DoAuswertungKontostand(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds the balance trend per account. For every period the cell holds the account
			// balance at the period end, taken from the SaldoNach of the last booking in that
			// period and converted with the account's currency rate. Bookings come from one
			// recordset opened by Global.OpenUmsatzRecordset and narrowed with Filter per account
			// and period. The result is true only if some account had bookings in the range or a
			// non-zero constant balance; any exception returns false.
			bool bRetVal = false;
			try {
				DateTime von = vonStart;
				DateTime bis = DateTime.Now;
				DateTime vonStartLast = vonStart;
				DateTime dFirstUmsatzDate;
				int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
				int iCount = 0;
				bool bNext = true;
				int iKnt = 0;
				int iAnzKto = 0;
				int iKtoInd = 0;
				// Prefix of the drill-down query; each cell appends its filter text to it.
				string sSQL = "Select * from Umsätze where ";
				string sFilter = "";
				double dVon = 0;
				double dBis = 0;
				double dumrechnungsKurs = 0;
				string sID = "";
				int iCol = 0;
				int iCur = 0;
				int iTotal = 0;
				bool bFirstNotZero = false;

				if (Global.gAusw.KontoID > 0) iAnzKto = 1; else iAnzKto = Global.gAusw.Konten.Count;

				Global.gAusw.Titel = "Entwicklung des Kontostands";
				AuswDataRow rowKtoHead = new AuswDataRow();
				AuswDataRow rowKto = new AuswDataRow();
				rowKtoHead.Add(new AuswDataCell(iCol, "Konto", 0, false, ""));
				iTotal = iAnzKto * iIntervals;
				// iKnt is still 0 at this call; accounts are selected afterwards through Filter.
				Global.OpenUmsatzRecordset(iKnt, vonStart, bisEnde, false);
				while (iKtoInd < iAnzKto) {
					bFirstNotZero = false;
					iCount = 0;
					if (Global.Cancel) return DoCancel();
					SetProgress(iCur++ * 100 / iTotal, "Ergebnis berechnen");
					rowKto = new AuswDataRow();
					von = vonStart;
					vonStartLast = vonStart;
					bis = DateTime.Now;
					// dBis restarts at 0 for each account, while dVon keeps its last value until
					// it is recomputed below.
					dBis = 0;
					GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
					iCol = 0;
					iKnt = Global.gAusw.KontoGet(iKtoInd).KontoID;
					rowKto.Add(new AuswDataCell(iCol++, Global.gAusw.KontoGet(iKtoInd).Kontoname, 0, false, true, "", iKnt));
					rowKto.RowData = iKnt;
					sFilter = "KontoID = " + iKnt.ToString() + " AND Buchungsdatum >= " + MibelixProcs.ConvDate2Hbci(vonStart) +
								" AND Buchungsdatum <= " + MibelixProcs.ConvDate2Hbci(bisEnde);
					Global.rsUms.Filter(sFilter);
					dumrechnungsKurs = GetUmrechnungKurs(iKnt);
					// A rate of 0 from GetUmrechnungKurs is treated as 1, so the balance is kept
					// rather than multiplied to zero.
					if (dumrechnungsKurs == 0) dumrechnungsKurs = 1;
					// The filter first covers the whole range. If the account has bookings in it,
					// the opening balance comes from them; otherwise the else branch fills every
					// period with a constant balance.
					if (Global.rsUms.RecordCount > 0) {
						Global.rsUms.MoveFirst();
						// When the first booking has no SaldoVor, the opening balance is the
						// SaldoNach of the booking just before it. The filter is widened to the
						// whole account, the first booking's ID is looked up and the cursor steps
						// back one record; an empty SaldoNach gives 0.
						if (Global.rsUms.GetValue("SaldoVor") == "") {                // bei Saldovonach handelt es sich vermutlich noch um einen Excel-Import
							sID = Global.rsUms.GetValue("ID");
							Global.rsUms.Filter("KontoID = " + iKnt);
							Global.rsUms.MoveFirst();
							Global.rsUms.Find("ID", sID);
							Global.rsUms.MovePrevious();
							if (Global.rsUms.GetValue("SaldoNach") == "") dVon = 0; else dVon = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoNach")) * dumrechnungsKurs;
						} else {
							// If the account's first booking lies after vonStart, the balance
							// before the range is 0; otherwise it is the first booking's SaldoVor.
							dFirstUmsatzDate = Global.GetFirstDateForKonto(iKnt);
							if (dFirstUmsatzDate > vonStart) dVon = 0; else dVon = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoVor")) * dumrechnungsKurs;
						}
						bNext = true;
						iCol = 1;
						while (bNext) {
							if (Global.Cancel) return DoCancel();
							SetProgress(iCur * 100 / iTotal, "Ergebnis berechnen");
							if (iKtoInd < 1) rowKtoHead.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));
							sFilter = "KontoID = " + iKnt.ToString() + " AND Buchungsdatum >= " + MibelixProcs.ConvDate2Hbci(von) +
								" AND Buchungsdatum <= " + MibelixProcs.ConvDate2Hbci(bis);
							// MoveLast on the period filter selects the period's last booking,
							// whose SaldoNach is the balance at the period end.
							Global.rsUms.Filter(sFilter);
							Global.rsUms.MoveLast();
							// A period without bookings keeps the previous period's balance in
							// dBis. Only while dBis is still 0 and bFirstNotZero is false is the
							// opening balance dVon used instead. Example: with an opening balance
							// of 500, an empty first period shows 500, a period ending at 320
							// shows 320, and a following empty period shows 320 again.
							if (Global.rsUms.EOF) {
								if (dVon == 0.0 && dBis == 0.0) dBis = 0;
								if (dVon != 0.0 && dBis == 0.0 && !bFirstNotZero) dBis = dVon;
							} else {
								dBis = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoNach")) * dumrechnungsKurs;
								// bFirstNotZero records that the last real balance was exactly 0,
								// so a later empty period keeps 0 instead of falling back to dVon.
								if (dBis == 0.0) bFirstNotZero = true; else bFirstNotZero = false;
							}
							// Values are rounded to cents per cell; dBis itself stays unrounded
							// for the next period.
							AuswDataCell cell = new AuswDataCell(iCol++, "", Math.Round(dBis, 2), true, false, "", iKnt);
							cell.SQL = sSQL + sFilter;
							rowKto.Add(cell);
							if (++iCount >= iIntervals) break;
							bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
						}
						iCount = 0;
						bRetVal = true;

					} else {
						// Without bookings in the range, the balance is taken as of the first
						// period's end, because bis still holds that end from the GetNextInterval
						// call above.
						Global.WriteProtokoll("Umsätze nicht vorhanden ");
						sFilter = "KontoID = " + iKnt.ToString() + " AND Buchungsdatum >= " + MibelixProcs.ConvDate2Hbci(DateTime.MinValue) +
							" AND Buchungsdatum <= " + MibelixProcs.ConvDate2Hbci(bis);
						Global.rsUms.Filter(sFilter);
						if (Global.rsUms.RecordCount > 0) {
							Global.rsUms.MoveFirst();
							int iFirstUms = 0;
							int iFrom = 0;
							// Both dates are parsed as integers from their HBCI text, and a failed
							// parse leaves 0. If the account's first booking comes after vonStart,
							// its SaldoVor is used; otherwise the SaldoNach of the last booking up
							// to bis is used.
							int.TryParse(Global.rsUms.GetValue("AuswDatum"), out iFirstUms);
							int.TryParse(MibelixProcs.ConvDate2Hbci(vonStart), out iFrom);
							if (iFirstUms > iFrom) {
								if (string.IsNullOrEmpty(Global.rsUms.GetValue("SaldoVor"))) dVon = 0; else dVon = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoVor")) * dumrechnungsKurs;
							} else {
								Global.rsUms.MoveLast();
								if (string.IsNullOrEmpty(Global.rsUms.GetValue("SaldoNach"))) dVon = 0; else dVon = MibelixProcs.BetragWert(Global.rsUms.GetValue("SaldoNach")) * dumrechnungsKurs;
							}
						} else {
							// The account has no bookings at all, so its stored saldo from
							// Global.gKonten is used, converted by the rate.
							dVon = MibelixProcs.BetragWert(Global.gKonten.ItemByID(iKnt).Saldo) * dumrechnungsKurs;
						}
						bNext = true;
						// A constant non-zero balance counts as a result; a zero balance does not
						// turn bRetVal true.
						if (!bRetVal) bRetVal = dVon != 0;
						while (bNext) {
							if (Global.Cancel) return DoCancel();
							SetProgress(iCur++ * 100 / iTotal, "Ergebnis berechnen");
							if (iKtoInd < 1) rowKtoHead.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));
							// Every period gets the same rounded dVon, since no booking in the
							// range changes it.
							AuswDataCell cell = new AuswDataCell(iCol++, "", Math.Round(dVon, 2), true, false, "", iKnt);
							cell.SQL = sSQL + sFilter;
							rowKto.Add(cell);
							if (++iCount >= iIntervals) break;
							bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
						}
						iCount = 0;
					}
					iKtoInd++;
					clsD.Add(rowKto);
				}
				clsD.Insert(0, rowKtoHead);
				clsD.AddEmptyRow();
				clsD.SummeVertical(-1, false, 1, true, true, 0);
				clsD.AverageHorizontal();
			} catch  {
				return false;
			}
			return bRetVal;
		}
		private static bool DoAuswertungCurrentKontostand(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Single-column variant that shows each account's current stored Saldo, converted by
			// its rate, under one header cell labelled with the period of vonStart. Here iCount
			// holds the account ID, not a counter, and the drill-down query spans the full range.
			// Any exception returns false; otherwise the result is true, even with no accounts.
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			int iAnzKto = 0;
			int iKtoInd = 0;
			double dVon = 0;
			double dumrechnungsKurs = 0;

			try {
				if (Global.gAusw.KontoID > 0) iAnzKto = 1; else iAnzKto = Global.gAusw.Konten.Count;
				Global.gAusw.Titel = "Entwicklung des Kontostands";
				AuswDataRow rowHead = new AuswDataRow();
				AuswDataRow rowKonto = new AuswDataRow();
				rowHead.Add(new AuswDataCell(0, "", 0, false, ""));
				rowHead.Add(new AuswDataCell(1, Global.Zeitabschnitt(vonStart, iInterval), 0, false, true));
				while (iKtoInd < iAnzKto) {
					rowKonto = new AuswDataRow();
					iCount = Global.gAusw.KontoGet(iKtoInd).KontoID;
					rowKonto.Add(new AuswDataCell(0, Global.gAusw.KontoGet(iKtoInd).Kontoname, 0, false, true, "", iCount));
					rowKonto.RowData = iCount;
					dumrechnungsKurs = GetUmrechnungKurs(iCount);
					if (dumrechnungsKurs == 0) dumrechnungsKurs = 1;
					dVon = MibelixProcs.BetragWert(Global.gAusw.KontoGet(iKtoInd).Saldo) * dumrechnungsKurs;
					AuswDataCell cell = new AuswDataCell(1, "", dVon, true, false, "", iCount);
					cell.SQL = SQL.MakeSelectString(iCount, vonStart, bisEnde);
					rowKonto.Add(cell);
					iKtoInd++;
					clsD.Add(rowKonto);
				}
				clsD.Insert(0, rowHead);
				clsD.AddEmptyRow();
				clsD.SummeVertical(-1, false, 1, true, true, 0);
				clsD.AverageHorizontal();
			} catch  {
				return false;
			}
			return true;
		}

		// -- kategorienvergleich --
		private static bool DoAuswertungKatVergleich(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds a category comparison: sums per selected category (gAusw.AuswahlIDs) and
			// period, from booking and split records together. KatWerte holds the sums, and
			// KatNullWert marks cells touched by at least one record, so a net 0 still shows as a
			// number. bKatUms marks the categories that get a row, and KatLevel holds their
			// outline depth. Rows are built only after all periods are read, because a parent's
			// flag can be set by its children's bookings in any period.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			// One query text per period is kept for drill-down after the loop, so these arrays are
			// sized by the period count and indexed by iCol.
			string[] sSQL = new string[iIntervals];
			string[] sSQLZus = new string[iIntervals];
			int iCol = 0;
			// Progress steps: one per period, one per category, and five for the closing steps in
			// non-budget mode.
			int iTotalCnt = iIntervals + Global.gAusw.AuswahlIDs.Count + 5;
			int iCnt = 0;

			Global.gAusw.Titel = "Auswertung nach Kategorien";

			AuswDataRow rowHead = new AuswDataRow();
			AuswDataRow rowKat = new AuswDataRow();

			// berechne
			//  - die SQL-Selects für die einzelnen Werte-Abschnitte
			//  - die Summen der Umsätze
			//  - speichere Kategorienwert und SQL im Grid
			rowHead.Add(new AuswDataCell(iCol, "Kategorie", 0, false, ""));

			double[,] KatWerte = new double[Global.gAusw.AuswahlIDs.Count, iIntervals];
			bool[,] KatNullWert = new bool[Global.gAusw.AuswahlIDs.Count, iIntervals];
			bool[] bKatUms = new bool[Global.gAusw.AuswahlIDs.Count];
			int[] KatLevel = new int[Global.gAusw.AuswahlIDs.Count];

			GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			Global.mKat = new MibelixKategorien(Global.gDB);
			while (bNext) {
				if (Global.Cancel) return DoCancel();
				SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
				rowHead.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));

				sSQL[iCol] = SQL.MakeSelectString(Global.gAusw.KontoID, von, bis);
				// Restricts the query to EDITSTATUS below 2 by inserting the condition before
				// "ORDER BY". The query text must contain that phrase exactly; otherwise it is
				// left unchanged.
				sSQL[iCol] = sSQL[iCol].Replace("ORDER BY", "and EDITSTATUS < 2  ORDER BY");
				if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
				Global.rsUms = new Db.RecordSet(sSQL[iCol], Global.gDB);
				// The bit-2 check looks only at the current record and decides for the whole
				// booking set. The split records below are passed without it, and SetKatValues
				// skips bit-2 rows itself.
				if ((Global.rsUms.GetLong("Editstatus") & 2) != 2) SetKatValues(Global.rsUms, iCol, KatWerte, bKatUms, KatNullWert);

				sSQLZus[iCol] = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, von, bis);
				if (Global.rsZus != null && Global.rsZus.State() > 0) Global.rsZus.Close();
				Global.rsZus = new Db.RecordSet(sSQLZus[iCol], Global.gDB);
				// Split amounts are added into the same cells as the bookings, so a category's
				// period value is the sum of both.
				SetKatValues(Global.rsZus, iCol, KatWerte, bKatUms, KatNullWert);

				iCol++;
				if (++iCount >= iIntervals) break;
				bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			}

			// prüfung keine Datensätze
			bool bRet = false;
			// If no category received a record, the evaluation returns false.
			foreach (bool value in bKatUms) {
				if (value) {
					bRet = true;
					break;
				}
			}
			if (!bRet) {
				// The message is suppressed in start mode and for the budget page (its plan shows with an empty actual). The result is false either way.
				if (Global.gModus != Global.eModus.Start && !Global.gbBudget) MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung");
				return false;

			} else {
				string sAuswahl = "";
				string sAuswahlLast = "";
				string sAuswahlSQL = "";
				// Depths are computed once, before the rows are built, from the categories that
				// have data.
				SetOutlineLevel(bKatUms, KatLevel);

				for (int i = 0; i < Global.gAusw.AuswahlIDs.Count; i++) {
					if (Global.Cancel) return DoCancel();
					SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
					if (bKatUms[i]) {
						rowKat = new AuswDataRow();
						rowKat.RowData = Global.gAusw.AuswahlIDs[i];
						sAuswahlSQL = "";

						// Special IDs: -2 is labelled Umbuchung, -1 is expenses without a category
						// (category 0 with a negative amount, or -1), and 0 is income without a
						// category. Positive IDs are looked up by name. Each filter text matches
						// how SetKatValues assigned the records.
						switch (Global.gAusw.AuswahlIDs[i]) {
							case -2:
								sAuswahl = "Umbuchung";
								sAuswahlSQL = "Kategorie = " + Global.gAusw.AuswahlIDs[i].ToString();
								break;
							case -1:
								sAuswahl = "Ausgaben ohne Kategorie";
								sAuswahlSQL = "(Kategorie = 0  and Betrag like '-%') or Kategorie = -1";
								break;
							case 0:
								sAuswahl = "Einnahmen ohne Kategorie";
								sAuswahlSQL = "Kategorie = 0 and Betrag not like '-%'";
								break;
							default:
								sAuswahl = Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]).Name;
								sAuswahlSQL = "Kategorie = " + Global.gAusw.AuswahlIDs[i].ToString();
								break;
						}
						rowKat.Add(new AuswDataCell(0, sAuswahl, 0, false, true));
						// iIntervals is reused as the column counter, since the period count is no
						// longer needed once the arrays are sized. Cells without any record get a
						// blank text cell instead of 0.
						for (iIntervals = 0; iIntervals < KatWerte.GetLength(1); iIntervals++) {
							AuswDataCell cell = new AuswDataCell();
							if (KatNullWert[i, iIntervals]) cell = new AuswDataCell(iIntervals + 1, "", Math.Round(KatWerte[i, iIntervals], 2), true, false);
							else cell = new AuswDataCell(iIntervals + 1, " ", 0, false, false);
							cell.Filter = sAuswahlSQL;
							cell.SQL = sSQL[iIntervals];
							cell.SQLZusatz = sSQLZus[iIntervals];
							rowKat.Add(cell);
						}
						rowKat.RowData = Global.gAusw.AuswahlIDs[i];
						// Parent and depth are set only for real categories; the special IDs stay
						// at the top level.
						if (Global.gAusw.AuswahlIDs[i] > 0) {
							rowKat.ParentID = Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]).ParentID;
							rowKat.Outlinelevel = KatLevel[i];
						}
						clsD.Add(rowKat);
						// Any exception from the category lookup is swallowed, so it cannot stop
						// the row loop.
						try {
							if (Global.mKat.ItemById(Global.gAusw.AuswahlIDs[i]).ParentID == 0) sAuswahlLast = sAuswahl;

						} catch  { }
					}
				}
				clsD.Insert(0, rowHead);
				clsD.AddEmptyRow();
				clsD.SummeVertical(-1, true, 1, false, true, 0);
				// In budget mode no subtotals, percentages or averages are added; only the
				// vertical and horizontal sums and CheckRows run.
				if (!Global.gbBudget) {
					if (!Global.gAusw.HauptKatSumme) clsD.Zwischensumme(); else clsD.ZwischensummeHauptKat();
					SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
				}
				clsD.SummeHorizontal();

				if (!Global.gbBudget) {
					SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
					// Parent percentages need both the mibelixMoney5 option and main-category
					// sums. The share of the total is computed in every non-budget run.
					if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixMoney5) && Global.gAusw.HauptKatSumme) {
						clsD.BerechneProzentSatzParent();
					}
					clsD.BerechneProzentSatzSumme();
					SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
				}
				SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
				clsD.CheckRows();
				if (!Global.gbBudget) {
					SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
					clsD.AverageHorizontal();
				}
				return true;
			}
		}
		private static bool DoAuswertungKatUmsaetze(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds a detailed listing per category: one row per booking or split record, a sum
			// below each category block with an empty separator row, and a grand sum at the end.
			// The whole range is queried once for bookings and once for split records, and each
			// category then narrows both recordsets with Filter. SaveSQL is switched off for this
			// run.
			string sSQL = "";
			string sSQLZus = "";
			bool bSumme = false;
			bool bAuswertung = false;
			int iDataRow = 0;
			int iTotalCnt = Global.gAusw.AuswahlIDs.Count + 5;
			int iCnt = 0;

			Global.SaveSQL = false;
			Global.mKat = new MibelixKategorien(Global.gDB);
			Global.gAusw.Titel = "Kategorien - Buchungen im Detail";

			AddGridHeader(clsD);
			MibelixKategorien mKatDummy = new MibelixKategorien(Global.gDB);

			sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, vonStart, bisEnde);
			if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
			Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);

			sSQLZus = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, vonStart, bisEnde);
			if (Global.rsZus != null && Global.rsZus.State() > 0) Global.rsZus.Close();
			Global.rsZus = new Db.RecordSet(sSQLZus, Global.gDB);
			foreach (int iKatID in Global.gAusw.AuswahlIDs) {
				if (Global.Cancel) return DoCancel();
				SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
				bSumme = false;
				// MoveFirst runs before Filter here; the listing helpers call MoveFirst again
				// themselves.
				Global.rsUms.MoveFirst();
				Global.rsUms.Filter("Kategorie = " + iKatID.ToString());
				Global.rsZus.MoveFirst();
				Global.rsZus.Filter("Kategorie = " + iKatID.ToString());
				// The last row index before this category's rows becomes the start row for its
				// block sum.
				iDataRow = clsD.Rows.Count - 1;
				if (Global.rsUms.RecordCount > 0) {
					bSumme = true;
					bAuswertung = true;
					// When bookings are present, split records are interleaved with them in
					// BuchungsID order.
					UmsätzeToDataRowsMitZusatz(clsD, sSQL, sSQLZus);
				} else if (Global.rsZus.RecordCount > 0) {
					// bSumme is always false at this point, so an empty row precedes a block made
					// only of split records.
					if (!bSumme) clsD.AddEmptyRow();
					UmsZusatzToDataRows(clsD, sSQLZus);
					bSumme = true;
					bAuswertung = true;
				}
				if (bSumme) {
					clsD.SummeVerticalDetail(-1, false, iDataRow, true, true, 0);
					clsD.AddEmptyRow();
				}
			}
			// The closing sum runs before the no-data check, so the table holds it even when false
			// is returned.
			clsD.SummeVerticalDetail(-1, true, 1, false, true, 0);
			if (!bAuswertung) {
				MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung");
				return false;
			} else return true;
		}

		/// <summary>
		/// Column headers for both detail listings. AddUmsatzRow must add the same columns in the
		/// same order, including the Notiz column only when gAusw.Notizen is set.
		/// </summary>
		private static void AddGridHeader(AuswDataTable clsD) {
			int iCol = 0;
			AuswDataRow rowHeader = new AuswDataRow();
			rowHeader.Add(new AuswDataCell(iCol++, "Kategorie", 0, false, ""));
			rowHeader.Add(new AuswDataCell(iCol++, "Konto", 0, false, ""));
			rowHeader.Add(new AuswDataCell(iCol++, "Buchung", 0, false, ""));
			rowHeader.Add(new AuswDataCell(iCol++, "Name", 0, false, ""));
			rowHeader.Add(new AuswDataCell(iCol++, "Verwendungszweck", 0, false, ""));
			if (Global.gAusw.Notizen) rowHeader.Add(new AuswDataCell(iCol++, "Notiz", 0, false, ""));
			rowHeader.Add(new AuswDataCell(iCol++, "Betrag", 0, false, ""));
			clsD.Add(rowHeader);
		}

		/// <summary>
		/// Depth of each category with data is the number of its ancestors with an ID above 0.
		/// Example: category 17 with parent 5, whose parent is 0, gets level 1. Categories without
		/// data keep whatever KatLevel already holds.
		/// </summary>
		private static void SetOutlineLevel(bool[] bKatUms, int[] KatLevel) {
			int iLevel = 0;
			int iParID = 0;
			for (int j = 0; j < Global.gAusw.AuswahlIDs.Count; j++) {
				iLevel = 0;
				if (bKatUms[j]) {
					iParID = Global.gAusw.AuswahlIDs[j];
					while (iParID > 0) {
						iParID = Global.mKat.ItemById(iParID).ParentID;
						if (iParID > 0) iLevel++;
					}
					KatLevel[j] = iLevel;
				}
			}
		}

		/// <summary>
		/// Adds each record's amount to the cell of its category and period, and flags both the
		/// category and the cell. Records with EditStatus bit 2 are skipped. Category 0 with a
		/// negative amount goes to -1, and every other record goes to its own ID, so positive
		/// uncategorized income lands on 0. Records whose category is not in AuswahlIDs are
		/// ignored.
		/// </summary>
		private static void SetKatValues(Db.RecordSet rs, int iCol, double[,] KatWerte, bool[] bKatUms, bool[,] bKatNullWerte) {
			int iUmsKat;
			int iKat;
			int iParID;
			double dUmsatz = 0;
			int iFlag = 0;
			while (!rs.EOF) {
				iFlag = rs.GetLong("EditStatus");
				if ((iFlag & 2) == 2) {
					rs.MoveNext();
					continue;
				}
				dUmsatz = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
				iUmsKat = rs.GetLong("Kategorie");
				if (iUmsKat == 0 && dUmsatz < 0) iKat = Global.gAusw.AuswahlIDs.IndexOf(-1);
				else iKat = Global.gAusw.AuswahlIDs.IndexOf(iUmsKat);
				if (iKat >= 0) {
					bKatUms[iKat] = true;
					KatWerte[iKat, iCol] += dUmsatz;
					bKatNullWerte[iKat, iCol] = true;
					// Walks up the parent chain and flags each selected ancestor as having data,
					// without adding the amount, so parent rows appear even without bookings of
					// their own.
					while (iUmsKat > 0) {
						iUmsKat = Global.mKat.ItemById(iUmsKat).ParentID;
						if (iUmsKat > 0) {
							iParID = Global.gAusw.AuswahlIDs.IndexOf(iUmsKat);
							if (iParID >= 0) bKatUms[iParID] = true;
						}
					}
				}
				rs.MoveNext();
			}
		}

		// -- empfaengervergleich --
		private static bool DoAuswertungEmpfVergleich(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds a recipient comparison: sums per selected name (gAusw.AuswahlEmpf) and
			// period, from bookings and split records. It works like the category comparison, but
			// without progress reports, and its cells always hold a number.
			DateTime von = vonStart;
			DateTime bis = DateTime.Now;
			DateTime vonStartLast = vonStart;
			int iIntervals = GetIntervals(vonStart, bisEnde, iInterval);
			int iCount = 0;
			bool bNext = true;
			string[] sSQL = new string[iIntervals];
			string[] sSQLZus = new string[iIntervals];
			int iCol = 0;

			Global.gAusw.Titel = "Auswertung nach Empfänger";

			AuswDataRow rowHead = new AuswDataRow();
			AuswDataRow rowEmpf = new AuswDataRow();

			// berechne
			//  - die SQL-Selects für die einzelnen Werte-Abschnitte
			//  - die Summe der Umsätze
			//  - speichere Empf&auml;ngerwert und SQL im Grid
			rowHead.Add(new AuswDataCell(iCol, "Empfänger", 0, false, ""));

			double[,] EmpfWerte = new double[Global.gAusw.AuswahlEmpf.Count, iIntervals];
			bool[] bEmpfUms = new bool[Global.gAusw.AuswahlEmpf.Count];
			// Drill-down filter per recipient, set from the names of the matching records.
			string[] sEmpfFilter = new string[Global.gAusw.AuswahlEmpf.Count];

			GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			while (bNext) {
				if (Global.Cancel) return DoCancel();
				rowHead.Add(new AuswDataCell(iCol, Global.Zeitabschnitt(von, iInterval), 0, false, true));

				sSQL[iCol] = SQL.MakeSelectString(Global.gAusw.KontoID, von, bis);
				sSQLZus[iCol] = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, von, bis);
				if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
				Global.rsUms = new Db.RecordSet(sSQL[iCol], Global.gDB);
				Global.rsUms.MoveFirst();
				// Normal bookings are read first, then the split records. Records with EditStatus
				// bit 2 are skipped in SetEmpfValues.
				if (!Global.rsUms.EOF) {
					SetEmpfValues(Global.rsUms, iCol, EmpfWerte, bEmpfUms, sEmpfFilter);
				}
				if (Global.rsZus != null && Global.rsZus.State() > 0) Global.rsZus.Close();
				Global.rsZus = new Db.RecordSet(sSQLZus[iCol], Global.gDB);
				SetEmpfValues(Global.rsZus, iCol, EmpfWerte, bEmpfUms, sEmpfFilter);

				iCol++;
				if (++iCount >= iIntervals) break;
				bNext = GetNextInterval(ref von, ref bis, ref vonStartLast, bisEnde, iInterval);
			}
			bool bHaveData = false;
			foreach (bool value in bEmpfUms) {
				if (value) {
					bHaveData = true;
					break;
				}
			}
			if (!bHaveData) {
				MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung");
				// When there is no data, the header row is not inserted and the message is always
				// shown.
				return false;
			} else {
				for (int i = 0; i < Global.gAusw.AuswahlEmpf.Count; i++) {
					if (Global.Cancel) return DoCancel();
					if (bEmpfUms[i]) {
						rowEmpf = new AuswDataRow();
						rowEmpf.Add(new AuswDataCell(0, Global.gAusw.AuswahlEmpf[i], 0, false, true));
						for (iIntervals = 0; iIntervals < EmpfWerte.GetLength(1); iIntervals++) {
							AuswDataCell cell = new AuswDataCell(iIntervals + 1, "", EmpfWerte[i, iIntervals], true, false);
							cell.Filter = sEmpfFilter[i];
							cell.SQL = sSQL[iIntervals];
							cell.SQLZusatz = sSQLZus[iIntervals];
							rowEmpf.Add(cell);
						}
						clsD.Add(rowEmpf);
					}
				}
			}

			clsD.Insert(0, rowHead);
			// Here AverageHorizontal runs before SummeHorizontal, the reverse of the category
			// comparison.
			clsD.AverageHorizontal();
			clsD.SummeHorizontal();
			clsD.AddEmptyRow();
			clsD.SummeVertical(-1, true, 1, false, true, 0);

			return true;
		}

		private static bool DoAuswertungEmpfUmsaetze(AuswData cls, AuswDataTable clsD, int iInterval, DateTime vonStart, DateTime bisEnde) {
			// Builds a detailed listing per recipient. For each selected name, bookings and split
			// records of the full range are queried with a name condition and merged in AuswDatum
			// order, followed by a block sum and an empty row.
			string sSQL = "";
			string sSQLZus = "";
			bool bSumme = false;
			bool bAuswertung = false;
			int iDataRow = 0;
			int iTotalCnt = Global.gAusw.AuswahlEmpf.Count;
			int iCnt = 1;

			Global.SaveSQL = false;
			Global.gAusw.Titel = "Empfänger - Buchungen im Detail";
			AddGridHeader(clsD);
			Global.mKat = new MibelixKategorien(Global.gDB);

			foreach (string sCrit in Global.gAusw.AuswahlEmpf) {
				if (Global.Cancel) return DoCancel();
				SetProgress(iCnt++ * 100 / iTotalCnt, "Ergebnis berechnen");
				bSumme = false;
				// Single quotes are doubled and null becomes empty text, so the name can sit
				// inside a quoted SQL or filter literal.
				string sCritSQL = (sCrit ?? "").Replace("'", "''");

				sSQL = SQL.MakeSelectString(Global.gAusw.KontoID, vonStart, bisEnde);
				if (Global.rsUms != null && Global.rsUms.State() > 0) Global.rsUms.Close();
				// For SQLite the name condition is applied as a recordset filter. For other
				// databases it is inserted into the query text before " ORDER BY ", which must be
				// present, because Insert throws on a negative index.
				if (Global.gDB.DBType == Db.eDBType.SQLite) {
					Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
					Global.rsUms.Filter("Name = '" + sCritSQL + "'");
				} else {
					sSQL = sSQL.Insert(sSQL.IndexOf(" ORDER BY "), " AND Name = '" + sCritSQL + "' ");
					Global.rsUms = new Db.RecordSet(sSQL, Global.gDB);
				}

				sSQLZus = SQL.MakeSelectStringZusatz(Global.gAusw.KontoID, vonStart, bisEnde);
				if (Global.rsZus != null && Global.rsZus.State() > 0) Global.rsZus.Close();
				if (Global.gDB.DBType == Db.eDBType.SQLite) {
					Global.rsZus = new Db.RecordSet(sSQLZus, Global.gDB);
					Global.rsZus.Filter("Name = '" + sCritSQL + "'");
				} else {
					sSQLZus = sSQLZus.Insert(sSQLZus.IndexOf(" ORDER BY "), " AND Name = '" + sCritSQL + "' ");
					Global.rsZus = new Db.RecordSet(sSQLZus, Global.gDB);
				}

				iDataRow = clsD.Rows.Count - 1;
				if (Global.rsUms.RecordCount > 0) {
					bSumme = true;
					bAuswertung = true;
					// Passes AuswDatum as the merge key instead of the default BuchungsID.
					UmsätzeToDataRowsMitZusatz(clsD, sSQL, sSQLZus, "AuswDatum");
				}
				if (bSumme) {
					clsD.SummeVerticalDetail(-1, false, iDataRow, true, true, 0);
					clsD.AddEmptyRow();
				}
			}
			clsD.SummeVerticalDetail(-1, true, 1, false, true, 0);
			if (!bAuswertung) {
				MessageBox.Show("Diese Auswertung ergab keine Daten!", "Auswertung");
				return false;
			} else return true;
		}

		private static void SetEmpfValues(Db.RecordSet rs, int iCol, double[,] EmpfWerte, bool[] bEmpfUms, string[] sEmpfFilter) {
			// iEmpf is reset after each record, so a record with an empty name or a zero amount
			// keeps -1 and is ignored.
			int iEmpf = -1;
			double dUmsatz = 0;
			string sUms;
			string sUmsUp;

			while (!rs.EOF) {
				if ((rs.GetLong("EditStatus") & 2) == 2) {
					rs.MoveNext();
					continue;
				}
				dUmsatz = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
				sUms = rs.GetValue("Name").Replace("\t", " ");
				sUmsUp = sUms.ToUpper();
				// Names are matched exactly after tabs are turned into spaces; the upper-case copy
				// only serves the empty-name test.
				if (sUmsUp != "" && dUmsatz != 0) iEmpf = Global.gAusw.AuswahlEmpf.IndexOf(sUms);
				if (iEmpf >= 0) {
					bEmpfUms[iEmpf] = true;
					EmpfWerte[iEmpf, iCol] += dUmsatz;
					// The filter uses the stored name with its quotes doubled, and each matching
					// record overwrites it.
					sEmpfFilter[iEmpf] = "Name = '" + rs.GetValue("Name").Replace("'", "''") + "'";
				}
				rs.MoveNext();
				iEmpf = -1;
			}
		}

		/// <summary>
		/// Merges the booking and split recordsets into detail rows, ordered by the first 8
		/// characters of sFeld read as an integer. rsUms must hold at least one record, because its
		/// first key is read without an EOF check. An exhausted side gets the key 99999999 and a
		/// flag of -1, and the loop ends once both flags are negative. Example: booking keys 100
		/// and 300 with a split key 200 give booking, split, booking; on equal keys the booking
		/// comes first.
		/// </summary>
		private static void UmsätzeToDataRowsMitZusatz(AuswDataTable clsD, string sSQL, string sSQLZus, string sFeld = "BuchungsID") {
			int iUmsDate = 0;
			int iZusDate = 0;
			int iNext = 1;
			int iNextZus = 0;

			Global.rsUms.MoveFirst();
			iUmsDate = Convert.ToInt32(Global.rsUms.GetValue(sFeld).Substring(0, 8));
			if (Global.rsZus.RecordCount > 0) {
				Global.rsZus.MoveFirst();
				iZusDate = Convert.ToInt32(Global.rsZus.GetValue(sFeld).Substring(0, 8));
				iNextZus = 1;
			} else {
				iNextZus = -1;
				iZusDate = 99999999;
			}
			bool bNext = true;
			while (bNext) {
				if (iUmsDate <= iZusDate && iNext > 0) {
					// bSplit is false here, so bookings with EditStatus bit 2 are left out of the
					// listing.
					UmsätzeToDataRow(clsD, sSQL, false);
					Global.rsUms.MoveNext();
					if (!Global.rsUms.EOF) {
						iUmsDate = Convert.ToInt32(Global.rsUms.GetValue(sFeld).Substring(0, 8));
						// gLastBuchID follows the key of the next booking.
						Global.gLastBuchID = Global.rsUms.GetValue(sFeld);
					} else {
						iUmsDate = 99999999;
						iNext = -1;
					}
				} else if (iNextZus > 0) {
					UmsZusatzToDataRow(clsD, sSQLZus, true);
					Global.rsZus.MoveNext();
					if (!Global.rsZus.EOF) {
						iZusDate = Convert.ToInt32(Global.rsZus.GetValue(sFeld).Substring(0, 8));
					} else {
						iZusDate = 99999999;
						iNextZus = -1;
					}
				}
				bNext = iNext >= 0 || iNextZus >= 0 ? true : false;
			}
		}

		/// <summary>
		/// Lists every split record from the first one, skipping records whose amount is 0.
		/// </summary>
		private static void UmsZusatzToDataRows(AuswDataTable clsD, string sSQLZus) {
			double dBetrag = 0;

			Global.rsZus.MoveFirst();

			while (!Global.rsZus.EOF) {
				dBetrag = MibelixProcs.BetragWert(Global.rsZus.GetValue("Betrag"));
				if (dBetrag != 0) {
					AddUmsatzRow(clsD, Global.rsZus, dBetrag, sSQLZus, true);
				}
				Global.rsZus.MoveNext();
			}
		}

		private static void UmsätzeToDataRow(AuswDataTable clsD, string sSQL = "", bool bSplit = false) {
			double dBetrag = 0;
			// The non-short-circuit | evaluates both sides. A row is added when bit 2 is clear or
			// bSplit is true, and an amount of 0 is never added.
			if ((Global.rsUms.GetLong("Editstatus") & 2) == 0 | bSplit) {
				dBetrag = MibelixProcs.BetragWert(Global.rsUms.GetValue("Betrag"));
				if (dBetrag != 0) {
					AddUmsatzRow(clsD, Global.rsUms, dBetrag, sSQL);
				}
			}
		}

		private static void UmsZusatzToDataRow(AuswDataTable clsD, string sSQL = "", bool bSplit = false) {
			double dBetrag = 0;
			dBetrag = MibelixProcs.BetragWert(Global.rsZus.GetValue("Betrag"));
			if (dBetrag != 0) {
				AddUmsatzRow(clsD, Global.rsZus, dBetrag, sSQL, true);
			}
		}

		/// <summary>
		/// Builds one detail row in the AddGridHeader column order: category name (empty for IDs of
		/// 0 or below), account name, AuswDatum as date text, name, purpose text, optional note,
		/// and amount. Tabs in the text columns become spaces.
		/// </summary>
		private static void AddUmsatzRow(AuswDataTable clsD, Db.RecordSet rs, double dBetrag, string sSQL, bool bZusatz = false) {
			AuswDataRow utilRow = new AuswDataRow();
			if (rs.GetLong("Kategorie") > 0) utilRow.Add(new AuswDataCell(0, Global.mKat.ItemById(rs.GetLong("Kategorie")).Name, 0, false, true, sSQL));
			else utilRow.Add(new AuswDataCell(0, "", 0, false, true, sSQL));
			utilRow.Add(new AuswDataCell(0, Global.gKonten.ItemByID(rs.GetLong("KontoID")).KontoName, 0, false, false, sSQL));
			utilRow.Add(new AuswDataCell(0, MibelixProcs.ConvHbci2DateString(rs.GetValue("AuswDatum")), 0, false, false, sSQL));
			utilRow.Add(new AuswDataCell(0, rs.GetValue("Name").Replace('\t', ' '), 0, false, false, sSQL));
			string sVWZ = rs.GetValue("VWZ").Replace('\t', ' ');
			if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.BuchungsExport)) utilRow.Add(new AuswDataCell(0, sVWZ, 0, false, false, sSQL));
			else {
				// The purpose text is cut to 60 characters unless the BuchungsExport flag is set.
				if (sVWZ.Length > 60) sVWZ = sVWZ.Substring(0, 60);
				utilRow.Add(new AuswDataCell(0, sVWZ, 0, false, false, sSQL));
			}
			if (Global.gAusw.Notizen) utilRow.Add(new AuswDataCell(0, rs.GetValue("Notiz").Replace('\t', ' '), 0, false, false, sSQL));
			utilRow.Add(new AuswDataCell(0, "", dBetrag, true, false, sSQL));
			// For split records, RowKey keeps the split's ID and RowData gets the ID of the
			// booking with the same KontoID and BuchungsID, or the split's own ID if none is
			// found. Booking rows use their ID for both.
			if (bZusatz) {
				utilRow.RowKey = rs.GetLong("ID");
				int iKtoID = rs.GetLong("KontoID");
				string sBuchID = rs.GetValue("BuchungsID");
				using (Db.RecordSet RSTemp = new Db.RecordSet("Select ID from Umsätze where KontoID = " + iKtoID + " and BuchungsID = '" + (sBuchID ?? "").Replace("'", "''") + "'", Global.gDB)) {
					RSTemp.MoveFirst();
					if (!RSTemp.EOF) utilRow.RowData = RSTemp.GetLong("ID");
					else utilRow.RowData = rs.GetLong("ID");
				}
			} else {
				utilRow.RowKey = rs.GetLong("ID");
				utilRow.RowData = rs.GetLong("ID");
			}
			clsD.Add(utilRow);
		}

		// -- globale methoden --
		public static int GetIntervals(DateTime vonStart, DateTime bisEnde, int iInterval) {
			// Counts the periods between the two dates, both ends included; the interval codes are
			// the same as in GetNextInterval.
			int iIntervals = 0;

			switch (iInterval) {
				case 1: // monatlich
					// Example: from November of one year to February of the next, (2 + 12·(Y+1)) −
					// (11 + 12·Y) + 1 = 4.
					iIntervals = bisEnde.Month + 12 * bisEnde.Year - (vonStart.Month + 12 * vonStart.Year) + 1;
					break;
				case 12: // jaehrlich
					iIntervals = bisEnde.Year - vonStart.Year + 1;
					break;
				case 365: // taeglich
					// Whole days are truncated before 1 is added, so dates exactly two days apart
					// give 3.
					iIntervals = (int)(bisEnde - vonStart).TotalDays + 1;
					break;
				case 52: // woechentlich
					// Sprache setzen
					System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("de-DE");
					System.Globalization.Calendar calendar = culture.Calendar;
					System.Globalization.CalendarWeekRule rule = culture.DateTimeFormat.CalendarWeekRule;
					DayOfWeek firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
					int startWeek = calendar.GetWeekOfYear(vonStart, rule, firstDayOfWeek);
					int valuesItem = calendar.GetWeekOfYear(bisEnde, rule, firstDayOfWeek);
					// Within one year, the de-DE week numbers are subtracted, and a start week of
					// 52 or more counts like week 0, giving the end week plus 1. Across years, the
					// day span divided by 7, truncated, plus 1 is used.
					if (vonStart.Year == bisEnde.Year) {
						if (startWeek >= 52) iIntervals = valuesItem + 1;
						else iIntervals = valuesItem - startWeek + 1;
					} else {
						iIntervals = (int)((bisEnde - vonStart).TotalDays / 7.0) + 1;
					}
					break;
				default: // quartals
					// Quarter index is the year times 4 plus a quarter from 0 to 3. February gives
					// 0 and November gives 3 in the same year, so 4 periods. Math.Abs keeps the
					// count positive even for reversed dates.
					int iYM1 = vonStart.Year * 4 + (vonStart.Month - 1) / 3;
					int iYM2 = bisEnde.Year * 4 + (bisEnde.Month - 1) / 3;
					iIntervals = 1 + Math.Abs(iYM2 - iYM1);
					break;
			}
			// Only an exact 0 is raised to 1.
			if (iIntervals == 0) iIntervals++;
			return iIntervals;
		}

		/// <summary>
		/// Computes the period that starts at the cursor vonStart, returns it in von and bis, and
		/// moves the cursor to the day after bis. bis is then clamped to bisEnde and bFirstInterval
		/// is cleared; the result tells whether von still lies within bisEnde. Callers pass their
		/// own cursor by ref and call this once before their loop and once after each period.
		/// </summary>
		public static bool GetNextInterval(ref DateTime von, ref DateTime bis, ref DateTime vonStart, DateTime bisEnde, int iInterval) {
			switch (iInterval) {
				case 1: // monatlich
						// von kalendermonatsanfang bearbeiten, wenn kein budget
					if (!Global.gbBudget && Global.gfrmAusw != null && Global.gfrmAusw.z.rbVon.IsChecked == true && bFirstInterval) {
						// von equals the cursor only on the first call of a run. von then becomes
						// the later of the cursor and the month start, and bis becomes the month
						// end, or bisEnde when the month counted from von ends after it.
						if (von == vonStart) {
							if (new DateTime(vonStart.Year, vonStart.Month, 1) < vonStart) von = vonStart; else von = new DateTime(vonStart.Year, vonStart.Month, 1);
							if (von.AddMonths(1).AddDays(-1) > bisEnde) bis = bisEnde; else bis = new DateTime(vonStart.Year, vonStart.Month, 1).AddMonths(1).AddDays(-1);
						} else {
							// This path returns false without moving the cursor or clearing
							// bFirstInterval.
							if (von > bisEnde) return false;
							von = new DateTime(vonStart.Year, vonStart.Month, 1);
							bis = von.AddMonths(1).AddDays(-1);
						}
					} else {
						// Normal monthly step: the cursor's month, starting no earlier than the
						// cursor. Example: a cursor on day 15 of a 31-day month gives days 15 to
						// 31 and moves the cursor to the 1st of the next month.
						von = new DateTime(vonStart.Year, vonStart.Month, 1);
						bis = von.AddMonths(1).AddDays(-1);
						if (von < vonStart) von = vonStart;
					}
					break;
				case 12: // jaehrlich
					// Calendar year of the cursor, clipped to the cursor and to bisEnde.
					von = new DateTime(vonStart.Year, 1, 1);
					bis = new DateTime(vonStart.Year, 12, 31);
					if (von < vonStart) von = vonStart;
					if (bis > bisEnde) bis = bisEnde;
					break;
				case 365: // taeglich
					von = vonStart;
					bis = vonStart;
					break;
				case 52: // woechentlich
					von = vonStart;
					DateTime datum = von;
					// Sprache setzen
					System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("de-DE");
					System.Globalization.Calendar calendar = culture.Calendar;
					System.Globalization.CalendarWeekRule rule = culture.DateTimeFormat.CalendarWeekRule;
					DayOfWeek firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
					DayOfWeek dayOfWeek;
					int datumAdd = 1;
					dayOfWeek = calendar.GetDayOfWeek(datum);
					// The week runs from the cursor to the day before the next first weekday of
					// the de-DE culture, or six days on if the cursor already falls on that
					// weekday. Example with Monday as first weekday: a Wednesday cursor stops the
					// loop at datumAdd 6, so bis is cursor + 4, the Sunday.
					if (dayOfWeek == firstDayOfWeek) bis = vonStart.AddDays(+6);
					else {
						while (dayOfWeek != firstDayOfWeek) {
							datum = von.AddDays(datumAdd++);
							dayOfWeek = calendar.GetDayOfWeek(datum);
							if (datumAdd > 7) break;
						}
						bis = vonStart.AddDays(datumAdd - 2);
					}
					break;
				default: // quartals
					// Quarter start of the cursor's month, clipped like the yearly case.
					switch (vonStart.Month) {
						case 1:
						case 2:
						case 3: von = new DateTime(vonStart.Year, 1, 1);
							break;
						case 4:
						case 5:
						case 6: von = new DateTime(vonStart.Year, 4, 1);
							break;
						case 7:
						case 8:
						case 9: von = new DateTime(vonStart.Year, 7, 1);
							break;
						default: von = new DateTime(vonStart.Year, 10, 1);
							break;
					}
					bis = von.AddMonths(3).AddDays(-1);
					if (von < vonStart) von = vonStart;
					if (bis > bisEnde) bis = bisEnde;
					break;
			}
			// The cursor is taken from bis before the clamp below; for monthly and weekly periods
			// bis can still lie past bisEnde here.
			vonStart = bis.AddDays(+1); // naechster start
			if (bis > bisEnde) bis = bisEnde;
			bFirstInterval = false;
			// Returns false once the period start lies after bisEnde.
			return von > bisEnde ? false : true;
		}

		/// <summary>
		/// Sets von to the start of the period that contains bis and always returns true. For weeks
		/// it steps back from the day before bis to the nearest first weekday, or six days back
		/// when bis itself falls on that weekday.
		/// </summary>
		public static bool GetLastInterval(ref DateTime von, DateTime bis, int iInterval) {
			switch (iInterval) {
				case 1: // monatlich
					von = new DateTime(bis.Year, bis.Month, 1);
					break;
				case 12: // jaehrlich
					von = new DateTime(bis.Year, 1, 1);
					break;
				case 365: // taeglich
					von = bis;
					break;
				case 52: // woechentlich
					DateTime datLast = von;
					System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo("de-DE");
					System.Globalization.Calendar calendar = culture.Calendar;
					System.Globalization.CalendarWeekRule rule = culture.DateTimeFormat.CalendarWeekRule;
					DayOfWeek firstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;
					int datumLast = -1;
					DayOfWeek dayOfWeek = calendar.GetDayOfWeek(bis);
					if (dayOfWeek == firstDayOfWeek) von = bis.AddDays(-6);
					else {
						while (dayOfWeek != firstDayOfWeek) {
							datLast = bis.AddDays(datumLast--);
							dayOfWeek = calendar.GetDayOfWeek(datLast);
							if (datumLast < -7) break;
						}
						von = datLast;
					}
					break;
				default: // quartals
					switch (bis.Month) {
						case 1:
						case 2:
						case 3: von = new DateTime(bis.Year, 1, 1);
							break;
						case 4:
						case 5:
						case 6: von = new DateTime(bis.Year, 4, 1);
							break;
						case 7:
						case 8:
						case 9: von = new DateTime(bis.Year, 7, 1);
							break;
						default: von = new DateTime(bis.Year, 10, 1);
							break;
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// Sums the current rsUms from its first record into income and expenses. Each amount is
		/// converted by its account's rate and rounded to cents, and the totals are rounded again.
		/// Records of accounts without the RightDataSum right and records with EditStatus bit 16
		/// are left out. Example: 100 and -40 at rate 1.1 give Ein 110 and Aus -44.
		/// </summary>
		private static void BerechneSumme(ref double Ein, ref double Aus) {
			double Betrag = 0;
			double Kurs = 1;
			int Knt = 0;
			int KntOld = 0;
			Global.rsUms.MoveFirst();
			Ein = 0;
			Aus = 0;
			while (!Global.rsUms.EOF) {
				Knt = Global.rsUms.GetLong("KontoID");
				if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.RightDataSum, Knt)) {

					if ((Global.rsUms.GetLong("Editstatus") & 16) == 0) {
						// The rate is looked up only when the account differs from the previous
						// record's, so records grouped by account need one lookup per account.
						if (Knt != KntOld) Kurs = GetUmrechnungKurs(Knt);
						Betrag = Math.Round(MibelixProcs.BetragWert(Global.rsUms.GetValue("Betrag")) * Kurs, 2);
						// Zero amounts go to income, which leaves both sums unchanged.
						if (Betrag < 0) Aus += Betrag; else Ein += Betrag;
					}
				}
				KntOld = Knt;
				Global.rsUms.MoveNext();
			}
			Ein = Math.Round(Ein, 2); Aus = Math.Round(Aus, 2);
		}

		/// <summary>
		/// Ignores calls without a window and any percentage below the threshold. Example: with the
		/// threshold at 0, calls with 3, 7 and 12 show 3 and 12, and the threshold ends at 20.
		/// </summary>
		private static void SetProgress(double dPcnt, string sText = "Fortschritt: ") {
			if (prg == null) return;
			if (dPcnt < dLastProgress) return;
			dLastProgress += 10;
			prg.Progress = dPcnt;
			prg.Text = sText;
		}

		/// <summary>
		/// Cancel handler of the progress window; it only sets the flag.
		/// </summary>
		private static void CancelAuswertung() {
			Global.Cancel = true;
		}

		/// <summary>
		/// Logs the cancel and returns false, which the variants pass on as their result.
		/// </summary>
		private static bool DoCancel() {
			Global.WriteProtokoll("Cancel Auswertung");
			return false;
		}
		/// <summary>
		/// Looks up the rate for the account's currency in gAusw.Konten. EUR, an empty currency or
		/// an account not found give 1. Other currencies read the value stored under their code in
		/// the "Kurse" ini section and convert it with the current culture. A missing value or any
		/// exception gives 1, while a stored 0 is returned as 0.
		/// </summary>
		private static double GetUmrechnungKurs(int KontoID) {
			try {
				string sWaehrung = "";
				foreach (clsKonto konto in Global.gAusw.Konten) {
					if (konto.KontoID == KontoID) {
						sWaehrung = konto.Waehrung.ToUpper();
						break;
					}
				}
				if (sWaehrung == "EUR" || sWaehrung == "") return 1;

				sWaehrung = MibelixOption.ReadIni("Kurse", sWaehrung, true);
				if (sWaehrung != null) return Convert.ToDouble(sWaehrung);
			} catch {
			}
			return 1;
		}
		#endregion		// methoden
	}
}
