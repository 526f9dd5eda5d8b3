/*
 * Shows one booking (Umsatz) in a window, loaded by ID from either the Umsätze or OffeneUmsätze
 * table, and lets the user edit it, print it and step to neighbouring bookings. The caller
 * supplies a move delegate that returns the next booking's ID and position, and a refresh delegate
 * that updates its list. zeigeDaten reloads the record and fills every control while mbNoChange is
 * set, so the change handlers only flag edits the user makes. Edits are collected in mbChanged,
 * mbNameChanged and mbVwzChanged and written by DoSetChanges, which CheckChanged offers before
 * navigating or closing. Category, cost centre, tax flag and file are instead written to the
 * record at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmUmsDetails.xaml
    /// </summary>
    public partial class frmUmsDetails : MibelixFormBase
    {
        /// <summary>
        /// Set by the caller before the window loads; selects the OffeneUmsätze table, disables
        /// editing and navigation, and hides the file, note and tax rows; cleared again on
        /// Unloaded.
        /// </summary>
        public bool Offene;
        /// <summary>
        /// ID of the booking on screen; replaced by the ID the move delegate returns.
        /// </summary>
        private int mID;
        /// <summary>
        /// Zero-based position of the booking in the caller's list; together with mAnz it drives
        /// the title and which navigation buttons are enabled.
        /// </summary>
        private int mPos;
        private int mAnz;
        /// <summary>
        /// Read once on load: when mbHide is true, bookings dated before mLastDatum are shown with
        /// their contents blanked.
        /// </summary>
        private bool mbHide;
        private string mLastDatum;
        /// <summary>
        /// Set by the change handlers and cleared by zeigeDaten and DoSetChanges; CheckChanged
        /// prompts to save only while it is true.
        /// </summary>
        private bool mbChanged;
        private RecordSet mrsUms;
        /// <summary>
        /// True while zeigeDaten fills the controls, so the TextChanged and date handlers ignore
        /// changes made by the code itself.
        /// </summary>
        private bool mbNoChange;
        /// <summary>
        /// Account of the loaded booking, taken from the record in zeigeDaten and used for rights,
        /// the online-account check, balance recalculation and MoveSplit.
        /// </summary>
        private int KontoID;
        /// <summary>
        /// Rules text of the record; a non-empty value shows the rules row, and the hyperlink
        /// passes it to frmUmsRegeln.
        /// </summary>
        private string mRegeln;
        private DelegateMove mMove;
        private DelegateRefresh mRefresh;
        /// <summary>
        /// Called with up = true for the previous booking and false for the next; returns the ID
        /// now selected and its position through pos. If the returned ID equals the current one,
        /// nothing is reloaded.
        /// </summary>
        public delegate int DelegateMove(bool up, out int pos);
        /// <summary>
        /// Lets the caller refresh its own list; the return value is not used here.
        /// </summary>
        public delegate int DelegateRefresh();

        /// <summary>
        /// Set to true after a split edit or a balance change, for the caller to read once the
        /// window closes.
        /// </summary>
        public bool RefreshAll = false;
        /// <summary>
        /// Track Name and Vwz separately so DoSetChanges only overwrites the field the user
        /// actually edited.
        /// </summary>
        private bool mbNameChanged = false;
        private bool mbVwzChanged = false;
        private int mKostenID = 0;
        private int mKategorieID = 0;

        /// <summary>
        /// Only stores the delegates and position; the record is not read until the Loaded event.
        /// The toolbar keys added here are the ones ToolbarClick switches on.
        /// </summary>
        public frmUmsDetails(DelegateMove mark, int ID, int pos, int anz, DelegateRefresh refresh)
            : base()
        {
            InitializeComponent();
            tbUnten.Add("_Zurück", "zurueck", "rueck");
            tbUnten.Add("_Weiter", "weiter", "vor");
            tbUnten.Add("_Drucken", "drucken", "druck");
            tbUnten.Add("_Schließen", "cancel");
            mMove = mark;
            mRefresh = refresh;
            mPos = pos;
            mAnz = anz;
            mID = ID;
        }

        /// <summary>
        /// Routes toolbar keys to their actions; a key without a case is ignored.
        /// </summary>
        private void ToolbarClick(string key)
        {
            switch (key)
            {
                case "zurueck":
                    Zurueck();
                    break;
                case "weiter":
                    Weiter();
                    break;
                case "cancel":
                    DoClose();
                    break;
                case "drucken":
                    Drucken();
                    break;
            }
        }
        
        #region Events
        private void cmdSplit_Click(object sender, RoutedEventArgs e)
        {
            // A successful split edit changes the booking's data, so the record is reloaded and
            // RefreshAll tells the caller to refresh everything.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.UmsEdit, true))
            {
                if (clsUms.UmsSplitEdit(mrsUms))
                {
                    zeigeDaten();
                    RefreshAll = true;
                }
            }
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            // cmdEdit only becomes enabled after a change handler fires, so this saves the pending
            // edits.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.UmsEdit))
            {
                DoSetChanges();
            }
        }

        private void cmdUndo_Click(object sender, RoutedEventArgs e)
        {
            if (MibelixOption.MsgBox("Möchten Sie ALLE Änderungen rückgängig machen und die Buchung auf den ursprünglichen Stand zurücksetzen?", "Rückgängig", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The originals are written by DoSetChanges on the first name or Vwz edit of an
                // online-account booking; without any stored original there is nothing to restore.
                if (mrsUms.GetValue("Name_Original") != "" || mrsUms.GetValue("Vwz_Original") != "")
                {
                    mrsUms.SetValue("Name", mrsUms.GetValue("Name_Original"));
                    mrsUms.SetValue("Vwz", mrsUms.GetValue("Vwz_Original"));
                    // Saved at once, then zeigeDaten rereads the record so the controls and the
                    // undo button reflect the restored text.
                    mrsUms.Update();
                    zeigeDaten();
                }
            }
        }

        private void frmUmsDetails_Loaded(object sender, RoutedEventArgs e)
        {
            grdDetails.Background = this.Background;
            // Decided once per window; zeigeDaten compares each booking's date against mLastDatum.
            mbHide = clsHbSubs.UmsDoHide(out mLastDatum);

            // Open bookings and archive mode never allow editing; zeigeDaten repeats the same
            // conditions for cmdUndo, so it stays disabled on later loads.
            if (Offene || User.Archiv)
            {
                cmdEdit.IsEnabled = false;
                cmdSplit.IsEnabled = false;
                cmdUndo.IsEnabled = false;
            }
            tbUnten.Button("zurueck").IsEnabled = !Offene;
            dtpDatum.DisplayDateStart = new DateTime(1980, 1, 1);
            dtpDatum.DisplayDateEnd = new DateTime(2050, 1, 1);
            zeigeDaten();
        }

        private void frmUmsDetails_Unloaded(object sender, RoutedEventArgs e)
        {
            Offene = false;
        }

        #endregion
        /// <summary>
        /// Reloads the booking mID and refills every control, button and row height. If no row is
        /// found it returns at once, leaving the previous contents on screen.
        /// </summary>
        private void zeigeDaten()
        {
            bool BuchungIsInvisible = false;

            if (!sucheUmsatz(mID))
            {
                return;
            }
            if (mbHide)
            {
                // Dates are compared as strings, which gives date order for the fixed-width
                // year-month-day digit strings used here (compare the "19800101" literal in
                // DoSetChanges).
                if (string.Compare(mrsUms.GetValue("Buchungsdatum"), mLastDatum) < 0)
                {
                    BuchungIsInvisible = true;
                }
                else
                {
                    BuchungIsInvisible = false;
                }
            }
            if (Offene)
            {
                this.Title = "Details";
                tbUnten.Button("weiter").IsEnabled = false;
                tbUnten.Button("zurueck").IsEnabled = false;
                rowDatei.Height = new GridLength(0);
                rowNotiz.Height = new GridLength(0);
                rowSteuer.Height = new GridLength(0);
                grdTop.Height = 200;
            }
            else
            {
                // The position is zero-based, so mPos 0 with mAnz 5 gives "1 von 5".
                this.Title = $"Umsatz-Details  {mPos + 1} von {mAnz}";
                // Enables only the directions that exist: mPos 0 with mAnz 1 disables both
                // buttons, and mPos 4 with mAnz 5 disables only "weiter".
                if (mPos == 0)
                {
                    if (mAnz > 1)
                    {
                        tbUnten.Button("weiter").IsEnabled = true;
                    }
                    else
                    {
                        tbUnten.Button("weiter").IsEnabled = false;
                    }
                    tbUnten.Button("zurueck").IsEnabled = false;
                }
                else if (mPos >= mAnz - 1)
                {
                    tbUnten.Button("weiter").IsEnabled = false;
                    tbUnten.Button("zurueck").IsEnabled = true;
                }
                else
                {
                    tbUnten.Button("weiter").IsEnabled = true;
                    tbUnten.Button("zurueck").IsEnabled = true;
                }
            }
            KontoID = mrsUms.GetLong("KontoID");
            bool iswritable;
            var kto = User.Konten.ItemByID(KontoID);
            // A booking whose account is not in User.Konten is labelled as belonging to an
            // inactive account; later checks treat that case like a non-online account.
            if (kto == null)
            {
                grpKonto.Header = "Konto: <<<inaktives Konto>>>";
            }
            else
            {
                grpKonto.Header = $"Konto: {kto.KontoName}";
            }
            iswritable = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.UmsEdit, KontoID);
            // From here on, control changes come from code and must not mark the booking as
            // changed.
            mbNoChange = true;
            // Both the date picker and the read-only text are filled; which one is visible depends
            // on whether the account is an online account.
            dtpDatum.SelectedDate = MibelixProcs.ConvHbci2Date(mrsUms.GetValue("Buchungsdatum"));
            tbDatum.Text = MibelixProcs.ConvHbci2DateString(mrsUms.GetValue("Buchungsdatum"));
            tbWertDatum.Text = $"Wertstellung {MibelixProcs.ConvHbci2DateString( mrsUms.GetValue("Wertstellungsdatum"))}";
            if (BuchungIsInvisible)
            {
                txtBetrag.Text = "";
                txtBic.Text = "";
                txtIban.Text = "";
                txtKategorie.Text = "";
                txtKosten.Text = "";
                txtName.Text = "";
                txtNotiz.Text = "";
                txtVwz.Text = "Umsatz vorhanden, aber in der kostenlosen Basis-Version nicht sichtbar";
                txtDatei.Text = "";
            }
            else
            {
                var Value = mrsUms.GetValue("Betrag");
                var dWert = MibelixProcs.BetragWert(Value);
                // Negative amounts are shown in red.
                if (MibelixProcs.BetragWert(Value) < 0)
                {
                    txtBetrag.Foreground = Brushes.Red;
                }
                else
                {
                    txtBetrag.Foreground = Brushes.Black;
                }
                txtBetrag.Text = MibelixProcs.FormatBetragOut(dWert);
                txtBic.Text = mrsUms.GetValue("BLZ_Konto");
                txtIban.Text = clsSepa.FormatIBAN(mrsUms.GetValue("KontoNummer"));
                // Kept in a field so that DoSetChanges writes the current category back; mKostenID
                // likewise holds the current cost centre.
                mKategorieID = (int)mrsUms.GetLong("Kategorie");
                mKostenID = (int)mrsUms.GetLong("Kostenstelle");
                txtKategorie.Text = User.Kategorien.NameByID(mKategorieID);
                txtKosten.Text = User.Kostenstellen.NameById(mrsUms.GetLong("Kostenstelle"));
                // Tab characters are separators in the stored text: in Name they become spaces, in
                // Vwz line breaks. DoSetChanges turns the line breaks back into tabs before saving
                // Vwz.
                txtName.Text = mrsUms.GetValue("Name").Replace(Convert.ToChar(9), ' ');
                txtNotiz.Text = mrsUms.GetValue("Notiz");
                txtVwz.Text = mrsUms.GetValue("Vwz").Replace(Convert.ToChar(9).ToString(), "\r\n");
                chkSteuer.IsChecked = mrsUms.GetLong("Steuer") == 1;
                //Datei

                var Datei = mrsUms.GetValue("Datei");
                // A relative file path is resolved against clsUms.UmsRootPath for display; an
                // empty value is shown unchanged.
                if (!string.IsNullOrWhiteSpace(Datei))
                {
                    if (!System.IO.Path.IsPathRooted(Datei))
                    {
                        Datei = MibelixOption.GetFullPath(clsUms.UmsRootPath, Datei);
                    }
                }
                txtDatei.Text = Datei;
            }

            // For online accounts the date, amount, BIC and IBAN are read-only, matching
            // DoSetChanges, which writes those fields only for other accounts.
            if (kto != null && kto.IsOnlineKonto)
            {
                dtpDatum.Visibility = Visibility.Hidden;
                tbDatum.Visibility = Visibility.Visible;
                txtBetrag.IsReadOnly = true;
                txtBic.IsReadOnly = true;
                txtIban.IsReadOnly = true;
            }
            else
            {
                dtpDatum.Visibility = Visibility.Visible;
                tbDatum.Visibility = Visibility.Hidden;
                txtBetrag.IsReadOnly = false;
                txtBic.IsReadOnly = false;
                txtIban.IsReadOnly = false;
            }
            clsGrid.GridFillUmsDetails(grdDetails, mrsUms, Offene, false);
            // Undo is offered only when an original name or Vwz has been stored, and never for
            // open bookings or in archive mode.
            if ((mrsUms.GetValue("Name_Original") != "" || mrsUms.GetValue("Vwz_Original") != "") && !Offene && !User.Archiv)
                cmdUndo.IsEnabled = true;
            else
            {
                cmdUndo.IsEnabled = false;
            }
            // Regeln
            mRegeln = "";
            mRegeln = mrsUms.GetValue("Regeln");
            if (mRegeln == "")
            {
                rowRegel.Height = new GridLength(0);
            }
            else
            {
                rowRegel.Height = new GridLength(25);
            }
            // A result of 0 from zeigeSplitBuchung shows the label in place of the split grid.
            var Betrag = clsUms.zeigeSplitBuchung(grdSplit, mrsUms);
            if (Betrag == 0)
            {
                lblSplit.Visibility = Visibility.Visible;
                grdSplit.Visibility = Visibility.Hidden;
            }
            else
            {
                lblSplit.Visibility = Visibility.Hidden;
                grdSplit.Visibility = Visibility.Visible;
            }
            // Flags are reset only after all controls are filled, so the fill itself leaves the
            // booking unchanged.
            mbNoChange = false;
            cmdEdit.IsEnabled = false;
            mbChanged = false;
            mbNameChanged = false;
            mbVwzChanged = false;
            if (mRefresh != null)
            {
                mRefresh();
            }
        }

        /// <summary>
        /// Druckt die Detailansicht des Umsatzes
        /// </summary>
        public void Drucken()
        {
            // Printing happens only when the print-range dialog reports a positive result.
            var Opt = clsDruck.WähleDruckBereich(Grids.DruckModus.Umsatz);
            if (Opt.Result)
            {
                clsDruck.PrintUmsDetails(mrsUms, Opt);
            }
        }
        /// <summary>
        /// Sucht Umsatz nach ID
        /// </summary>
        /// <param name="ID">ID des anzuzeigenden Umsatzes</param>
        /// <returns>ID gefunden oder nicht</returns>
        private bool sucheUmsatz(int ID)
        {
            // One RecordSet is reused for the whole window; if it is still open (State 1) it is
            // closed before the next query. Returns false when no row matches.
            if (mrsUms == null)
                mrsUms = new RecordSet();
            if (mrsUms.State() == 1)
            {
                mrsUms.Close();
            }
            if (Offene)
            {
                mrsUms.Open("SELECT * FROM OffeneUmsätze WHERE ID = " + mID, User.Db);
            }
            else
            {
                mrsUms.Open("SELECT * FROM Umsätze WHERE ID = " + mID, User.Db);
            }
            return !mrsUms.EOF;
        }
        /// <summary>
        /// Events verarbeiten
        /// </summary>
        private void Zurueck()
        {
            // CheckChanged runs first, so a Cancel in its prompt leaves the booking and position
            // untouched.
            if (mMove != null)
            {
                if (CheckChanged())
                {
                    // mPos is written through the out parameter even when the ID is unchanged and
                    // nothing is reloaded.
                    var newID = mMove(true, out mPos);
                    if (newID != mID)
                    {
                        mID = newID;
                        zeigeDaten();
                    }
                }
            }
        }
        /// <summary>
        /// Events verarbeiten
        /// </summary>
        private void Weiter()
        {
            if (mMove != null)
            {
                if (CheckChanged())
                {
                    var NewID = mMove(false, out mPos);
                    if (NewID != mID)
                    {
                        mID = NewID;
                        zeigeDaten();
                    }
                }
            }
        }
        /// <summary>
        /// Returns false only when the user cancels. Yes saves through DoSetChanges and No proceeds
        /// without saving; the next zeigeDaten then clears the flag. Without the UmsEdit right no
        /// prompt is shown and true is returned.
        /// </summary>
        private bool CheckChanged()
        {
            // nachschauen ob der Datensatz in der Zwischenzeit bearbeitet wurde und vorher speichern
            if (mbChanged)
            {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.UmsEdit))
                {

                    var Re = MibelixOption.MsgBox("Die Buchung wurde geändert. Möchten Sie die Änderungen übernehmen?", "Änderungen vorhanden", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (Re == MessageBoxResult.Cancel)
                    {
                        return false; //damit nix weitergeht
                    }
                    else
                    {
                        if (Re == MessageBoxResult.Yes)
                        {
                            DoSetChanges();
                        }
                        if (mRefresh != null)
                        {
                            mRefresh();
                        }
                    }
                }
                return true;
            }
            else return true;
        }
        /// <summary>
        /// Änderungen an die Datenbank übergeben
        /// </summary>
        private void DoSetChanges()
        {
            int BuchID = 0;
            string OldValue = ""; string NewValue = ""; string OldDatum = ""; string NewDatum = "";
            try
            {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.UmsEdit))
                {
                    mbChanged = false;
                    // The null-conditional check treats an inactive (unknown) account as not
                    // online, so its amount and date stay editable.
                    if (User.Konten.ItemByID(KontoID)?.IsOnlineKonto != true)
                    {
                        BuchID = (int)mrsUms.GetLong("ID");
                        OldValue = mrsUms.GetValue("Betrag");
                        NewValue = MibelixProcs.FormatBetrag(txtBetrag.Text);
                        mrsUms.SetValue("Betrag", NewValue);
                        OldDatum = mrsUms.GetValue("Buchungsdatum");
                        NewDatum = MibelixProcs.ConvDate2Hbci(dtpDatum.SelectedDate.Value);
                        if (NewDatum != OldDatum)
                        {
                            // Dates outside the range are rejected by keeping the old date, so a
                            // date such as "19791231" compares below "19800101" and is ignored.
                            if (string.Compare(NewDatum, "19800101") < 0 || string.Compare(NewDatum, "21000101") > 0)
                            {
                                //Falsches Datum
                                NewDatum = OldDatum;
                            }
                            else
                            {
                                mrsUms.SetValue("Buchungsdatum", NewDatum);
                                var oldBuchID = mrsUms.GetValue("BuchungsID");
                                // A new date gets a new BuchungsID for that date; the old one is
                                // kept so split entries linked to it can be moved.
                                var newBuchID = clsDb.GetNextBuchungsID(KontoID, NewDatum);
                                mrsUms.SetValue("BuchungsID", newBuchID);
                                mrsUms.SetValue("WertstellungsDatum", NewDatum);
                                mrsUms.SetValue("AuswDatum", NewDatum);
                                // Split entries are moved only when bit 0x02 of EditStatus is set
                                // on the booking.
                                if ((mrsUms.GetLong("EditStatus") & 0x02) == 0x02) MoveSplit(NewDatum, oldBuchID, newBuchID);
                            }
                        }
                        // The IBAN is displayed grouped by FormatIBAN, so the spaces are removed
                        // before it is stored.
                        mrsUms.SetValue("KontoNummer", txtIban.Text.Replace(" ", ""));
                        mrsUms.SetValue("BLZ_Konto", txtBic.Text);
                    }
                    else
                    {
                        //Ursprung des Verwendungszwecks festhalten, falls mehrfach geändert
                        if (mbNameChanged || mbVwzChanged)
                        {
                            // Originals are written only while empty, so after several edits undo
                            // still returns to the first text.
                            if (mrsUms.GetValue("Name_Original") == "")
                            {
                                mrsUms.SetValue("Name_Original", mrsUms.GetValue("Name"));
                            }
                            if (mrsUms.GetValue("Vwz_Original") == "")
                            {
                                mrsUms.SetValue("Vwz_Original", mrsUms.GetValue("Vwz"));
                            }
                        }
                    }
                    // Name and Vwz are written only when their handlers flagged them, so an
                    // unchanged field keeps its stored form.
                    if (mbNameChanged)
                    {
                        mrsUms.SetValue("Name", txtName.Text);
                    }                    
                    if (mbVwzChanged)
                    {
                        mrsUms.SetValue("Vwz", txtVwz.Text.Replace("\r\n", Convert.ToChar(9).ToString()));
                    }
                    mrsUms.SetValue("Notiz", txtNotiz.Text);
                    mrsUms.SetLong("Kostenstelle", mKostenID);
                    mrsUms.SetLong("Kategorie", mKategorieID);
                    mrsUms.SetValue("Notiz", txtNotiz.Text);
                    mrsUms.Update();
                    //jetzt noch gucken, ob es Saldenänderungen gibt
                    if (User.Konten.ItemByID(KontoID)?.IsOnlineKonto != true)
                        if (NewValue != OldValue || NewDatum != OldDatum)
                        {
                            // Balances are recalculated from the earlier of the old and new dates,
                            // so moving a booking earlier starts from the new date and moving it
                            // later starts from the old one.
                            if (string.Compare(NewDatum, OldDatum) < 0)
                                MibelixProcs.UmsBerechneSaldoAb((long)KontoID, User.Db, NewDatum);
                            else
                                MibelixProcs.UmsBerechneSaldoAb((long)KontoID, User.Db, OldDatum);
                            // Reloads the account list so the recalculated balances are picked up.
                            User.FillKonten();
                            if (mRefresh != null)
                            {
                                mRefresh();
                            }
                            RefreshAll = true;
                        }
                    if (mRefresh != null)
                    {
                        mRefresh();
                    }
                    // Rereads the saved record, which also resets the change flags and the edit
                    // button.
                    zeigeDaten();
                }
            }
            catch (Exception exp)
            {
                // Any error while saving is shown in a message box instead of propagating, so the
                // form stays open.
                MessageBox.Show(exp.Message, "UmsDetails_DoSetChanges");
            }
        }
        /// <summary>
        /// Das Fenster schließen.
        /// </summary>
        private void DoClose()
        {
            // Closes only when CheckChanged allows it, so Cancel in the save prompt keeps the
            // window open.
            if (CheckChanged()) Close();
        }
        /// <summary>
        /// Im Falle des Datum-Änderns: Verschiebt (so vorhanden) die Zugehörigen Split-Buchungen
        /// </summary>
        /// <param name="NewDatum">Neues Buchungsdatum</param>
        /// <param name="oldBuchID">alte BuchungsID</param>
        /// <param name="newBuchID">neue BuchungsID</param>
        private void MoveSplit(string NewDatum, string oldBuchID, string newBuchID)
        {
            // Moves every split entry of the split type linked to the old BuchungsID on this
            // account to the new date and BuchungsID. Single quotes in the ID are doubled for the
            // SQL literal. Errors are shown and not rethrown, so the main booking stays saved.
            try
            {
                RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz WHERE BuchungsID = '" + (oldBuchID ?? "").Replace("'", "''") + "' AND Typ = " + ((int)clsSplit.splitTyp.Buchung).ToString() + " AND KontoID = " + KontoID.ToString(), User.Db);
                // Rows are processed only if the recordset opened (State 1).
                if (rs.State() == 1)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        rs.SetValue("Buchungsdatum", NewDatum);
                        rs.SetValue("AuswDatum", NewDatum);
                        rs.SetValue("BuchungsID", newBuchID);
                        rs.Update();
                        rs.MoveNext();
                    }
                    rs.Close();
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show("Fehler beim Verschieben der zugehörigen Splitbuchungen:" + System.Environment.NewLine + e1.Message, "MoveSplit");
            }
        }
        /// <summary>
        /// Link zu den verwendeten Regeln
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Shows the rules that apply to this booking in a modal dialog.
            frmUmsRegeln f = new frmUmsRegeln(mRegeln);
            f.ShowDialog();
        }

        /// <summary>
        /// Shared handler for text fields with no field-specific flag; it only enables saving.
        /// </summary>
        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }

        private void chkSteuer_Click(object sender, RoutedEventArgs e)
        {
            // The tax flag is saved immediately and does not set mbChanged.
            if (chkSteuer.IsChecked.Value) mrsUms.SetLong("Steuer", 1); else mrsUms.SetLong("Steuer", 0);
            mrsUms.Update();
        }

        private void dtpDatum_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                mbNameChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }

        private void txtVwz_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!mbNoChange)
            {
                mbChanged = true;
                mbVwzChanged = true;
                cmdEdit.IsEnabled = true;
            }
        }

        private void cmdDatei_Click(object sender, RoutedEventArgs e)
        {
            // Closes both popups before the file dialog; after a successful assignment the Datei
            // field is read back and resolved the same way zeigeDaten does it.
            popKats.IsOpen = false;
            popKosten.IsOpen = false;
            if (clsUms.UmsDateiZuordnen(mrsUms))
            {
                string Datei = mrsUms.GetValue("Datei");
                if (!System.IO.Path.IsPathRooted(Datei)) Datei = MibelixOption.GetFullPath(clsUms.UmsRootPath, Datei);
                txtDatei.Text = Datei;
            }
        }

        private void cmdKategorie_Click(object sender, RoutedEventArgs e)
        {
            popKosten.IsOpen = false;
            if (popKats.IsOpen)
            {
                popKats.IsOpen = false;
            }
            else
            {
                // The category grid is filled only on the first open; later opens reuse it with
                // the earlier selection.
                if (grdKats.Rows == 0)
                {
                    User.Kategorien.Show(grdKats, true, true);
                    grdKats.SelectKategorie(mKategorieID);
                }
                popKats.IsOpen = true;
            }
        }

        private void cmdKosten_Click(object sender, RoutedEventArgs e)
        {
            popKats.IsOpen = false;
            if (popKosten.IsOpen)
            {
                popKosten.IsOpen = false;
            }
            else
            {
                // The cost-centre list is refilled on every open.
                User.Kostenstellen.ZeigeListBox(lstKosten, true);
                popKosten.IsOpen = true;
            }
        }

        /// <summary>
        /// A category pick is saved at once; mKategorieID is updated too, so a later DoSetChanges
        /// writes the same value.
        /// </summary>
        private void grdKats_GridClicked(int Row, int ID)
        {
            mKategorieID = ID;
            txtKategorie.Text = User.Kategorien.NameByID(ID);
            mrsUms.SetLong("Kategorie", ID);
            mrsUms.Update();
            popKats.IsOpen = false;
        }

        private void lstKosten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, for example while the list is being refilled, is ignored.
            var k = lstKosten.SelectedItem as KostenDaten;
            if (k != null)
            {
                mKostenID = k.ID;
                txtKosten.Text = k.Name;
                mrsUms.SetLong("Kostenstelle", k.ID);
                mrsUms.Update();
                popKosten.IsOpen = false;
            }
        }

        /// <summary>
        /// The Vwz row grows with the window: height minus 700, limited to 34–140. A height of 800
        /// gives 100; 720 gives 20, raised to 34; 900 gives 200, capped at 140.
        /// </summary>
        private void frmUmsDetails_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //Wird von 700 hoch/ runter berechnet
            double Zielhöhe = e.NewSize.Height - 700;
            if (Zielhöhe < 34)
            {
                Zielhöhe = 34;
            }
            else if (Zielhöhe > 140)
            {
                Zielhöhe = 140;
            }
            rowVwz.Height = new GridLength(Zielhöhe);
        }
    }
}
