/*
 * Shows new or overdue bank turnovers next to the expected incoming payments they may settle, and
 * lets the user confirm, reschedule or delete those planned entries. The caller must set rsUms,
 * rsPlan and Faellig before the window loads. Faellig chooses between two modes: the overdue check
 * at start, or the report after a retrieval. The turnover grid is filled once on load from rsUms.
 * The plan grid is refilled through Aktualisiere after every change. The context menu on the
 * turnover grid writes colour flags back to Umsätze and can turn one turnover into a recurring
 * planned income.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmPlanEingang.xaml
    /// </summary>
    public partial class frmPlanEingang : Window
    {
        /// <summary>
        /// mStatus decides how cmdMark treats the selected plans: with 4 it sets Status 16, with
        /// any other value it marks them due or advances them.
        /// </summary>
        private bool mbPlanGrid;
        private long[] mSel;
        private long mSelCount;
        private long mStatus;
        private long mLastID;
        /// <summary>
        /// Count returned by GridFillPlanungEingang; the non-overdue headline reads it.
        /// </summary>
        private long AnzPlan;

        /// <summary>
        /// Filled by the caller; the grid fill in Window_Loaded reads it. sucheUmsatz later reopens
        /// it on a single row.
        /// </summary>
        public RecordSet rsUms = null;
        public RecordSet rsPlan = null;
        /// <summary>
        /// True for the overdue check at start, false for the report after a retrieval; it picks
        /// titles, texts, the option flag and the plan filter.
        /// </summary>
        public bool Faellig = false;

        #region Init und SQL-Funktionen

        public frmPlanEingang()
        {
            InitializeComponent();

            dock.Init(spDock);

            // The only button added; tbUnten_Click closes the window whatever key arrives.
            tbUnten.Add("_Ok", "ok");
        }

        private void tbUnten_Click(string key)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            clsGrid.GridFillUmsEingang(rsUms, grdUms, out int AnzUms);

            if (Faellig)
            {
                this.Title = "Überfällige Zahlungs-Eingänge";
                lblHeadline.Text = "Es gibt erwartete Zahlungs-Eingänge, die überfällig sind." + System.Environment.NewLine + "Bitte prüfen Sie, ob diese Zahlungen in den Umsätzen enthalten sind.";
                imgStatusGreen.Visibility = Visibility.Hidden;
                imgStatusYellow.Visibility = Visibility.Visible;
                chkShow.Content = "Dieses Fenster beim Start anzeigen, wenn es überfällige Zahlungs-Eingänge gibt";
                // Index 0 is the filtered view and index 1 shows all; Aktualisiere relies on this
                // order. Setting SelectedIndex raises cboAnzeige_SelectionChanged when it is
                // attached to this combo, and that fills grdPlan.
                cboAnzeige.Items.Add("Überfällige Eingänge");
                cboAnzeige.Items.Add("Alle Eingänge");
                cboAnzeige.SelectedIndex = 0;
            }
            else
            {
                chkShow.Content = "Dieses Fenster nach Abruf anzeigen, wenn Zahlungs-Eingänge erkannt wurden";
                imgStatusGreen.Visibility = Visibility.Visible;
                imgStatusYellow.Visibility = Visibility.Hidden;
                cboAnzeige.Items.Add("Erkannte Eingänge");
                cboAnzeige.Items.Add("Alle Eingänge");
                cboAnzeige.SelectedIndex = 0;
                string tmp;
                // Picks singular or plural German: AnzPlan 1 gives "Es wurde 1 erwarteter
                // Zahlungs-Eingang", AnzPlan 3 gives "Es wurden 3 erwartete Zahlungs-Eingänge".
                if (AnzPlan == 1)
                    tmp = " 1 erwarteter Zahlungs-Eingang";
                else
                    tmp = "n " + AnzPlan.ToString() + " erwartete Zahlungs-Eingänge";

                // AnzPlan is read here, so it must already hold the count set by the Aktualisiere
                // call that SelectedIndex triggered above.
                lblHeadline.Text = "Es wurde" + tmp + " in den neuen Umsätzen erkannt." + System.Environment.NewLine + "Es gibt " + AnzUms.ToString() + " neue Zahlungs-Eingänge. Bitte prüfen Sie die Daten.";
            }

        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Faellig)
            {
                // The checkbox is stored under a different option flag in each mode, so the
                // startup check and the retrieval report are switched on and off separately.
                MibelixOption.SetFlag(MibelixOption.mibelixFlags.Flag_PlanEingang, (bool)chkShow.IsChecked);
            }
            else
            {
                MibelixOption.SetFlag(MibelixOption.mibelixFlags.Flag_PlanEingangAbruf, (bool)chkShow.IsChecked);
            }
        }

        #region Combos
        private void cboAnzeige_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Aktualisiere();
        }

        #endregion Combos


        #endregion Init und SQL-Funktionen

        #region Nachbuchen-Box

        private void cmdDel_Click(object sender, RoutedEventArgs e)
        {
            // SelectedRows holds record IDs of Bestand rows, not grid positions. The grid is
            // refreshed below even when nothing is selected or the user answers No.
            if (grdPlan.SelectedRows.Count > 0)
            {
                MessageBoxResult mres;
                if (grdPlan.SelectedRows.Count == 1)
                    mres = MibelixOption.MsgBox("Möchten Sie diesen geplanten Zahlungs-Eingang wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                else
                    mres = MibelixOption.MsgBox("Möchten Sie diese " + grdPlan.SelectedRows.Count.ToString() + " geplanten Zahlungs-Eingänge wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                if (mres == MessageBoxResult.Yes)
                {
                    for (int i = 0; i < grdPlan.SelectedRows.Count; i++)
                    {
                        int ID = grdPlan.SelectedRows[i];
                        User.Db.Execute("DELETE FROM Bestand WHERE ID = " + ID.ToString());
                    }
                }
            }
            Aktualisiere();
        }

        private void cmdMark_Click(object sender, RoutedEventArgs e)
        {
            string AusfDatum;
            // One RecordSet is reused for every selected ID; it is closed after each hit so the
            // next sucheBestand call can fill it again.
            RecordSet rs = new RecordSet();
            if (grdPlan.SelectedRows.Count > 0)
            {
                for (int i = 0; i < grdPlan.SelectedRows.Count; i++)
                {
                    int ID = grdPlan.SelectedRows[i];
                    if (clsDb.sucheBestand(ID, rs))
                    {
                        AusfDatum = "";
                        AusfDatum = rs.GetValue("AusfDatum");
                        // An empty AusfDatum means this planned payment was never executed before,
                        // so it is only marked due (Status 4) unless mStatus is 4.
                        if (AusfDatum == "") // Planung nicht schon ausgefuehrt ? --> Nachbuchung
                        {
                            if (mStatus == 4)
                                rs.SetLong("Status", 16);
                            else
                                rs.SetLong("Status", 4);  // auf faellig setzen
                            rs.Update();
                        }
                        else
                        {
                            if (mStatus == 4)
                            {
                                rs.SetLong("Status", 16);
                            }
                            else
                            {
                                // A plan that was already executed is set to due only if it has no
                                // Turnus; a recurring plan is moved on by PlanNextTermin instead.
                                if (rs.GetLong("Turnus") == 0)
                                {

                                    rs.SetLong("Status", 4);  // auf faellig setzen
                                }
                                else
                                {
                                    clsUms.PlanNextTermin(rs);
                                }
                            }
                            rs.Update();
                        }
                        rs.Close();
                    }
                }
                rs = null;

                // Refreshes only when something was selected, so the grid shows the new status
                // values.
                Aktualisiere();
            }
        }

        #endregion Nachbuchen-Box

        #region Umsatz-Grid

        private void grdUms_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(menu);
            // The menu is rebuilt on every popup so the planning entries match the current
            // selection.
            grdUms.CtxMenu = menu.GetContextMenu;
        }

        private void grdUms_PopupClick(string key)
        {
            PopupClick(key);
        }

        #endregion Umsatz-Grid

        #region Plan-Grid

        private void grdPlan_RowColChange()
        {
            if (!Faellig)
            {
                // Reacts only in the retrieval mode and only when exactly one plan row is
                // selected.
                if (grdPlan.SelectedRows.Count == 1)
                {
                    RecordSet rs = new RecordSet();
                    if (clsDb.sucheBestand((int)grdPlan.GetRowData(grdPlan.Row), rs))
                    {
                        rs.Close();
                    }
                    rs = null;
                }
            }
        }

        private void grdPlan_SelChange()
        {
            // The button caption follows mStatus: 4 offers marking as due, any other value offers
            // marking as received, matching the branches in cmdMark_Click.
            switch (mStatus)
            {
                case 4:
                    cmdMark.Content = "Als fällig markieren";
                    break;
                default:
                    cmdMark.Content = "Als eingegangen markieren";
                    break;
            }
        }

        #endregion Plan-Grid

        #region Popup-Menü

        private void zeigePopup(MibelixContextMenu menu)
        {
            // Planning needs exactly one source turnover, because PlanungErstellen reads only
            // SelectedRows[0].
            bool AufTag = grdUms.SelectedRows.Count == 1;

            System.Windows.Controls.MenuItem men = menu.AddMenu("Umsatz markieren", "marktop");
            // Keys use the form "mark:N" and "plan:NN"; PopupClick takes the part after the colon.
            // "mark:0" clears the flag.
            menu.AddMenu(men, "keine Markierung", "mark:0");

            // Users allowed to edit colours get the owner colours of type 1, using each colour's
            // Ref as the flag value; everyone else gets three fixed entries with flags 4 to 6.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Fkt_FarbenBearbeiten, false))
            {
                // Markierungen des Besitzers, erlaubt Farbe ändern
                for (int i = 0; i < MibelixOption.Farben.Typ(1).Count; i++)
                    menu.AddMenu(men, MibelixOption.Farben.Typ(1).Farbe(i).Name, "mark:" + MibelixOption.Farben.Typ(1).Farbe(i).Ref, MibelixOption.Farben.Typ(1).Farbe(i).Color);
            }

            else
            {
                // Standard-Farben
                menu.AddMenu(men, "rote Markierung", "mark:4", 0x3030FF);
                menu.AddMenu(men, "grüne Markierung", "mark:5", 0x24D424);
                menu.AddMenu(men, "gelbe Markierung", "mark:6", 0x40E5FE);
            }

            // Planung
            if (AufTag)
            {
                menu.AddSeparator();
                // The key "plan" has no colon, so PopupClick ignores a click on the parent entry
                // itself.
                men = menu.AddMenu("als regelmäßige Einnahme anlegen", "plan");
                menu.AddMenu(men, "monatlich", "plan:01");
                menu.AddMenu(men, "jeden 2. Monat", "plan:02");
                menu.AddMenu(men, "jeden 3. Monat", "plan:03");
                menu.AddMenu(men, "jeden 6. Monat", "plan:06");
                menu.AddMenu(men, "jährlich", "plan:12");
            }

        }



        #endregion Popup-Menü

        #region Sonstige Funktionen


        public void PopupClick(string Key)
        {
            // The submenu parent key "marktop" also starts with "mark", but IndexOf returns -1 for
            // it, so nothing happens.
            if (Key.StartsWith("mark"))
            {
                int p = Key.IndexOf(":");
                if (p > 0)
                    UmsMarkieren(MibelixProcs.StringToInt(Key.Substring(p + 1)));
            }

            if (Key.StartsWith("plan"))
            {
                int p = Key.IndexOf(":");
                if (p > 0)
                {
                    // For example "plan:06" passes the text "06" to StringToInt, and the result
                    // becomes the Turnus. The plan grid is refreshed only here, because colour
                    // marking does not change plans.
                    PlanungErstellen(MibelixProcs.StringToInt(Key.Substring(p + 1)));
                    Aktualisiere();
                }
            }
        }

        /// <summary>
        /// Moves rsUms onto one turnover and replaces the set the caller supplied. An ID of zero or
        /// less returns false and leaves rsUms untouched.
        /// </summary>
        private bool sucheUmsatz(int ID)
        {
            if (ID > 0)
            {
                rsUms.Close();
                rsUms.Open("SELECT * FROM Umsätze WHERE ID = " + ID.ToString(), User.Db);
                return !rsUms.EOF;
            }
            else
                return false;
        }

        private void zeigeMarkierung(MibelixHierarchieGrid grd, int ID)
        {
        }

        /// <summary>
        /// Copies account, bank code, name, amount and purpose text of the selected turnover into a
        /// new plan with Kat 32. That is the same value the "Alle Eingänge" view passes to
        /// GridFillPlanung, so the new plan appears there.
        /// </summary>
        private void PlanungErstellen(int Turnus = 0, bool bLegitim = false)
        {
            string Konto, BLZ, Name, Betrag, Vwz;
            int Kat;

            int ID = grdUms.SelectedRows[0];
            if (sucheUmsatz(ID))
            {
                Konto = rsUms.GetValue("KontoNummer");
                BLZ = rsUms.GetValue("BLZ_Konto");
                Name = rsUms.GetValue("Name");
                Betrag = rsUms.GetValue("Betrag");
                Vwz = rsUms.GetValue("Vwz");
                Kat = 32;

                clsUms.NeuePlanung(rsUms.GetLong("KontoID"), Konto, BLZ, Name, Betrag, Vwz, rsUms.GetValue("Buchungsdatum"), Kat, Turnus, rsUms.GetLong("Kategorie"));
                // After the plan is created, the source turnover's Flags is reset to 0, the same
                // as choosing "keine Markierung".
                MarkierenZeile(ID, 0);
            }
            else
                MibelixOption.MsgBox("Umsatz nicht gefunden: ID=" + ID.ToString());
        }

        private void Aktualisiere()
        {
            // Index 0 shows the filtered plans and updates AnzPlan, with !Faellig passed as the
            // mode switch. Index 1 lists all plans with category 32 and leaves AnzPlan unchanged.
            if (cboAnzeige.SelectedIndex == 0)
                AnzPlan = clsGrid.GridFillPlanungEingang(grdPlan, rsPlan, !Faellig, false);
            else
                clsGrid.GridFillPlanung(grdPlan, rsPlan, 32, false, true, false, false);
        }

        private void UmsMarkieren(int Typ)
        {
            // Each selected turnover is looked up and updated one by one; IDs that are not found
            // are skipped.
            for (int i = 0; i < grdUms.SelectedRows.Count; i++)
                MarkierenZeile(grdUms.SelectedRows[i], Typ);
        }


        private void MarkierenZeile(int ID, int Typ)
        {
            if (sucheUmsatz(ID))
            {
                // Flags is overwritten, not combined, so a turnover carries at most one marking
                // value.
                rsUms.SetLong("Flags", Typ);
                rsUms.Update();
            }
            zeigeMarkierung(grdUms, ID);
        }

        #endregion Sonstige Funktionen

        private void Dock_MenuClick(string ItemKey, string MenuKey)
        {
            // Only the dock item "eingang" is handled; its menu keys open the column options or
            // the search of the turnover grid.
            if (ItemKey == "eingang")
            {
                if (MenuKey == "tabanpassen")
                    grdUms.ZeigeOptions();
                else if (MenuKey == "tabsuche")
                    grdUms.Search();
            }
        }

    }

}
