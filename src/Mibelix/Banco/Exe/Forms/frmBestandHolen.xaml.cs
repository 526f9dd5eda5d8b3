/*
 * Shows a modal dialog in which the user picks an online account, or the entry whose KontoID is 0
 * to mean every account, and stores a fetch order of one of five kinds in the Aufträge table. One
 * of the static Hole* methods creates the form and sets Modus, EditModus and EditID before
 * ShowDialog, because the Loaded handler reads them to set the title, the date panel and the saved
 * values of an order being edited. Ok maps the kind to a code, checks the date range and the
 * account's permission, and fills one record set through clsGVs. For account statements,
 * BerechneZeitraum turns the chosen option into from and to strings. The combo and date-picker
 * handlers set the option buttons as side effects, so the order of assignments in Loaded and
 * cboKonto_SelectionChanged matters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;

using clsGVs = Mibelix.Banco.Exe.clsGVs;
using clsDb = Mibelix.Banco.Exe.clsDb;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmBestandHolen.xaml
    /// </summary>
    public partial class frmBestandHolen : MibelixFormBase
    {
        /// <summary>
        /// The kind of order the dialog handles; Loaded uses it to pick the title, and Ok uses it
        /// to pick the code and the clsGVs method.
        /// </summary>
        enum eModus
        {
            Ums = 0,
            Saldo,
            Dauer,
            Termin,
            Last
        }

        public frmBestandHolen()
        {
            InitializeComponent();

            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Abbrechen", "cancel");
        }

        /// <summary>
        /// Set by the static Hole* methods before ShowDialog; it keeps its default Ums until then.
        /// </summary>
        private eModus Modus;

        /// <summary>
        /// Ok runs the whole save path, while cancel closes the form and leaves Result false.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    Ok();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Shows when statements were last fetched for the selected account and, outside the
        /// loading of an edited order, moves the date options to match.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender,
                      System.Windows.Controls.SelectionChangedEventArgs e)
        {
            KontoDaten kto = cboKonto.SelectedItem as KontoDaten;

            // A null selection or KontoID 0 means all accounts, which have no single fetch date.
            if (kto == null || kto.KontoID == 0)
            {
                lblStand.Text = "";
            }
            else if (string.IsNullOrEmpty(kto.UmsStand))
            {
                lblStand.Text = "Für dieses Konto wurden noch keine Umsätze geholt.";
                // True when creating a new order, or once Loaded has finished, so that while an
                // edited order loads its saved dates and option are not overwritten.
                if (mbLoaded | (!EditModus))
                {
                    // Assigning dtpVon ticks optVonBis through its change handler, so optAlle is
                    // checked only after the date has been set.
                    dtpVon.SelectedDate = DateTime.Today.AddDays(-400.0);
                    optAlle.IsChecked = true;
                }
            }
            else
            {
                lblStand.Text = "Die letzten Umsätze für dieses Konto wurden am " + 
                                        MibelixProcs.ConvHbci2DateString(kto.UmsStand) + " geholt.";
                // For example, if statements were last fetched on 3 March, the from date becomes 3
                // March.
                if (mbLoaded | (!EditModus)) dtpVon.SelectedDate = MibelixProcs.ConvHbci2Date(kto.UmsStand);
                // Checked only for new orders; this comes after the date assignment, which ticks
                // optVonBis.
                optAktual.IsChecked = !EditModus;
            }
        }

        /// <summary>
        /// Sets the form up for Modus; the branch taken depends on whether an existing order is
        /// being edited.
        /// </summary>
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            RecordSet rs = new Db.RecordSet();

            // Keeps cboKonto_SelectionChanged from changing dates while the account is selected
            // below.
            mbLoaded = false;

            if (this.EditModus)
            {
                // Making the order's account the active one lets the selection loop below pick it
                // in the combo.
                if (clsDb.sucheAuftrag(this.EditID, rs))
                    User.SetzeAktivesKonto(rs.GetLong("KontoID"));                
            }

            // The last-fetch label only makes sense for account statements, so only the Ums branch
            // shows it again.
            lblStand.Visibility = Visibility.Hidden;

            switch (Modus)
            {
                case eModus.Ums:
                    this.spUms.Visibility = Visibility.Visible;
                    this.optAktual.IsChecked = true;
                    this.Title = "Kontoumsätze holen";
                    this.lblAktion.Text = "Kontoumsätze holen für ...";

                    if (EditModus)
                    {
                        // An empty DatumVon is read as "all statements", so only the to date is
                        // filled and optAlle is checked.
                        if (rs.GetValue("DatumVon") == "")
                        {
                            dtpBis.SelectedDate = DateTime.Today;
                            optAlle.IsChecked = true;
                        }
                        else
                        {
                            // Setting the pickers would tick this option anyway through their
                            // change handlers.
                            optVonBis.IsChecked = true;
                            dtpVon.SelectedDate = MibelixProcs.ConvHbci2Date(rs.GetValue("DatumVon"));
                            if (rs.GetValue("DatumBis") == "")
                            {
                                dtpBis.SelectedDate = DateTime.Today;
                            }
                            else
                            {
                                dtpBis.SelectedDate = MibelixProcs.ConvHbci2Date(rs.GetValue("DatumBis"));
                            }
                        }
                    }
                    else
                    {
                        // New orders default to the last two years, and selecting an account may
                        // then replace the from date with its last fetch date.
                        dtpVon.SelectedDate = DateTime.Today.AddYears(-2);
                        dtpBis.SelectedDate = DateTime.Today;
                    }
                    lblStand.Visibility = Visibility.Visible;
                    break;
                case eModus.Saldo:
                    this.spUms.Visibility = Visibility.Hidden;
                    this.Title = "Saldenabfrage";
                    this.lblAktion.Text = "Saldo holen für ...";
                    break;
                case eModus.Dauer:
                    this.spUms.Visibility = Visibility.Hidden;
                    this.Title = "Daueraufträge holen";
                    this.lblAktion.Text = "Bestand an Daueraufträgen holen für ...";
                    break;
                case eModus.Termin:
                    this.spUms.Visibility = Visibility.Hidden;
                    this.Title = "Terminüberweisungen holen";
                    this.lblAktion.Text = "Bestand an Terminüberweisungen holen für ...";
                    break;
                case eModus.Last:
                    this.spUms.Visibility = Visibility.Hidden;
                    this.Title = "SEPA-Lastschriften";
                    this.lblAktion.Text = "Bestand an SEPA-Lastschriften abrufen für ...";
                    break;
            }

            // Fills the combo with the online accounts for which fetching is allowed.
            User.Konten.Anzeige(cboKonto, true, mibelixKontoTyp.OnlineKonten, 
                                Option.MibelixOption.mibelixRights.Holen);

            // The from date cannot be later than today, while the to date may lie up to ten days
            // ahead.
            this.dtpVon.DisplayDateEnd = DateTime.Today;
            this.dtpBis.DisplayDateEnd = DateTime.Today.AddDays(10);

            int aktID = User.AktivKontoId;

            // Setting SelectedIndex raises cboKonto_SelectionChanged while mbLoaded is still
            // false; if no item matches, nothing is selected.
            for (int i = 0; i < cboKonto.Items.Count; i++)
            {
                if (cboKonto.Items[i] is KontoDaten kto)
                {
                    if (kto.KontoID == aktID)
                    {
                        cboKonto.SelectedIndex = i;
                        break;
                    }
                }
            }

            // The record set is only read in edit mode, so only then is it closed here.
            if (EditModus) rs.Close();
            this.mbLoaded = true;
        }

        /// <summary>
        /// Set to true only when Ok saves an edited order; HoleUmsätze returns it.
        /// </summary>
        private bool Result = false;
        private int EditID = 0;
        private bool EditModus = false;
        /// <summary>
        /// False until Loaded finishes; it tells selection changes made by the user apart from the
        /// one made during loading.
        /// </summary>
        private bool mbLoaded = false;

        /// <summary>
        /// Returns true only if an existing order was edited and saved; a cancel or a new order
        /// returns false.
        /// </summary>
        public static bool HoleUmsätze(bool Edit = false, int ID = 0)
        {
            var frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.EditID = ID;
            frm.Modus = eModus.Ums;
            frm.ShowDialog();
            return frm.Result;
        }

        public static void HoleSaldo(bool Edit, int ID)
        {
            var frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.EditID = ID;
            frm.Modus = eModus.Saldo;
            frm.ShowDialog();
        }

        public static void HoleDATU()
        {
        }

        public static void HoleDA(bool Edit, int ID)
        {
            var frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.EditID = ID;
            frm.Modus = eModus.Dauer;
            frm.ShowDialog();
        }

        public static void HoleTU(bool Edit, int ID)
        {
            var frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.EditID = ID;
            frm.Modus = eModus.Termin;
            frm.ShowDialog();
        }

        public static void HoleLast(bool Edit = false)
        {
            var frm = new frmBestandHolen();
            frm.EditModus = Edit;
            frm.Modus = eModus.Last;
            frm.ShowDialog();
        }

        /// <summary>
        /// Validates the input, checks permissions, then writes one or more order rows and closes
        /// the form; each failed check returns with the dialog still open.
        /// </summary>
        private void Ok()
        {
            int iID = 0;
            bool bAll = false;
            string GV = "";
            string DatumVon;
            string DatumBis;
            string TimeStamp;
            RecordSet rs = new RecordSet();


            // Maps the kind of order to the code that Ok uses for the permission check.
            switch (Modus)
            {
                case eModus.Ums:
                    GV = "HKKAZ";
                    break;
                case eModus.Saldo:
                    GV = "HKSAL";
                    break;
                case eModus.Dauer:
                    GV = "HKCDB";
                    break;
                case eModus.Termin:
                    GV = "HKCSB";
                    break;
                case eModus.Last:
                    GV = "HKDBS";
                    break;
                default:
                    break;
            }

            // Das Datum auf Gültigkeit prüfen
            if (Modus == eModus.Ums)
            {
                // Only the explicit from/to choice uses both pickers; both must hold a date.
                if (optVonBis.IsChecked.Value)
                {
                    // A missing date in either picker stops the save, as does a to date earlier
                    // than the from date.
                    if (dtpVon.SelectedDate.HasValue && dtpBis.SelectedDate.HasValue)
                    {
                        if (dtpVon.SelectedDate.Value > dtpBis.SelectedDate.Value)
                        {
                            System.Windows.MessageBox.Show("Das Datum bei 'bis' darf nicht " +
                                        "kleiner als das Datum bei 'von' sein. Bitte korrigieren " +
                                        "Sie dies.", "Datum ungültig");
                            return;
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Bitte geben Sie ein Datum bei 'von' " +
                                    "und bei 'bis' an.", "Datum ungültig");
                        return;
                    }
                }
            }

            // If no account is selected, or the all-accounts entry with KontoID 0 is, the order is
            // made for every online account and the permission check is skipped.
            KontoDaten kto = cboKonto.SelectedItem as KontoDaten;
            if (kto == null || kto.KontoID == 0)
            {
                bAll = true;
            }
            else
            {
                bAll = false;
                // HKKAZ, HKCAZ and DKKKU are each tried with the second argument false; the order
                // is stopped only if HKKAZ then also fails with true.
                if (GV == "HKKAZ")
                {
                    // Es gibt bei der Umsatzabfrage verschiedene Geschäftsvorfälle. Alle 
                    // dürfen nicht geprüft werden, da häufig nur eine Erlaubnis vorliegt.
                    // Es muss eine der drei Möglichkeiten erlaubt sein.
                    if (!clsGVs.HbGVErlaubt(GV, false, kto.KontoID))
                    {
                        if (!clsGVs.HbGVErlaubt("HKCAZ", false, kto.KontoID))
                        {
                            if (!clsGVs.HbGVErlaubt("DKKKU", false, kto.KontoID))
                            {
                                if (!clsGVs.HbGVErlaubt(GV, true, kto.KontoID))
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!clsGVs.HbGVErlaubt(GV, true, kto.KontoID))
                        return;
                }
            }

            // Edit mode reopens the existing row, while a new order opens an empty set and takes
            // the next ID, for example 42 if the largest ID is 41.
            if (EditModus)
            {
                rs.Open("SELECT * FROM Aufträge WHERE ID = " + EditID.ToString(), User.Db);
                iID = EditID;
            }
            else
            {
                rs.Open("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
                iID = clsDb.FindLastID("Aufträge") + 1;
            }

            switch (Modus)
            {
                case eModus.Ums:
                    // For all accounts no row is written here; AlleAktualisieren is called instead
                    // and the dialog closes before rs.Update.
                    if (bAll)
                    {
                        clsGVs.AlleAktualisieren(true);
                        rs.Close();
                        Close();
                        return;
                    }
                    
                    BerechneZeitraum(kto.KontoID, out DatumVon, out DatumBis, out TimeStamp);
                    // iID is passed by reference, so a value that one Add call changes carries
                    // into the next call in the loops below.
                    clsGVs.AddKontoumsaetzeOptional(rs, kto.KontoID, ref iID, false, EditModus, 
                                            DatumVon, DatumBis, TimeStamp);
                    break;
                case eModus.Saldo:
                    if (bAll)
                    {
                        // Only accounts with IsOnlineKonto set get an order row.
                        foreach (KontoDaten online in User.Konten.Items)
                        {
                            if (online.IsOnlineKonto)
                                clsGVs.AddSaldenabfrageOptional(rs, online.KontoID, ref iID, EditModus);
                        }
                    }
                    else
                    {
                        clsGVs.AddSaldenabfrageOptional(rs, kto.KontoID, ref iID, EditModus);
                    }
                    break;
                case eModus.Dauer:
                    if (bAll)
                    {
                        foreach (KontoDaten online in User.Konten.Items)
                        {
                            if (online.IsOnlineKonto)
                                clsGVs.AddDAHolenOptional(rs, online.KontoID, ref iID, EditModus);
                        }
                    }
                    else
                    {
                        clsGVs.AddDAHolenOptional(rs, kto.KontoID, ref iID, EditModus);
                    }
                    break;
                case eModus.Termin:
                    if (bAll)
                    {
                        foreach (KontoDaten online in User.Konten.Items)
                        {
                            if (online.IsOnlineKonto)
                                clsGVs.AddTUHolenOptional(rs, online.KontoID, ref iID, EditModus);
                        }
                    }
                    else
                    {
                        clsGVs.AddTUHolenOptional(rs, kto.KontoID, ref iID, EditModus);
                    }
                    break;
                case eModus.Last:
                    if (bAll)
                    {
                        foreach (KontoDaten online in User.Konten.Items)
                        {
                            if (online.IsOnlineKonto)
                                clsGVs.AddGV_HKDBS(rs, online.KontoID, ref iID, EditModus);
                        }
                    }
                    else
                    {
                        clsGVs.AddGV_HKDBS(rs, kto.KontoID, ref iID, EditModus);
                    }
                    break;
            }

            // Writes every row added to the record set by the mode branch above.
            rs.Update();
            rs.Close();
            // Edited orders only report success to the caller; new orders go on to the follow-up
            // steps below the dialog's Close call.
            if (EditModus)
            {
                Result = true;
                Close();
            }
            else
            {
                clsGVs.CheckNeueAuftraege(false);
                Close();
                clsGVs.HbAuftragNeu(true);
            }
        }

        /// <summary>
        /// Turns the chosen option into order dates: optAlle gives two empty strings, optVonBis
        /// gives both picker dates, and any other option asks for a from date and leaves the to
        /// date empty.
        /// </summary>
        private void BerechneZeitraum(int KontoID, out string DatumVon, 
                                out string DatumBis, out string TimeStamp)
        {
            TimeStamp = "";
            if (optAlle.IsChecked.Value)
            {
                DatumVon = "";
                DatumBis = "";
            }
            else if (optVonBis.IsChecked.Value)
            {
                // Ok has already checked that both pickers hold a date when optVonBis is checked.
                DatumVon = MibelixProcs.ConvDate2Hbci(dtpVon.SelectedDate.Value);
                DatumBis = MibelixProcs.ConvDate2Hbci(dtpBis.SelectedDate.Value);
            }
            else
            {
                // The TimeStamp argument is the empty string set at the top of this method.
                DatumVon = MibelixProcs.GetUmsAbfrageAbDatum(KontoID, TimeStamp, User.Db, User.IsSqlServer);
                DatumBis = "";
            }
        }

        /// <summary>
        /// The pickers can be edited only while the explicit from/to option is checked.
        /// </summary>
        private void opt_Click(object sender, RoutedEventArgs e)
        {
            if (optVonBis.IsChecked.Value)
            {
                dtpVon.IsEnabled = true;
                dtpBis.IsEnabled = true;
            }
            else
            {
                dtpVon.IsEnabled = false;
                dtpBis.IsEnabled = false;
            }
        }

        /// <summary>
        /// Stops the to picker from offering dates before the new from date; a date set by code
        /// also ticks optVonBis.
        /// </summary>
        private void dtpVon_SelectedDateChanged(object sender, 
                        System.Windows.Controls.SelectionChangedEventArgs e)
        {
            dtpBis.DisplayDateStart = this.dtpVon.SelectedDate;
            optVonBis.IsChecked = true;
        }

        /// <summary>
        /// Replaces the today limit set in Loaded with the chosen to date as the from picker's last
        /// date.
        /// </summary>
        private void dtpBis_SelectedDateChanged(object sender, 
                        System.Windows.Controls.SelectionChangedEventArgs e)
        {
            dtpVon.DisplayDateEnd = this.dtpBis.SelectedDate;
            optVonBis.IsChecked = true;
        }

        /// <summary>
        /// Enter saves from anywhere in the dialog; marking it handled stops the focused control
        /// from also acting on the key.
        /// </summary>
        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return || e.Key == Key.Return)
            {
                e.Handled = true;
                Ok();
            }
        }
    }
}
