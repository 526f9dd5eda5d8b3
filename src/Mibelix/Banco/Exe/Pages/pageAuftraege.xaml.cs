/*
 * Shows a WPF page that lists either open or already sent payment orders, for the active account
 * or for all accounts, with a details pane beside the grid. The constructor fixes the mode and
 * builds the toolbar. The Loaded handler restores the filters and calls zeigeDaten, which refills
 * the grid and the shared recordset mrsDaten. Selection changes go through zeigeDetails, which
 * shows either one order's details or the sums of several. Toolbar buttons, context menus, the
 * hotkey and double clicks all lead to actions that find an order with sucheAuftrag, which moves
 * mrsDaten's current record, then edit it and refresh with zeigeDaten.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Procs;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pageAuftraege.xaml
    /// </summary>
    public partial class pageAuftraege : MibelixPageBase
    {
        /// <summary>
        /// Fixed by the constructor argument: true means the page shows sent orders, false means
        /// open orders. Almost every method branches on it.
        /// </summary>
        private bool mbAlteAufträge;
        /// <summary>
        /// Set only at the end of the Loaded handler. Until then zeigeDaten and
        /// cboArt_SelectionChanged do nothing, so restoring the combo box index during loading
        /// neither refills the grid nor writes the setting back.
        /// </summary>
        private bool mbLoaded;
        /// <summary>
        /// Filled as an out value by GridFillAuftr. zeigePopup uses it to enable the menu item that
        /// shows the last send report.
        /// </summary>
        private bool mbBericht;
        /// <summary>
        /// True only while exactly one order is selected and that order has a nonzero SammelID.
        /// zeigePopup then adds the item for the collective order details.
        /// </summary>
        private bool mbSammel;

        /// <summary>
        /// True when the last fill of the grid returned no data. It switches zeigeDetails and
        /// Status into their empty-list behaviour.
        /// </summary>
        private bool bKeineDaten = false;
        /// <summary>
        /// Holds the records behind the grid. It is replaced on every zeigeDaten. Its current
        /// record is shared state: sucheAuftrag moves it, and zeigeCmdStatus, the details fill,
        /// Status and SendSelected read or write whatever record it points to.
        /// </summary>
        private Mibelix.Banco.Db.RecordSet mrsDaten;

        /// <summary>
        /// Start and end of the period filter. Both stay empty until cboZeitraum reports a change,
        /// and only that handler sets them.
        /// </summary>
        private string mVon = "";
        private string mBis = "";
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="AlteAuftraege">Handle to read old orders</param>
        public pageAuftraege(bool AlteAuftraege)
        {
            // The XAML controls must exist before the dock, the toolbar and the other controls can
            // be set up.
            this.InitializeComponent();
            //
            dock.Init(spDock, spHeader);
            //
            mbAlteAufträge = AlteAuftraege;
            // The page identifier is chosen from the mode and passed to the main menu, so the menu
            // reflects which of the two order lists is open.
            if (AlteAuftraege)
                Page = MibelixOption.mibelixPages.PageOldOrders;
            else
                Page = MibelixOption.mibelixPages.PageNewOrders;
            // Page must already be set here, because the main menu gets the value that was just
            // chosen.
            Global.MainWin.mainMenu.Page = Page;
            //
            tbUnten.Add("_Senden", "send", "senden", "Alle freigegebenen Aufträge senden");
            // The key argument ("send", "status", "edit", "delete") is what tbUnten_Click switches
            // on and what EnableButton and Button look up later.
            tbUnten.Add("Sperren", "status", "sperren", "Markierte Aufträge zurückstellen/sperren");
            // The edit button is only ever enabled for open orders with exactly one selection; see
            // zeigeDetails and Zeige.
            tbUnten.Add("_Ändern", "edit", "edit", "Markierten Auftrag ändern");
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Aufträge löschen");
            // This button opens a popup built by tbUnten_Popup, not a direct action, so
            // tbUnten_Click has no case for its key.
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");

            // Called with false before any data is shown. SendSelected and Status call it the same
            // way around their own work.
            clsGVs.NeueAuftraegeOK(false);
            // Edit, status and delete start disabled, because nothing is selected before the grid
            // is filled.
            keineAuswahl();
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The details grid must be initialised before zeigeDaten fills it through
            // zeigeDetails.
            grdDetails.Init(MibelixGridBase.eModus.Details);
            //
            if (mbAlteAufträge)
            {
                // Restores the saved order type filter. Sent and open orders keep separate
                // settings, and cboArt_SelectionChanged writes back to the matching one.
                cboArt.SelectedIndex = MibelixOption.Setting.AnzeigeGesendeteAuftraege;
                // The period selector applies only to sent orders. A width of 260 shows its column
                // and a width of 0 hides it for open orders.
                rowZeitraum.Width = new GridLength(260);
                // Restoring the saved period range here also sets the range whose dates
                // CboZeitraum_SelectionChanged reads.
                cboZeitraum.BereichNumber = MibelixOption.Setting.GesendeteAuftrZeitraum;
            }
            else
            {
                // Assigning the index can raise cboArt_SelectionChanged, but mbLoaded is still
                // false, so the grid is not filled twice.
                cboArt.SelectedIndex = MibelixOption.Setting.AnzeigeOffeneAuftraege;
                rowZeitraum.Width = new GridLength(0);
            }
            //
            mbLoaded = true;
            // zeigeDaten runs before Zeige, so the toolbar labels Zeige sets are applied to a grid
            // that already holds data.
            zeigeDaten();
            Zeige();
        }

        public override bool PageClosing()
        {
            // Always returns true, so the page never blocks being closed.
            return true;
        }

        public override void Drucken()
        {
            // Printing needs the print permission. Without it the call does nothing.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Drucken))
            {
                // The second argument tells the dialog whether a selection exists, so it can offer
                // to print only the selected rows.
                DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.ModusDataGrid, grdDaten.SelectedRows.Count > 0);

                // The user cancelled the print dialog.
                if (!opt.Result) return;

                // A recordset is empty only when it is at both BOF and EOF, so this goes on
                // whenever there is at least one order.
                if (!mrsDaten.BOF | !mrsDaten.EOF)
                {
                    // The details layout is printed from the recordset by DruckeDetails. Every
                    // other layout prints the grid itself.
                    if (opt.Darstellung == DruckDarstellung.Details)
                    {
                        DruckeDetails(opt);
                    }
                    else
                    {
                        string strEart;
                        // The heading names the list that is shown, and is also passed as the
                        // single title entry for the grid printout.
                        if (mbAlteAufträge) strEart = "Gesendete Aufträge";
                        else strEart = "Offene Aufträge";
                        string[] Eart = { strEart };
                        string[] Header;
                        // With all accounts shown, the header is built for all accounts and
                        // includes the list heading. Otherwise the standard header is used.
                        if (User.AlleKonten) Header = clsDruck.GetHeaderAlleKonten(strEart);
                        else Header = clsDruck.GetHeader();
                        string[] Footer = clsDruck.GetFooter();
                        // An empty legend, because this printout has no legend lines.
                        string[] Legende = { };

                        grdDaten.Druck(opt, Header, Eart, Footer, Legende);
                    }
                }
            }
        }

        /// <summary>
        /// Switching accounts changes which orders belong on the page, so the whole list is
        /// reloaded.
        /// </summary>
        public override void KontoChanged()
        {
            zeigeDaten();
        }

        /// <summary>
        /// Stellt den Datensatz in der Tabelle Aufträge dar.
        /// </summary>
        private void zeigeDaten()
        {
            // Does nothing before the Loaded handler has run, because the dock items, combo boxes
            // and grid are not set up yet.
            if (mbLoaded && grdDaten != null)
            {
                // The title keeps a trailing space. It becomes "... für alle Konten" when all
                // accounts are shown, and is replaced entirely when there is no active account.
                string title = "";
                if (mbAlteAufträge) title = "Gesendete Aufträge ";
                else title = "Offene Aufträge ";
                string auftrArt = "";

                if (User.AlleKonten)
                {
                    title += "für alle Konten";
                }
                else
                {
                    if (User.AktivKonto == null)
                    {
                        title = "Es sind keine Konten vorhanden";
                    }
                }
                // Dock item 0 holds the order grid and dock item 1 holds the details pane; see
                // zeigeDetails.
                dock.Items[0].Title = title;

                // Maps the combo index to an order type code passed to GridFillAuftr. Index 0, and
                // any index outside 0 to 8, leaves the code empty.
                switch (cboArt.SelectedIndex)
                {
                    case 0: auftrArt = ""; break;
                    case 1: auftrArt = "HKCCS"; break;
                    case 2: auftrArt = "HKDA%"; break;
                    case 3: auftrArt = "HKTU%"; break;
                    case 4: auftrArt = "HKLAS"; break;
                    case 5: auftrArt = "HKSUB"; break;
                    case 6: auftrArt = "HKSLA"; break;
                    case 7: auftrArt = "HKAUB"; break;
                    case 8: auftrArt = "HKKAZ"; break;
                }

                // The previous recordset is closed before GridFillAuftr creates a new one through
                // the ref parameter.
                if (mrsDaten != null) mrsDaten.Close();

                // Returns true when orders were found. It also passes the mode, the account scope,
                // the type code and the period limits mVon and mBis.
                if (clsGrid.GridFillAuftr(grdDaten, ref mrsDaten, mbAlteAufträge, User.AlleKonten, auftrArt, out mbBericht, 0, false, false, mVon, mBis))
                {
                    bKeineDaten = false;
                    // After a refill no row is selected yet, so edit and delete stay off until
                    // zeigeDetails enables them for a selection.
                    tbUnten.EnableButton("edit", false);
                    tbUnten.EnableButton("delete", false);
                    zeigeDetails();
                }
                else
                {
                    // With no data, edit, status and delete are all disabled, and the details pane
                    // only shows its plain title.
                    bKeineDaten = true;
                    keineAuswahl();
                    zeigeDetails();
                }
                // Sending is never possible from the sent orders list. For open orders it is
                // possible whenever at least one order is listed.
                if (mbAlteAufträge)
                {
                    tbUnten.EnableButton("send", false);
                }
                else
                {
                    tbUnten.EnableButton("send", !bKeineDaten);
                }
            }
        }

        private void cboArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored during loading, so the saved value is not written back while it is being
            // restored.
            if (mbLoaded)
            {
                zeigeDaten();
                if (mbAlteAufträge)
                {
                    // The new index is stored only after the grid has been refilled with it, in
                    // the setting for the current mode.
                    MibelixOption.Setting.AnzeigeGesendeteAuftraege = cboArt.SelectedIndex;
                }
                else
                {
                    MibelixOption.Setting.AnzeigeOffeneAuftraege = cboArt.SelectedIndex;
                }
            }
        }

		/// <summary>
		/// Handles the keys given to the toolbar buttons in the constructor. These keys are lower
		/// case, unlike the keys PopupClick handles.
		/// </summary>
		private void tbUnten_Click(string key)
		{
			switch (key)
			{
				case "status":
					Status();
					break;
				case "edit":
					this.Edit();
					break;
				case "delete":
					this.Loeschen();
					break;
				case "send":
					this.Send();
					break;
			}
		}

        /// <summary>
        /// Each click changes the selection, so the details pane and the button states are worked
        /// out again.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            zeigeDetails();
        }

        /// <summary>
        /// Chooses between three views: empty list, one selected order with its details, or several
        /// or no selected orders with sums.
        /// </summary>
        private void zeigeDetails()
        {
            // Reset on every call, so the collective order menu item only appears while a single
            // collective order is selected.
            mbSammel = false;

            if (bKeineDaten)
            {
                dock.Items[1].Title = "Details";
            }
            else
            {
                // Delete is tied to having any selection. zeigePopup also uses this button's state
                // as its "something is selected" flag.
                tbUnten.Button("delete").IsEnabled = grdDaten.SelectedRows.Count > 0;
                if (mbAlteAufträge)
                {
                    // For sent orders the status button means "send again", which works on any
                    // selection, so it stays enabled while edit stays off.
                    tbUnten.Button("status").IsEnabled = true;
                    tbUnten.Button("edit").IsEnabled = false;
                }
                if (grdDaten.SelectedRows.Count == 1)
                {
                    // SelectedRows holds order IDs. sucheAuftrag moves mrsDaten to the matching
                    // record, which the next lines read.
                    if (sucheAuftrag(grdDaten.SelectedRows[0]))
                    {
                        clsGrid.GridFillAuftrDetails(grdDetails, mrsDaten);
                        dock.Items[1].Title = "Details des markierten Auftrags";
                        // Sets the status button label from the record that was just found.
                        zeigeCmdStatus();
                        tbUnten.Button("status").IsEnabled = true;
                        // Editing is offered only for a single open order.
                        tbUnten.Button("edit").IsEnabled = !mbAlteAufträge;
                        if (mrsDaten.GetLong("SammelID") != 0)
                        {
                            mbSammel = true;
                        }
                    }
                }
                else
                {
                    // With several or no rows selected, open orders check whether all selected
                    // orders share a status before the status toggle is offered.
                    if (!mbAlteAufträge)
                    {
                        CheckSelected();
                    }
                    ZeigeDetailMarkierung();
                }
            }
        }

        /// <summary>
        /// Fills the details pane with counts and sums. Positive amounts add to the payment total.
        /// Negative amounts are negated into the direct debit total. The plain total keeps the
        /// sign. For selected amounts 100, -30 and 50 this gives 150 payments, 30 direct debits and
        /// a total of 120.
        /// </summary>
        public void ZeigeDetailMarkierung()
        {
            double curInBetrag = 0;
            double curBetrag = 0;
            double curPSumme = 0;
            double curMSumme = 0;
            bool bMarkierung = false;
            
            if (grdDaten.SelectedRows.Count > 0)
            {
                bMarkierung = true;
            }
            // The details grid is emptied and its row count reset, because the rows below are
            // appended.
            grdDetails.Clear();
            grdDetails.Rows = 0;
            // Sent orders without a selection show no sums at all, only the hint added at the end.
            if (bMarkierung || !mbAlteAufträge)
            {
                if (bMarkierung)
                {
                    curPSumme = 0;
                    curMSumme = 0;
                    curBetrag = 0;
                    // Each selected ID is used as a row key to fetch the row's amount text. Rows
                    // whose data is not a string are skipped but still counted.
                    List<int> rows = grdDaten.SelectedRows;
                    for (int i = 0, loopTo = grdDaten.SelectedRows.Count; i < loopTo; i++)
                    {
                        int r = rows[i];
                        string s = grdDaten.GetRowDataAsObject(r) as string;
                        if (s != null)
                        {
                            curInBetrag = Mibelix.Banco.Procs.MibelixProcs.BetragWert(s);
                            if (curInBetrag > 0)
                                curPSumme += curInBetrag;
                            else
                                curMSumme -= curInBetrag;
                            curBetrag += curInBetrag;
                        }
                    }
                    dock.Items[1].Title = "Summe der markierten Aufträge";
                    clsGrid.AddGridRow(grdDetails, "Markierte Aufträge", grdDaten.SelectedRows.Count.ToString());
                }
                else if (!mbAlteAufträge)
                {
                    curPSumme = 0;
                    curMSumme = 0;
                    curBetrag = 0;
                    // Without a selection, open orders total every row. GetRowData turns a row
                    // position into the same kind of key that SelectedRows holds.
                    for (int i = 0, loopTo1 = grdDaten.Rows; i < loopTo1; i++)
                    {
                        int r = grdDaten.GetRowData(i);
                        string s = grdDaten.GetRowDataAsObject(r) as string;
                        if (s != null)
                        {
                            curInBetrag = Mibelix.Banco.Procs.MibelixProcs.BetragWert(s);
                            if (curInBetrag > 0)
                                curPSumme += curInBetrag;
                            else
                                curMSumme -= curInBetrag;
                            curBetrag += curInBetrag;
                        }
                    }
                    dock.Items[1].Title = "Summe aller Aufträge";
                    clsGrid.AddGridRow(grdDetails, "Aufträge", grdDaten.Rows.ToString());
                }

                // The three totals are written for both branches above, whichever set of rows they
                // were summed over.
                clsGrid.AddGridRow(grdDetails, "Summe der Zahlungen", Mibelix.Banco.Procs.MibelixProcs.FormatBetragOut(curPSumme));
                clsGrid.AddGridRow(grdDetails, "Summe der Lastschriften", Mibelix.Banco.Procs.MibelixProcs.FormatBetragOut(curMSumme));
                clsGrid.AddGridRow(grdDetails, "Summe der Beträge", Mibelix.Banco.Procs.MibelixProcs.FormatBetragOut(curBetrag));
            }
            // Without a selection, a blank row and a hint follow, telling the user to select
            // orders to see their sums.
            if (!bMarkierung)
            {
                clsGrid.AddGridRow(grdDetails, "", "");
                clsGrid.AddGridRow(grdDetails, "", "Markieren Sie mehrere Aufträge, dann werden hier die entsprechenden Summen angezeigt");
            }
            // The item source is applied only after all rows have been added.
            grdDetails.SetItemSource(false);
        }

        private void Send()
        {
            if (clsSend.HbDoSend(false, false, true))
            {
            }
            // The list is reloaded after sending whatever the result, because sending can change
            // which orders are still open.
            zeigeDaten();
        }

		/// <summary>
		/// Handles the keys that zeigePopup gives its menu items, from either the grid menu or the
		/// toolbar "Mehr" menu.
		/// </summary>
		public void PopupClick(string Key)
		{
			switch (Key) {
				case "Status":
					Status();
					break;
				case "Edit":
					this.Edit();
					break;
				case "Löschen":
					this.Loeschen();
					break;
				case "Send":
					this.Send();
					break;
				case "SendSel":
					SendSelected();
					break;
				case "Bericht":
					clsForms.ShowSendebericht();
					break;
				case "Beleg":
					clsDruck.DruckAnfrageBeleg(false);
					break;
				case "BelegSingle":
					DruckZahlungsBelegSingle();
					break;
				case "drucken":
					this.Drucken();
					break;
				case "sammel":
					this.ToSammel();
					break;
				case "sammelSent":
					// Only the first selected order is opened. zeigePopup shows this item only
					// while mbSammel is true.
					if (grdDaten.SelectedRows.Count > 0)
					{
						ShowSammelSent(grdDaten.SelectedRows[0]);
					}
					break;
				case "export":
					this.grdDaten.ExportCSV(false);
					break;
			}
		}

        private void DruckZahlungsBelegSingle()
        {
            // Prints a payment receipt for the grid's selected orders.
            clsDruck.PrintZahlungsbelegSel(grdDaten);
        }

        /// <summary>
        /// Used whenever there is no usable selection. Send is left alone, because it does not
        /// depend on a selection.
        /// </summary>
        private void keineAuswahl()
        {
            tbUnten.EnableButton("edit", false);
            tbUnten.EnableButton("status", false);
            tbUnten.EnableButton("delete", false);
        }

        /// <summary>
        /// Only open orders have a lock/release toggle. It reads the Status of mrsDaten's current
        /// record, so the caller must have positioned the recordset first.
        /// </summary>
        private void zeigeCmdStatus()
        {
            if (!mbAlteAufträge)
            {
                MibelixTbButton cmd = tbUnten.Button("status");
                if (cmd != null)
                {
                    // Status 0 means the order is released, so the button offers to lock it. Any
                    // other value offers to release it.
                    if (mrsDaten.GetLong("Status") == 0)
                    {
                        cmd.Text = "S_perren";
						cmd.Icon = "sperren";
                        cmd.ToolTip = "Markierte Aufträge zurückstellen/sperren";
                    }
                    else
                    {
                        cmd.Text = "_Freigeben";
						cmd.Icon = "freigeben";
                        cmd.ToolTip = "Markierte Aufträge zum Senden freigeben";
                    }
                }
            }
        }
        /// <summary>
        /// Sucht die Auftraege anhand der ID in der Aufträge Tabelle.
        /// </summary>
        /// <param name="ID">Id des Auftrags</param>
        public bool sucheAuftrag(int ID)
        {
            // Returns true when the order with this ID exists in mrsDaten and leaves the recordset
            // positioned on it.
            try
            {
                // IDs of zero or below return false without moving the recordset.
                if (ID > 0)
                {
                    // The search always starts from the first record, so the result does not
                    // depend on where earlier searches left the recordset.
                    mrsDaten.MoveFirst();
                    mrsDaten.Find("ID", ID.ToString());
                    // Being at EOF after Find means no record matched.
                    return !mrsDaten.EOF;
                }
            }
            catch (Exception ex)
            {
                // Any error is shown in a message box titled SucheAuftrag and reported as "not
                // found".
                MessageBox.Show(ex.Message, "SucheAuftrag");
            }
            return false;
        }

        /// <summary>
        /// Markierte Aufträge senden
        /// </summary>
        private void SendSelected()
        {
            // Marks each selected order with status 5 and then starts sending, so that only the
            // marked orders go out.
            int nRow;
            bool bOk;
            bool bSend = false;
            if (grdDaten.SelectedRows.Count > 0)
            {
                clsGVs.NeueAuftraegeOK(false);
                for (int i = 0, loopTo = grdDaten.SelectedRows.Count - 1; i <= loopTo; i++)
                {
                    nRow = grdDaten.SelectedRows[i];
                    // Selected orders that are not found in the recordset are skipped.
                    if (sucheAuftrag(nRow))
                    {
                        // 4-Augen-Prinzip berücksichtigen 
                        if (User.Is4AugenPrinzip)
                        {
                            // Under the four-eyes rule, an order is marked only if its stored
                            // signature lets the current user send it. Other orders are skipped
                            // and keep their status.
                            String sig = mrsDaten.GetValue("Signatur");
                            if (!User.UserCanSend(sig, true)) continue;
                        }
                        mrsDaten.SetLong("Status", 5);
                        bSend = true;
                    }
                }
                // The recordset is updated once, and only when at least one order was marked.
                if (bSend) mrsDaten.Update();
                // The first argument is true here, while the plain Send passes false.
                bOk = clsSend.HbDoSend(true, false, true);
                clsGVs.NeueAuftraegeOK(false);
                // Reloads the list, because sent orders leave the open list.
                zeigeDaten();
            }
        }

        /// <summary>
        /// Umwandeln in Sammelauftrag
        /// </summary>
        private void ToSammel()
        {
            // Converting needs the group order permission, checked with the second argument set to
            // true.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.O55Gruppenauftrag, true))
            {
                int nRow;
                string sNr = "";
                // 4-Augen-Prinzip ?
                if (User.Is4AugenPrinzip)
                {
                    // Under the four-eyes rule, converting is refused with a message and nothing
                    // changes.
                    MessageBox.Show("Das 4-Augen-Prinzip ist aktiviert. Sie können deshalb keine Einzelaufträge in einen Sammelauftrag umwandeln.");
                }
                else
                {
                    if (grdDaten.SelectedRows.Count > 0)
                    {
                        // Builds a comma-separated ID list; selected IDs 12, 15 and 20 give
                        // "12,15,20".
                        for (int i = 0, loopTo = grdDaten.SelectedRows.Count - 1; i <= loopTo; i++)
                        {
                            nRow = grdDaten.SelectedRows[i];
                            if (sNr != "")
                                sNr += ",";
                            sNr += nRow.ToString();
                        }
                        // The list is reloaded only when the conversion reports success.
                        if (clsSammel.Einzel2Sammel(sNr))
                        {
                            zeigeDaten();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Prüfen, ob alle markierten Aufträge den gleichen Status haben
        /// </summary>
        private void CheckSelected()
        {
            // Enables the status toggle only if every selected order is released, or every one is
            // not. Any nonzero status counts as "not released", so statuses 0 and 5 count as mixed
            // and disable the button.
            if (grdDaten.SelectedRows.Count == 0) return;

            int nRow;
            bool bOkSt = true;
            // The first selected order sets the status the others are compared with. If it is not
            // found, bOkSt stays true.
            if (sucheAuftrag(grdDaten.SelectedRows[0]))
            {

                int st = mrsDaten.GetLong("Status");
                if (st != 0) st = 1;
                // Starts again at index 0, so the first order is compared with itself. Orders that
                // are not found are skipped.
                for (int i = 0, loopTo = grdDaten.SelectedRows.Count - 1; i <= loopTo; i++)
                {
                    nRow = grdDaten.SelectedRows[i];
                    if (sucheAuftrag(nRow))
                    {
                        int st1 = mrsDaten.GetLong("Status");
                        if (st1 != 0) st1 = 1;
                        if (!(st == st1))
                        {
                            bOkSt = false;
                            break;
                        }
                    }
                }
            }
            if (bOkSt)
            {
                tbUnten.EnableButton("status", true);
                // The label is taken from mrsDaten's current record, which is the last order the
                // loop found.
                zeigeCmdStatus();
            } 
            else tbUnten.EnableButton("status", false);
            // Edit is always turned off here, because this path runs only for several or no
            // selected rows.
            tbUnten.EnableButton("edit", false);
        }

        public void DruckeDetails(DruckOptionen opt)
        {
            // Prints from the recordset and the grid, in the layout for the current mode.
            clsDruck.PrintAuftragDetails(mrsDaten, grdDaten, mbAlteAufträge, opt);
        }

        /// <summary>
        /// Zeigt die Popup-Menü
        /// </summary>
        /// <param name="bMehr">true - hereingenommen im Mehr-Popup</param>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            // The delete button is enabled exactly when something is selected, so its state is
            // used as a single flag for the menu items that need a selection.
            bool delOk = tbUnten.Button("delete").IsEnabled;
            // The edit, status and delete items are left out in archive mode, and when called from
            // the toolbar "Mehr" button (bMehr true), whose toolbar already has those buttons.
            if (!User.Archiv && !bMehr)
            {
                if (mbAlteAufträge)
                {
                    // For sent orders the Status key copies the orders back into the open list;
                    // see Status.
                    menu.AddMenu("Erneut ausführen", "Status", delOk);
                }
                else
                {
                    // Uses the toolbar button's current text, so the menu shows the same "lock" or
                    // "release" action as the toolbar.
                    menu.AddMenu(tbUnten.Button("status").Text, "Status", delOk);
                    menu.AddMenu("Ändern", "Edit", delOk);
                }
                menu.AddMenu("Löschen", "Löschen", delOk);
                menu.AddSeparator();
            }
            if (!mbAlteAufträge)
            {
                // The send, convert and send report items exist only for open orders. Their
                // enabled state follows the toolbar buttons and mbBericht.
                menu.AddMenu("Freigegebene Aufträge senden", "Send", tbUnten.Button("send").IsEnabled);
                menu.AddMenu("Markierte Aufträge senden", "SendSel", tbUnten.Button("delete").IsEnabled);
                menu.AddSeparator();
                menu.AddMenu("Markierte Zahlungen in Sammelauftrag umwandeln", "sammel", tbUnten.Button("delete").IsEnabled);
                menu.AddSeparator();
                menu.AddMenu("Fehler des letzten Sende-Vorgangs anzeigen", "Bericht", mbBericht);
                menu.AddSeparator();
            }
            menu.AddMenu("Alle Zahlungsbelege drucken", "Beleg");
            // The single receipt item is enabled only for sent orders.
            menu.AddMenu("Zahlungsbeleg drucken", "BelegSingle", mbAlteAufträge);
            if (mbSammel)
            {
                menu.AddSeparator();
                menu.AddMenu("Sammelaufrag-Details anzeigen", "sammelSent");
            }
            menu.AddSeparator();
            menu.AddMenu("Export", "export");
            menu.AddSeparator();
            menu.AddMenu("Drucken (Liste/Details)", "drucken");
        }

        /// <summary>
        /// von Main
        /// </summary>
        public override void Aktualisiere()
        {
            // Called from the main window to reload the list.
            zeigeDaten();
        }

        public override void RefreshLayout() 
        { 
        }

        private void grdDetails_Click()
        {
            if (mbAlteAufträge)
            {
            }
        }

        /// <summary>
        /// Löschen einer markierten Zahlung
        /// </summary>

        private void Loeschen()
        {
            // Deletes the selected orders straight from the Aufträge table after a Yes/No
            // question. The default answer is No.
            MessageBoxResult iMsg;
            int nRow;
            MibelixProgress prg = null;
            int nRows = grdDaten.SelectedRows.Count;
            // The question names the count when more than one order is selected.
            if (nRows > 1)
                iMsg = MibelixOption.MsgBox("Möchten Sie diese " + nRows.ToString()  + " Aufträge wirklich löschen?",
                    "Aufträge löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            else
                iMsg = MibelixOption.MsgBox("Möchten Sie diesen Auftrag wirklich löschen?",
                    "Auftrag löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (iMsg == MessageBoxResult.Yes)
            {
                // Bei mehr als 50 Zeilen wird ein Progress-Fenster angezeigt
                if (nRows > 50)
                {
                    prg = new MibelixProgress();
                    prg.Show("Aufträge löschen", "", true);
                }
                // SelectedRows holds order IDs, so each one deletes its row by ID. The progress
                // value is i out of the count as a percentage; with 100 rows, i = 25 shows 25.
                for (int i = 0, loopTo = grdDaten.SelectedRows.Count - 1; i <= loopTo; i++)
                {
                    nRow = grdDaten.SelectedRows[i];
                    if (prg != null)
                        prg.Progress = (double)(i) / (double)(grdDaten.SelectedRows.Count) * 100d;
                    User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + nRow);
                }
                // The deleted orders leave no selection behind, so the selection buttons are
                // turned off.
                keineAuswahl();
                if (prg != null)
                {
                    prg.Close();
                    prg = null;
                }
                // After deleting, the list, the order count display, the account list and the page
                // with all orders are all refreshed, since each of them shows these orders.
                zeigeDaten();
                clsAnzeige.ZeigeAnzahlAufträge();
                Global.MainWin.RefreshKonten(true);
                clsPages.Refresh(MibelixOption.mibelixPages.PageAllOrders);
            }
        }

        /// <summary>
        /// Ändert eine markierte Zahlung
        /// </summary>
        private void Edit()
        {
            // Only the first selected order is edited. The list is reloaded only when EditAuftrag
            // returns true.
            if (grdDaten.SelectedRows.Count > 0)
            {
                int nID = grdDaten.SelectedRows[0];
                if (nID > 0)
                {
                    if (clsGVs.EditAuftrag(nID))
                        zeigeDaten();
                }
            }
        }

        /// <summary>
        /// zeigt den Status des Auftrags an
        /// </summary>
        private void Status()
        {
            // For sent orders this copies each selected order into a new open order. For open
            // orders it switches each selected order between released (0) and locked (1).
            if (grdDaten.SelectedRows.Count > 0)
            {
                if (!bKeineDaten)
                {
                    if (mbAlteAufträge) // It was executed
                    {
                        int nSammelID;
                        for (int i = 0, loopTo = grdDaten.SelectedRows.Count - 1; i <= loopTo; i++)
                        {
                            int nRow = grdDaten.SelectedRows[i];
                            if (sucheAuftrag(nRow))
                            {
                                // Sammelauftrag ? 
                                if (mrsDaten.GetLong("SammelID") != 0)
                                {
                                    // A collective order is first copied with CopySammel. A result
                                    // below 1 ends the whole method at once, skipping the new
                                    // record, the message and the count update.
                                    nSammelID = mrsDaten.GetLong("SammelID");
                                    if (clsSammel.CopySammel(nSammelID, "", "") < 1)
                                        return;
                                }
                                // Opens an empty recordset on the table, using a query for ID 0,
                                // so a new record can be appended.
                                var rsNew = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                                rsNew.AddNew();
                                // The new ID is one more than the last ID in the table, for
                                // example 41 when the last ID is 40.
                                rsNew.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                                // Base data are set from the order's Kennung and account first.
                                // The field copies below then set the order's own values.
                                clsGVs.SetAuftrBaseData(rsNew, mrsDaten.GetValue("Kennung"), mrsDaten.GetLong("KontoID"));
                                rsNew.SetLong("BankID", mrsDaten.GetLong("BankID"));
                                rsNew.SetValue("Kennung", mrsDaten.GetValue("Kennung"));
                                rsNew.SetValue("EmpfKonto", mrsDaten.GetValue("EmpfKonto"));
                                rsNew.SetValue("EmpfBLZ", mrsDaten.GetValue("EmpfBLZ"));
                                rsNew.SetLong("BankLand", mrsDaten.GetLong("BankLand"));
                                rsNew.SetValue("Betrag", mrsDaten.GetValue("Betrag"));
                                rsNew.SetValue("Währung", mrsDaten.GetValue("Währung"));
                                rsNew.SetValue("Name", mrsDaten.GetValue("Name"));
                                rsNew.SetValue("Vwz", mrsDaten.GetValue("Vwz"));
                                rsNew.SetValue("AusfDatum", mrsDaten.GetValue("AusfDatum"));
                                rsNew.SetValue("DatumVon", mrsDaten.GetValue("DatumVon"));
                                rsNew.SetValue("DatumBis", mrsDaten.GetValue("DatumBis"));
                                rsNew.SetValue("TextSchl", mrsDaten.GetValue("TextSchl"));
                                rsNew.SetLong("Turnus", mrsDaten.GetLong("Turnus"));
                                rsNew.SetValue("ZeitEinheit", mrsDaten.GetValue("ZeitEinheit"));
                                rsNew.SetLong("AusfTag", mrsDaten.GetLong("AusfTag"));
                                rsNew.SetValue("AuftragsID", mrsDaten.GetValue("AuftragsID"));
                                rsNew.SetLong("KategorieID", mrsDaten.GetLong("KategorieID"));
                                rsNew.SetLong("SammelID", mrsDaten.GetLong("SammelID"));
                                rsNew.SetLong("BestandID", mrsDaten.GetLong("BestandID"));
                                rsNew.SetValue("Memo", mrsDaten.GetValue("Memo"));
                                rsNew.SetValue("MandatsRef", mrsDaten.GetValue("MandatsRef"));
                                rsNew.SetValue("EndToEndId", mrsDaten.GetValue("EndToEndId"));
                                rsNew.SetValue("GläubigerID", mrsDaten.GetValue("GläubigerID"));
                                rsNew.SetValue("Notiz", mrsDaten.GetValue("Notiz"));
                                rsNew.SetValue("Zusatz", mrsDaten.GetValue("Zusatz"));
                                rsNew.Update();
                            }
                        }
                        // The message names the count when more than one order was copied, and
                        // appears only when CheckNeueAuftraege returns true.
                        if (grdDaten.SelectedRows.Count > 1)
                        {
                            if (clsGVs.CheckNeueAuftraege(false))
                                MibelixOption.MsgBox("Diese " + grdDaten.SelectedRows.Count.ToString() +
                                            " Aufträge wurden zu den offenen Aufträgen hinzugefügt.");
                        }
                        else if (clsGVs.CheckNeueAuftraege(false))
                            MibelixOption.MsgBox("Dieser Auftrag wurde zu den offenen Aufträgen hinzugefügt.");
                        clsGVs.NeueAuftraegeOK(false);
                        clsAnzeige.ZeigeAnzahlAufträge();
                    }
                    else    // Status wird geändert
                    {
                        for (int i = 0, loopTo1 = grdDaten.SelectedRows.Count - 1; i <= loopTo1; i++)
                        {
                            int nRow = grdDaten.SelectedRows[i];
                            if (sucheAuftrag(nRow))
                            {
                                int st;
                                // Status 0 becomes 1. Any other value, including 5, becomes 0.
                                if (mrsDaten.GetLong("Status") == 0)
                                    st = 1;
                                else
                                    st = 0;

                                mrsDaten.SetLong("status", st);
                                // SelectedRowNumbers gives the grid position of the i-th selected
                                // order, so the status column (column 0) shows the new value
                                // without a reload.
                                grdDaten.SetText(grdDaten.SelectedRowNumbers[i], 0, st.ToString());
                            }
                        }

                        // The recordset is written once after the loop. The status button then
                        // follows the last toggled record.
                        mrsDaten.Update();
                        zeigeCmdStatus();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the toolbar and page title for the mode. In archive mode the sent orders list hides
        /// the status button entirely.
        /// </summary>
        public void Zeige()
        {
            if (mbAlteAufträge)
            {
                if (User.Archiv)
                    tbUnten.Button("status").Visibility = Visibility.Collapsed;
                else
                {
                    // For sent orders the status button is relabelled as a "send again" action,
                    // which Status carries out by copying.
                    tbUnten.Button("status").Text = "_Erneut";
                    tbUnten.Button("status").ToolTip = "Markierte Aufträge erneut senden";
                    tbUnten.Button("status").Icon = "senden2";
                }
                tbUnten.Button("send").IsEnabled = false;
                tbUnten.Button("edit").IsEnabled = false;
                Title = "Gesendete Aufträge";
            }
            else
            {
                zeigeCmdStatus();
                // Zeige turns send on for open orders. zeigeDaten later enables it only when
                // orders are listed.
                tbUnten.Button("send").IsEnabled = true;
                Title = "Offene Aufträge";
            }
        }

        private void grdDaten_GridDblClicked(int Row, int ID)
        {
            // Double click opens the editor only for open orders.
            if (!mbAlteAufträge)
                Edit();
        }

		private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
		{
			// A new menu is built on each request, so the enabled items reflect the current
			// selection and flags.
			var menu = new MibelixContextMenu(clickEvent);
			zeigePopup(false, menu);
			grdDaten.CtxMenu = menu.GetContextMenu;
		}

		private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
		{
			// Passing true leaves out the edit, status and delete items that the toolbar already
			// has.
			var menu = new MibelixContextMenu(clickEvent);
			zeigePopup(true, menu);
			tbUnten.SetContextMenu(menu.GetContextMenu);
		}

		private void tbUnten_PopupClick(string key)
		{
			PopupClick(key);
		}

		private void grdDaten_PopupClick(string key)
		{
			PopupClick(key);
		}

		private void dock_MenuClick(string ItemKey, string MenuKey)
		{
			// Handles the grid tab menu of the dock: one key opens the grid options, the other
			// starts a search.
			if (ItemKey == "tab")
			{
				if (MenuKey == "tabanpassen")
				{
					((MibelixDataGrid)grdDaten).ZeigeOptions();
				}
				else if (MenuKey == "tabsuche")
				{
					((MibelixDataGrid)grdDaten).Search();
				}
			}
		}

		private void GrdDaten_HotKeyDelete()
		{
			// The Delete hotkey goes through the same confirmation as the menu and toolbar.
			Loeschen();
		}


		private void CboZeitraum_SelectionChanged()
		{
			// Both dates are converted with ConvDate2Hbci into the strings that zeigeDaten passes
			// to GridFillAuftr.
			mVon = MibelixProcs.ConvDate2Hbci(cboZeitraum.DatumVonAsDate);
			mBis = MibelixProcs.ConvDate2Hbci(cboZeitraum.DatumBisAsDate);
			zeigeDaten();
			// The chosen range is saved after the reload, for the next time the sent orders list
			// is opened.
			MibelixOption.Setting.GesendeteAuftrZeitraum = cboZeitraum.BereichNumber;
		}

		/// <summary>
		/// Zeigt die Protokolldaten des gesendeten Sammelauftrags an
		/// </summary>
		/// <param name="ID">Auftrag</param>
		static bool ShowSammelSent(int ID)
		{
			// Uses its own recordset, so mrsDaten's current record is left where it was.
			var rs = new Mibelix.Banco.Db.RecordSet();
			if (clsDb.sucheAuftrag(ID, rs))
			{
                int nSammelID = rs.GetLong("SammelID");
                // The dialog opens only for orders that belong to a collective order. The method
                // returns true whether or not it opened, and PopupClick ignores the result.
                if (nSammelID > 0)
                {
                    var frm = new Forms.frmSammelSent(nSammelID);
                    frm.ShowDialog();
                }
			}
			return true;
		}
	}
}
