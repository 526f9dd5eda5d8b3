/*
 * Lists and edits the planning records kept in the Bestand table. In direct-debit mode these are
 * known debits (Typ 41) and legitimised recipients (Typ 48); otherwise they are expected incoming
 * payments (Typ 32) and planned outgoing payments (Typ 40). The radio buttons and the filter combo
 * set mTyp and the filter flags, and zeigeDaten then refills the grid through
 * clsGrid.GridFillPlanung. Clicking a row loads that record into the detail fields and switches to
 * edit mode on its ID (mbEdit, mEditID), so Save updates that record instead of inserting a new
 * one. The matching checkboxes are stored as a colon-separated token string in the Abgleich
 * column, and zeigeDetailDaten reads that string back into the checkboxes.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Listen der Planungen (Lastschriften, erwartete Zahlungen, geplante Zahlungen)
    /// </summary>
    public partial class pagePlanung : MibelixPageBase
    {
        /// <summary>
        /// Grid row index remembered across reloads; -1 means no row. zeigeListe reselects it only
        /// while it is below the grid's row count, WriteBestand sets it to 0 and Leeren back to -1.
        /// </summary>
        int mSel;
        /// <summary>
        /// Result of the last GridFillPlanung call; Loeschen, Markiere and Convert do nothing while
        /// it is false.
        /// </summary>
        bool mbDataExist;
        /// <summary>
        /// Status filters for incoming payments, at most one of them true, set by
        /// cboArt_SelectionChanged from the filter index and passed unchanged to GridFillPlanung.
        /// </summary>
        bool mbOffene;
        bool mbFaellige;
        bool mbErledigte;
        /// <summary>
        /// True while the detail fields belong to the stored record mEditID; WriteBestand then
        /// opens that record instead of adding a new one, and Copy clears it so the copied fields
        /// are saved as a new record.
        /// </summary>
        bool mbEdit;
        /// <summary>
        /// Category ID for the record being edited; 0 after ClearDetails, set from a loaded record,
        /// the category popup, the category entry box or a payment picked in the recipient dialog.
        /// </summary>
        int mKategorie;
        /// <summary>
        /// Radio choice passed to the editing constructor: 0 selects optArt1 on load, any other
        /// value selects optArt2.
        /// </summary>
        int mEditArt;
        int mEditID;

        /// <summary>
        /// Fixed once by SetModus; decides which pair of record types the radio buttons stand for.
        /// </summary>
        eModus mModus;
        /// <summary>
        /// Typ code of the records in the grid (41, 48, 32 or 40). It stays 0 until
        /// cboArt_SelectionChanged runs, and zeigePopup and zeigeDaten branch on it.
        /// </summary>
        int mTyp;
        /// <summary>
        /// Set only by the constructor that takes an account ID; when true the Loaded handler keeps
        /// the detail fields and the schedule choice as they are.
        /// </summary>
        bool mAusUmsatz = false;
        /// <summary>
        /// Grey brush for the labels of empty fields; together with brush_Fore it is rebuilt in
        /// RefreshLayout and swapped in by ClearDetails and the TextChanged handlers.
        /// </summary>
        SolidColorBrush brush_Disabled;
        Brush brush_Fore;

        enum eModus
        {
            Lastschrift=0,
            PlanZahl=1
        }
        /// <summary>
        /// One entry of the schedule combo cboDA, shown through ToString. OhneTermin and Einmalig
        /// mark the first two entries; for the repeating ones Monatlich decides whether Turnus
        /// counts months (stored as ZeitEinheit "M") or weeks ("W").
        /// </summary>
        class planTermine
        {
            public bool OhneTermin;
            public bool Einmalig;
            public string Text;

            public bool Monatlich;
            /// <summary>
            /// Interval between due dates in months or weeks; 0 on the entries without a date and
            /// on the one-time entry.
            /// </summary>
            public int Turnus;

            public override string ToString()
            {
                return Text;
            }
        }
        /// <summary>
        /// One entry of the tolerance combo cboTage; Tage is stored as AbgleichTage. The values 0
        /// and -1 are offered only for the one-time schedule.
        /// </summary>
        class planTage
        {
            public string Text;
            public int Tage;


            public override string ToString()
            {
                return Text;
            }
        }
        /// <summary>
        /// Filter entry used only in direct-debit mode, shown through its Text; in payment mode the
        /// filter combo holds plain strings instead.
        /// </summary>
        class planArt
        {
            public string Text;

            public bool Faellige = false;
            public bool Erledigt = false;

            public override string ToString()
            {
                return Text;
            }
        }
        /// <summary>
        /// Init has to run first because it creates the controls that SetModus and the later
        /// handlers use; true selects direct-debit mode.
        /// </summary>
        public pagePlanung(bool bLastModus)
        {
            Init();
            SetModus(bLastModus);
        }
        /// <summary>
        /// Flags the page as opened from the transactions view so that the Loaded handler does not
        /// reset the detail fields.
        /// </summary>
        public pagePlanung(int KontoID, bool bLastModus)
        {
            Init();
            mAusUmsatz = true;
            SetModus(bLastModus);
        }
        /// <summary>
        /// With a positive editID the page starts in edit mode: after the grid is filled,
        /// zeigeListe selects the row with that ID and loads it.
        /// </summary>
        public pagePlanung(int KontoID, bool bLastModus, int editID, int editArt)
        {
            Init();
            if (editID > 0)
            {
                mEditID = editID;
                mbEdit = true;
                mEditArt = editArt;
            }
            else
            {
                mEditID = 0;
                mbEdit = false;
            }
            SetModus(bLastModus);
        }
        /// <summary>
        /// Stores the mode and the matching page identifier and passes that identifier on to the
        /// main menu.
        /// </summary>
        private void SetModus(bool bLastModus)
        {
            if (bLastModus)
            {
                mModus = eModus.Lastschrift;
                Page = MibelixOption.mibelixPages.pgPromise;
            }
            else
            {
                mModus = eModus.PlanZahl;
                Page = MibelixOption.mibelixPages.pgPlanZahl;
            }
            Global.MainWin.mainMenu.Page = Page;
        }
        /// <summary>
        /// Builds the controls and toolbar buttons: the keys "save" and "clear" are handled in
        /// tbDaten_Click, "delete" in tbUnten_Click, and "zusatz" opens the popup built by
        /// tbUnten_Popup. RefreshLayout runs here so the brushes exist before ClearDetails and the
        /// TextChanged handlers use them.
        /// </summary>
        private void Init()
        {
            InitializeComponent();
            dock.Init(spDock, spHeader);
            tbDaten.Add("_Speichern", "save", "speichern", "Daten speichern");
            tbDaten.Add("_Leeren", "clear", "leeren", "Daten der Felder leeren");

            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Einträge löschen");
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen");
            txtName.DataSource = User.Db;
            txtKategorie.DataSource = User.Db;
            // Index 0 is the comparison that WriteBestand saves as BET_GEN.
            cboBetrag.SelectedIndex = 0;
            // Nothing is reselected on the first fill of the list.
            mSel = -1;
            RefreshLayout();
        }

        /// <summary>
        /// Fills the schedule combo and sets the mode-dependent captions, then picks the radio
        /// button that starts the filtering and loading of the list.
        /// </summary>
        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The order of these items matters: index 0 means no date and index 1 one-time, and
            // cboDA_SelectionChanged, CheckInhalt, WriteBestand and zeigeDetailDaten all branch on
            // those two indexes. Everything from index 2 on is a repeating schedule.
            cboDA.Items.Add(new planTermine { OhneTermin = true, Text = "ohne Termin" });
            cboDA.Items.Add(new planTermine { Einmalig = true, Text = "einmalig" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 1, Text = "jeden Monat" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 2, Text = "jeden 2. Monat" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 3, Text = "jeden 3. Monat" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 4, Text = "jeden 4. Monat" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 5, Text = "jeden 5. Monat" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 6, Text = "jedes Halbjahr" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 9, Text = "jeden 9. Monat" });
            cboDA.Items.Add(new planTermine { Monatlich = true, Turnus = 12, Text = "jedes Jahr" });

            // Monatlich stays false here, so these entries count weeks and are saved with
            // ZeitEinheit "W".
            cboDA.Items.Add(new planTermine { Turnus = 1, Text = "jede Woche" });
            cboDA.Items.Add(new planTermine { Turnus = 2, Text = "jede 2. Woche" });
            cboDA.Items.Add(new planTermine { Turnus = 4, Text = "jede 4. Woche" });
            cboDA.Items.Add(new planTermine { Turnus = 5, Text = "jede 5. Woche" });
            if (mModus == eModus.Lastschrift)
            {
                optArt1.Content = "Bekannte Lastschriften";
                optArt2.Content = "Legitimierte Empfänger";
                dock.Items[0].Title = "Bekannte Lastschriften";

            }
            else
            {
                optArt1.Content = "Erwartete Zahlungseingänge";
                optArt2.Content = "Geplante Zahlungsausgänge";
                dock.Items[0].Title = "Geplante Zahlungen";
            }
            // Both pickers start at today, so a dated schedule passes the date check in
            // CheckInhalt without further input.
            dtpTermin.SelectedDate = DateTime.Today;
            dtpTerminLetzt.SelectedDate = DateTime.Today;

            // optArt1_Checked forwards to optArt_Click, which refills the filter combo and through
            // it the list.
            if (mbEdit)
            {
                if (mEditArt == 0)
                    optArt1.IsChecked = true;
                else
                    optArt2.IsChecked = true;
            }
            else
            {
                optArt1.IsChecked = true;
            }

            // A fresh page starts with empty fields and "ohne Termin", whose selection hides the
            // date and tolerance controls.
            if (!mbEdit && !mAusUmsatz)
            {
                ClearDetails();
                cboDA.SelectedIndex = 0;
            }
        }

        public override void Aktualisiere()
        {
        }

        /// <summary>
        /// The disabled colour is fixed, while the normal text colour comes from the configured
        /// FormText colour; the match checkboxes take the normal colour.
        /// </summary>
        public override void RefreshLayout()
        {
            brush_Disabled = new SolidColorBrush(Color.FromArgb(255, 176, 176, 176));
            brush_Fore = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.FormText);

            chkBic.Foreground = brush_Fore;
            chkIban.Foreground = brush_Fore;
            chkName.Foreground = brush_Fore;
            chkVwz.Foreground = brush_Fore;
        }

        /// <summary>
        /// Offers the print-range dialog, telling it whether rows are selected, and prints the grid
        /// only when the dialog is confirmed and the planning print function is allowed. The
        /// subtitle names the list shown; header and footer come from clsDruck, and the filter
        /// lines are empty.
        /// </summary>
        public override void Drucken()
        {
            bool bMarkiert;
            if (grdDaten.SelectedRows.Count > 0)
                bMarkiert = true;
            else
                bMarkiert = false;

            DruckOptionen druckOption = clsDruck.WähleDruckBereich(DruckModus.Liste, bMarkiert);
            if (druckOption.Result)
            {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.lliPlanzahlDrucken))
                {
                    // Stays empty if neither radio button is checked.
                    string txt = "";
                    if (mModus == eModus.Lastschrift)
                    {
                        if (optArt1.IsChecked.Value)
                        {
                            txt = "Liste der bekannten Lastschriften";
                        }
                        else if (optArt2.IsChecked.Value)
                        {
                            txt = "Liste der legitimierten Empfängers";
                        }
                    }
                    else
                    {
                        if (optArt1.IsChecked.Value)
                        {
                            txt = "Liste der geplanten Zahlungs-Eingänge";
                        }
                        else if (optArt2.IsChecked.Value)
                        {
                            txt = "Liste der geplanten Zahlungs-Ausgänge";
                        }
                    }
                    string[] subtitle = new string[] { txt };
                    string[] header = clsDruck.GetHeader();
                    string[] footer = clsDruck.GetFooter();
                    string[] filter = new string[0];
                    grdDaten.Druck(druckOption, header, subtitle, footer, filter);
                }
            }
        }

        public override bool PageClosing()
        {
            // Closing the page is never blocked.
            return true;
        }

        /// <summary>
        /// zeigeListe reads the active account and the all-accounts flag itself, so a reload is all
        /// an account change needs.
        /// </summary>
        public override void KontoChanged()
        {
            zeigeDaten();
        }

        /// <summary>
        /// Only the delete button is handled here; the popup entries go through tbUnten_PopupClick.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":
                    Loeschen();
                    break;
            }
        }

        /// <summary>
        /// Turns the radio choice and the filter index into mTyp and the status flags, then
        /// reloads. In direct-debit mode only the radio button matters. For incoming payments index
        /// 1 means open, 2 received and 3 overdue, following the order optArt_Click adds the texts
        /// in; for example, optArt1 with index 3 gives mTyp 32 and mbFaellige true.
        /// </summary>
        private void cboArt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All three flags are reset first, so switching filters never leaves an earlier flag
            // set.
            mbOffene = false;
            mbFaellige = false;
            mbErledigte = false;
            if (mModus == eModus.Lastschrift)
            {
                if (optArt1.IsChecked.Value)
                    mTyp = 41;
                else
                    mTyp = 48;
            }
            else
            {
                if (optArt1.IsChecked.Value)
                {
                    mTyp = 32;
                    switch (cboArt.SelectedIndex)
                    {
                        case 1:
                            mbOffene = true;
                            break;
                        case 2:
                            mbErledigte = true;
                            break;
                        case 3:
                            mbFaellige = true;
                            break;
                    }
                }
                else
                    mTyp = 40;
            }
            zeigeDaten();
        }

        private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            zeigeDaten();
        }

        /// <summary>
        /// Shows or hides the date and tolerance controls for the chosen schedule and rebuilds the
        /// tolerance list. The one-time schedule puts "any date" (0) and "at the latest" (-1)
        /// first, labels the date "am" and hides the end date; repeating schedules label it "ab"
        /// and show the end date. Selecting index 0 afterwards picks 0 for one-time and 5 for
        /// repeating schedules. Without a selection, SelectedItem is null and nothing changes.
        /// </summary>
        private void cboDA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboDA.SelectedIndex == 0)
            {
                tbTage.Visibility = Visibility.Hidden;
                cboTage.Visibility = Visibility.Hidden;
                spTermin.Visibility = Visibility.Hidden;
            }
            else
            {
                planTermine pl = cboDA.SelectedItem as planTermine;
                if (pl != null)
                {
                    tbTage.Visibility = Visibility.Visible;
                    cboTage.Visibility = Visibility.Visible;
                    spTermin.Visibility = Visibility.Visible;
                    dtpTermin.Visibility = Visibility.Visible;
                    // Cleared before refilling so repeated changes do not add the entries twice
                    // and the tolerance lookup in zeigeDetailDaten searches only the list for the
                    // current schedule.
                    cboTage.Items.Clear();
                    if (cboDA.SelectedIndex == 1)
                    {
                        dtpTerminLetzt.Visibility =
                        chkLetztmals.Visibility = Visibility.Hidden;
                        lblFaellig.Content = "am";
                        cboTage.Items.Add(new planTage { Tage = 0, Text = "an beliebigem Termin" });
                        cboTage.Items.Add(new planTage { Tage = -1, Text = "spätestens zum gewählten Termin" });
                    }
                    else
                    {
                        dtpTerminLetzt.Visibility =
                        chkLetztmals.Visibility = Visibility.Visible;
                        lblFaellig.Content = "ab";
                    }
                    cboTage.Items.Add(new planTage { Tage = 5, Text = "innerhalb 5 Tage um Termin" });
                    cboTage.Items.Add(new planTage { Tage = 8, Text = "innerhalb 8 Tage um Termin" });
                    cboTage.Items.Add(new planTage { Tage = 10, Text = "innerhalb 10 Tage um Termin" });
                    cboTage.Items.Add(new planTage { Tage = 20, Text = "innerhalb 20 Tage um Termin" });
                    cboTage.SelectedIndex = 0;

                }

            }
        }
        private void EnableElement(FrameworkElement element, bool enabled)
        {
            element.IsEnabled = enabled;
        }

        /// <summary>
        /// WriteBestand stores an end date only while this box is checked, so the picker is
        /// editable only then.
        /// </summary>
        private void chkLetztmals_Click(object sender, RoutedEventArgs e)
        {
            if (chkLetztmals.IsChecked.Value)
                dtpTerminLetzt.IsEnabled = true;
            else
                dtpTerminLetzt.IsEnabled = false;
        }

        /// <summary>
        /// Uses the grid's current row rather than the Row argument, loads that record into the
        /// fields, and enables the delete button only when accounts exist and rows are selected.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            mSel = grdDaten.Row;
            zeigeDetails();
            if (User.Konten.Count > 0)
            {
                if (grdDaten.SelectedRows.Count > 0)
                    tbUnten.Button("delete").IsEnabled = true;
                else
                    tbUnten.Button("delete").IsEnabled = false;

            }
        }
        /// <summary>
        /// Legitimised recipients (Typ 48) have no schedule, so the schedule combo and date panel
        /// are hidden for them before the list is filled.
        /// </summary>
        private void zeigeDaten()
        {
            if (mTyp == 48)
            {
                cboDA.Visibility = Visibility.Hidden;
                spTermin.Visibility = Visibility.Hidden;
            }
            else
            {
                cboDA.Visibility = Visibility.Visible;
                spTermin.Visibility = Visibility.Visible;
            }

            zeigeListe();
        }

        /// <summary>
        /// Titles the list with the account name, or "alle Konten" when all accounts are shown,
        /// then fills the grid for mTyp and the status flags. A remembered row index in range is
        /// reselected; otherwise, in edit mode, the row with mEditID is looked up. After
        /// WriteBestand, for example, mSel is 0, so the first row is loaded again.
        /// </summary>
        private void zeigeListe()
        {
            string txt = "";
            RecordSet rsBestand = new RecordSet();
            KontoDaten sKto = User.AktivKonto;

            if (User.AlleKonten)
            {
                // txt stays empty when no account is active and the all-accounts flag is off.
                txt = "alle Konten";
            }
            else if (sKto != null)
            {
                txt = sKto.KontoName;
            }
            if (mModus == eModus.Lastschrift)
            {
                dock.Items[0].Title = "Bekannte Lastschriften";
                if (optArt1.IsChecked.Value)
                {
                    dock.Items[1].Title = "Bekannte Lastschriften für " + txt;
                }
                else if (optArt2.IsChecked.Value)
                {
                    dock.Items[1].Title = "Legitimierte Empfänger  für " + txt;
                }
            }
            else
            {
                dock.Items[0].Title = "Geplante Zahlungen";
                if (optArt1.IsChecked.Value)
                {
                    dock.Items[1].Title = "Erwartete Zahlungs-Eingänge für " + txt;
                }
                else if (optArt2.IsChecked.Value)
                {
                    dock.Items[1].Title = "Geplante Zahlungs-Ausgänge für " + txt;
                }
            }
            mbDataExist = clsGrid.GridFillPlanung(grdDaten, rsBestand, mTyp, mbOffene, mbFaellige, mbErledigte, User.AlleKonten);
            if (mbDataExist)
            {
                if (mSel >= 0 && mSel < grdDaten.Rows)
                {
                    grdDaten.Row = mSel;
                    zeigeDetails();
                }
                else if (mbEdit)
                {
                    grdDaten.SelectRowWithID(mEditID);
                    zeigeDetails();
                }
            }
        }
        /// <summary>
        /// The grid row data is the record ID. On a successful lookup the record is shown and the
        /// page switches to edit mode on that ID; a failed lookup leaves the fields and the edit
        /// state as they were.
        /// </summary>
        private void zeigeDetails()
        {
            RecordSet rsBestand = new RecordSet();


            if (clsDb.sucheBestand(grdDaten.GetRowData(grdDaten.Row), rsBestand))
            {
                zeigeDetailDaten(rsBestand);
                mbEdit = true;
                mEditID = grdDaten.GetRowData(grdDaten.Row);
            }
        }

        /// <summary>
        /// Copies one Bestand record into the detail controls. The Abgleich tokens decide which
        /// match checkboxes are ticked, the date and Turnus columns pick the schedule entry, and
        /// AbgleichTage picks the tolerance entry.
        /// </summary>
        private void zeigeDetailDaten(RecordSet rsBestand)
        {
            string txtAbgleich;
            string Betrag;
            string kto;
            string blz;
            string Name;
            string Vwz;
            string zeiteinheit;
            long turnus;
            string ausfDatum;
            bool Wochenwert = true;

            ClearDetails();
            txtAbgleich = rsBestand.GetValue("Abgleich");
            // Records without an Abgleich string get default criteria from AusfTag: 0 adds
            // BET_GEN, 1 adds BET_MAX, any other value no amount token, and account and bank code
            // are always added. AusfTag 1, for example, gives ":BET_MAX:KTO:BLZ:".
            if (txtAbgleich == "")
            {
                if (rsBestand.GetLong("AusfTag") == 0)
                    txtAbgleich = ":BET_GEN";
                else if (rsBestand.GetLong("AusfTag") == 1)
                    txtAbgleich = ":BET_MAX";

                txtAbgleich += ":KTO:BLZ:";
            }
            // Wochenwert holds the Monatlich value to match: false for ZeitEinheit "W", true for
            // anything else.
            zeiteinheit = rsBestand.GetValue("ZeitEinheit");
            turnus = rsBestand.GetLong("Turnus");
            ausfDatum = rsBestand.GetValue("AusfDatum");
            if (zeiteinheit == "W")
            {
                Wochenwert = false;
            }

            // Legitimised recipients carry no date, so their stored date is ignored and "ohne
            // Termin" is chosen.
            if (rsBestand.GetLong("Typ") == 48)
            {
                ausfDatum = "";
            }
            if (ausfDatum == "")
            {
                cboDA.SelectedIndex = 0;
            }
            else
            {
                // A nonzero Turnus is matched against the repeating entries from index 2 on;
                // ZeitEinheit "M" with Turnus 6, for example, finds "jedes Halbjahr" at index 7.
                // Without a match the previous schedule selection stays.
                dtpTermin.SelectedDate = MibelixProcs.ConvHbci2Date(ausfDatum);
                if (turnus == 0)
                {
                    cboDA.SelectedIndex = 1;
                }
                else
                {
                    for (int i = 2; i < cboDA.Items.Count; i++)
                    {
                        planTermine plan = cboDA.Items[i] as planTermine;
                        if (plan != null)
                        {
                            if (plan.Monatlich == Wochenwert && plan.Turnus == turnus)
                            {
                                cboDA.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
            }
            // An empty Letztmals means no end date; otherwise the box is ticked and the picker
            // gets the converted date.
            if (rsBestand.GetValue("Letztmals") == "")
            {
                chkLetztmals.IsChecked = false;
            }
            else
            {
                chkLetztmals.IsChecked = true;
                dtpTerminLetzt.SelectedDate = MibelixProcs.ConvHbci2Date(rsBestand.GetValue("Letztmals"));
            }

            // Amounts are stored with a leading minus for every type except 32 and shown without
            // it; "-49.90" is shown as "49.90". The length check keeps a lone "-" as it is.
            Betrag = rsBestand.GetValue("Betrag");
            if (Betrag != "")
            {
                if (Betrag.StartsWith("-") && Betrag.Length > 1)
                    txtBetrag.Text = Betrag.Substring(1);
                else
                    txtBetrag.Text = Betrag;
                // The tokens are checked in the order GEN, MAX, MIN, and their cboBetrag indexes
                // 0, 1 and 2 match the mapping WriteBestand uses.
                if (txtAbgleich.Contains(":BET_GEN"))
                {
                    cboBetrag.SelectedIndex = 0;
                    chkBetrag.IsChecked = true;
                }
                else if (txtAbgleich.Contains(":BET_MAX"))
                {
                    cboBetrag.SelectedIndex = 1;
                    chkBetrag.IsChecked = true;
                }
                else if (txtAbgleich.Contains(":BET_MIN"))
                {
                    cboBetrag.SelectedIndex = 2;
                    chkBetrag.IsChecked = true;
                }
                else
                    chkBetrag.IsChecked = false;
            }
            // Each match checkbox is ticked only when its field has a value and its token appears
            // in the Abgleich string.
            kto = rsBestand.GetValue("EmpfKonto");
            if (kto != "")
            {
                txtIban.Text = kto;
                chkIban.IsChecked = txtAbgleich.Contains(":KTO");
            }
            blz = rsBestand.GetValue("EmpfBLZ");
            if (blz != "")
            {
                txtBic.Text = blz;

                chkBic.IsChecked = txtAbgleich.Contains(":BLZ");
            }
            Name = rsBestand.GetValue("Name");
            if (Name != "")
            {
                txtName.Text = Name;
                chkName.IsChecked = txtAbgleich.Contains(":NAM");
            }
            Vwz = rsBestand.GetValue("Vwz");
            if (Vwz != "")
            {
                txtVwz.Text = Vwz;
                chkVwz.IsChecked = txtAbgleich.Contains(":VWZ");
            }

            // An ID with no known category gives whatever name NameByID returns for it.
            mKategorie = rsBestand.GetLong("Kategorie");
            txtKategorie.Text = User.Kategorien.NameByID(mKategorie);
            // AbgleichTage 0 is looked up only for the one-time schedule, the only one offering
            // it. Values not in the list, for example -1 on a repeating
            // schedule, leave the current choice.
            long tage = rsBestand.GetLong("AbgleichTage");
            if (tage != 0 || cboDA.SelectedIndex == 1)
            {
                if (cboTage.Visibility == Visibility.Visible)
                {

                    for (int i = 0; i < cboTage.Items.Count; i++)
                    {
                        planTage plN = cboTage.Items[i] as planTage;
                        if (plN != null)
                        {
                            if (plN.Tage == tage)
                            {
                                cboTage.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
            }

        }

        public void DruckeListe(bool NurMarkierung)
        {
        }

        /// <summary>
        /// Dispatches the menu keys built in zeigePopup. A key "mark:N" is cut after its
        /// five-character prefix and the number is written as status; "mark:16", for example, calls
        /// Markiere(16). "autodelete" toggles the global option shown as a checkbox in the menu.
        /// </summary>
        private void PopupClick(string Key)
        {
            switch (Key)
            {
                case "copy":
                    Copy();
                    break;
                case "next":
                    NextTermin();
                    break;
                case "drucken":
                    Drucken();
                    break;
                case "import":
                    Global.MainWin.DoImport("opos");
                    break;
                case "delete":
                    Loeschen();
                    break;
                case "zahlung":
                    ZahlungAusPlanung();
                    break;
                case "to_ein":
                    Convert(32);
                    break;
                case "to_aus":
                    Convert(40);
                    break;
                case "to_las":
                    Convert(41);
                    break;
                case "autodelete":
                    MibelixOption.Flag.PlanungEinmaligDelete = !MibelixOption.Flag.PlanungEinmaligDelete;
                    break;
                default:
                    if (Key.StartsWith("mark"))
                        Markiere(MibelixProcs.StringToInt(Key.Substring(5)));
                    break;
            }
        }
        /// <summary>
        /// Builds either the grid context menu (bMehr false) or the "Mehr" toolbar menu (bMehr
        /// true). Only the grid menu gets Delete and, for outgoing payments, "Zahlung erstellen".
        /// Status, next-date, copy and conversion entries appear only for a single selected row,
        /// import and the auto-delete option only for payments, and Print always comes last.
        /// </summary>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {

            bool enabled;

            if (grdDaten.SelectedRows.Count > 0)
                enabled = true;
            else
                enabled = false;

            if (!bMehr)
            {
                menu.AddMenu("Löschen", "delete", enabled);
                menu.AddSeparator();
                if (mTyp == 40)
                {
                    menu.AddMenu("Zahlung erstellen", "zahlung", enabled);
                    menu.AddSeparator();
                }
            }
            // With an empty column 6 in the current row, incoming and outgoing payments can be
            // marked with status 4, 0 or 16; otherwise the row can be moved to its next date.
            if (grdDaten.SelectedRows.Count == 1)
            {


                if (grdDaten.GetText(grdDaten.Row, 6) == "")
                {
                    if (mTyp == 32 | mTyp == 40)
                    {
                        menu.AddMenu("Als erledigt markieren", "mark:" + System.Convert.ToString(4));
                        menu.AddMenu("Als offen markieren", "mark:" + System.Convert.ToString(0));
                        menu.AddMenu("Als überfällig markieren", "mark:" + System.Convert.ToString(0x10));
                        menu.AddSeparator();
                    }
                }
                else
                {
                    menu.AddMenu("Auf nächsten Termin setzen", "next");
                    menu.AddSeparator();
                }

                menu.AddMenu("Kopieren und ändern", "copy");
                menu.AddSeparator();

                // Incoming payments and known debits can become outgoing payments only when the
                // DTA save function is allowed; outgoing payments can become either of the other
                // two. Legitimised recipients get no conversion entries.
                if (mTyp == 32 | mTyp == 41)
                {
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.lliDtaSpeichern, false))
                    {
                        menu.AddMenu("In geplanten Zahlungsausgang umwandeln", "to_aus");
                        menu.AddSeparator();
                    }
                }
                else if (mTyp == 40)
                {
                    menu.AddMenu("In geplanten Zahlungseingang umwandeln", "to_ein");
                    menu.AddMenu("In bekannte Lastschrift umwandeln", "to_las");
                    menu.AddSeparator();
                }
            }

            if (mTyp == 32 || mTyp == 40)
            {
                menu.AddMenu("Geplante Zahlungen importieren (OPOS, ab Business-Version)", "import");
                menu.AddSeparator();
                menu.AddCheckBox("Einmalige Zahlungen nach Erkennung in Umsätzen löschen", "autodelete", MibelixOption.Flag.PlanungEinmaligDelete);
                menu.AddSeparator();
            }
            menu.AddMenu("Drucken", "drucken");
        }

        /// <summary>
        /// Shows the help text for the current mode and radio choice.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {

            if (mModus == eModus.Lastschrift)
            {
                if (optArt1.IsChecked.Value)
                    MibelixOption.MsgBox("Mit dieser Funktion können Sie bekannte Lastschriften, die regelmäßig von Ihrem Konto abgebucht werden, verwalten. Geben Sie hier die bekannten Daten der Lastschrift ein und wählen Sie rechts daneben, welche Daten für die Erkennung der Lastschrift verwendet werden sollen. Wird die Lastschrift erkannt, dann wird diese in den Umsätzen nicht mehr als unbekannt markiert.");

                else
                    MibelixOption.MsgBox("Mit dieser Funktion können Sie Empfänger für Lastschriften von Ihrem Konto legitimieren. Lastschriften von diesen Empfängern werden dann nicht mehr als 'unbekannte Lastschrift' markiert. Geben Sie hier die bekannten Daten des Empfängers ein und wählen Sie rechts daneben, welche Daten für die Erkennung verwendet werden sollen. Wird der Empfänger erkannt, dann wird diese Lastschrift in den Umsätzen nicht mehr als unbekannt markiert.");
            }
            else
            {
                if (optArt1.IsChecked.Value)
                    MibelixOption.MsgBox("Tragen Sie hier die Daten eines erwarteten Zahlungs-Eingangs ein. Immer wenn neue Umsätze abgerufen werden, erfolgt ein Abgleich, ob die Zahlungen eingegangen sind. Für den Abgleich werden die Bedingungen vewendet, die Sie rechts aktivieren. In der Business-Version werden Sie automatisch benachrichtigt, wenn ein Zahlungs-Eingang erfolgt oder überfällig ist.");
                else
                    MibelixOption.MsgBox("Tragen Sie hier die Daten eines geplanten Zahlungs-Ausgangs ein. So sehen Sie in der Umsatz-Vorschau Ihre zukünftigen Ausgaben. Für den Abgleich mit den Umsätzen, ob die Zahlung bereits erfolgt ist, werden die Bedingungen vewendet, die Sie rechts aktivieren.");
            }
        }
        /// <summary>
        /// Rebuilds the filter combo for the current mode and radio choice. Clearing the items
        /// drops the selection, so setting index 0 afterwards always counts as a change and runs
        /// cboArt_SelectionChanged, which sets mTyp and reloads.
        /// </summary>
        private void optArt_Click(object sender, RoutedEventArgs e)
        {
            cboArt.Items.Clear();
            if (mModus == eModus.Lastschrift)
            {
                dock.ItemByKey("daten").Title = "xBekannte Lastschriften";
                if (optArt1.IsChecked.Value)
                {
                    cboArt.Items.Add(new planArt { Text = "alle bekannten Lastschriften" });
                }
                else if (optArt2.IsChecked.Value)
                {
                    cboArt.Items.Add(new planArt { Text = "alle legitimierten Empfänger" });
                }
            }
            else
            {
                dock.Items[0].Title = "Geplante Zahlungen";
                if (optArt1.IsChecked.Value)
                {
                    cboArt.Items.Add("alle geplanten Zahlungs-Eingänge");
                    cboArt.Items.Add("offene Zahlungs-Eingänge ");
                    cboArt.Items.Add("eingegangene Zahlungs-Eingänge ");
                    cboArt.Items.Add("überfällige Zahlungs-Eingänge");
                }
                else if (optArt2.IsChecked.Value)
                {
                    cboArt.Items.Add("alle geplanten Zahlungs-Ausgänge");
                }
            }
            cboArt.SelectedIndex = 0;
        }
        /// <summary>
        /// Asks once for all selected rows, with No as the default, and deletes each selected
        /// record by its ID. The list is reloaded and edit mode left even when the user answers No;
        /// the fields stay filled, but a later save inserts a new record.
        /// </summary>
        private void Loeschen()
        {
            if (mbDataExist)
            {
                if (grdDaten.SelectedRows.Count > 0)
                {
                    MessageBoxResult mbRes;
                    if (grdDaten.SelectedRows.Count == 1)
                    {
                        mbRes = MibelixOption.MsgBox("Möchten Sie diesen Eintrag wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    }
                    else
                    {
                        mbRes = MibelixOption.MsgBox("Möchten Sie diese " + grdDaten.SelectedRows.Count + " Einträge wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    }

                    if (mbRes == MessageBoxResult.Yes)
                    {
                        for (int Idx = 0; Idx < grdDaten.SelectedRows.Count; Idx++)
                        {
                            int idd = grdDaten.SelectedRows[Idx];
                            User.Db.Execute("DELETE FROM Bestand WHERE ID = " + idd);
                        }
                    }
                }
                zeigeDaten();
                mbEdit = false;
            }
        }
        /// <summary>
        /// Writes the given status into every selected record that can be found, reusing one
        /// RecordSet that is closed after each update, then reloads and leaves edit mode.
        /// </summary>
        private void Markiere(int status)
        {
            RecordSet rsBestand = new RecordSet();
            if (mbDataExist)
            {
                if (grdDaten.SelectedRows.Count > 0)
                {
                    for (int Idx = 0; Idx < grdDaten.SelectedRows.Count; Idx++)
                    {
                        int idd = grdDaten.SelectedRows[Idx];
                        if (clsDb.sucheBestand(idd, rsBestand))
                        {
                            rsBestand.SetLong("Status", status);
                            rsBestand.Update();
                            rsBestand.Close();
                        }
                    }
                }
                zeigeDaten();
                mbEdit = false;
            }
            rsBestand = null;
        }
        /// <summary>
        /// Changes the Typ of every selected record after one confirmation. Incoming amounts (Typ
        /// 32) are stored positive and all others negative, so the sign is adjusted: Typ 32 "100"
        /// becomes "-100", while Typ 40 "-100" converted to 32 becomes "100". An empty amount is
        /// left unchanged.
        /// </summary>
        private void Convert(int Typ)
        {
            MessageBoxResult mbRes;
            RecordSet rsBestand = new RecordSet();
            if (mbDataExist)
            {
                if (grdDaten.SelectedRows.Count > 0)
                {
                    if (grdDaten.SelectedRows.Count == 1)
                        mbRes = MibelixOption.MsgBox("Möchten Sie diese geplante Zahlung wirklich umwandeln?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    else
                        mbRes = MibelixOption.MsgBox("Möchten Sie diese " + grdDaten.SelectedRows.Count + " geplanten Zahlungen wirklich umwandeln?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (mbRes == MessageBoxResult.Yes)
                    {
                        for (int Idx = 0; Idx < grdDaten.SelectedRows.Count; Idx++)
                        {
                            int idd = grdDaten.SelectedRows[Idx];
                            if (clsDb.sucheBestand(idd, rsBestand))
                            {
                                if (rsBestand.GetValue("Betrag") != "")
                                {
                                    if (rsBestand.GetLong("Typ") == 32)
                                        rsBestand.SetValue("Betrag", "-" + rsBestand.GetValue("Betrag"));
                                    else if (Typ == 32)
                                    {
                                        if (rsBestand.GetValue("Betrag").StartsWith("-"))
                                            rsBestand.SetValue("Betrag", rsBestand.GetValue("Betrag").Substring(1));
                                    }
                                }
                                rsBestand.SetLong("Typ", Typ);
                                rsBestand.Update();
                                rsBestand.Close();
                            }
                        }
                    }
                    rsBestand = null;
                    zeigeDaten();
                    mbEdit = false;
                }
            }
        }
        /// <summary>
        /// Saves the detail fields into Bestand under the account chosen in the main window, which
        /// has to be known and nonzero. An edit overwrites record mEditID; a new record gets the
        /// highest existing ID plus one.
        /// </summary>
        private void WriteBestand()
        {
            string Abgleich = "";
            string ausfDatum;
            string neu;
            RecordSet rsBestand;
            int ktoID = Global.MainWin.ktoListe.KontoID;
            KontoDaten sKto = User.Konten.ItemByID(ktoID);
            if (sKto == null || ktoID == 0 || sKto.KontoID == 0)
            {
                MibelixOption.MsgBox("Bitte wählen Sie ein Konto aus");
                return;
            }
            // The preview page is refreshed before the record is written.
            if (CheckInhalt())
            {
                clsPages.Refresh(MibelixOption.mibelixPages.pgVorschau);
                rsBestand = new RecordSet();
                if (mbEdit)
                    rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + mEditID, User.Db);
                else
                {
                    rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", User.Db);
                    rsBestand.AddNew();
                    rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
                }

                if (mModus == eModus.Lastschrift)
                {
                    if (optArt1.IsChecked.Value)
                        rsBestand.SetLong("Typ", 41);
                    else
                        rsBestand.SetLong("Typ", 48);
                }
                else
                {
                    if (optArt1.IsChecked.Value)
                        rsBestand.SetLong("Typ", 32);
                    else
                        rsBestand.SetLong("Typ", 40);
                }
                rsBestand.SetLong("KontoID", sKto.KontoID);
                rsBestand.SetValue("EmpfKonto", txtIban.Text);
                rsBestand.SetValue("EmpfBLZ", txtBic.Text);
                rsBestand.SetValue("Name", txtName.Text.Trim());
                // Only incoming payments keep a positive amount; for outgoing payments "25,00" is
                // stored as "-25,00". An empty field stays empty.
                neu = txtBetrag.Text;
                if (neu == "")
                    rsBestand.SetValue("Betrag", "");
                else if (rsBestand.GetLong("Typ") == 32)
                    rsBestand.SetValue("Betrag", neu);
                else
                    rsBestand.SetValue("Betrag", "-" + neu);

                rsBestand.SetValue("Währung", "EUR");
                rsBestand.SetValue("Vwz", txtVwz.Text.Trim());
                rsBestand.SetLong("Kategorie", mKategorie);
                rsBestand.SetValue("TextSchl", "");
                // Builds the Abgleich token string read back by zeigeDetailDaten. Amount with
                // index 1, name and account, for example, give ":BET_MAX:NAM:KTO:". With nothing
                // ticked the result is ":", which is not empty, so reading it back ticks no box
                // instead of using the AusfTag defaults.
                if (chkBetrag.IsChecked.Value)
                {
                    Abgleich += ":BET_";
                    if (cboBetrag.SelectedIndex == 0)
                        Abgleich += "GEN";
                    else if (cboBetrag.SelectedIndex == 1)
                        Abgleich += "MAX";
                    else
                        Abgleich += "MIN";
                }
                if (chkName.IsChecked.Value)
                    Abgleich += ":NAM";
                if (chkIban.IsChecked.Value)
                    Abgleich += ":KTO";
                if (chkBic.IsChecked.Value)
                    Abgleich += ":BLZ";
                if (chkVwz.IsChecked.Value)
                    Abgleich += ":VWZ";
                Abgleich += ":";
                rsBestand.SetValue("Abgleich", Abgleich);


                // The start date is converted before the schedule choice is checked; an empty
                // picker gives an empty date, which "ohne Termin" stores anyway.
                ausfDatum = dtpTermin.SelectedDate.HasValue ? MibelixProcs.ConvDate2Hbci(dtpTermin.SelectedDate.Value) : "";
                // Without a date the start date is dropped; a one-time payment keeps it with
                // Turnus 0. End dates (Letztmals) are written only in the repeating branch.
                if (cboDA.SelectedIndex == 0)
                {
                    ausfDatum = "";
                    rsBestand.SetLong("Turnus", 0);
                    rsBestand.SetValue("ZeitEinheit", "");
                }
                else if (cboDA.SelectedIndex == 1)
                {
                    rsBestand.SetLong("Turnus", 0);
                    rsBestand.SetValue("ZeitEinheit", "");
                }
                else
                {
                    // Index 2 and up are the repeating entries added in MibelixPage_Loaded; the
                    // cast relies on every item there being a planTermine.
                    planTermine pl = cboDA.SelectedItem as planTermine;
                    if (pl.Monatlich)
                        rsBestand.SetValue("ZeitEinheit", "M");
                    else
                        rsBestand.SetValue("ZeitEinheit", "W");
                    rsBestand.SetLong("Turnus", pl.Turnus);
                    if (chkLetztmals.IsChecked.Value)
                        rsBestand.SetValue("Letztmals", MibelixProcs.ConvDate2Hbci((DateTime)dtpTerminLetzt.SelectedDate));
                    else
                        rsBestand.SetValue("Letztmals", "");
                }
                // The first date and the next execution date both get the start date.
                rsBestand.SetValue("Erstmals", ausfDatum);
                rsBestand.SetValue("AusfDatum", ausfDatum);
                // Only dated schedules have a tolerance list, so undated ones store 0.
                if (cboDA.SelectedIndex > 0)
                {
                    planTage pl = cboTage.SelectedItem as planTage;
                    rsBestand.SetLong("AbgleichTage", pl.Tage); ;
                }
                else
                    rsBestand.SetLong("AbgleichTage", 0);

                // The reload selects row 0 and loads it through zeigeDetails, which turns on edit
                // mode; ClearDetails and the reset of mbEdit that follow leave the form empty so
                // the next save inserts a new record.
                rsBestand.Update();
                rsBestand.Close();
                User.DataChanged = true;
                mSel = 0;
                zeigeDaten();
                ClearDetails();
                mbEdit = false;
            }
        }

        /// <summary>
        /// Returns false after a message and, for the schedule checks, focus on the control at
        /// fault. A schedule must be chosen, any dated one needs a start date, and at least one of
        /// amount, BIC, IBAN, name and purpose text must hold two or more characters after
        /// trimming; an amount of just "5" with all else empty fails.
        /// </summary>
        private bool CheckInhalt()
        {
            string val;

            if (cboDA.SelectedIndex < 0)
            {

                MessageBox.Show("Bitte wählen Sie einen gültigen Turns (einmalig, monatlich...) bei 'Betrag fällig'.", "Turnus wählen");
                cboDA.Focus();
                return false;
            }
            else if (cboDA.SelectedIndex > 0 && !dtpTermin.SelectedDate.HasValue)
            {
                MibelixOption.MsgBox("Bitte wählen Sie ein Datum bei 'Betrag fällig'.");
                dtpTermin.Focus();
                return false;
            }
            else
            {
                val = txtBetrag.Text.Trim();
                if (val.Length < 2)
                {
                    val = txtBic.Text.Trim();
                    if (val.Length < 2)
                    {
                        val = txtIban.Text.Trim();
                        if (val.Length < 2)
                        {
                            val = txtName.Text.Trim();
                            if (val.Length < 2)
                            {
                                val = txtVwz.Text.Trim();
                                if (val.Length < 2)
                                {
                                    MibelixOption.MsgBox("Bitte geben Sie mindestens für ein Feld Werte ein.");
                                    return false;
                                }
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Drops the selection and edit mode before reloading, so zeigeListe reselects nothing and
        /// the form stays empty.
        /// </summary>
        private void Leeren()
        {
            mSel = -1;
            mbEdit = false;
            ClearDetails();
            grdDaten.Row = -1;
            zeigeDaten();
            txtBetrag.Focus();
        }

        /// <summary>
        /// Opens a payment form from the single selected record, with the amount passed as stored,
        /// sign included. An empty account or one whose first two characters are digits goes to the
        /// account and bank code form; anything else, such as a value starting with letters, goes
        /// to the IBAN form.
        /// </summary>
        private void ZahlungAusPlanung()
        {
            if (grdDaten.SelectedRows.Count == 1)
            {
                string kto;
                string blz;
                string name;
                string betrag;
                string vwz;

                int identifier = grdDaten.SelectedRows[0];
                RecordSet rsZahl = new RecordSet();
                if (clsDb.sucheBestand(identifier, rsZahl))
                {
                    kto = rsZahl.GetValue("EmpfKonto");
                    blz = rsZahl.GetValue("EmpfBLZ");
                    name = rsZahl.GetValue("Name");
                    betrag = rsZahl.GetValue("Betrag");
                    vwz = rsZahl.GetValue("Vwz");
                    if (kto == "" || (kto.Length > 1 && MibelixProcs.IsNumeric(kto.Substring(0, 2))))
                        clsPages.ZahlungAusDaten(rsZahl.GetLong("KontoID"), kto, blz, name, betrag, vwz, rsZahl.GetLong("Kategorie"));
                    else
                        clsPages.ZahlungAusIBAN(rsZahl.GetLong("KontoID"), kto, blz, name, betrag, vwz, rsZahl.GetLong("Kategorie"));
                }

            }
        }
        /// <summary>
        /// Resets the text fields, unticks and disables every match checkbox, greys the labels and
        /// clears the category. The schedule, dates and tolerance are left as they are.
        /// </summary>
        private void ClearDetails()
        {
            txtBetrag.Text = "";
            txtBic.Text = "";
            txtIban.Text = "";
            txtName.Text = "";
            txtVwz.Text = "";
            txtKategorie.Text = "";

            chkBetrag.IsChecked = false;
            chkBic.IsChecked = false;
            chkIban.IsChecked = false;
            chkName.IsChecked = false;
            chkVwz.IsChecked = false;

            chkBetrag.IsEnabled = false;
            chkBic.IsEnabled = false;
            chkIban.IsEnabled = false;
            chkName.IsEnabled = false;
            chkVwz.IsEnabled = false;

            tbName.Foreground = brush_Disabled;
            tbIban.Foreground = brush_Disabled;
            tbBic.Foreground = brush_Disabled;
            tbVwz.Foreground = brush_Disabled;
            cboBetrag.IsEnabled = false;
            mKategorie = 0;
        }
        /// <summary>
        /// After a recipient is picked in the dialog, fills name, account and bank code from the
        /// Empfänger table; if a payment was picked as well, amount, purpose text and category come
        /// from the Zahlungen table. Each part is filled only when its record set reports state 1.
        /// </summary>
        private void txtName_ButtonClick(object sender, EventArgs e)
        {
            frmEmpfListe frm = new frmEmpfListe(User.Db, User.Kategorien, User.Konten, true);
            frm.ShowDialog();
            if (frm.Result)
            {
                if (frm.EmpfId > 0)
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Empfänger WHERE ID = " + frm.EmpfId, User.Db);
                    if (rs.State() == 1)
                    {
                        txtName.Text = clsDb.DbSplitWert(rs.GetValue("Name"), 1);
                        txtIban.Text = rs.GetValue("KontoNummer");
                        txtBic.Text = rs.GetValue("Bankleitzahl");
                        rs.Close();
                    }
                    if (frm.ZahlId > 0)
                    {
                        rs.Open("SELECT * FROM Zahlungen WHERE ID = " + frm.ZahlId, User.Db);
                        if (rs.State() == 1)
                        {
                            txtBetrag.Text = rs.GetValue("Betrag");
                            txtVwz.Text = clsDb.DbSplitWert(rs.GetValue("Vwz"), 1);
                            mKategorie = rs.GetLong("Kategorie");
                            txtKategorie.Text = User.Kategorien.NameByID(mKategorie);
                            rs.Close();
                        }
                    }
                    rs = null;
                }
            }
        }
        /// <summary>
        /// Moves each selected record that can be found to its next date through
        /// clsUms.PlanNextTermin, closes the shared RecordSet after every row, then reloads.
        /// </summary>
        private void NextTermin()
        {
            if (grdDaten.SelectedRows.Count < 1)
                return;
            RecordSet rsBestand = new RecordSet();
            for (int Idx = 0; Idx < grdDaten.SelectedRows.Count; Idx++)
            {
                int idd = grdDaten.SelectedRows[Idx];
                if (clsDb.sucheBestand(idd, rsBestand))
                {
                    clsUms.PlanNextTermin(rsBestand);
                }
                rsBestand.Close();
            }
            zeigeDaten();
            rsBestand = null;
        }
        /// <summary>
        /// Loads the current row into the fields and then drops edit mode, so saving stores a copy
        /// under a new ID and leaves the original record unchanged.
        /// </summary>
        private void Copy()
        {
            zeigeDetails();
            mbEdit = false;
            MibelixOption.MsgBox("Der Auftrag wurde kopiert. Sie können diesen jetzt ändern und dann als neuen Auftrag 'Speichern'.");
        }
        /// <summary>
        /// Each match checkbox enables its related control: the comparison combo for the amount and
        /// the label for the other fields.
        /// </summary>
        private void chkBetrag_Click(object sender, RoutedEventArgs e) { EnableElement(cboBetrag, chkBetrag.IsChecked.Value); }

        private void chkName_Click(object sender, RoutedEventArgs e) { EnableElement(tbName, chkName.IsChecked.Value); }

        private void chkIban_Click(object sender, RoutedEventArgs e) { EnableElement(tbIban, chkIban.IsChecked.Value); }

        private void chkBic_Click(object sender, RoutedEventArgs e) { EnableElement(tbBic, chkBic.IsChecked.Value); }

        private void chkVwz_Click(object sender, RoutedEventArgs e) { EnableElement(tbVwz, chkVwz.IsChecked.Value); }

        /// <summary>
        /// Builds the "Mehr" menu without the delete and payment entries and attaches it to the
        /// lower toolbar.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(true, menu);
            tbUnten.SetContextMenu(menu.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void tbDaten_Click(string key)
        {
            switch (key)
            {
                case "save":
                    WriteBestand();
                    break;
                case "clear":
                    Leeren();
                    break;
            }
        }

        /// <summary>
        /// Toggles the category popup and refreshes the category grid each time it is opened.
        /// </summary>
        private void txtKategorie_ButtonClick(object sender, EventArgs e)
        {
            if (popKat.IsOpen)
                popKat.IsOpen = false;
            else
            {
                User.Kategorien.Show(grdKat, false, true);
                popKat.IsOpen = true;
            }
        }

        /// <summary>
        /// Whitespace counts as empty. Unticking the box then keeps WriteBestand from saving an
        /// amount token for an empty amount.
        /// </summary>
        private void txtBetrag_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBetrag.Text.Trim() == "")
            {
                chkBetrag.IsEnabled = false;
                chkBetrag.IsChecked = false;
                cboBetrag.IsEnabled = false;
            }
            else
            {
                chkBetrag.IsEnabled = true;
                cboBetrag.IsEnabled = true;
            }
        }

        /// <summary>
        /// The same rule applies to IBAN, BIC, purpose text and name: an empty field unticks and
        /// disables its checkbox and greys its label.
        /// </summary>
        private void txtIban_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtIban.Text.Trim() == "")
            {
                chkIban.IsEnabled = false;
                chkIban.IsChecked = false;
                tbIban.Foreground = brush_Disabled;
            }
            else
            {
                chkIban.IsEnabled = true;
                tbIban.Foreground = brush_Fore;
            }
        }

        private void txtBic_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBic.Text.Trim() == "")
            {
                chkBic.IsEnabled = false;
                chkBic.IsChecked = false;
                tbBic.Foreground = brush_Disabled;
            }
            else
            {
                chkBic.IsEnabled = true;
                tbBic.Foreground = brush_Fore;
            }
        }

        private void txtVwz_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtVwz.Text.Trim() == "")
            {
                chkVwz.IsEnabled = false;
                chkVwz.IsChecked = false;
                tbVwz.Foreground = brush_Disabled;
            }
            else
            {
                chkVwz.IsEnabled = true;
                tbVwz.Foreground = brush_Fore;
            }
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtName.Text.Trim() == "")
            {
                chkName.IsEnabled = false;
                chkName.IsChecked = false;
                tbName.Foreground = brush_Disabled;
            }
            else
            {
                chkName.IsEnabled = true;
                tbName.Foreground = brush_Fore;
            }
        }

        /// <summary>
        /// Checking the first radio button rebuilds the filter list the same way a click does.
        /// </summary>
        private void optArt1_Checked(object sender, RoutedEventArgs e)
        {
            optArt_Click(sender, e);
        }

        /// <summary>
        /// Builds the grid's context menu, which also has the delete and payment entries.
        /// </summary>
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            zeigePopup(false, menu);
            grdDaten.CtxMenu = menu.GetContextMenu;
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// "tabanpassen" opens the grid's column options and "tabsuche" its search.
        /// </summary>
        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                grdDaten.ZeigeOptions();
            }
            else if (MenuKey == "tabsuche")
            {
                grdDaten.Search();

            }
        }

        /// <summary>
        /// An ID without a category leaves the popup open and the current category unchanged.
        /// </summary>
        private void GrdKat_GridClicked(int Row, int ID)
        {
            KategorieDaten kat = User.Kategorien.ItemById(ID);
            if (kat != null)
            {
                txtKategorie.Text = kat.Name;
                mKategorie = kat.ID;
                popKat.IsOpen = false;
            }
        }

        /// <summary>
        /// The shown name is replaced only when the entry has one, but the category ID is always
        /// taken from the entry.
        /// </summary>
        private void TxtKategorie_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            if (!string.IsNullOrEmpty(e.Name))
                txtKategorie.Text = e.Name;
            mKategorie = e.KatId;
        }
    }
}
