/*
 * Shows the new transactions and unknown direct debits after orders were sent. SendOk picks a
 * success or partial headline. Window_Loaded fills grdUms, and grdLas when there are direct
 * debits, through clsGrid. It then picks a layout and a saved-position key, or closes at once.
 * zeigePopup builds the context menus and records in mbLasGrid which grid they belong to.
 * PopupClick later uses that grid to mark rows or to create a plan entry. On closing, every
 * Umsätze row with Status 1 is set to Status 2, and the checkbox states are written back to the
 * option flags.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{

    /// <summary>Interaction logic for frmUmsNeue.xaml</summary>
    public partial class frmUmsNeue : MibelixFormBase
    {

        /// <summary>
        /// Set by the caller before loading; when there are no new transactions it also decides
        /// between the compact notice and closing at once.
        /// </summary>
        public bool SendOk = false;
        /// <summary>
        /// Unknown direct debits counted by the latest grid fill; Aktualisiere compares the old
        /// value with the new one.
        /// </summary>
        private int mAnzLas;
        /// <summary>
        /// Menu clicks arrive after zeigePopup has returned, so Markieren and PlanungErstellen read
        /// this to know whether to act on grdLas or grdUms.
        /// </summary>
        private bool mbLasGrid;
        private string Form;                // Schlüssel der gespeicherten Fensterposition


        public frmUmsNeue()
        {
            InitializeComponent();
            tbUnten.Icon = "ok";
            tbUnten.Text = "_Ok";
            tbUnten.Key = "ok";
        }

        private void tbUnten_Click(string key)
        {
            // Close raises the Closing event, which saves the flags and advances the transaction
            // status.
            Close();
        }

        private void chkShowWindow_Click()
        {

            // A checked box enables chkShowIfNew and fills it from the ShowIfUmsOhneWin flag; an
            // unchecked box clears and disables it, so UmsNeuIfExist is saved as false.
            if (chkShowWindow.IsChecked.Value)
            {
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ShowIfUmsOhneWin))
                    chkShowIfNew.IsChecked = true;
                else
                    chkShowIfNew.IsChecked = false;
                chkShowIfNew.IsEnabled = true;
            }
            else
            {
                chkShowIfNew.IsChecked = false;
                chkShowIfNew.IsEnabled = false;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            int anzAlle = 0;
            int anzNeu = 0;

            chkMarkRead.IsChecked = MibelixOption.Flag.UmsNeuRead;
            chkShowWindow.IsChecked = MibelixOption.Flag.UmsNeuShow;
            chkShowIfNew.IsChecked = MibelixOption.Flag.UmsNeuIfExist;
            chkLas.IsChecked = MibelixOption.Flag.UmsCheckLas;
            // The three out values are used below as booked transactions (anzAlle), unbooked ones
            // (anzNeu) and unknown direct debits (mAnzLas).
            clsGrid.GridFillUmsNeu(grdUms, false, out anzAlle, out anzNeu, out mAnzLas);

            if (SendOk)
            {
                lblHeadline.Content = "Ihre Aufträge wurden erfolgreich ausgeführt.";
                imgStatusGreen.Visibility = Visibility.Visible;
                imgStatusYellow.Visibility = Visibility.Hidden;
            }
            else
            {
                lblHeadline.Content = "Ihre Aufträge konnten nur teilweise ausgeführt werden.";
                imgStatusGreen.Visibility = Visibility.Hidden;
                imgStatusYellow.Visibility = Visibility.Visible;
            }
            // With at least one transaction of either kind, the full dock layout is used under the
            // position key "NeueUmsVorhanden".
            if ((anzAlle > 0) | (anzNeu > 0))
            {
                 Form = "NeueUmsVorhanden";
                MibelixOption.FormLoadPos(Form, this);
                string tit;
                // Example: anzAlle 3 and anzNeu 2 give the title "3 neue gebuchte Umsätze
                // vorhanden / 2 ungebuchte Umsätze"; anzAlle 0 and anzNeu 2 start with "Keine
                // neuen gebuchten Umsätze vorhanden".
                if (anzAlle > 0)
                    tit = anzAlle.ToString() + " neue gebuchte Umsätze vorhanden";
                else
                    tit = "Keine neuen gebuchten Umsätze vorhanden";
                if (anzNeu > 0)
                    tit = tit + " / " + anzNeu.ToString() + " ungebuchte Umsätze";
                if ((anzAlle > 0) & (anzNeu > 0))
                    lblHeadline.Content = lblHeadline.Content + Environment.NewLine +
                                          "Es gibt neue ungebuchte und gebuchte Umsätze.";
                else if (anzAlle > 0)
                    lblHeadline.Content = lblHeadline.Content + Environment.NewLine +
                                          "Es gibt neue gebuchte Umsätze.";
                else
                    lblHeadline.Content = lblHeadline.Content + Environment.NewLine +
                                          "Es gibt neue ungebuchte Umsätze.";
                dock.Init(spDock);
                dock.ItemByKey("umsätze").Title = tit;
                // The direct-debit pane is filled and docked only when there are unknown direct
                // debits; otherwise it is set to the windowed state and grdLas stays unfilled.
                if (mAnzLas > 0)
                {
                    clsGrid.GridFillLasWarn(grdLas, true, out mAnzLas, -1, false);
                    ((MibelixDockItemBase)dock.ItemByKey("lastschriften")).State = DockControls.DockState.Default;
                }
                else
                {
                    ((MibelixDockItemBase)dock.ItemByKey("lastschriften")).State = DockControls.DockState.Windowed;
                }
            }
            else
            {
                // No transactions: a partial send closes the window, and a full send closes it as
                // well when ShowIfUmsOhneWin is set. Closing still runs the Closing handler.
                if (SendOk)
                {
                    if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ShowIfUmsOhneWin))
                    {
                        Close();
                    }
                    else
                    {
                        Form= "NeueUmsLeer";
                        MibelixOption.FormLoadPos(Form, this);
                        lblHeadline.Content = lblHeadline.Content + Environment.NewLine +
                            "Es gibt keine neuen Umsätze.";
                        // The compact notice has a fixed size and no dock row, which leaves only
                        // the headline and the bottom bar.
                        Height = 170;
                        Width = 500;
                        ResizeMode = ResizeMode.NoResize;
                        WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        rowDock.Height = new GridLength(0);
                        rowTop.Height = new GridLength(1, GridUnitType.Star);
                        rowBottom.Height = new GridLength(54);
                        chkMarkRead.Visibility = Visibility.Hidden;
                        spDock.Visibility = Visibility.Collapsed;
                        chkMarkRead.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    Close();
                }
            }
            // hier die Größe um 1 verändern
            Height = Height + 1;
        }

        /// <summary>
        /// Runs on every close, including a Close called during loading, so Status 1 rows are
        /// advanced even when the window never appeared.
        /// </summary>
        private void Closing()
        {
            bool readState = this.chkMarkRead.IsChecked.Value;
            MibelixOption.Flag.UmsNeuRead = readState;
            // Only rows with Status 1 are touched. Each becomes Status 2, so the next run does not
            // count them again.
            RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE Status = 1", User.Db);
            if (rs.RecordCount > 0)
            {
                // All rows change in one transaction, which is committed after the single Update
                // call.
                User.Db.BeginTrans();
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    rs.SetLong("Status", 2);
                    // With "mark as read" checked, LeseStatus is set to 0 unless it is already 2,
                    // so rows with value 2 keep it.
                    if (readState)
                    {
                        if (rs.GetLong("LeseStatus") != 2)
                            rs.SetLong("LeseStatus", 0);
                    }
                    rs.MoveNext();
                }
                rs.Update();
                User.Db.CommitTrans();
            }
            rs.Close();
            rs = null;
            MibelixOption.Flag.UmsNeuShow = chkShowWindow.IsChecked.Value;
            MibelixOption.Flag.UmsNeuIfExist = chkShowIfNew.IsChecked.Value;
            MibelixOption.Flag.UmsCheckLas = chkLas.IsChecked.Value;
            // Reverses the extra pixel that Window_Loaded adds to Height at its end.
            Height--;
        }

        /// <summary>
        /// Builds the context menu for one grid. For grdUms, the "remove direct-debit mark" entry
        /// appears only when every selected row has Flags 1; otherwise the colour-mark submenu
        /// appears. grdLas always gets the remove entry. Planning entries are added only when
        /// exactly one row is selected.
        /// </summary>
        private void zeigePopup(bool bLasGrid, MibelixContextMenu menu)
        {


            mbLasGrid = bLasGrid;
            bool single;
            MibelixHierarchieGrid _with1;
            if (bLasGrid)
                _with1 = grdLas;
            else
                _with1 = grdUms;
            // Zero selected rows leave allLast true, so the remove entry is offered.
            single = (_with1.SelectedRows.Count == 1);
            bool allLast = true;

            // Rows that sucheUmsatz cannot find are skipped and do not affect allLast.
            if (!bLasGrid)
            {
                for (int i = 0; i < _with1.SelectedRows.Count; i++)
                {
                    int ID = _with1.SelectedRows[i];
                    RecordSet rs;
                    if (sucheUmsatz(ID, out rs))
                    {
                        if (rs.GetLong("Flags") != 1)
                        {
                            allLast = false;
                        }
                        rs.Close();

                    }
                }
            }
            if (allLast)
            {
                menu.AddMenu("Markierung der Lastschrift entfernen", "lastmark");
            }
            else
            {
                System.Windows.Controls.MenuItem itm;
                itm = menu.AddMenu("Umsatz markieren", "marktop");
                menu.AddMenu(itm, "keine Markierung", "mark:0");
                int cnt;

                // With the edit permission, the submenu lists every colour of colour type 1 with
                // the key "mark:" plus its Ref value.
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Markierung_bearbeiten, false))
                {
                    for (cnt = 0; cnt < MibelixOption.Farben.Typ(1).Count; cnt++)
                    {
                        menu.AddMenu(itm,
                            MibelixOption.Farben.Typ(1).Farbe(cnt).Name,
                            "mark:" + MibelixOption.Farben.Typ(1).Farbe(cnt).Ref.ToString(),
                            MibelixOption.Farben.Typ(1).Farbe(cnt).Color);
                    }
                }
                else
                {
                    // Without that permission only three fixed entries with keys mark:4 to mark:6
                    // are offered.
                    menu.AddMenu(itm, "rote Markierung", "mark:" + 4, 0x3030FF);
                    menu.AddMenu(itm, "grüne Markierung", "mark:" + 5, 0x24D424);
                    menu.AddMenu(itm, "gelbe Markierung", "mark:" + 6, 0x40E5FE);
                }
            }
            if (single)
            {
                // The permission result is passed to both planning entries.
                bool pln = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Planung_bearbeiten, false);
                System.Windows.Controls.MenuItem pln_men;

                if (allLast)
                {
                    pln_men = menu.AddMenu("als regelmäßige Lastschrift anlegen", "pln", pln);
                    menu.AddMenu("Empfänger legitimieren (nicht mehr markieren)", "legitim", pln);
                }
                else
                {
                    menu.AddSeparator();
                    pln_men = menu.AddMenu("als regelmäßige Einnahme/Ausgabe anlegen", "pln", pln);
                }
                // Each key carries the interval in months after "plan", for example "plan06" for
                // every six months; PopupClick turns it into the Turnus value.
                menu.AddMenu(pln_men, "monatlich", "plan01");
                menu.AddMenu(pln_men, "jeden 2. Monat", "plan02");
                menu.AddMenu(pln_men, "jeden 3. Monat", "plan03");
                menu.AddMenu(pln_men, "jeden 6. Monat", "plan06");
                menu.AddMenu(pln_men, "jährlich", "plan12");
            }
        }

        /// <summary>
        /// Dispatches a context-menu key against the grid recorded in mbLasGrid.
        /// </summary>
        public void PopupClick(string Key)
        {
            switch (Key)
            {
                case "lastmark":          // Markierung der Lastschrift entfernen
                    Markieren(0);
                    break;

                case "legitim":
                    PlanungErstellen(0, true);
                    Aktualisiere();
                    break;
                default:
                    if (Key.StartsWith("mark"))
                    {

                        // "mark:5" has ':' at index 4, so "5" becomes the mark type. The submenu
                        // header "marktop" has no ':', so IndexOf returns -1 and nothing happens.
                        int cnt = Key.IndexOf(":");
                        if (cnt > 0)
                            Markieren(MibelixProcs.StringToInt(Key.Substring(cnt + 1)));
                    }
                    else if (Key.StartsWith("plan"))
                    {
                        // "plan12" leaves "12" after the four-letter prefix, which StringToInt
                        // turns into the interval; the "pln" header does not match "plan" and is
                        // ignored.
                        PlanungErstellen(MibelixProcs.StringToInt(Key.Substring(4)));
                        Aktualisiere();
                    }
                    break;
            }

        }

        /// <summary>
        /// SelectedRows holds record IDs and SelectedRowNumbers holds grid row positions. The
        /// database is updated by ID, then the visible rows are updated by position.
        /// </summary>
        private void Markieren(int Typ)
        {
            MibelixHierarchieGrid _with2;
            if (mbLasGrid)
                _with2 = grdLas;
            else
                _with2 = grdUms;
            for (int i = 0; i < _with2.SelectedRows.Count; i++)
            {

                int ID = _with2.SelectedRows[i];

                MarkiereZeile(ID, Typ);
            }
            for (int i = 0; i < _with2.SelectedRowNumbers.Count; i++)
            {
                int rw = _with2.SelectedRowNumbers[i];
                zeigeMarkierung(_with2, rw, Typ);
            }

        }

        /// <summary>
        /// Writes Typ into the Flags column of one Umsätze row; IDs that are not found are ignored.
        /// </summary>
        private void MarkiereZeile(int ID, int Typ)
        {
            RecordSet rs;

            if (sucheUmsatz(ID, out rs))
            {
                rs.SetLong("Flags", Typ);
                rs.Update();
                rs.Close();
            }
        }

        /// <summary>
        /// Returns true only when ID is positive, the query reports state 1 and at least one row
        /// exists; the caller then owns rs and closes it.
        /// </summary>
        private bool sucheUmsatz(int ID, out RecordSet rs)
        {
            if (ID > 0)
            {
                rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ID, User.Db);
                if (rs.State() == 1)
                {
                    return !rs.EOF;
                }
            }
            // On every failure path rs is a new empty RecordSet, so the out value is never null.
            rs = new RecordSet();
            return false;

        }

        private void zeigeMarkierung(MibelixHierarchieGrid grd, int Row, int Flag)
        {
            // Column 1 of the grid shows the flag value, so it matches what MarkiereZeile stored.
            grd.UpdateHGridText(Row, 1, Flag.ToString());
        }

        /// <summary>
        /// Uses the first selected row of the active grid. It either legitimises the payee
        /// (bLegitim) or creates a plan entry with the given interval, and then clears the row's
        /// mark.
        /// </summary>
        private void PlanungErstellen(int Turnus = 0,bool bLegitim = false)
        {
            string empfKto;
            string empfBlz;
            string empfname;
            string empfbetrag;
            string empfzweck;
            int Typ;

            // ID stays 0 when nothing is selected; sucheUmsatz rejects it and a "not found"
            // message is shown.
            int ID = 0;
            if (mbLasGrid)
            {
                if (grdLas.SelectedRows.Count > 0)
                {
                    ID = grdLas.SelectedRows[0];
                }
            }
            else
            {
                if (grdUms.SelectedRows.Count > 0)
                {
                    ID = grdUms.SelectedRows[0];
                }
            }
            RecordSet uKto;
            if (sucheUmsatz(ID, out uKto))
            {
                empfKto = uKto.GetValue("KontoNummer");
                empfBlz = uKto.GetValue("BLZ_Konto");
                empfname = uKto.GetValue("Name");
                empfbetrag = uKto.GetValue("Betrag");
                empfzweck = uKto.GetValue("Vwz");
                if (bLegitim)
                {
                    if (clsUms.PlanEmpfLegitim(uKto.GetLong("KontoID"), empfKto, empfBlz, empfname, empfbetrag, empfzweck, uKto.GetValue("Buchungsdatum"), uKto.GetLong("Kategorie")))
                    {

                    }
                }
                else
                {
                    // The plan type is 41 for the direct-debit grid. Otherwise it is 40 when
                    // BetragWert gives a negative amount and 32 for zero or positive amounts.
                    if ( mbLasGrid)
                        Typ = 41;
                    else if (MibelixProcs.BetragWert(empfbetrag) < 0)
                        Typ = 40;
                    else
                        Typ = 32;

                    clsUms.NeuePlanung(uKto.GetLong("KontoID"), empfKto, empfBlz, empfname, empfbetrag, empfzweck
                    , uKto.GetValue("Buchungsdatum"), Typ, Turnus, uKto.GetLong("Kategorie"));
                }
                // Flags 0 removes the mark, so the row no longer counts as marked in the next
                // menu.
                MarkiereZeile(ID, 0);
            }
            else
                System.Windows.MessageBox.Show("Umsatz nicht gefunden: " + ID);
        }

        /// <summary>
        /// Refills grdUms after a planning action, then refills grdLas only when direct debits
        /// remain.
        /// </summary>
        private void Aktualisiere()
        {
            int anz = mAnzLas;
            grdUms.Rows = 0;

            clsGrid.GridFillUmsNeu(grdUms, false, out _, out _, out mAnzLas);

            if (mAnzLas > 0)
            {
                clsGrid.GridFillLasWarn(grdLas, true, out mAnzLas, -1, false);
            }
            // The pane title is rewritten only when the pane started with direct debits (anz > 0),
            // for example "2 neue unbekannte Lastschrift(en)" or the "none" text once it reaches
            // 0.
            if (anz > 0)
            {
                if (mAnzLas == 0)
                    dock.Items[1].Title = "keine unbekannten Lastschriften";
                else
                    dock.Items[1].Title = Convert.ToString(mAnzLas) + " neue unbekannte Lastschrift(en)";
            }
        }



        /// <summary>
        /// A new menu is built on each popup request, so its entries match the current selection.
        /// </summary>
        private void grdUms_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, menu);
            grdUms.CtxMenu = menu.GetContextMenu;
        }

        private void grdUms_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void grdLas_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, menu);
            grdLas.CtxMenu = menu.GetContextMenu;
        }

        private void grdLas_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (ItemKey == "umsätze")
            {
                switch (MenuKey)
                {
                    case "tabanpassen":
                        grdUms.ZeigeOptions();
                        break;
                    case "tabsuche":
                        grdUms.Search();
                        break;
                }
            }
        }

        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops Return from reaching the focused control; the
                // window closes instead.
                e.Handled = true;
                Close();
            }
        }

        private void MibelixFormBase_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Closing();
        }

    }

}
