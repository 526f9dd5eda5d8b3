/*
 * Loads the stored start evaluation shown at program start, or sets up a default twelve-month
 * balance evaluation when none is stored or loading fails. HasStartAuswertung opens the shared
 * record set mRS on the stored record and leaves it open when one exists, so LoadStartAuswertung
 * and ChangeStartAuswertung must run right after it and close it. A stored evaluation is first
 * renewed incrementally: older period columns are kept from the stored text, only the latest
 * periods are recomputed, and the merged result is written back to the same record. When renewing
 * is not possible, the whole range is recomputed and saved instead. All settings and results
 * travel through Global.gAusw.
 */
using Mibelix.Banco.Charts;
using Mibelix.Banco.Option;
using System;
using System.Linq;
using System.Windows.Forms;

namespace Mibelix.Banco.Auswertung
{
public static class StartAuswertung
{
	/// <summary>
	/// Record set on the stored start evaluation, opened by HasStartAuswertung and then read and
	/// closed by whichever method runs next; nothing reopens it between those calls.
	/// </summary>
	static Db.RecordSet mRS;
	public static bool ShowStartAuswertung(Charts.Controls.UCBanco7Chart mChart)
	{
		Global.WriteProtokoll("ShowStartAuswertung");
		Global.gModus = Global.eModus.Start;
		mChart.Currency = "€";
		
		// A positive ID means mRS is still open on the stored record.
		int iID = HasStartAuswertung();
		if (iID > 0)
			return LoadStartAuswertung(iID, mChart);
		else
			return LoadStandardStartAuswertung(mChart, true);
	}

	/// <summary>
	/// Loads the stored settings into Global.gAusw without computing anything and returns true. If
	/// nothing is stored, it fills in the defaults without a chart and returns false. Global.bOK is
	/// set in both cases.
	/// </summary>
	public static bool ChangeStartAuswertung()
	{
		Global.gModus = Global.eModus.ChangeStart;
		int iID = HasStartAuswertung();

		if (iID > 0)
		{
			mRS.MoveFirst();
			if (!mRS.EOF)
			{
				string sData = mRS.GetValue("Daten");
				string sSQL = mRS.GetValue("SQL");
				string sKey = mRS.GetValue("KEY");

				// Daten holds rows separated by '\r' and cells separated by '\0'. The fifth header
				// cell holds the start date, and Convert.ToDateTime throws if that cell is missing
				// or is not a date.
				string[] aRows = sData.Split('\r');
				string[] aHeader = aRows[0].Split('\0');
				Global.gAusw.dVon = Convert.ToDateTime(aHeader[4]);
				Global.FillParameters(sData);
			}
			mRS.Close();
			Global.bOK = true;
			return true;
		}
		else
		{
			LoadStandardStartAuswertung(Global.gChart, false);
			Global.bOK = true;
			return false;
		}
	}

	/// <summary>
	/// Returns the ID of the first record of type AuswStart, or 0 if there is none. On success mRS
	/// stays open for the caller; otherwise it is closed here.
	/// </summary>
	static int HasStartAuswertung()
	{
		Global.WriteProtokoll("HasStartAuswertung Start");
		int ID = 0;
		mRS = new Db.RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)Global.eTyp.AuswStart).ToString(), Global.gDB);
		mRS.MoveFirst();
		if (!mRS.EOF)
			ID = mRS.GetLong("ID");
		else
			mRS.Close();
		Global.WriteProtokoll("HasStartAuswertung End:" + ID.ToString());
		return ID;
	}

	/// <summary>
	/// Tries three things in order: an incremental renew of the stored data, a full recomputation
	/// with the stored settings, and then the default evaluation. Any exception shows a message and
	/// returns false.
	/// </summary>
	static bool LoadStartAuswertung(int ID, Charts.Controls.UCBanco7Chart mChart)
	{
		Global.WriteProtokoll("LoadStartAuswertung Start");

		try
		{
			mRS.MoveFirst();
			if (!mRS.EOF)
			{
				string sData = mRS.GetValue("Daten");
				string sSQL = mRS.GetValue("SQL");
				string sKey = mRS.GetValue("KEY");
				string[] aRows = sData.Split('\r');
				string[] aHeader = aRows[0].Split('\0');
				Global.gAusw.dVon = Convert.ToDateTime(aHeader[4]);
				Global.FillParameters(sData);
				mRS.Close();
				// The incremental renew is skipped for the range "aktuelles Quartal". Below, it is
				// also skipped when the evaluation covers all accounts (KontoID below 0) but the
				// stored account count differs from the current number of accounts.
				bool bDatenOK = Global.gAusw.Bereich != "aktuelles Quartal";
				// With no stored account, the method returns true at once without computing or
				// drawing.
				if (Global.gAusw.KontoCount < 1) return true;
				if (Global.gAusw.KontoID < 0)
				{
					int iCount = Global.gKonten.Items.Count;
					if (iCount != Global.gAusw.KontoCount) bDatenOK = false;
				}
				// Range "alle" runs from the first transaction to now. Otherwise, an empty
				// BisString means the range is recalculated from its name; any other value makes
				// it end now.
				if (Global.gAusw.Bereich == "alle")
				{
					Global.gAusw.dVon = Global.GetDateFirstUmsatz();
					Global.gAusw.dBis = DateTime.Now;
				}
				else
				{// bis-Datum
					if (Global.gAusw.BisString == "")
					{
						Controls.MibelixBereich mibelixBereich = new Controls.MibelixBereich(Global.gAusw.AktMonth);
						mibelixBereich.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
						Global.gAusw.dVon = mibelixBereich.DatumVonAsDate;
						Global.gAusw.dBis = mibelixBereich.DatumBisAsDate;
					} 
					else
					{
						Global.gAusw.dBis = DateTime.Now;
					}
				}
				// The renew needs at least one row after the header. The progress display is off
				// during the renew and turned back on afterwards.
				if ((aRows.Count() > 1) & bDatenOK)
				{
					Global.ShowProgress = false;
					bool bRenew=RenewStartAuswertung(sData, sSQL, sKey, Global.gAusw.dVon, "", ID);
					Global.ShowProgress = true;
					if(bRenew) return bRenew;
				}
				// Cancel is checked only after a renew was tried or skipped, so it stops the run
				// before the full recomputation.
				if (Global.Cancel)
				{
					Global.WriteProtokoll("Cancel StartAuswertung");
					return false;
				}
				// A fresh AuswData is filled again from the stored text because a failed renew may
				// already have changed the dates and cData in Global.gAusw.
				Global.gAusw = new AuswData();
				Global.FillParameters(sData);
				if (Global.gAusw.Bereich == "alle")
				{
					Global.gAusw.dVon = Global.GetDateFirstUmsatz();
					Global.gAusw.dBis = DateTime.Now;
				}
				else 
				{
					if (Global.gAusw.BisString=="")
					{
							Controls.MibelixBereich mibelixBereich = new Controls.MibelixBereich(Global.gAusw.AktMonth);
							mibelixBereich.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
							Global.gAusw.dVon = mibelixBereich.DatumVonAsDate;
							Global.gAusw.dBis = mibelixBereich.DatumBisAsDate;
					} 
					else
					{
							Global.gAusw.dBis = DateTime.Now;
					}
				}
				Global.ShowProgress = false;
				if (LoadAuswertung(sData, sSQL, sKey, Global.gAusw.dVon, ""))
				{
					Global.SaveAuswertung(true);
					Global.ShowProgress = true;
					return true;
				}
				return LoadStandardStartAuswertung(mChart, true);
			}
			mRS.Close();
		}
		catch (Exception x)
		{
			MessageBox.Show("Ein Fehler ist aufgetreten: " + Environment.NewLine + x.Message, "Lade Startauswertung");
			return false;
		}
		return LoadStandardStartAuswertung(mChart, true);
	}

/// <summary>
/// Updates a stored evaluation without recomputing its whole range. It keeps the stored cells
/// before the last stored period, recomputes from that period onward, joins the two row by row,
/// then draws the result and writes it back to record ID. It returns false on any exception, or
/// when the recomputed rows no longer match the stored rows by their first cell; the caller then
/// recomputes fully. Otherwise it returns the result of DoAuswertung.
/// </summary>
static bool RenewStartAuswertung(string sData, string sSQL, string sKey, DateTime dVon, string sName, int ID)
{
	bool bRetValue = false;
	// Pos names the step reached in the merge loop, so the catch block can log where an exception
	// happened.
	string Pos = "";
	
	try
	{
		Global.gAusw.Notizen = MibelixOption.Serializer.CurUser.Option.Flag.AuswBuchDetailNotiz;
		Global.WriteProtokoll("RenewStartAuswertung Start");
		string[] aRows = sData.Split('\r');
		string[] aSQL = sSQL.Split('\t');
		string[] aKey = sKey.Split('\t');
		// Row 1 holds the column titles. Data is saved joined with "\r\n" but split on '\r', so
		// every row after the first starts with '\n'; that character is replaced by a space before
		// splitting on '\0'.
		string[] aColumnTitles = aRows[1].Replace('\n', ' ').Split('\0');
		aColumnTitles = aColumnTitles.Where(x => !string.IsNullOrEmpty(x)).ToArray();
		int iCountCells = aColumnTitles.Count();
		string[] aFilledTitles = new string[iCountCells];
		string[] aPeriods = new string[iCountCells];
		bool l_dekl = true;
		int i = 0; int j = 0;
		// iFirstRow ends as the first index of at least 1 whose title is not a single space, or 0
		// if there is no such index. It later serves as the first data row to merge.
		int iFirstRow = 0;
		for (i = 0; i < iCountCells; i++)
		{
			if (aColumnTitles[i] != " ")
			{
				if (iFirstRow < 1) iFirstRow = i;
				aFilledTitles[j++] = aColumnTitles[i];
			}
		}
		i = 0;
		// "alle" spans from the first transaction to now, and "Today" only moves the end to now.
		// Any other range is recalculated from its name, but a stored end date that lies later is
		// kept.
		if (Global.gAusw.Bereich == "alle")
		{
			Global.WriteProtokoll("RenewStartAuswertung Bereiche alle ");
			Global.gAusw.dVon = Global.GetDateFirstUmsatz();
			Global.gAusw.dBis = DateTime.Now;
		}
		else if (Global.gAusw.Bereich == "Today")
		{
				Global.WriteProtokoll("RenewStartAuswertung Bereiche bis Heute");
				Global.gAusw.dBis = DateTime.Now;
		}
		else
		{
				DateTime dBisOld = Global.gAusw.dBis;
				Controls.MibelixBereich mibelixBereich = new Controls.MibelixBereich(Global.gAusw.AktMonth);
				mibelixBereich.GetBereich(Global.gAusw.Bereich, Global.gAusw.AktMonth);
				Global.gAusw.dVon = mibelixBereich.DatumVonAsDate;
				Global.gAusw.dBis = mibelixBereich.DatumBisAsDate;
				if (dBisOld > Global.gAusw.dBis) Global.gAusw.dBis = dBisOld;
		}
		// Number of intervals of the kind set by Darstellung between dVon and dBis; it decides
		// where the copied stored columns start.
		int iIntervalsNew = Berechnung.GetIntervals(Global.gAusw.dVon, Global.gAusw.dBis, Global.gAusw.Darstellung);
		Global.WriteProtokoll("RenewStartAuswertung Bereiche " + iIntervalsNew.ToString());
		Global.WriteProtokoll("RenewStartAuswertung aRows[0] " + aRows[0]);
		DateTime d1 = Global.gAusw.dVon, d2 = DateTime.Now;
		DateTime datum = Global.gAusw.dVon;
		// Fills aPeriods with one period label per interval from dVon, stopping at dBis, at today, or
		// when aPeriods is full.
		while (l_dekl)
		{
			if (i > aPeriods.Count() - 1)
			{
				break;
			}
			aPeriods[i++] = Global.Zeitabschnitt(datum, Global.gAusw.Darstellung);
			l_dekl = Berechnung.GetNextInterval(ref d1, ref d2, ref datum, Global.gAusw.dBis, Global.gAusw.Darstellung);
			if (datum > Global.gAusw.dBis) l_dekl = false;
			if (datum > DateTime.Now) l_dekl = false;
		}
		l_dekl = true;
		// aLetzteBerechnung becomes the title of the last stored period column. That is the second
		// title from the end, or the fourth for KategorieVergleich, stepping one further left if
		// that title is "Durchschnitt" or "Summe". Example: titles ending "Jan", "Feb", "Summe",
		// "X" give "Feb".
		string aLetzteBerechnung = aColumnTitles[aColumnTitles.Count() - 2].Trim();
		if(Global.gAusw.Variante==Global.eVariante.KategorieVergleich)
			aLetzteBerechnung = aColumnTitles[aColumnTitles.Count() - 4].Trim();
		if (aLetzteBerechnung == "Durchschnitt" || aLetzteBerechnung=="Summe")
			aLetzteBerechnung = aColumnTitles[aColumnTitles.Count() - (Global.gAusw.Variante == Global.eVariante.KategorieVergleich ? 5 : 3)].Trim();
		// iLastRow is the index of the first title equal to that label, or the last index when
		// none matches. Stored columns are copied only up to it, not including it.
		int iLastRow = -1;
		foreach (string a in aColumnTitles)
		{
			iLastRow++;
			if (a == aLetzteBerechnung)
			{
				break;
			}
		}

		d1 = Global.gAusw.dVon;
		datum = Global.gAusw.dVon;
		Global.WriteProtokoll("RenewStartAuswertung Preloop: von " + Global.gAusw.dVon.ToString() + " bis " + Global.gAusw.dBis.ToString());
		string sTextNeu = "";
		string sTextAlt = "";
		// Walks the intervals from dVon until one has the label of the last stored period. If the
		// next interval would start after now, the walk stops on the current interval and takes
		// its bounds d1 and d2 as start and end.
		while (l_dekl)
		{
			sTextNeu = Global.Zeitabschnitt(datum, Global.gAusw.Darstellung);
			if (aLetzteBerechnung == sTextNeu)
			{
				break;
			}
			l_dekl = Berechnung.GetNextInterval(ref d1, ref d2, ref datum, Global.gAusw.dBis, Global.gAusw.Darstellung);
			if (datum > DateTime.Now)
			{
				datum = d1;
				Global.gAusw.dBis = d2;
				aLetzteBerechnung = sTextNeu;
				l_dekl = false;
			}
			else
				sTextAlt = sTextNeu;
		}
		Global.WriteProtokoll("RenewStartAuswertung letzte Bereich " + aLetzteBerechnung);
		// The recomputation starts at the last stored period, so that period, which may have been
		// incomplete when it was saved, is calculated again.
		Global.gAusw.dVon = datum;
		DateTime dLetzeBerech = default(DateTime);
		// Checks for transactions in the last interval before dBis, applying the transfer filter
		// unless Umbuchung is set. bKeinIntervall is true when any exist.
		Berechnung.GetLastInterval(ref dLetzeBerech, Global.gAusw.dBis, Global.gAusw.Darstellung);
		string sSelect = SQL.MakeSelectString(Global.gAusw.KontoID, dLetzeBerech, Global.gAusw.dBis);
		if (!Global.gAusw.Umbuchung) sSelect=SQL.MakeSelectString_Umbuchung(sSelect);
		bool bKeinIntervall = false;
		using (var rs = new Mibelix.Banco.Db.RecordSet(sSelect, Global.gDB))
		{
			bKeinIntervall = rs.RecordCount > 0;
		}
		// If there are no transactions there, the range moves one interval on and that interval's
		// bounds become dVon and dBis.
		if(!bKeinIntervall)
		{
			d1 = datum;
			Berechnung.GetNextInterval(ref d1, ref d2, ref datum, Global.gAusw.dBis, Global.gAusw.Darstellung);
			Global.gAusw.dBis = d2;
			Global.gAusw.dVon = d1;
		}
		Global.WriteProtokoll("RenewStartAuswertung DoAuswertung von " + Global.gAusw.dVon.ToString() + " bis " + Global.gAusw.dBis.ToString());
		bRetValue = Berechnung.DoAuswertung();
		Global.WriteProtokoll("RenewStartAuswertung DoAuswertung End ");
		AuswDataTable _cData = new AuswDataTable();
		AuswDataRow _cRow = new AuswDataRow();
		AuswDataCell _cCell;
		int jj = 0;
		string[] ddd = new string[iCountCells];
		int iKtoNr = 0, iKtoNr2 = 0;
		// Stored rows 1 up to the second-to-last are compared with recomputed rows 0 onward by
		// their first cell. The comparison is numeric when the stored cell parses as an integer,
		// otherwise it uses trimmed text. A mismatch means the rows no longer line up, so the
		// renew gives up rather than mix rows.
		for (i = 1; i < (aRows.Count() - 1); i++)
		{
			ddd = aRows[i].Replace('\n', ' ').Split('\0');
			if (Global.gAusw.cData.Rows.Count > (i- 1))
			{
				if (int.TryParse(ddd[0], out iKtoNr))
				{
					int.TryParse(Global.gAusw.cData.Rows[i - 1].Data(0).Data, out iKtoNr2);
					if (iKtoNr != iKtoNr2)
					{
						Global.WriteProtokoll("RenewStartAuswertung: KtoNr Exit at " + i.ToString()+", >"+ iKtoNr.ToString() + "<, >" + iKtoNr2.ToString() +"<");
						return false;
					}
				}
				else
				{
					if (ddd[0].Trim() != Global.gAusw.cData.Rows[i - 1].Data(0).Data.Trim())
					{
						Global.WriteProtokoll("RenewStartAuswertung: Exit at " + i.ToString()+", >" + ddd[0].Trim()+"<, >"+ Global.gAusw.cData.Rows[i - 1].Data(0).Data.Trim() + "<");
						return false;
					}
				}
			}
		}

		string[] aCellSQL = new string[iCountCells];
		string[] aCellKey = new string[iCountCells];
		// First stored column to copy: the column count minus the new intervals minus one, at
		// least 1. It moves one to the right if that cell of row iFirstRow is blank. Example: 15
		// titles and 12 intervals give column 2.
		int iFirstTimeCol = iCountCells - iIntervalsNew - 1;
		if (iFirstTimeCol < 1) iFirstTimeCol = 1;
		ddd = aRows[iFirstRow].Replace('\n', ' ').Split('\0');
		if (ddd[iFirstTimeCol].Trim() == "") iFirstTimeCol++;
		double dValue = 0;
		string sValue = "";

		Global.WriteProtokoll("RenewStartAuswertung Data kombinieren: " + iFirstRow.ToString() + ": " + aRows.Count().ToString() + ": " + iFirstTimeCol.ToString() + ": " + iLastRow.ToString());
		// Each merged row is built in three parts. First comes the recomputed first cell. Next
		// come the stored cells from iFirstTimeCol up to iLastRow, with numbers rounded to two
		// places, text kept, and their stored SQL. Last come the recomputed cells from column 1 up
		// to, but not including, the last column, along with the recomputed row key and data. Rows
		// without a recomputed counterpart get blank cells instead.
		for (int z = iFirstRow; z < (aRows.Count() - 1); z++)
		{
			Pos = "Start Copy for row: " + z.ToString();

			_cRow = new AuswDataRow();

			_cCell = Global.gAusw.cData.Data(z - 1).Data(0);
			_cRow.Add(_cCell);//KtoNr
			ddd = aRows[z].Replace('\n', ' ').Split('\0');
			aCellSQL = z < aSQL.Count() ? aSQL[z].Replace('\n', ' ').Split('\0') : new string[iCountCells];
			aCellKey = z < aKey.Count() ? aKey[z].Replace('\n', ' ').Split('\0') : new string[iCountCells];
			jj = 0;
			for (int a = iFirstTimeCol; a < iLastRow; a++)
			{
				if (ddd.Count() > iFirstTimeCol)
				{
					sValue = ddd[a];
					sSQL = a < aCellSQL.Count() ? aCellSQL[a] : "";
					if (double.TryParse(sValue, out dValue))
						_cCell = new AuswDataCell(jj++, "", Math.Round(dValue, 2), true, false, sSQL);
					else
						_cCell = new AuswDataCell(jj++, sValue, 0, false, false, sSQL);
				}
				else
					_cCell = new AuswDataCell(jj++, "", 0, false, false, "");

				_cRow.Add(_cCell);
			}

			Pos = "Start Add new Data for row " + z.ToString();
			if ((Global.gAusw.cData.Rows.Count >= z))
			{
				for (int k = 1; k < (Global.gAusw.cData.Columns - 1); k++)
				{
					_cCell = Global.gAusw.cData.Data(z - 1).Data(k);
					_cRow.Add(_cCell);
				}
				_cRow.RowKey = Global.gAusw.cData.Data(z - 1).RowKey;
				_cRow.RowData = Global.gAusw.cData.Data(z - 1).RowData;
			}
			else
			{
				for (int k = 1; k < (Global.gAusw.cData.Columns - 1); k++)
				{
					_cCell = new AuswDataCell(k, "", 0, false, false, "");
					_cRow.Add(_cCell);
				}
			}
			_cData.Add(_cRow);
		}
		Global.WriteProtokoll("RenewStartAuswertung Summe berechnen");
		// Only these four variants call SummeHorizontal on the merged table.
		switch (Global.gAusw.Variante)
		{
			case Global.eVariante.EinAus:
			case Global.eVariante.Kontostand:
			case Global.eVariante.Ein:
			case Global.eVariante.Aus:
				_cData.SummeHorizontal();
				break;
		}

		Global.gAusw.cData = _cData;

		Global.WriteProtokoll("RenewStartAuswertung Data kombinieren End");
		Chart.ZeigeChart(true, true, 1, 0, false, null, Global.gChart);
		Global.SetChartLookAndFeel();
		Global.WriteProtokoll("RenewStartAuswertung Data Chart zeigen");
		//speichern:
		int iRows = Global.gAusw.cData.Rows.Count;
		int iCols = Global.gAusw.cData.Columns;
		int Row = 1;
		string aa2 = "";
		string ss = "";
		string rr = "";
		// Serializes the merged table back into the stored layout: each cell text followed by
		// '\0', the SQL texts likewise, and the key as RowKey, ";0;", RowData. Row 0 of aRows, the
		// header, is kept. SQL and key rows are written only where the stored arrays already have
		// that index.
		for (int cRow = 0; cRow < iRows; cRow++)
		{
			rr = Global.gAusw.cData.Rows[cRow].RowKey.ToString() + ";0;" + Global.gAusw.cData.Rows[cRow].RowData;
			aa2 = ""; ss = "";
			for (int c = 0; c < iCols; c++)
			{
				aa2 = aa2 + Global.gAusw.cData.Data(cRow).Data(c).Data + "\0";
				ss = ss + Global.gAusw.cData.Rows[cRow].Data(c).SQL + "\0";
			}
			aRows[Row] = aa2;
			if (Row < aSQL.Count())
				aSQL[Row] = ss;
			if (Row < aKey.Count())
				aKey[Row] = rr;
			Row++;
		}
		// Writes back to the same record by ID, joining rows with "\r\n" and SQL and key rows with
		// '\t'. These are the separators the reader expects ('\r' plus the '\n' replacement, and
		// '\t').
		Mibelix.Banco.Db.RecordSet rs2 = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Daten WHERE ID = " + ID.ToString(), Global.gDB);
		rs2.MoveFirst();
		if (!rs2.EOF)
		{
			string aSql = rs2.GetValue("SQL");
			rs2.SetValue("Daten", String.Join("\r\n", aRows));
			rs2.SetValue("SQL", String.Join("\t", aSQL));
			rs2.SetValue("Key", String.Join("\t", aKey));
			rs2.Update();
		}
		rs2.Close();
		Global.WriteProtokoll("RenewStartAuswertung aktuelle Daten gespeichert");
	}
	catch (Exception ex)
	{
		// Any failure is logged with Pos and the current dates, and returning false makes
		// LoadStartAuswertung recompute fully.
		Global.WriteProtokoll("RenewStartAuswertung Catch: Pos = " + Pos);
		Global.WriteProtokoll("RenewStartAuswertung Catch: Dates = " + Global.gAusw.dVon.ToString() + " bis " + Global.gAusw.dBis.ToString());
		Global.WriteProtokoll("RenewStartAuswertung Catch: " + ex.Message);
		return false;
	}
	Global.WriteProtokoll("RenewStartAuswertung End");
	return bRetValue;
}
		/// <summary>
		/// Computes the evaluation for the account and dates already set in Global.gAusw and draws
		/// it on Global.gChart. Returns false if the transaction record set cannot be opened or if
		/// DoAuswertung fails.
		/// </summary>
		static bool LoadAuswertung(string sData, string sSQL, string sKey, DateTime dVon, string sName)
		{
			bool bRetValue = false;
			Global.gAusw.Notizen = MibelixOption.Serializer.CurUser.Option.Flag.AuswBuchDetailNotiz;
			if (Global.OpenUmsatzRecordset(Global.gAusw.KontoID, Global.gAusw.dVon, Global.gAusw.dBis, false))
			{
				Global.WriteProtokoll("LoadAuswertung Start");
				bRetValue = Berechnung.DoAuswertung();
				Global.WriteProtokoll("LoadAuswertung End");
				if (bRetValue)
				{
					Global.WriteProtokoll("ZeigeChart Start");
					Chart.ZeigeChart(true, true, 1, 0, false, null, Global.gChart);
					Global.WriteProtokoll("ZeigeChart End");
					Global.SetChartLookAndFeel();
				}
			}
			return bRetValue;
		}

		/// <summary>
		/// Sets the default settings: balance variant, all accounts (KontoID -1) and the last 12
		/// months. With bShowChart it also computes, draws and saves them; with false it only sets
		/// the settings. Returns false without the Buchungen right or on an exception, and
		/// otherwise true, even when DoAuswertung fails.
		/// </summary>
		static bool LoadStandardStartAuswertung(Charts.Controls.UCBanco7Chart mChart, bool bShowChart = true)
		{
			try
			{
				if (!MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Buchungen))
					return false;
				Global.WriteProtokoll("LoadStandardStartAuswertung Start");
				int iMonthsData = 12;
				DateTime dVon, dBis = DateTime.Today;
				Global.gAusw.Variante = Global.eVariante.Kontostand;
				// Day 1 of the month 11 months before the current one, so the range covers 12
				// calendar months including the current, partial month.
				dVon = new DateTime(dBis.Year, dBis.Month, 1).AddMonths(-iMonthsData + 1);
				Global.gAusw.dVon = dVon;
				Global.gAusw.dBis = dBis;
				Global.gAusw.Bereich = "letzte 12 Monate";
				Global.gAusw.KontoID = -1;
				Global.gAusw.Darstellung = 1;
				Global.gAusw.AktMonth = true;
				Global.gAusw.Name = "Start Auswertung";
				Global.FillKonten();
				Global.gAusw.Waehrung = "EUR";
				if (bShowChart)
				{
					Global.WriteProtokoll("DoAuswertung Start");
					if (Berechnung.DoAuswertung())
					{
						Global.WriteProtokoll("DoAuswertung End");
						Chart.ZeigeChart(true, true, 1, 0, false, null, mChart);
						Global.SaveAuswertung(true);
					}
				}

				// These display settings are applied whether or not a chart was computed.
				Global.ShowProgress = true;
				Global.SetChartLookAndFeel();
				Global.gAusw.NurSumme = true;
				mChart.BlackAndWhite = false;
				mChart.ShowLegend = false;
				mChart.ShowLabels = false;
				mChart.ShowPercent = false;
				mChart.ChartTypeAsInt = 0;
				Global.WriteProtokoll("LoadStandardStartAuswertung End");
			}
			catch (Exception x)
			{
				// The progress display is turned back on because callers may have switched it off
				// before calling.
				Global.ShowProgress = true;
				MessageBox.Show("Ein Fehler ist aufgetreten: " + Environment.NewLine +  x.Message, "Lade Standard Startauswertung");
				return false;
			}
			return true; 
		}


	}
}
