/*
 * Shows the open collective orders (Sammelaufträge) of the chosen account and type in grdDaten,
 * and the single orders of the marked batch in grdDetails. It edits, deletes, converts, splits,
 * prints, exports, queues and sends them. zeigeDaten builds the query from cboTyp and the account
 * and fills grdDaten from rsSammel. Clicks on grdDaten then load the details through clsSammel.
 * The current batch lives in the shared static clsSammel.gAktSammelID, which many methods set,
 * read, and save and restore around dialogs and reloads. mbloaded and mbInit decide when selection
 * events reload. bSammelTable records which grid was used last, so the Delete key, printing and
 * the toolbar popup act on that grid.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sammellauf;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageSammelauftraege.xaml
    /// </summary>
    public partial class pageSammelauftraege : MibelixPageBase, IComponentConnector
	{
		/// <summary>
		/// Column captions of the detail grid. The string literals passed to
		/// clsSammel.GetDoubleAuftraege and PruefeEinzelAuftraege further down carry the same
		/// values.
		/// </summary>
		public const string COL_BLZ = "BIC";

		public const string COL_KTO = "IBAN";

		public const string COL_BET = "Betrag";

		public const string COL_MND = "Mandatsreferenz";

		public const string COL_VWZ = "Verwendungszweck";

		/// <summary>
		/// While false, zeigeDaten skips its query, and the Loaded and account handlers don't
		/// reload. zeigeDaten and Init set it back to true.
		/// </summary>
		private bool mbloaded = false;

		/// <summary>
		/// Result of the last zeigeDaten query. It stays open after the grid is filled, so
		/// IsGutschrift, DeleteEinzel and the print methods can look up batches by ID in it. Each
		/// reload closes it and replaces it.
		/// </summary>
		private RecordSet rsSammel = new RecordSet();

		/// <summary>
		/// Copy of the user's SammelCheckDoppel option. ToggleDoppelAuftrag flips it and writes it
		/// back. Senden and grdDetails_GridSorted pass it on to the duplicate checks.
		/// </summary>
		private bool mDouble = false;

		/// <summary>
		/// True once apmButtons_Click or DoChooseSammel has just saved a new batch. It is reset at
		/// the start of each apmButtons_Click. While it is true, DoChooseSammel skips its
		/// choose-batch dialog.
		/// </summary>
		private bool mbNew = false;

		/// <summary>
		/// Makes the first KontoChanged after construction do nothing except clear the flag.
		/// </summary>
		private bool mbInit = true;

		/// <summary>
		/// Answers from the delete dialog shown for the first batch of one Delete run.
		/// DeleteEinzel(bool, int, bool) reuses them for every further batch in that run.
		/// </summary>
		private bool mFirstDeleteDialogResult = true;

		private int mFirstDeleteOption = 0;

		private int mFirstDeleteSammelID = 0;

		/// <summary>
		/// True after a click in grdDaten, false after a click or single-order edit in grdDetails.
		/// Drucken, tbUnten_Popup and the Delete key branch on it.
		/// </summary>
		private bool bSammelTable = true;

		public pageSammelauftraege()
		{
			InitializeComponent();
			// Passing true makes Init select the first account entry.
			Init(true);
		}

		public pageSammelauftraege(bool Sammelüberweisung)
		{
			// true selects type index 1, which IsGutschrift treats as Gutschrift; false selects
			// index 2.
			InitializeComponent();
			Init(true);
			// Setting SelectedIndex raises cboTyp_SelectionChanged. While mbloaded is false,
			// zeigeDaten skips the query, but it still sets mbloaded to true and mbInit to false
			// at its end. That is why both flags are set again right after.
			mbloaded = false;
			cboTyp.SelectedIndex = (Sammelüberweisung ? 1 : 2);
            mbloaded = true;
            mbInit = true;
		}

		public pageSammelauftraege(int KontoID, int SammelID, int Modus)
		{
			InitializeComponent();
			clsSammel.gAktSammelID = SammelID;
			// Passing false leaves the account box unselected until the loop below picks the
			// account entry that matches KontoID.
			Init(false);
			// Only an entry whose KontoID equals the argument is selected. If none matches, no
			// type, account or batch is set. Modus goes straight into cboTyp as an index (0 all
			// types, 1 and 2 as filtered in zeigeDaten).
			foreach (KontoDaten item in (System.Collections.IEnumerable)cboKonto.Items)
			{
				if (item.KontoID == KontoID)
				{
					mbloaded = false;
					cboTyp.SelectedIndex = Modus;
					cboKonto.SelectedItem = item;
					mbloaded = true;
					SelectSammelAuftrag(SammelID);
				}
			}
		}

		/// <summary>
		/// Wires the dock container and its menu, fills cboKonto with the user's accounts, colours
		/// the banner and builds the toolbar. It sets the action buttons from the user's rights and
		/// the type filter, and finally sets mbloaded so later selection changes reload.
		/// </summary>
		private void Init(bool bKonto = true)
		{
			sammel.Init(spDock, spHeader);
			sammel.MenuClick += MenuClick;
			User.Konten.Anzeige(cboKonto, true);
			if (bKonto)
			{
				cboKonto.SelectedIndex = 0;
			}
			lblDatenUebernehmen.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Ab_Banner_Background);
			lblDatenUebernehmen.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Ab_Banner_Foreground);
			FillToolBar();
			// MultiPay, and Rechnung for index 0 or 1, depend on the same option check. For type
			// index 2, Rechnung is switched off; cboTyp_SelectionChanged applies the same rule.
			apmButtons.ItemEnabled("MultiPay", MibelixOption.IsAllowed((MibelixOption.mibelixFunctions)77, false));
			mDouble = MibelixOption.Serializer.CurUser.Option.Flag.SammelCheckDoppel;
			grdDaten.MibelixKonten = User.Konten;
			if (cboTyp.SelectedIndex > 1)
			{
				apmButtons.ItemEnabled("Rechnung", false);
			}
			else
			{
				apmButtons.ItemEnabled("Rechnung", MibelixOption.IsAllowed((MibelixOption.mibelixFunctions)77, false));
			}
			mbloaded = true;
		}

		public override void Aktualisiere()
		{
			// Reloads without the automatic click on row 0, so the current batch stays the one
			// named by clsSammel.gAktSammelID and is marked again.
			UpdateSammelData();
		}

		public override void Drucken()
		{
			// With more than one batch marked, batches are printed even when grdDetails was used
			// last.
			if (grdDaten.SelectedRows.Count > 1)
			{
				bSammelTable = true;
			}
			if (!MibelixOption.IsAllowed((MibelixOption.mibelixFunctions)55))
			{
				return;
			}
			// The print range dialog comes first. Nothing prints unless its Result is true, and
			// then bSammelTable picks single orders or batches.
			DruckOptionen druckOptionen = clsDruck.WähleDruckBereich(DruckModus.Sammelauftraege_Einzelauftraege);
			if (druckOptionen.Result)
			{
				if (!bSammelTable)
				{
					DruckEinzel(druckOptionen);
				}
				else
				{
					DruckSammel(druckOptionen);
				}
			}
		}

		public override void KontoChanged()
		{
			// The first call after construction only clears mbInit. Later calls copy the active
			// account into the shared clsSammel.gAktKontoID that zeigeDaten tests, then reload.
			if (!mbInit)
			{
				clsSammel.gAktKontoID = User.AktivKontoId;
				zeigeDaten();
			}
			mbInit = false;
		}

		public override bool PageClosing()
		{
			// Lets clsSammel.DeleteSammelWithoutName run before the page goes. Closing is never
			// blocked.
			clsSammel.DeleteSammelWithoutName();
			return true;
		}

		public override void RefreshLayout()
		{
			tbUnten.Background = base.Background;
			lblDatenUebernehmen.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Ab_Banner_Background);
			lblDatenUebernehmen.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Ab_Banner_Foreground);
			grdDaten.Refresh();
			grdDetails.Refresh();
		}

		/// <summary>
		/// Static entry point that builds the page on a given account, batch and type index, then
		/// navigates to it.
		/// </summary>
		public static void SammelEdit(int KontoID, int SammelID, int Modus)
		{
			pageSammelauftraege pageSammelauftraege = new pageSammelauftraege(KontoID, SammelID, Modus);
			clsPages.NavigateToPage(pageSammelauftraege);
		}

		/// <summary>
		/// Reloads the current batch's single orders into grdDetails. When bUpdateSammel is true,
		/// it also copies the batch's new count and sum into the marked grdDaten row. An exception
		/// in either step ends the method without a message.
		/// </summary>
		public void AddEinzel(int ID, bool bUpdateSammel = true)
		{
			try
			{
				clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift());
				if (bUpdateSammel)
				{
					UpdateSammelGrid();
				}
            }
			catch
			{
			}
		}

		private void UpdateSammelGrid()
		{
			// Needs a marked row, because index 0 of SelectedRowNumbers holds its row number. Both
			// callers run this inside a try. Only the Aufträge and Betrag cells change; the rest
			// of the row is kept.
			int row = grdDaten.SelectedRowNumbers[0];
			using (RecordSet recordSet = new RecordSet("Select * from SammelAufträge where ID = " + clsSammel.gAktSammelID, User.Db))
			{
				recordSet.MoveFirst();
				if (!recordSet.EOF)
				{
					grdDaten.SetText(row, "Aufträge", recordSet.GetLong("Anzahl").ToString());
					grdDaten.SetText(row, "Betrag", recordSet.GetValue("Betrag").ToString());
					grdDaten.SetItemSource(false);
				}
			}
		}

		public void UpdateSammel()
		{
			// Reloads the list without auto-selecting, so the current batch ID is kept for the
			// detail reload.
			zeigeDaten(bSelect: false);
			clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, true);
		}

		/// <summary>
		/// Rewrites the current grdDetails row from the stored single order ID. Cells 1 to 7 are
		/// filled by position, so the column order of the detail grid must match. The batch totals
		/// are refreshed whenever a row is current, even if the record was not found.
		/// </summary>
		public void UpdateEinzel(int ID)
		{
			try
			{
				RecordSet recordSet = new RecordSet("Select * from Sammeleinzel where ID = " + ID, User.Db);
				recordSet.MoveFirst();
				int row = grdDetails.Row;
				if (row >= 0)
				{
					if (!recordSet.EOF)
					{
						grdDetails.SetText(row, 1, recordSet.GetValue("Name"));
						grdDetails.SetText(row, 2, recordSet.GetValue("Konto_Empf"));
						grdDetails.SetText(row, 3, recordSet.GetValue("BLZ_Empf"));
						grdDetails.SetText(row, 4, recordSet.GetValue("Kategorie"));
						grdDetails.SetText(row, 5, recordSet.GetValue("Betrag"));
						grdDetails.SetText(row, 6, recordSet.GetValue("Zusatz"));
						// Newlines and tabs become spaces so a multi-line purpose fits one cell:
						// "Miete\nJuni" shows as "Miete Juni".
						grdDetails.SetText(row, 7, recordSet.GetValue("Vwz").Replace("\n", " ").Replace("\t", " "));
						grdDetails.SetItemSource(false);
					}
					UpdateSammelGrid();
                }
			}
			catch
			{
			}
		}

		public void SelectEinzel(int ID)
		{
			grdDetails.SelectRowWithID(ID);
		}

		private void FillToolBar()
		{
			// The second argument is the key that tbUnten_Click switches on. "zusatz" only opens
			// the popup built by tbUnten_Popup.
			tbUnten.Add("_Senden", "send", "senden");
			tbUnten.Add("_Neu", "neu", "new");
			tbUnten.Add("Ex_portieren", "export", "exportblau");
			tbUnten.Add("_Ändern", "change", "edit");
			tbUnten.Add("_Löschen", "delete");
			tbUnten.AddPopup("_Mehr...", "zusatz");
		}

		/// <summary>
		/// Routes the dock header menus: "sammel" opens the column options of grdDaten, "einzel"
		/// those of grdDetails, and "header" does nothing.
		/// </summary>
		private void MenuClick(string Key, string Changed)
		{
			if (Key == "header" && Changed == "tabelle")
			{
			}
			else if (Key == "sammel" && Changed == "tabelle")
			{
                grdDaten.ZeigeOptions();
            }
			else if (Key == "einzel" && Changed == "tabelle")
			{
                grdDetails.ZeigeOptions();
            }
		}

		/// <summary>
		/// Reloads without the auto-click, marks the current batch again and reloads its single
		/// orders.
		/// </summary>
		private void UpdateSammelData()
		{
			zeigeDaten(bSelect: false);
			SelectSammelAuftrag(clsSammel.gAktSammelID);
			clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, true);
		}

		/// <summary>
		/// Rebuilds grdDaten from the database. bSelect true marks row 0 and runs the click handler
		/// for it, which also changes clsSammel.gAktSammelID. Callers that must keep the current
		/// batch pass false and reselect it themselves.
		/// </summary>
		private void zeigeDaten(bool bSelect = true)
		{
			try
			{
				// If the page isn't loaded yet, no query runs, but the flag updates at the end
				// still happen.
				if (mbloaded && !(grdDaten == null))
				{
					string str = "Select * from Sammelaufträge where ";
                    // Index 1 keeps the Kennung group that IsGutschrift counts as Gutschrift,
                    // index 2 keeps the other group, and index 0 adds no type filter.
                    switch (cboTyp.SelectedIndex)
                    {
                        case 1:
                            str += "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ";
                            break;
                        case 2:
                            str += "(Kennung = 'HKSLA' OR Kennung = 'HKSLE' OR Kennung = 'HKDME' OR Kennung = 'HKBME' OR Kennung = 'HKDMC') ";
                            break;
                    }
                    // "Kennung" can't start at position 0, so a result above 0 means a type filter
                    // was added and needs "and" after it.
                    str += str.IndexOf("Kennung") > 0 ? "and " : "";
                    // The account filter applies only outside all-accounts mode. It tests the
                    // shared gAktKontoID but inserts User.AktivKontoId; KontoChanged keeps the two
                    // equal. Type 1 with account 7 gives "... where (Kennung = ...) and  KontoID =
                    // 7 and  Status = 0 and Typ <> 10". Type 0 in all-accounts mode gives "...
                    // where  Status = 0 and Typ <> 10".
                    if (!User.AlleKonten)
                    {
                        if (clsSammel.gAktKontoID > 0)
                            str = str + " KontoID = " + User.AktivKontoId + " and ";
                    }
                    str = str + " Status = 0 and Typ <> " + 10;
                    // The previous result set is closed before the new one replaces it, and the
                    // grid is reset to the batch layout.
                    rsSammel.Close();
                    grdDaten.Init(MibelixDataGrid.eModus.Sammelaufträge);
					grdDaten.RowVirtualization = false;
					rsSammel = new RecordSet(str, User.Db);
                    rsSammel.MoveFirst();

                    // Rows grows by one per record. Each row's RowData holds the batch ID, which
                    // SelectedRows, GetRowData and SelectRowWithID work with.
                    for (int i = 0; !rsSammel.EOF; i++)
                    {
                        grdDaten.Rows = i + 1;
                        grdDaten.SetText(i, "Konto", rsSammel.GetLong("KontoID").ToString());
                        grdDaten.SetText(i, "Typ", rsSammel.GetValue("Kennung"));
                        grdDaten.SetText(i, "Name", rsSammel.GetValue("Name"));
                        grdDaten.SetText(i, "Aufträge", rsSammel.GetLong("Anzahl").ToString());
                        grdDaten.SetText(i, "Betrag", rsSammel.GetValue("Betrag"));
                        grdDaten.SetText(i, "Ausführungs-Datum", rsSammel.GetValue("AusfDatum"));
                        grdDaten.SetText(i, "Turnus", rsSammel.GetLong("Turnus").ToString());
                        grdDaten.SetText(i, "Gläubiger-ID", rsSammel.GetValue("GläubigerID"));
                        grdDaten.SetText(i, "Sequenz", rsSammel.GetValue("Sequenz"));
                        grdDaten.SetRowData(i, rsSammel.GetLong("ID"));
                        rsSammel.MoveNext();
                    }
                    grdDaten.SetItemSource(false);
                    if (bSelect)
                    {
                        grdDaten.Row = 0;
                        grdDaten_GridClicked(0, grdDaten.GetRowData(0));
                    }
                    // Row data 0 in row 0 is taken as an empty list: the hint is shown and the
                    // detail grid hidden. Senden and apmButtons_Click read the hint's visibility
                    // to mean that no batch exists.
                    txtNewSammel.Visibility = (grdDaten.GetRowData(0) == 0) ? Visibility.Visible : Visibility.Collapsed;
                    grdDetails.Visibility = (grdDaten.GetRowData(0) == 0) ? Visibility.Collapsed : Visibility.Visible;
                }
            }
            catch
			{
			}
			// Runs even when the query was skipped or failed. This is why the constructors set
			// mbInit back afterwards.
			mbloaded = true;
			mbInit = false;
		}

		/// <summary>
		/// Runs on every click in grdDaten and enables all listed actions again. Rechnung and
		/// MultiPay follow the permission check alone.
		/// </summary>
		private void RefreshCommandCaptions(int Row)
		{
			apmButtons.ItemEnabled("Einzel", true);
			apmButtons.ItemEnabled("Zahlung", true);
			apmButtons.ItemEnabled("Import", true);
			apmButtons.ItemEnabled("Gesendet", true);
			apmButtons.ItemEnabled("Termin", true);
			apmButtons.ItemEnabled("Offen", true);
			apmButtons.ItemEnabled("Rechnung", MibelixOption.IsAllowed((MibelixOption.mibelixFunctions)77, false));
			apmButtons.ItemEnabled("MultiPay", MibelixOption.IsAllowed((MibelixOption.mibelixFunctions)77, false));
		}

		private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
		{
			if (mbloaded)
			{
				zeigeDaten();
			}
		}

		private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (mbloaded)
			{
				zeigeDaten();
			}
		}

		private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (mbloaded)
			{
				if (cboTyp.SelectedIndex > 1)
				{
					apmButtons.ItemEnabled("Rechnung", false);
				}
				else
				{
					apmButtons.ItemEnabled("Rechnung", MibelixOption.IsAllowed((MibelixOption.mibelixFunctions)77, false));
				}
			}
			// zeigeDaten is called even while mbloaded is false; it then skips the query itself.
			zeigeDaten();
		}

		private void tbUnten_Click(string key)
		{
			switch (key)
			{
				case "send":
					// Sending from the toolbar queues the batches and sends them right away. The
					// popup's "auftrag" only queues them.
					Senden(true);
					break;
				case "neu":
					New();
					break;
				case "export":
					ExportSammel();
					break;
				case "change":
					Change();
					break;
				case "delete":
					Delete();
					break;
				case "zusatz":
					break;
			}
		}

		/// <summary>
		/// Asks for the type first: Option 2 means not Gutschrift, and a cancelled first dialog
		/// ends the method. After the edit dialog's OK, the list is reloaded and the batch that
		/// clsSammel.gAktSammelID names after the dialog is marked.
		/// </summary>
		private void New()
		{
			bool result = true;
			frmSammelHinzufuegen frmSammelHinzufuegen = new frmSammelHinzufuegen();
			frmSammelHinzufuegen.ShowDialog();
			if (frmSammelHinzufuegen.DialogResult.Value)
			{
				result = frmSammelHinzufuegen.Option != 2;
			}
			else
			{
				return;
			}
			frmSammelNeu frmSammelNeu = new frmSammelNeu(result);
			frmSammelNeu.ShowDialog();
			if (frmSammelNeu.DialogResult.Value)
			{
				zeigeDaten();
				SelectSammelAuftrag(clsSammel.gAktSammelID);
				clsAnzeige.ZeigeAnzahlSammelAuftr();
				// While RefreshKonten runs, mbloaded is false, so selection handlers that fire
				// during the refresh skip their reload.
				mbloaded = false;
				Global.MainWin.RefreshKonten(false);
				mbloaded = true;
            }
		}

		private void Change()
		{
			// In four-eyes mode the batch's signature must allow the user to edit, otherwise
			// nothing opens.
			if (User.Is4AugenPrinzip)
			{
				string paketSc = clsSammel.GetSignatur(clsSammel.gAktSammelID);
				if (!User.UserCanEdit(paketSc, true))
				{
					return;
				}
			}
			frmSammelNeu frmSammelNeu = new frmSammelNeu(IsGutschrift(clsSammel.gAktSammelID), true, clsSammel.gAktSammelID);
			frmSammelNeu.ShowDialog();
			// The ID is saved before zeigeDaten, because its auto-click on row 0 replaces
			// clsSammel.gAktSammelID.
			int gAktSammelID = clsSammel.gAktSammelID;
			if (frmSammelNeu.DialogResult.Value)
			{
				zeigeDaten();
				SelectSammelAuftrag(gAktSammelID);
				clsAnzeige.ZeigeAnzahlSammelAuftr();
				Global.MainWin.RefreshKonten(false);
			}
		}

		private void Delete()
		{
			if (User.Is4AugenPrinzip)
			{
				string paketSc = clsSammel.GetSignatur(clsSammel.gAktSammelID);
				if (!User.UserCanEdit(paketSc, true))
				{
					return;
				}
			}
			// grdDaten.SelectedRows yields batch IDs taken from row data, not row numbers, so each
			// item is used directly as ID in the SQL.
			int count = grdDaten.SelectedRows.Count;
			string message = "";
			bool bFirst = true;
			if (count < 1)
			{
				return;
			}
			if (count == 1)
			{
				message = "Möchten Sie den markierten Sammelauftrag wirklich löschen?";
			}
			else
			{
				message = "Möchten Sie diese " + count + " Sammelaufträge wirklich löschen?";
			}
            if (MessageBox.Show(message, "Sammelauftrag löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
				List<int> selectedRows = grdDaten.SelectedRows;
				// The delete dialog appears only for the first batch; its answer applies to the
				// rest. If DeleteEinzel returns false, the loop stops and the method returns
				// without reloading. Batches handled before that point are already gone.
				foreach (int item in selectedRows)
				{
					bool bGut = IsGutschrift(item);
					if (!DeleteEinzel(bGut, item, bFirst))
					{
						return;
					}
					bFirst = false;
					User.Db.Execute("DELETE FROM Sammelaufträge WHERE ID=" + item);
					User.Db.Execute("DELETE FROM Aufträge WHERE SammelID=" + item);
				}
			}
			// The reload and counters also run when the user answered No.
			zeigeDaten();
			clsAnzeige.ZeigeAnzahlAufträge();
			clsAnzeige.ZeigeAnzahlSammelAuftr();
			Global.MainWin.RefreshKonten(false);
		}

		/// <summary>
		/// Switches the current batch between the two Kennung groups. Without Gutschrift the new
		/// codes are HKCME for the batch and HKCSE for its singles. With Gutschrift the batch takes
		/// the first allowed of HKDMC, HKBME, HKDME, and the singles take
		/// clsSammel.GetSammelKennung(false, false). The batch row is updated first, then every
		/// single order of the batch.
		/// </summary>
		private void ConvertGutToLastschrift()
		{
			try
			{
				string altTyp = "Sammellastschrift";
				string neuTyp = "Sammelüberweisung";
				string neueKennung = "HKCME";
				string einzelKennung = "HKCSE";
				if (IsGutschrift(clsSammel.gAktSammelID))
				{
					altTyp = "Sammelüberweisung";
					neuTyp = "Sammellastschrift";
					if (clsGVs.HbGVErlaubt("HKDMC"))
					{
						neueKennung = "HKDMC";
					}
					else if (clsGVs.HbGVErlaubt("HKBME"))
					{
						neueKennung = "HKBME";
					}
					else
					{
						neueKennung = "HKDME";
					}
					einzelKennung = clsSammel.GetSammelKennung(false, false);
				}
                // Any answer other than No proceeds; with YesNo buttons that means Yes.
                if (MessageBox.Show("Möchten Sie die markierte " + altTyp + " wirklich in eine " + neuTyp + " umwandeln?", "Sammelauftrag konvertieren", MessageBoxButton.YesNo) != MessageBoxResult.No)
                {
					using (RecordSet recordSet = new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + clsSammel.gAktSammelID, User.Db))
					{
						recordSet.MoveFirst();
						if (!recordSet.EOF)
						{
							recordSet.SetValue("Kennung", neueKennung);
							recordSet.Update();
						}
					}
					User.Db.Execute("Update Sammeleinzel set Kennung = '" + einzelKennung + "' where SammelID = " + clsSammel.gAktSammelID);
					zeigeDaten(bSelect: false);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Sammelauftrag konvertieren");
			}
		}

		/// <summary>
		/// Two passes over the marked batches. The first pass only checks and asks, so nothing is
		/// written until every batch has passed. The second pass creates or updates the order
		/// entries. bSend true also sends at once; false only queues and refreshes the open orders
		/// page.
		/// </summary>
		private void Senden(bool bSend)
		{
			// A visible hint means the list is empty, so there is nothing to send.
			if (txtNewSammel.Visibility == Visibility.Visible)
			{
				return;
			}
			try
			{
				// Also returns when the batches were just split, so the user reviews them before
				// sending again.
				if (!CheckSammelAufteilung())
				{
					return;
				}
				List<int> selectedRows = grdDaten.SelectedRows;
				string sammelKennung = "";
				bool bGut = true;
				int ausfDatum = 0;
				// Today's HBCI date as a number. A batch date greater than it lies in the future.
				long heute = Procs.MibelixProcs.StringToInt(Procs.MibelixProcs.TodayHbci());
				int index = 0;
				string hinweis = "Bitte beachten Sie: der gewählte Sammelauftrag ist noch nicht fällig.\r\n";
				foreach (int item in selectedRows)
				{
					// The first pass asks with a prompt (true); the second pass checks again with
					// false.
					if (User.Is4AugenPrinzip)
					{
						string paketSc = clsSammel.GetSignatur(item);
						if (!User.UserCanSend(paketSc, true))
						{
							return;
						}
					}
					bGut = IsGutschrift(item);
					index++;
					if (!bGut)
					{
						// Non-Gutschrift batches stop on any mandate date problem and need a date
						// other than 0.
						if (clsSammel.CheckMandatDate(grdDetails, item) > 0)
						{
							return;
						}
						if (clsSammel.GetSammelDate(item) == 0)
						{
                            MessageBox.Show("SEPA - Sammellastschriften müssen ein gültiges Einzugsdatum haben.Klicken Sie auf 'Ändern' und geben Sie das Einzugsdatum ein.", "Sammelauftrag senden");
							return;
						}
					}
					else
					{
						sammelKennung = clsSammel.GetSammelKennung(item);
						// Batches with Kennung HKCME skip the not-yet-due warning. For the others,
						// a future date asks OK or Cancel, and Cancel stops the whole send.
						if (sammelKennung != "HKCME")
						{
							ausfDatum = clsSammel.GetSammelDate(item);
							if (ausfDatum > heute)
							{
								// With several batches, the first line names the position. For the
								// third marked batch it reads "der 3. gewählte Sammelauftrag ...".
								if (selectedRows.Count > 1)
								{
									hinweis = "Bitte beachten Sie: der " + index + ". gewählte Sammelauftrag ist noch nicht fällig.\r\n";
								}
								hinweis += "Wenn Sie diesen Auftrag an die Bank senden wird er sofort ausgeführt.";
	                            if (MessageBox.Show(hinweis, "Sammelauftrag senden", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
									return;
	                        }
						}
					}
					// The duplicate check runs only with the option on, looks at the rows
					// currently in grdDetails, and stops only when the user answers No.
					if (mDouble && clsSammel.GetDoubleAuftraege(grdDetails, "IBAN", "BIC", "Betrag", "Verwendungszweck") > 0 && MessageBox.Show("Es sind doppelte Aufträge vorhanden, möchten Sie den Sammelauftrag trotzdem senden?", "Prüfe doppelte Einzelaufträge", MessageBoxButton.YesNo) == MessageBoxResult.No)
					{
						return;
					}
				}
				foreach (int item2 in selectedRows)
				{
					if (User.Is4AugenPrinzip)
					{
						string paketSc2 = clsSammel.GetSignatur(item2);
						if (!User.UserCanSend(paketSc2, false))
						{
							return;
						}
					}
					// A batch without an existing order entry is validated and inserted; one that
					// has an entry only gets its status raised.
					if (!clsSammel.DoesAuftragExist(item2))
					{
						bGut = IsGutschrift(item2);
						if (!bGut)
						{
							if (!clsSammel.CheckMandatsRef(item2))
							{
								return;
							}
							if (!clsSammel.CheckSequenz(item2))
							{
								return;
							}
						}
                        if (clsSammel.CheckSammel(item2))
                        {
							using (RecordSet recordSet = new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + item2, User.Db))
							{
                                if (recordSet.GetLong("Anzahl") > 0)
                                {
                                    if (!clsSepa.CheckAndGetIbanBic(recordSet.GetLong("KontoID"), true))
										return;
                                    // The status passed for the new order is 5 whenever bSend is
                                    // true. When only queuing, it is 1 if the user's ZahlNeuStop
                                    // flag is set, otherwise 5.
                                    int kennung = MibelixOption.Serializer.CurUser.Option.Flag.ZahlNeuStop ? 1 : 5;
									if (bSend) kennung = 5;
									clsSammel.AuftragEinfügen(recordSet, kennung);
                                    // After queuing, a batch with negative Turnus has its stored
                                    // count set to 0.
                                    if (recordSet.GetLong("Turnus") < 0)
                                    {
                                        recordSet.SetLong("Anzahl", 0);
                                        recordSet.Update();
                                    }
                                }
                            }
                        }
                    }
                    else
					{
						using (RecordSet recordSet2 = new RecordSet("Select * from Aufträge where SammelID = " + item2, User.Db))
						{
							recordSet2.MoveFirst();
							if (!recordSet2.EOF)
							{
								int status = recordSet2.GetLong("Status");
								// Queuing again (bSend false) leaves an existing order's status as
								// it is.
								if (bSend && status != 5)
								{
									recordSet2.SetLong("Status", 5);
									recordSet2.Update();
								}
							}
						}
					}
				}
				clsAnzeige.ZeigeAnzahlSammelAuftr();
				clsAnzeige.ZeigeAnzahlAufträge();
				if (bSend)
				{
					SendOrGoto(bSend);
				}
				else
				{
					clsPages.Refresh(MibelixOption.mibelixPages.pageAktOffAuftraege);
				}
			}
			catch (Exception ex2)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex2.ToString(), "Sammelauftrag senden");
			}
		}

		private void SendOrGoto(bool bSendNow)
		{
			// The value returned by HbDoSend has no effect here.
			if (bSendNow && !clsSend.HbDoSend(true, false, false))
			{
			}
		}

		/// <summary>
		/// Marks the selected batches as sent without sending them. Their status becomes 1 and
		/// their order entries are deleted, so they leave the open orders.
		/// </summary>
		private void AsSent()
		{
			if (!MibelixOption.IsAllowed((MibelixOption.mibelixFunctions)55))
			{
				return;
			}
			List<int> selectedRows = grdDaten.SelectedRows;
			if (selectedRows.Count < 1)
			{
				return;
			}
			DateTime now = DateTime.Now;
			bool bDatum = false;
            MessageBox.Show("Bitte beachten Sie:\r\nWenn Sie den Sammelauftrag als gesendet markieren, wird dieser nicht gesendet!\r\nEr wird nicht ausgeführt.\r\nEr wird aber aus den offenen Aufträgen entfernt.");
            // Cancel stops. No, or a cancelled date dialog, continues without writing a date. Only
            // a confirmed date sets bDatum.
            switch (MessageBox.Show("Möchten Sie das Sende-Datum setzen?", "Sammelauftrag als gesendet markieren", MessageBoxButton.YesNoCancel))
            {
                case MessageBoxResult.Cancel:
					return;
                case MessageBoxResult.Yes:
					{
						frmSammelDate frmSammelDate = new frmSammelDate();
						frmSammelDate.ShowDialog();
						if (frmSammelDate.DialogResult.Value)
						{
							now = frmSammelDate.Date;
							bDatum = true;
						}
						break;
					}
            }
            foreach (int item in selectedRows)
			{
				using (RecordSet recordSet = new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + item, User.Db))
				{
					recordSet.MoveFirst();
					if (!recordSet.EOF)
					{
						recordSet.SetLong("Status", 1);
						if (bDatum)
						{
							// The chosen date goes to AusfDatum for HKCME batches when that
							// transaction is allowed, and to Datum for all others.
							if (recordSet.GetValue("Kennung") == "HKCME" && clsGVs.HbGVErlaubt("HKCME"))
							{
								recordSet.SetValue("AusfDatum", Procs.MibelixProcs.ConvDate2Hbci(now));
							}
							else
							{
								recordSet.SetValue("Datum", Procs.MibelixProcs.ConvDate2Hbci(now));
							}
						}
						recordSet.Update();
						User.Db.Execute("DELETE FROM Aufträge WHERE SammelID=" + item);
					}
				}
			}
			zeigeDaten();
			clsAnzeige.ZeigeAnzahlAufträge();
			clsAnzeige.ZeigeAnzahlSammelAuftr();
			Global.MainWin.RefreshKonten(false);
		}

		/// <summary>
		/// Compares the count of each marked batch with the bank's limit from the BPD and
		/// offers to split. It returns false whenever the caller should not go on sending. verbose
		/// is the menu-driven split, which always asks to split and never offers to send anyway.
		/// </summary>
		private bool CheckSammelAufteilung(bool verbose = false)
		{
			int maxEinzel = 0;
			List<int> zuAufteilen = new List<int>();
			int anzahlZuGross = 0;
			int anzahlAuftraege = 0;
			MibelixBPD mibelixBPD = new MibelixBPD();
			int kontoID = 0;
			// The limit is taken from the account of the marked row. If that cell is not a number,
			// the active account is used.
			int.TryParse(grdDaten.GetText(grdDaten.Row, "Konto"), out kontoID);
			if (kontoID == 0)
			{
				kontoID = User.AktivKonto.KontoID;
			}
			mibelixBPD.Load(User.Konten.ItemByID(kontoID).BLZ_Bank, User.Konten.ItemByID(kontoID).HBCIVersion, Global.PathAppData, false, false);
			// The bank's maximum comes from its BPD. A missing or zero value means no limit, and
			// the method returns true without asking.
			maxEinzel = Procs.MibelixProcs.StringToInt(mibelixBPD.GetValue("HICCMS", Elements.GVs, SubElements.Max_Einzelauftr_alt));
			if (maxEinzel > 0)
			{
				// A marked batch with no single orders blocks sending.
				int.TryParse(grdDaten.GetText(grdDaten.Row, "Aufträge"), out anzahlAuftraege);
				if (anzahlAuftraege < 1)
				{
					return false;
				}
				List<int> selectedRows = grdDaten.SelectedRows;
				foreach (int item in selectedRows)
				{
					// Each marked batch is judged by its own count from the database.
					using (RecordSet rsAnzahl = new RecordSet("Select * from SammelAufträge where ID = @p0", User.Db, item))
					{
						rsAnzahl.MoveFirst();
						// Example: with a maximum of 1000, a batch holding 1500 single orders is
						// counted and queued for splitting, while one holding exactly 1000 is not.
						if (!rsAnzahl.EOF && maxEinzel < rsAnzahl.GetLong("Anzahl"))
						{
							anzahlZuGross++;
							zuAufteilen.Add(item);
						}
					}
				}
				if (anzahlZuGross > 0)
				{
					string message = "";
					MessageBoxResult messageBoxResult = MessageBoxResult.Cancel;
					if (verbose)
					{
						message = "Ihr Institut unterstützt maximal " + maxEinzel + " Einzelaufträge für diese Art von Sammelaufträgen.\r\n";
						messageBoxResult = MessageBoxResult.No;
					}
					else
					{
						if (selectedRows.Count > 1)
						{
							message = "Ihr Institut unterstützt maximal " + maxEinzel + " Einzelaufträge für diese Art von Sammelaufträgen.\r\n";
							message = message + anzahlZuGross + " von " + selectedRows.Count + " gewählte Sammelaträge haben mehr Einzelaufträge.\r\n";
							message += "Möchten Sie trotzdem versuchen diese Aufträge zu versenden?";
						}
						else
						{
							message = "Ihr Institut unterstützt maximal " + maxEinzel + " Einzelaufträge für diese Art von Sammelaufträgen.\r\n";
							message += "Möchten Sie trotzdem versuchen diesen Auftrag zu versenden?";
						}
						messageBoxResult = MessageBox.Show(message, "Sammelauftrag senden", MessageBoxButton.YesNo);
					}
					// When sending, a Yes to "send anyway" skips this block and returns true. No
					// leads to the split question, and No there returns false.
					if (messageBoxResult == MessageBoxResult.No)
					{
						if (verbose)
						{
							messageBoxResult = MessageBox.Show(message + "Möchten Sie diesen Auftrag in mehrere Sammelaufträge splitten?", "Sammelauftrag aufteilen", MessageBoxButton.YesNo);
						}
						else
						{
							messageBoxResult = MessageBox.Show("Möchten Sie diesen Auftrag in mehrere Sammelaufträge splitten?", "Sammelauftrag senden", MessageBoxButton.YesNo);
						}
						if (messageBoxResult == MessageBoxResult.No)
						{
							return false;
						}
						// Each oversized batch is split into parts of at most maxEinzel. The first
						// failure stops with false.
						foreach (int item2 in zuAufteilen)
						{
							if (!clsSammel.DoSammelAufteilen(maxEinzel, item2))
							{
								return false;
							}
						}
						if (anzahlZuGross == 1)
						{
							if (verbose)
							{
								message = "der Sammelauftrag wurde aufgeteilt.\r\nBitte überprüfen sie diese.";
							}
							else
							{
								message = "der Sammelauftrag wurde aufgeteilt.\r\nBitte überprüfen sie diese und Senden Sie den Auftrag erneut.";
							}
						}
						else
						{
							message = "die Sammelaufträge wurde aufgeteilt.\r\nBitte überprüfen sie diese und Senden Sie die Aufträge erneut.";
						}
						// After splitting, the list is reloaded and the current batch marked
						// again. The method then returns false, so the caller doesn't send the
						// batches yet.
						zeigeDaten();
						grdDaten.SelectRowWithID(clsSammel.gAktSammelID);
						MessageBox.Show(message, "Sammelaufträge aufteilen");
						return false;
					}
				}
				else if (verbose)
				{
					string messageBoxText = "Ihr Institut unterstützt " + maxEinzel + " Einzelaufträge für diese Art von Sammelaufträgen.\r\nEs ist keine Aufteilung nötig";
					MessageBox.Show(messageBoxText, "Sammelauftrag aufteilen");
				}
			}
			return true;
		}

		/// <summary>
		/// Opens the export dialog for the marked batch IDs. After OK it prints the cover sheet and
		/// the payment receipts, if the dialog asked for them.
		/// </summary>
		private void ExportSammel()
		{
			List<int> selectedRows = grdDaten.SelectedRows;
			if (selectedRows.Count >= 1)
			{
				frmSammelExport frmSammelExport = new frmSammelExport(selectedRows);
				frmSammelExport.ShowDialog();
				if (frmSammelExport.DialogResult.Value)
				{
					if (frmSammelExport.DruckBegleitzellt)
					{
						clsSammel.DruckBegleitzettel(selectedRows);
					}
					if (frmSammelExport.DruckZBeleg)
					{
						clsSammel.SammelZahlungsbelegDruck(grdDetails, selectedRows, User.AktivKontoId);
					}
				}
			}
		}

		private void SelectSammelAuftrag(int ID)
		{
			grdDaten.SelectRowWithID(ID);
		}

		/// <summary>
		/// With several batches marked, grdDetails shows their combined details and the current
		/// batch stays as it was. With one batch, it becomes the shared current batch. An ID of 0
		/// or less clears the detail grid.
		/// </summary>
		private void grdDaten_GridClicked(int Row, int ID)
		{
			bSammelTable = true;
			Mouse.OverrideCursor = Cursors.Wait;
			RefreshCommandCaptions(Row);
			if (grdDaten.SelectedRows.Count > 1)
			{
				clsSammel.ZeigeSammelDetails(grdDaten, grdDetails, true, 0);
			}
			else
			{
				clsSammel.gAktSammelID = ID;
				if (clsSammel.gAktSammelID > 0)
				{
					clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift());
                    // Sorting and checking are skipped for large batches: 999 single orders are
                    // sorted, 1000 are not.
                    if (clsSammel.lstSammel.Count < 1000)
						grdDetails_GridSorted();
				}
				else grdDetails.SetItemSource(true);
            }
            Mouse.OverrideCursor = null;
        }

        private void grdDaten_GridDblClicked(int Row, int ID)
		{
			if (grdDaten.RowHeight >= 1.0)
			{
				bSammelTable = true;
				// The double-clicked batch becomes current before Change reads
				// clsSammel.gAktSammelID.
				clsSammel.gAktSammelID = ID;
				Change();
			}
		}

		/// <summary>
		/// Action buttons work on the current batch, or create one first. After the action, the
		/// batch is removed through DeleteSammelWithoutName when nothing changed or when it ended
		/// up empty. Otherwise the list is reloaded with the batch marked.
		/// </summary>
		private void apmButtons_Click(string key)
		{
			bool bChanged = false;
			mbNew = false;
			bool bGut = true;
			// A visible hint means the list is empty, so no batch can be current.
			if (txtNewSammel.Visibility == Visibility.Visible)
			{
				clsSammel.gAktSammelID = 0;
			}
			// In all-accounts mode, no new batch is created. The user is asked to choose an
			// account instead.
			if (User.AlleKonten && (clsSammel.gAktSammelID == 0 || grdDaten.Rows == 0))
			{
				MessageBox.Show("Bitte wählen Sie ein Konto aus");
				return;
			}
			if (clsSammel.gAktSammelID == 0 || grdDaten.Rows == 0)
			{
				// The type of a new batch comes from cboTyp. Index 0 asks with
				// frmSammelHinzufuegen, where Option 2 means not Gutschrift and a cancelled dialog
				// ends the method.
				switch (cboTyp.SelectedIndex)
				{
					case 0:
						{
							frmSammelHinzufuegen frmSammelHinzufuegen = new frmSammelHinzufuegen();
							frmSammelHinzufuegen.ShowDialog();
							if (frmSammelHinzufuegen.DialogResult.Value)
							{
								bGut = frmSammelHinzufuegen.Option != 2;
							}
							else
							{
								return;
							}
							break;
						}
					case 1:
						break;
					case 2:
						bGut = false;
						break;
				}
				if (!clsSammel.SaveNewSammel(bGut))
				{
					return;
				}
				mbNew = true;
			}
			else
			{
				if (User.Is4AugenPrinzip && !clsSammel.CanUserEdit(clsSammel.gAktSammelID))
				{
					return;
				}
				bGut = IsGutschrift();
			}
			switch (key)
			{
				case "Einzel":
					bChanged = Verschieben(clsSammel.eSammelSentModus.Einzel, bGut);
					break;
				case "ZahlungNeu":
					bChanged = ZahlungErfassen(bGut);
					break;
				case "Rechnung":
					bChanged = FaelligeRechnungen();
					break;
				case "MultiPay":
					bChanged = MultiPay(mbNew, bGut);
					break;
				case "Termin":
					bChanged = Verschieben(clsSammel.eSammelSentModus.Termin, bGut);
					break;
				case "Sammel":
					bChanged = VerschiebenSammel(bGut);
					break;
				case "Offen":
					bChanged = VerschiebenSammel(clsSammel.eSammelSentModus.Open, bGut);
					break;
				case "Gesendet":
					bChanged = VerschiebenSammel(clsSammel.eSammelSentModus.Sent, bGut);
					break;
				case "Import":
					bChanged = Verschieben(clsSammel.eSammelSentModus.Datei, bGut);
					break;
			}
			apmButtons.Selected = "";
			if (bChanged)
			{
				// A changed but empty batch is removed. MultiPay is exempt.
				if (grdDetails.Rows == 0 && key != "MultiPay")
				{
					clsSammel.DeleteSammelWithoutName();
					return;
				}
				// A batch created in this click gets UpdateNewSammel before the reload.
				if (mbNew)
				{
					clsSammel.UpdateNewSammel(true);
				}
				zeigeDaten(bSelect: false);
				SelectSammelAuftrag(clsSammel.gAktSammelID);
			}
            else
            {
				clsSammel.DeleteSammelWithoutName();
				zeigeDaten();
            }
        }

		/// <summary>
		/// Sets the title of the "einzel" dock item from the current batch's name, count, formatted
		/// sum and currency. If the batch is not found, the title is "Sammelaufträge".
		/// </summary>
		private void ShowSammelDataInDockBar()
		{
			using (RecordSet recordSet = new RecordSet("SELECT * FROM SammelAufträge WHERE Id = " + clsSammel.gAktSammelID, User.Db))
			{
				recordSet.MoveFirst();
				string title = "Sammelaufträge";
				if (!recordSet.EOF)
				{
					title = (IsGutschrift(clsSammel.gAktSammelID) ? "Sammellastschrift: '" : "Sammelüberweisung: '");
					title = title + recordSet.GetValue("Name") + "' ";
					title = title + recordSet.GetLong("Anzahl") + " Einzelaufträge (";
					title = title + Procs.MibelixProcs.FormatBetrag(recordSet.GetValue("Betrag")) + " ";
					title = title + recordSet.GetValue("Währung") + ")";
				}
				sammel.ItemByKey("einzel").Title = title;
			}
		}

		private bool ZahlungErfassen(bool bGutschrift)
		{
			// The forms take 1 for Gutschrift and 2 otherwise.
			int bModus = bGutschrift ? 1 : 2;
			frmSammelZahlForm frmSammelZahlForm = new frmSammelZahlForm(bModus, clsSammel.gAktSammelID, 0, false);
			frmSammelZahlForm.ShowDialog();
			// Returns the form's Changed flag, not its DialogResult.
			return frmSammelZahlForm.Changed;
		}

		private void grdDetails_GridClicked(int Row, int ID)
		{
			bSammelTable = false;
		}

		private void grdDetails_GridDblClicked(int Row, int ID)
		{
			ChangeOne(Row, ID);
		}

		/// <summary>
		/// Stores the sort column and direction in clsSammel, where grdDetails_GridSorted reads
		/// them.
		/// </summary>
		private void grdDetails_GridSorting(int col, string colName, bool Ascending)
		{
			clsSammel.SortAscending = Ascending;
			clsSammel.SortColName = colName;
			clsSammel.SortColIndex = col;
		}

		private void ChangeEinzel(bool bSingle)
		{
			// Uses the row data of the current detail row as the single order ID.
			int row = grdDetails.Row;
			int rowData = grdDetails.GetRowData(row);
			if (bSingle)
			{
				ChangeOne(row, rowData);
			}
			else
			{
				ChangeAll(row, rowData);
			}
		}

		private void ChangeOne(int Row, int ID)
		{
			if (User.Is4AugenPrinzip)
			{
				string paketSc = clsSammel.GetSignatur(clsSammel.gAktSammelID);
				if (!User.UserCanEdit(paketSc, true))
				{
					return;
				}
			}
			// The edit form opens only when the detail grid's row height is at least 1.0.
			if (!(grdDetails.RowHeight < 1.0))
			{
				bSammelTable = false;
				int bModus = IsGutschrift(clsSammel.gAktSammelID) ? 1 : 2;
				frmSammelZahlForm frmSammelZahlForm = new frmSammelZahlForm(bModus, clsSammel.gAktSammelID, ID, true);
				frmSammelZahlForm.EinzelIDs = clsSammel.EinzelIDs;
				frmSammelZahlForm.ShowDialog();
			}
		}

		private void ChangeAll(int Row, int ID)
		{
			if (User.Is4AugenPrinzip)
			{
				string paketSc = clsSammel.GetSignatur(clsSammel.gAktSammelID);
				if (!User.UserCanEdit(paketSc, true))
				{
					return;
				}
			}
			bSammelTable = false;
			int bModus = IsGutschrift(clsSammel.gAktSammelID) ? 1 : 2;
			// Mass edit over the marked single order IDs. After OK, the batch details are updated,
			// the list is reloaded, and the click handler runs again to reload the singles.
			frmSammelMassen frmSammelMassen = new frmSammelMassen(bModus, clsSammel.gAktSammelID, ID, true, clsSammel.eSammelChangeModus.Sammel);
			List<int> selectedRows = grdDetails.SelectedRows;
			frmSammelMassen.EinzelIDs = selectedRows;
			frmSammelMassen.ShowDialog();
			if (frmSammelMassen.DialogResult.Value)
			{
				clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
				zeigeDaten(bSelect: false);
				grdDaten.SelectRowWithID(clsSammel.gAktSammelID);
				grdDaten_GridClicked(grdDaten.Row, clsSammel.gAktSammelID);
			}
		}

		/// <summary>
		/// Handles the chosen action for the marked single orders. Option 0 deletes them, 1 turns
		/// them into single orders, and 2 and 3 move them to another batch. Afterwards it updates
		/// the source batch and, if positive, the target batch, then reloads.
		/// </summary>
		private void DeleteEinzel()
		{
			try
			{
				if (User.Is4AugenPrinzip)
				{
					string paketSc = clsSammel.GetSignatur(clsSammel.gAktSammelID);
					if (!User.UserCanEdit(paketSc, true))
					{
						return;
					}
				}
				bool bGut = IsGutschrift();
				frmSammelEinzelDelete frmSammelEinzelDelete = new frmSammelEinzelDelete(bGut, grdDetails.SelectedRows.Count > 1);
				frmSammelEinzelDelete.ShowDialog();
				if (frmSammelEinzelDelete.DialogResult.Value)
				{
					int option = frmSammelEinzelDelete.Option;
					int sammelID = frmSammelEinzelDelete.SammelID;
					switch (option)
					{
						case 0:
							DeleteEinzelAuftrag();
							break;
						case 1:
							Einzel2Auftrag();
							break;
						case 2:
							Einzel2Sammel(ref sammelID);
							break;
						case 3:
							Einzel2Sammel(ref sammelID);
							break;
					}
					grdDetails.CollapseOptions();
					// The flag is cleared before UpdateSammelDetails. If it comes back true, the
					// batch counts as gone: its order entry is deleted and row 0 is clicked
					// instead of marking it again.
					clsSammel.mSammelDeleted = false;
					clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
					if (!clsSammel.mSammelDeleted)
					{
						clsSammel.AuftragAktualisieren(clsSammel.gAktSammelID);
					}
					else
					{
						User.Db.Execute("Delete from Aufträge where SammelID = " + clsSammel.gAktSammelID);
					}
					if (sammelID > 0)
					{
						clsSammel.UpdateSammelDetails(sammelID);
					}
					// The target batch's order entry is refreshed only when it differs from the
					// current batch.
					if (sammelID != clsSammel.gAktSammelID)
					{
						clsSammel.AuftragAktualisieren(sammelID);
					}
					zeigeDaten(bSelect: false);
					if (clsSammel.mSammelDeleted)
					{
						grdDaten.Row = 0;
						grdDaten_GridClicked(0, grdDaten.GetRowData(0));
					}
					else
					{
						grdDaten.SelectRowWithID(clsSammel.gAktSammelID);
					}
					clsSammel.ZeigeEinzelDaten(grdDetails, clsSammel.gAktSammelID, IsGutschrift());
				}
				clsAnzeige.ZeigeAnzahlAufträge();
				clsAnzeige.ZeigeAnzahlSammelAuftr();
				Global.MainWin.RefreshKonten(false);
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "DeleteEinzel");
				// The error is shown and rethrown. The flag reset below then runs only on success.
				throw;
			}
			clsSammel.mSammelDeleted = false;
		}

		/// <summary>
		/// Used by Delete for whole batches, where ID is the batch ID. Only the first call shows
		/// the dialog. Its answers are stored in the mFirstDelete fields and reused for the rest of
		/// the run. A cancelled dialog returns false and stops Delete.
		/// </summary>
		private bool DeleteEinzel(bool bGut, int ID, bool bFirst)
		{
			try
			{
				if (User.Is4AugenPrinzip)
				{
					string paketSc = clsSammel.GetSignatur(clsSammel.gAktSammelID);
					if (!User.UserCanEdit(paketSc, true))
					{
						return false;
					}
				}
				if (bFirst)
				{
					frmSammelEinzelDelete frmSammelEinzelDelete = new frmSammelEinzelDelete(bGut, ID);
					frmSammelEinzelDelete.ShowDialog();
					mFirstDeleteDialogResult = frmSammelEinzelDelete.DialogResult.Value;
					mFirstDeleteOption = frmSammelEinzelDelete.Option;
					mFirstDeleteSammelID = frmSammelEinzelDelete.SammelID;
				}
				if (mFirstDeleteDialogResult)
				{
					switch (mFirstDeleteOption)
					{
						// Any other option, 2 included, leaves the single orders untouched and
						// returns true, so Delete still removes the batch.
						default:
							return true;
						case 0:
							User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID=" + ID);
							return true;
						case 1:
							using (RecordSet recordSet = new RecordSet("Select * from SammelEinzel where SammelID = " + ID, User.Db))
							{
								recordSet.MoveFirst();
								if (!recordSet.EOF)
								{
									// The execution date and account come from rsSammel as loaded
									// by the last zeigeDaten. Converting the singles and deleting
									// them run inside one transaction.
									rsSammel.MoveFirst();
									rsSammel.Find("ID", ID.ToString());
									if (!rsSammel.EOF)
									{
										string ausfDatum = rsSammel.GetValue("AusfDatum");
										string kontoText = rsSammel.GetValue("KontoID");
										int.TryParse(kontoText, out int result);
										User.Db.BeginTrans();
										while (!recordSet.EOF)
										{
											clsSammel.Einzel2Auftrag(recordSet, result, ausfDatum);
											recordSet.MoveNext();
										}
										User.Db.Execute("DELETE FROM SammelEinzel WHERE SammelID=" + ID);
									}
									User.Db.CommitTrans();
								}
							}
							return true;
						case 3:
							// Option 3 moves the singles to the batch chosen in the dialog and
							// updates that batch's details.
							User.Db.Execute("Update SammelEinzel Set SammelID = " + mFirstDeleteSammelID + " WHERE SammelID=" + ID);
							clsSammel.UpdateSammelDetails(mFirstDeleteSammelID);
							return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "DeleteEinzel");
				return false;
			}
		}

		/// <summary>
		/// Deletes the marked singles of the current batch. Marked IDs that Find doesn't reach are
		/// skipped.
		/// </summary>
		private void DeleteEinzelAuftrag()
		{
			List<int> selectedRows = grdDetails.SelectedRows;
			using (RecordSet recordSet = new RecordSet("Select * from SammelEinzel where SammelID = " + clsSammel.gAktSammelID, User.Db))
			{
				recordSet.MoveFirst();
				foreach (int item in selectedRows)
				{
					recordSet.Find("ID", item.ToString());
					if (!recordSet.EOF)
					{
						recordSet.Delete(true);
					}
				}
			}
		}

		private void Einzel2Auftrag()
		{
			List<int> selectedRows = grdDetails.SelectedRows;
			int row = grdDaten.Row;
			// Date and account come from the marked grdDaten row. A single is removed from the
			// batch only when Einzel2Auftrag reports success.
			string ausfDatum = grdDaten.GetText(row, "Ausführungs-Datum");
			string konto = grdDaten.GetText(row, "Konto");
			int.TryParse(konto, out int kontoID);
			using (RecordSet recordSet = new RecordSet("Select * from SammelEinzel where SammelID = " + clsSammel.gAktSammelID, User.Db))
			{
				recordSet.MoveFirst();
				foreach (int item in selectedRows)
				{
					recordSet.Find("ID", item.ToString());
					if (!recordSet.EOF && clsSammel.Einzel2Auftrag(recordSet, kontoID, ausfDatum))
					{
						recordSet.Delete(true);
					}
				}
			}
		}

		/// <summary>
		/// Moves the marked singles to batch sID. A negative sID first creates a new batch through
		/// frmSammelNeu and takes its ID from clsSammel.gAktSammelID. If that dialog is cancelled,
		/// the old current batch is restored and nothing moves. On return, sID tells the caller the
		/// target, and the current batch is the source again.
		/// </summary>
		private void Einzel2Sammel(ref int sID)
		{
			bool bSelbe = sID == clsSammel.gAktSammelID;
			int alteSammelID = clsSammel.gAktSammelID;
			if (sID < 0)
			{
				frmSammelNeu frmSammelNeu = new frmSammelNeu(IsGutschrift(alteSammelID));
				frmSammelNeu.ShowDialog();
				if (frmSammelNeu.DialogResult.Value)
				{
					sID = clsSammel.gAktSammelID;
				}
				else
				{
					clsSammel.gAktSammelID = alteSammelID;
					return;
				}
			}
			List<int> selectedRows = grdDetails.SelectedRows;
			using (RecordSet recordSet = new RecordSet("Select * from SammelEinzel where SammelID = " + alteSammelID, User.Db))
			{
				recordSet.MoveFirst();
				foreach (int item in selectedRows)
				{
					recordSet.Find("ID", item.ToString());
					if (!recordSet.EOF)
					{
						recordSet.SetLong("SammelID", sID);
						recordSet.Update();
					}
				}
			}
			if (bSelbe)
			{
				sID = clsSammel.gAktSammelID;
			}
			clsSammel.gAktSammelID = alteSammelID;
		}

		private void Copy()
		{
			List<int> selectedRows = grdDaten.SelectedRows;
			string name = "";
			string refNr = "";
			int neueID = 0;
			// Copies each marked batch with its name and RefNr. Only the last copy's new ID is
			// marked after the reload. If no batch was found, neueID stays 0.
			foreach (int item in selectedRows)
			{
				using (RecordSet recordSet = new RecordSet("Select * from Sammelaufträge where ID = " + item, User.Db))
				{
					recordSet.MoveFirst();
					if (!recordSet.EOF)
					{
						name = recordSet.GetValue("Name");
						refNr = recordSet.GetValue("RefNr");
						neueID = clsSammel.CopySammel(item, name, refNr);
					}
				}
			}
			zeigeDaten(bSelect: false);
			grdDaten.SelectRowWithID(neueID);
		}

		private void SammelAufteilen()
		{
			CheckSammelAufteilung(verbose: true);
		}

		private void SammelToClipboard()
		{
            // Needs both rights. WriteXML's result decides which message appears.
            if (MibelixOption.Rechte.HasRight((MibelixOption.mibelixRights)3, -1) && MibelixOption.Rechte.HasRight((MibelixOption.mibelixRights)7, -1))
            {
                if (clsSammel.WriteXML(clsSammel.gAktSammelID, IsGutschrift(clsSammel.gAktSammelID), "", true))
                {
                    MessageBox.Show("Der Sammelaftrag wurde im XML Format in die Zwischenablage kopiert.", "Sammelauftrag in Zwischenablage kopieren");
                }
                else
                {
                    MessageBox.Show("Der Sammelauftrag konnte nicht in die Zwischenablage kopiert werden!", "Sammelauftrag in Zwischenablage kopieren");
                }
            }
            else
            {
                MessageBox.Show("Sie haben nicht die nötige Rechte diese auszuführen!", "Sammelauftrag in die Zwischenablage kopieren");
            }
        }

		private void ToggleDoppelAuftrag()
		{
			mDouble = !mDouble;
			MibelixOption.Serializer.CurUser.Option.Flag.SammelCheckDoppel = mDouble;
			// Re-runs the click so the details are checked again with the new setting.
			grdDaten_GridClicked(grdDaten.Row, clsSammel.gAktSammelID);
		}

		private bool FaelligeRechnungen()
		{
			// Always returns true, so apmButtons_Click treats the action as a change even after a
			// cancel. The current ID is restored after the reload and marked again.
			frmSammelRechnung frmSammelRechnung = new frmSammelRechnung(clsSammel.gAktSammelID, bMulti: true);
			frmSammelRechnung.ShowDialog();
			if (frmSammelRechnung.DialogResult.Value)
			{
				int gAktSammelID = clsSammel.gAktSammelID;
				zeigeDaten(bSelect: false);
				clsSammel.gAktSammelID = gAktSammelID;
				grdDaten.SelectRowWithID(gAktSammelID);
			}
			return true;
		}

		private bool MultiPay(bool NewSammel, bool bGutschrift)
		{
			// DoChooseSammel may create or switch the batch and sets bGutschrift to match it.
			if (!DoChooseSammel(clsSammel.eSammelSentModus.MultiPay, ref bGutschrift))
			{
				return false;
			}
			int sammelModus = bGutschrift ? 1 : 2;
			// A new batch starts without a name. The account comes from the marked row, or from
			// the active account when that cell holds no number.
			string sammelName = NewSammel ? "" : grdDaten.GetText(grdDaten.Row, "Name");
			int kontoID = 0;
			if (!int.TryParse(grdDaten.GetText(grdDaten.Row, "Konto"), out kontoID))
			{
				kontoID = User.Konten.AktivKontoID;
			}
			frmSammellauf sammellauf = new frmSammellauf(User.Db, sammelModus, 1, clsSammel.gAktSammelID, sammelName, kontoID);
			sammellauf.ShowDialog();
			if (sammellauf.Result == "OK")
			{
				clsSammel.UpdateSammelDetails(clsSammel.gAktSammelID);
				Aktualisiere();
				return true;
			}
			return false;
		}

		private bool Verschieben(clsSammel.eSammelSentModus mod, bool bGutschrift)
		{
			// DoChooseSammel acts only for Datei and MultiPay; other modes pass straight to the
			// move dialog.
			if (!DoChooseSammel(mod, ref bGutschrift))
			{
				return false;
			}
			frmSammelVerschieben frmSammelVerschieben = new frmSammelVerschieben(mod, User.AktivKontoId, bGutschrift);
			frmSammelVerschieben.ShowDialog();
			return frmSammelVerschieben.DialogResult.Value;
		}

		private bool VerschiebenSammel(clsSammel.eSammelSentModus mod, bool bGutschrift)
		{
			frmSammelSent frmSammelSent = new frmSammelSent(mod, bGutschrift);
			frmSammelSent.ShowDialog();
			return frmSammelSent.Changed;
		}

		private bool VerschiebenSammel(bool bGutschrift)
		{
			frmSammelSent frmSammelSent = new frmSammelSent(bGutschrift);
			frmSammelSent.ShowDialog();
			return frmSammelSent.Changed;
		}

		/// <summary>
		/// Lets the user pick the target batch for file import and MultiPay, unless a batch was
		/// just created. Option 0 keeps the current batch, 1 and 2 save a new batch (Gutschrift or
		/// not), and 3 takes an existing one. Each switch saves the ID around zeigeDaten and marks
		/// it again. false means abort.
		/// </summary>
		private bool DoChooseSammel(clsSammel.eSammelSentModus mod, ref bool bGutschrift)
		{
			if ((mod == clsSammel.eSammelSentModus.Datei || mod == clsSammel.eSammelSentModus.MultiPay) && !mbNew)
			{
				int gAktSammelID = 0;
				frmSammelHinzufuegen frmSammelHinzufuegen = new frmSammelHinzufuegen(IsGutschrift(), txtNewSammel.Visibility != Visibility.Visible);
				frmSammelHinzufuegen.ShowDialog();
				if (frmSammelHinzufuegen.DialogResult.Value)
				{
					switch (frmSammelHinzufuegen.Option)
					{
						case 0:
							if (User.Is4AugenPrinzip && !clsSammel.CanUserEdit(clsSammel.gAktSammelID))
							{
								return false;
							}
							return true;
						case 1:
							if (!clsSammel.SaveNewSammel(true))
							{
								return false;
							}
							mbNew = true;
							gAktSammelID = clsSammel.gAktSammelID;
							zeigeDaten(bSelect: false);
							clsSammel.gAktSammelID = gAktSammelID;
							SelectSammelAuftrag(gAktSammelID);
							bGutschrift = true;
							return true;
						case 2:
							if (!clsSammel.SaveNewSammel(false))
							{
								return false;
							}
							mbNew = true;
							gAktSammelID = clsSammel.gAktSammelID;
							zeigeDaten(bSelect: false);
							clsSammel.gAktSammelID = gAktSammelID;
							SelectSammelAuftrag(gAktSammelID);
							bGutschrift = false;
							return true;
						case 3:
							clsSammel.gAktSammelID = frmSammelHinzufuegen.SammelID;
							if (User.Is4AugenPrinzip && !clsSammel.CanUserEdit(clsSammel.gAktSammelID))
							{
								return false;
							}
							gAktSammelID = clsSammel.gAktSammelID;
							zeigeDaten(bSelect: false);
							clsSammel.gAktSammelID = gAktSammelID;
							SelectSammelAuftrag(gAktSammelID);
							bGutschrift = IsGutschrift(gAktSammelID);
							return true;
						default:
							return false;
					}
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// A filtered cboTyp decides directly: 1 is true, 2 is false. Otherwise the Kennung is
		/// looked up in the Gutschrift group string. Example: "HKCME" occurs in it and gives true;
		/// "HKDME" doesn't and gives false. ID 0 reads the Typ cell of the marked row, and an ID
		/// missing from rsSammel gives true.
		/// </summary>
		private bool IsGutschrift(int ID = 0)
		{
			switch (cboTyp.SelectedIndex)
			{
				case 1:
					return true;
				case 2:
					return false;
			}
			if (ID == 0)
			{
				string typ = grdDaten.GetText(grdDaten.Row, "Typ");
				string str = "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ";
                return str.IndexOf(typ) > -1;
			}
			rsSammel.Find("ID", ID.ToString());
			if (!rsSammel.EOF)
			{
				string value = rsSammel.GetValue("Kennung");
				string str = "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ";
				return str.IndexOf(value) > -1;
			}
			return true;
		}

		private void Sammelbestand()
		{
			try
			{
				frmSammelBestand frmSammelBestand = new frmSammelBestand();
				frmSammelBestand.ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "Sammelbestand anzeigen");
			}
		}

		private void tbUnten_Popup(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent)
		{
			// The toolbar popup follows the grid used last. The singles menu appears only when
			// exactly one batch is marked; otherwise nothing is set.
			if (bSammelTable)
			{
				ShowPopupSammel(key, clickEvent, bGrid: false);
			}
            else if (grdDaten.SelectedRows.Count == 1)
            {
				ShowPopupEinzel(key, clickEvent, bGrid: false);
            }
        }

		private void grdDaten_Popup(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent)
		{
			ShowPopupSammel(key, clickEvent);
		}

		private void grdDetails_Popup(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent)
		{
			if (grdDaten.SelectedRows.Count == 1)
			{
				ShowPopupEinzel(key, clickEvent);
			}
		}

		/// <summary>
		/// Builds the batch context menu. Its keys are handled in PopupClick. Conversion, splitting
		/// and clipboard export are offered only for a single batch. bGrid decides whether the menu
		/// goes to grdDaten or the toolbar.
		/// </summary>
		private void ShowPopupSammel(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
		{
			Procs.MibelixContextMenu mibelixContextMenu = new Procs.MibelixContextMenu(clickEvent);
			bool bMehrere = grdDaten.SelectedRows.Count > 1;
			string text = bMehrere ? "Sammelaufträge" : "Sammelauftrag";
			mibelixContextMenu.AddMenu("Löschen", "delete");
			mibelixContextMenu.AddMenu("Ändern", "change");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu(text + " zu Auftragsliste hinzufügen", "auftrag");
			if (!bMehrere)
			{
				if (IsGutschrift())
				{
					mibelixContextMenu.AddMenu("Sammelüberweisung in eine Sammellastschrift umwandeln", "gutlas");
				}
				else
				{
					mibelixContextMenu.AddMenu("Sammellastschrift in eine Sammelüberweisung umwandeln", "gutlas");
				}
				mibelixContextMenu.AddSeparator();
				mibelixContextMenu.AddMenu("Sammelauftrag anhand Bankvorgaben in mehrere Sammelaufträge aufteilen", "aufteilen");
			}
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu(text + " als gesendet markieren", "send");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu("Gesendete Sammelaufträge verwalten", "sent");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu("Terminbestand online verwalten", "termin");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu(text + " kopieren", "copy");
			if (!bMehrere)
			{
				mibelixContextMenu.AddMenu("Markierten Sammelauftrag in Zwischenablage kopieren", "clipboard");
			}
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu(text + " als csv exportieren", "csv");
			mibelixContextMenu.AddMenu("Drucken", "print");
			mibelixContextMenu.AddCheckBox("Warnen bei doppelten Einzelaufträgen", "doppel", mDouble);
			if (bGrid)
			{
				grdDaten.CtxMenu = mibelixContextMenu.GetContextMenu;
			}
			else
			{
				tbUnten.SetContextMenu(mibelixContextMenu.GetContextMenu);
			}
		}

		private void ShowPopupEinzel(string key, Procs.MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true)
		{
			Procs.MibelixContextMenu mibelixContextMenu = new Procs.MibelixContextMenu(clickEvent);
			// "Verschieben" uses key "delete_e" and opens the DeleteEinzel dialog, which offers
			// delete, convert and move.
			mibelixContextMenu.AddMenu("Verschieben", "delete_e");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu("Einzelne Aufträge ändern", "changeone");
			mibelixContextMenu.AddMenu("Massenänderungen", "changeall");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu("Einzelaufträge als csv exportieren", "csv_e");
			mibelixContextMenu.AddSeparator();
			mibelixContextMenu.AddMenu("Einzelaufträge drucken", "print_e");
			if (bGrid)
			{
				grdDetails.CtxMenu = mibelixContextMenu.GetContextMenu;
			}
			else
			{
				tbUnten.SetContextMenu(mibelixContextMenu.GetContextMenu);
			}
		}

		private void PopupClick(string key)
		{
			switch (key)
			{
				case "delete":
					Delete();
					break;
				case "change":
					Change();
					break;
				case "auftrag":
					// "auftrag" only queues the batches. Sending happens from the toolbar.
					Senden(bSend: false);
					break;
				case "gutlas":
					ConvertGutToLastschrift();
					break;
				case "send":
					AsSent();
					break;
				case "sent":
					VerschiebenSammel(clsSammel.eSammelSentModus.Nothing, IsGutschrift());
					break;
				case "termin":
					Sammelbestand();
					break;
				case "copy":
					Copy();
					break;
				case "clipboard":
					SammelToClipboard();
					break;
				case "csv":
					grdDaten.ExportCSV(false);
					break;
				case "print":
					Drucken();
					break;
				case "doppel":
					ToggleDoppelAuftrag();
					break;
				case "strgc":
					grdDaten.STRGC();
					break;
				case "aufteilen":
					SammelAufteilen();
					break;
				case "delete_e":
					DeleteEinzel();
					break;
				case "changeone":
					ChangeEinzel(bSingle: true);
					break;
				case "changeall":
					ChangeEinzel(bSingle: false);
					break;
				case "csv_e":
					grdDetails.ExportCSV(false);
					break;
				// Both print keys call Drucken, which picks batches or singles by bSammelTable.
				case "print_e":
					Drucken();
					break;
			}
		}

		private void grdDaten_GridAfterEdit(int row, int col, string NewText)
		{
		}

		/// <summary>
		/// For both "tabanpassen" and "tabsuche", any item key other than "sammel" acts on
		/// grdDetails.
		/// </summary>
		private void sammel_MenuClick(string ItemKey, string MenuKey)
		{
			if (MenuKey == "tabanpassen")
			{
				if (ItemKey == "sammel")
				{
					grdDaten.ZeigeOptions();
				}
				else
				{
					grdDetails.ZeigeOptions();
				}
			}
			else if (MenuKey == "tabsuche")
			{
				if (ItemKey == "sammel")
				{
					grdDaten.Search();
				}
				else
				{
					grdDetails.Search();
				}
			}
		}

		private void DruckSammel(DruckOptionen opt)
		{
			List<int> list = new List<int>();
			// "Alle" collects the row data of every grdDaten row; otherwise the marked batch IDs
			// are used.
			if (opt.Bereich == DruckBereich.Alle)
			{
				for (int i = 0; i < grdDaten.Rows; i++)
				{
					list.Add(grdDaten.GetRowData(i));
				}
			}
			else
			{
				list = grdDaten.SelectedRows;
			}
			// Einzelnachweise prints each batch's single orders; any other layout prints the batch
			// list.
			if (opt.Darstellung == DruckDarstellung.Einzelnachweise)
			{
				clsSammel.DruckSammel(grdDetails, opt, rsSammel, list);
			}
			else
			{
				clsSammel.DruckSammelListe(grdDaten, opt, rsSammel, list);
			}
		}

		private void DruckEinzel(DruckOptionen opt)
		{
			List<int> list = new List<int>();
			// clsSammel.bGutschrift is set before printing, and the ID list comes from grdDetails.
			clsSammel.bGutschrift = IsGutschrift(clsSammel.gAktSammelID);
			if (opt.Bereich == DruckBereich.Alle)
			{
				for (int i = 0; i < grdDetails.Rows; i++)
				{
					list.Add(grdDetails.GetRowData(i));
				}
			}
			else
			{
				list = grdDetails.SelectedRows;
			}
			clsSammel.DruckEinzel(grdDetails, opt, list);
		}

        /// <summary>
        /// Sorts the current batch's single order list in clsSammel and redisplays it through
        /// PruefeEinzelAuftraege. If no column is stored yet, the grid's own sort column and
        /// direction are used. Example: "Betrag" descending orders by amount from high to low. A
        /// column not handled here, such as "Kategorie", sorts by ID.
        /// </summary>
        private void grdDetails_GridSorted()
        {
			if (clsSammel.gAktSammelID <= 0)
			{
				grdDetails.SetItemSource(true);
				return;
			}
            List<SammelVergleich> list = new List<SammelVergleich>();
            if (string.IsNullOrEmpty(clsSammel.SortColName))
            {
                clsSammel.SortColName = grdDetails.SortColumn;
                clsSammel.SortAscending = grdDetails.SortAscending;
            }
			switch (clsSammel.SortColName)
			{
				case "Betrag":
					if (clsSammel.SortAscending)
					{
						list = (from si in clsSammel.lstSammel
							orderby si.Betrag
							select si).ToList();
						break;
					}
					list = (from si in clsSammel.lstSammel
						orderby si.Betrag descending
						select si).ToList();
					break;
				case "BIC":
					if (clsSammel.SortAscending)
					{
						list = (from si in clsSammel.lstSammel
							orderby si.BIC
							select si).ToList();
						break;
					}
					list = (from si in clsSammel.lstSammel
						orderby si.BIC descending
						select si).ToList();
					break;
				case "IBAN":
					if (clsSammel.SortAscending)
					{
						list = (from si in clsSammel.lstSammel
							orderby si.IBAN
							select si).ToList();
						break;
					}
					list = (from si in clsSammel.lstSammel
						orderby si.IBAN descending
						select si).ToList();
					break;
				case "Verwendungszweck":
					if (clsSammel.SortAscending)
					{
						list = (from si in clsSammel.lstSammel
							orderby si.VWZ
							select si).ToList();
						break;
					}
					list = (from si in clsSammel.lstSammel
						orderby si.VWZ descending
						select si).ToList();
					break;
				case "Name":
					if (clsSammel.SortAscending)
					{
						list = (from si in clsSammel.lstSammel
							orderby si.Name
							select si).ToList();
						break;
					}
					list = (from si in clsSammel.lstSammel
						orderby si.Name descending
						select si).ToList();
					break;
				case "Mandatsreferenz":
					if (clsSammel.SortAscending)
					{
						list = (from si in clsSammel.lstSammel
							orderby si.Mandat
							select si).ToList();
						break;
					}
					list = (from si in clsSammel.lstSammel
						orderby si.Mandat descending
						select si).ToList();
					break;
				default:
					if (clsSammel.SortAscending)
					{
						list = (from si in clsSammel.lstSammel
							orderby si.ID
							select si).ToList();
						break;
					}
					list = (from si in clsSammel.lstSammel
						orderby si.ID descending
						select si).ToList();
					break;
			}
			clsSammel.lstSammel = list;
			// The sorted list replaces clsSammel.lstSammel before display. The check receives the
			// same captions as the constants at the top, the inverted type flag and the duplicate
			// option.
			clsSammel.PruefeEinzelAuftraege(grdDetails, "IBAN", "BIC", "Mandatsreferenz", "Betrag", "Verwendungszweck", !IsGutschrift(0), false, mDouble, true);
		}

		private void MibelixPageBase_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Delete removes marked batches or marked singles, depending on bSammelTable.
			if (e.Key == Key.Delete)
			{
				if (bSammelTable)
				{
					Delete();
				}
				else
				{
					DeleteEinzel();
				}
			}
		}

		private void grdDaten_AfterDragDrop(int from, int to, int ID)
		{
		}
	}
}
