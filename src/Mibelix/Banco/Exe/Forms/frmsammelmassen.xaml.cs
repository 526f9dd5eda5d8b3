/*
 * A WPF wizard dialog for bulk edits, either of the SammelEinzel rows of one collective order
 * (Sammel mode) or of recurring payments in the Zahlungen table (MultiPay mode). Init adds the
 * replace and search-and-replace pages, plus group and date/interval pages in MultiPay mode. The
 * forward button sends the current page to a handler for that mode, which writes through RecordSet
 * and returns true only when the dialog may close. Whether a handler touches every row or only
 * marked ones depends on the static clsSammel.gbChangeAll flag, which Init clears and the two
 * radio buttons set. The ID lists given to the constructors or set through EinzelIDs supply the
 * marked rows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;

using Mibelix.Banco.Db;
using Mibelix.Banco.Serialize;

namespace Mibelix.Banco.Exe.Forms
{

    public partial class frmSammelMassen : MibelixFormBase
    {
        /// <summary>
        /// The four page objects are compared by reference with wiz.GetPage() in
        /// wiz_BtnForwardClicked, so these exact instances must be the ones added in Init.
        /// </summary>
        wizMassenErsetzen ersetzen = new wizMassenErsetzen();
        wizSAVMassSuchen suchen = new wizSAVMassSuchen();
        wizSAVMassDatum datum = new wizSAVMassDatum();
        wizSAVMassGruppen gruppe = new wizSAVMassGruppen();
        /// <summary>
        /// Decides both which pages Init adds and which handler set wiz_BtnForwardClicked uses; it
        /// must be set before Init runs.
        /// </summary>
        private clsSammel.eSammelChangeModus mModus = clsSammel.eSammelChangeModus.Sammel;
        private int mSammelID = 0;
        private int mEinzelID = 0;
        /// <summary>
        /// SammelEinzel row IDs edited in Sammel mode when gbChangeAll is false; callers fill it
        /// through the EinzelIDs property after construction.
        /// </summary>
        private List<int> lEinzelIDs = new List<int>();
        /// <summary>
        /// IDs holds the marked payment IDs and IDsAlle all payment IDs; only Turnus_Datum_Zahlung
        /// reads IDsAlle, since the other change-all paths query Zahlungen directly.
        /// </summary>
        private List<int> IDs = new List<int>();
        private List<int> IDsAlle = new List<int>();
        /// <summary>
        /// Recipient IDs for Gruppen_Zahlung: the marked recipients, or all of them (IDsEmpAlle)
        /// when gbChangeAll is set.
        /// </summary>
        private List<int> IDsEmp = new List<int>();
        private List<int> IDsEmpAlle = new List<int>();
        private DateTime mErstmals = DateTime.Now;
        /// <summary>
        /// Hit counters raised by DatenErsetzen and Gruppen_Zahlung; nothing in this form resets
        /// them, so they add up over every forward click of one dialog instance.
        /// </summary>
        private int iAnzBetrag = 0;
        private int iAnzVWZ = 0;

        /// <summary>
        /// Stores the IDs and the mode before calling Init, because Init reads mModus to decide
        /// whether the MultiPay pages and captions are added.
        /// </summary>
        public frmSammelMassen(int Modus, int iSammelID = 0, int iEinzelID = 0, bool bEdit = false, clsSammel.eSammelChangeModus modus = clsSammel.eSammelChangeModus.Sammel)
        {
            InitializeComponent();

            mSammelID = iSammelID;
            mEinzelID = iEinzelID;
            mModus = modus;

            Init();
        }

        /// <summary>
        /// MultiPay constructor: the mode is always forced to MultiPay here, and the four lists are
        /// kept as the same list objects the caller passed in.
        /// </summary>
        public frmSammelMassen(int Modus, int ID, DateTime Erstmals, List<int> lIDs, List<int> lIDsAlle, List<int> lIDsEmpf, List<int> lIDsEmpfAlle)
        {
            InitializeComponent();
            mSammelID = ID;
            mEinzelID = 0;
            mErstmals = Erstmals;
            IDs = lIDs;
            IDsAlle = lIDsAlle;
            IDsEmp = lIDsEmpf;
            IDsEmpAlle = lIDsEmpfAlle;
            mModus = clsSammel.eSammelChangeModus.MultiPay;
            Init();
        }

        /// <summary>
        /// Selected SammelEinzel IDs for the Sammel handlers; the setter swaps in the caller's list
        /// object.
        /// </summary>
        public List<int> EinzelIDs
        {
            get { return lEinzelIDs; }
            set { this.lEinzelIDs = value; }
        }

        /// <summary>
        /// Leaves mModus at Sammel and both IDs at 0, so only the two replace pages are shown.
        /// </summary>
        public frmSammelMassen()
        {
            InitializeComponent();

            Init();
        }

        public frmSammelMassen(clsSammel.eSammelChangeModus modus)
        {
            InitializeComponent();

            this.mModus = modus;
            Init();
        }

        /// <summary>
        /// Colours the window, resets the static scope flag and builds the wizard pages in their
        /// display order.
        /// </summary>
        private void Init()
        {
            this.Background = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.PingelColor);

            // gbChangeAll is static and outlives earlier dialogs, so it is cleared here to start
            // each dialog on the marked-entries scope.
            clsSammel.gbChangeAll = false;
            wiz.AddPage("Ersetzen", ersetzen, "");
            wiz.AddPage("Suchen & ersetzen", suchen, "");
            if (mModus == clsSammel.eSammelChangeModus.MultiPay)
            {
                wiz.AddPage("Gruppen", gruppe, "");
                wiz.AddPage("Datum/Turnus", datum, "");
                Title = "Massenänderungen: Wiederkehrende Zahlungen";
                rbAll.Content = "Änderungen für alle wiederkehrenden Zahlungen übernehmen";
                rbActive.Content = "Änderungen für markierte wiederkehrende Zahlungen übernehmen";

                // The group and interval lists are filled only in MultiPay mode, because only then
                // are those pages part of the wizard.
                gruppe.FillGruppen();
                datum.FillTurnus();
            }
        }

        /// <summary>
        /// Runs the handler for the current page; each handler validates, writes and shows its own
        /// messages.
        /// </summary>
        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            Mibelix.Banco.Wizard.MibelixWizardPage p = wiz.GetPage();
            bool b = false;

            if (mModus == clsSammel.eSammelChangeModus.Sammel)
            {
                // aus Sammel
                if (p == ersetzen) b = Ersetzen_Sammel();
                else if (p == suchen) b = SuchenErsetzen_Sammel();
            }
            else
            {
                // aus MultiPay
                if (p == ersetzen) b = Ersetzen_Zahlung();
                else if (p == suchen) b = SuchenErsetzen_Zahlung();
                else if (p == gruppe) b = Gruppen_Zahlung();
                else if (p == datum) b = Turnus_Datum_Zahlung();
            }

            // On false the dialog stays open so the user can correct the input; on true it closes
            // with DialogResult true.
            if (b)
            {
                DialogResult = b;
                Close();
            }
        }

        /// <summary>
        /// Overwrites or adds to Betrag and/or overwrites VWZ on the chosen SammelEinzel rows;
        /// empty fields are left out of the update.
        /// </summary>
        private bool Ersetzen_Sammel()
        {
            string _betrag = ersetzen.Betrag;
            string _vwz = ersetzen.VWZ;
            if (_betrag == "" && _vwz == "")
            {
                MessageBox.Show("Es wurde keine Daten geändert", "Massenänderungen");
                return false;
            }
            else
            {
                try
                {
                    string _betrg = "";
                    // Each field is written only when its text is non-empty, so a user can change
                    // just the amount or just the purpose text.
                    bool bBetrag = !String.IsNullOrEmpty(_betrag);
                    bool bVWZ = !String.IsNullOrEmpty(_vwz);
                    bool bAdd = ersetzen.AddBetrag;

                    if (clsSammel.gbChangeAll)
                    {
                        // Change-all loads every row of the collective order by mSammelID and
                        // calls Update once after walking them.
                        var rs = new RecordSet("Select * from SammelEinzel where SammelID = " + mSammelID, User.Db);
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            if (bBetrag)
                            {
                                // In add mode both texts are parsed with BetragWert and summed,
                                // e.g. entered 10 plus stored 25.5 gives 35.5, which FormatBetrag
                                // then formats; otherwise the entered text replaces the amount.
                                if (bAdd) _betrg = (Procs.MibelixProcs.BetragWert(_betrag) + Procs.MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                                else _betrg = _betrag;

                                rs.SetValue("Betrag", Procs.MibelixProcs.FormatBetrag(_betrg));
                            }
                            if (bVWZ) rs.SetValue("VWZ", _vwz);
                            rs.MoveNext();
                        }
                        rs.Update();
                    }
                    else
                    {
                        // Marked mode queries one row per ID; an ID with no row is skipped and the
                        // others are still processed.
                        foreach (int i in EinzelIDs)
                        {
                            var rs = new RecordSet("Select * from SammelEinzel where ID = " + i, User.Db);
                            rs.MoveFirst();
                            if (!rs.EOF)
                            {
                                if (bBetrag)
                                {
                                    if (bAdd) _betrg = (Procs.MibelixProcs.BetragWert(_betrag) + Procs.MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                                    else _betrg = _betrag;
                                    rs.SetValue("Betrag", Procs.MibelixProcs.FormatBetrag(_betrg));
                                }
                                if (bVWZ) rs.SetValue("VWZ", _vwz);
                                rs.Update();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure stops the loop; rows already updated before the exception keep
                    // their changes.
                    MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Ersetzen_Sammel");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Search-and-replace over SammelEinzel rows; returns true only if at least one field was
        /// replaced, so with no hits the dialog stays open with no message.
        /// </summary>
        private bool SuchenErsetzen_Sammel()
        {
            if (!CheckOptions()) return false;

            bool bBetrag = suchen.chkBetrag.IsChecked.Value;
            bool bVWZ = suchen.chkVWZ.IsChecked.Value;

            try
            {
                if (clsSammel.gbChangeAll)
                {
                    var rs = new RecordSet("Select * from SammelEinzel where SammelID = " + mSammelID, User.Db);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        DatenErsetzen(rs, bBetrag, bVWZ);
                        rs.MoveNext();
                    }
                    rs.Update();
                }
                else
                {
                    foreach (int i in EinzelIDs)
                    {
                        var rs = new RecordSet("Select * from SammelEinzel where ID = " + i, User.Db);
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            DatenErsetzen(rs, bBetrag, bVWZ);
                            rs.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "SuchenErsetzen_Sammel");
                return false;
            }
            if (iAnzVWZ > 0 || iAnzBetrag > 0)
            {
                ShowInfo(bBetrag, bVWZ);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the search page's text to one record: Betrag needs a whole-field match, while
        /// VWZ replaces every occurrence of the substring.
        /// </summary>
        private void DatenErsetzen(RecordSet rs, bool betrag, bool vwz)
        {
            string _search = suchen.txtSearch.Text.Trim();
            string _change = suchen.txtChange.Text.Trim();
            string _vwz = "";

            if (betrag)
            {
                // The stored amount text must equal the trimmed search text exactly, so a search
                // of 10 does not match a stored 10,00; the new amount is written unformatted.
                if (rs.GetValue("Betrag") == _search)
                {
                    rs.SetValue("Betrag", _change);
                    ++iAnzBetrag;
                }
            }
            if (vwz)
            {
                _vwz = rs.GetValue("VWZ");
                // Example: VWZ "Miete Mai Miete" with search "Miete" and change "Rent" becomes
                // "Rent Mai Rent", and iAnzVWZ rises by one per row, not per occurrence.
                if (_vwz.IndexOf(_search) > -1)
                {
                    _vwz = _vwz.Replace(_search, _change);
                    rs.SetValue("VWZ", _vwz);
                    ++iAnzVWZ;
                }
            }
        }

        /// <summary>
        /// Collects every input error first and shows them in one message, so the user sees all
        /// problems at once.
        /// </summary>
        private bool CheckOptions()
        {
            List<string> cErrors = new List<string>();

            if (suchen.txtSearch.Text.Trim() == "") cErrors.Add("- bitte geben Sie der Suchtext ein");
            if (suchen.chkBetrag.IsChecked.Value == false && suchen.chkVWZ.IsChecked.Value == false) cErrors.Add("- bitte geben Sie im welcher Felder der Text erstzt werden sollte");

            if (cErrors.Count > 0)
            {
                string _errors = "";
                foreach (string s in cErrors)
                {
                    _errors += s + Environment.NewLine;
                }

                MessageBox.Show("Es sind folgende Fehler aufgetreten:\r\n" + _errors, "Massenänderungen");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same logic as Ersetzen_Sammel, applied to the Zahlungen table and to the IDs list.
        /// </summary>
        private bool Ersetzen_Zahlung()
        {
            string _betrag = ersetzen.Betrag;
            string _vwz = ersetzen.VWZ;
            if (_betrag == "" && _vwz == "")
            {
                MessageBox.Show("Es wurde keine Daten geändert", "Massenänderungen");
                return false;
            }
            else
            {
                try
                {
                    string _betrg = "";
                    bool bBetrag = !String.IsNullOrEmpty(_betrag);
                    bool bVWZ = !String.IsNullOrEmpty(_vwz);
                    bool bAdd = ersetzen.AddBetrag;
                    
                    if (clsSammel.gbChangeAll)
                    {
                        // Change-all skips the payments in history and the deleted ones (the only
                        // Zahlungen.Flags values besides 0), as pageWiederkehrend does.
                        var rs = new RecordSet("Select * from Zahlungen where Flags <> " +
                            (int)MibelixDbInfo.MultiPayFlags.Historie + " and Flags <> " +
                            (int)MibelixDbInfo.MultiPayFlags.Gelöscht, User.Db);
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            if (bBetrag)
                            {
                                if (bAdd) _betrg = (Procs.MibelixProcs.BetragWert(_betrag) + Procs.MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                                else _betrg = _betrag;
                                rs.SetValue("Betrag", Procs.MibelixProcs.FormatBetrag(_betrg));
                            }
                            if (bVWZ) rs.SetValue("VWZ", _vwz);
                            rs.MoveNext();
                        }
                        rs.Update();
                    }
                    else
                    {
                        // Marked mode edits only the payment IDs passed to the MultiPay
                        // constructor.
                        foreach (int i in IDs)
                        {
                            var rs = new RecordSet("Select * from Zahlungen where ID = " + i, User.Db);
                            rs.MoveFirst();
                            if (!rs.EOF)
                            {
                                if (bBetrag)
                                {
                                    if (bAdd) _betrg = (Procs.MibelixProcs.BetragWert(_betrag) + Procs.MibelixProcs.BetragWert(rs.GetValue("Betrag"))).ToString();
                                    else _betrg = _betrag;
                                    rs.SetValue("Betrag", Procs.MibelixProcs.FormatBetrag(_betrg));
                                }
                                if (bVWZ) rs.SetValue("VWZ", _vwz);
                                rs.Update();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "MultiPay: Ersetzen_Zahlung");
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Same logic as SuchenErsetzen_Sammel, applied to the Zahlungen table and to the IDs list.
        /// </summary>
        private bool SuchenErsetzen_Zahlung()
        {
            if (!CheckOptions()) return false;

            bool bBetrag = suchen.chkBetrag.IsChecked.Value;
            bool bVWZ = suchen.chkVWZ.IsChecked.Value;

            try
            {
                if (clsSammel.gbChangeAll)
                {
                    // Change-all skips the payments in history and the deleted ones, as the plain
                    // replace path does.
                    var rs = new RecordSet("Select * from Zahlungen where Flags <> " +
                        (int)MibelixDbInfo.MultiPayFlags.Historie + " and Flags <> " +
                        (int)MibelixDbInfo.MultiPayFlags.Gelöscht, User.Db);
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        DatenErsetzen(rs, bBetrag, bVWZ);
                        rs.MoveNext();
                    }
                    rs.Update();
                }
                else
                {
                    foreach (int i in IDs)
                    {
                        var rs = new RecordSet("Select * from Zahlungen where ID = " + i, User.Db);
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            DatenErsetzen(rs, bBetrag, bVWZ);
                            rs.Update();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "SuchenErsetzen_Sammel");
                return false;
            }
            if (iAnzVWZ > 0 || iAnzBetrag > 0)
            {
                ShowInfo(bBetrag, bVWZ);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assigns the chosen group to every payment of the listed recipients whose VWZ contains
        /// the search text.
        /// </summary>
        private bool Gruppen_Zahlung()
        {
            if (!CheckOptions_Gruppen()) return false;

            try
            {
                // The recipient list follows the scope flag; this path filters by recipient, not
                // by the Flags column.
                List<int> l = (clsSammel.gbChangeAll) ? IDsEmpAlle : IDsEmp;
                string _vwz = "";
                string _search = gruppe.txtVWZ.Text.Trim();
                int gruppeID = gruppe.ID;

                foreach (int i in l)
                {
                    // All payments of one recipient are loaded, each matching row is changed, and
                    // Update is called once per recipient.
                    using (var rs = new RecordSet("Select * from Zahlungen where EmpfID = " + i, User.Db))
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            _vwz = rs.GetValue("VWZ");
                            if (_vwz.IndexOf(_search) > -1)
                            {
                                rs.SetLong("Gruppe", gruppeID);
                                ++iAnzVWZ;
                            }
                            rs.MoveNext();
                        }
                        rs.Update();
                    }
                }
                // Unlike the search paths, this returns true and closes even when no group was
                // assigned; the count shown is iAnzVWZ.
                MessageBox.Show("Die angegebene Einträge wurde durchgesucht.\r\n - " + iAnzVWZ +
                    " Gruppen\r\nwurden zugeordnet.", "Massenänderungen");
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Gruppen_Zahlung");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the first date and/or interval on the chosen payments and recomputes each row's
        /// next due date.
        /// </summary>
        private bool Turnus_Datum_Zahlung()
        {
            bool bDate = datum.chkDate.IsChecked.Value;
            bool bTurnus = datum.chkTurnus.IsChecked.Value;
            if (!CheckOptions_Turnus(bDate, bTurnus)) return false;

            try
            {
                // Uses IDsAlle under change-all, so the set of affected payments comes from the
                // caller, not from a query.
                List<int> l = (clsSammel.gbChangeAll) ? IDsAlle : IDs;
                int i = 0;
                int iTurnus = datum.Turnus;
                // The date is converted once before the loop; when the date box is unchecked the
                // current time fills it, but it is then never written.
                string _ersTerm = bDate ? Procs.MibelixProcs.ConvDate2Hbci(datum.dtErstmalig.SelectedDate.Value) :
                    Procs.MibelixProcs.ConvDate2Hbci(DateTime.Now);

                foreach (int ii in l)
                {
                    using (var rs = new RecordSet("Select * from Zahlungen where ID = " + ii, User.Db))
                    {
                        rs.MoveFirst();
                        while (!rs.EOF)
                        {
                            if (bDate) rs.SetValue("Erstmals", _ersTerm);
                            if (bTurnus) rs.SetLong("Turnus", iTurnus);
                            // NextTermin is recomputed for every row from its first date and
                            // interval (as just set, or as stored) and the current time, whichever
                            // of the two checkboxes is set.
                            rs.SetValue("NextTermin", Procs.MibelixProcs.ConvDate2Hbci(clsSammel.GetNextTermin(Procs.MibelixProcs.ConvHbci2Date(rs.GetValue("Erstmals")), rs.GetLong("Turnus"), DateTime.Now)));
                            // Counts rows, not IDs, so the message shows how many payment records
                            // were rewritten.
                            ++i;
                            rs.MoveNext();
                        }
                        rs.Update();
                    }
                }
                if (i > 0) MessageBox.Show("Es wurden " + i + " Wiederhehrende Zahlungen geändert", "Massenänderungen");
                else MessageBox.Show("Es wurde keine Wiederhehrende Zahlungen geändert", "Massenänderungen");
            }
            catch (Exception ex)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Gruppen_Zahlung");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The group search text is required, because an empty text would match every VWZ.
        /// </summary>
        private bool CheckOptions_Gruppen()
        {
            if (gruppe.txtVWZ.Text.Trim() == "")
            {
                MessageBox.Show("Es sind folgende Fehler aufgetreten:\r\n - bitte geben Sie der Suchtext ein", "Massenänderungen");
                return false;
            }
            return true;
        }

        /// <summary>
        /// At least one of the two checkboxes must be set, and a date must be chosen only when the
        /// date box is checked.
        /// </summary>
        private bool CheckOptions_Turnus(bool bDate, bool bTurnus)
        {
            List<string> cErrors = new List<string>();

            if (!bDate && !bTurnus) cErrors.Add(" - bitte geben Sie ob die Turnus und/oder die erstmalige Datum geändert werden sollte");
            if (bDate && !datum.dtErstmalig.SelectedDate.HasValue) cErrors.Add("- bitte wählen Sie die erstmalige Datum");

            if (cErrors.Count > 0)
            {
                string _errors = "";
                foreach (string s in cErrors)
                {
                    _errors += s + Environment.NewLine;
                }

                MessageBox.Show("Es sind folgende Fehler aufgetreten:\r\n" + _errors, "Massenänderungen");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the result message with a line only for each field that was searched, using the
        /// shared counters.
        /// </summary>
        private void ShowInfo(bool betrag, bool vwz)
        {
            string _info = "Die angegebene Einträge wurde durchgesucht.\r\n";
            if (betrag) _info += " - " + iAnzBetrag + " Betrag-Felder\r\n";
            if (vwz) _info += " - " + iAnzVWZ + " Verwendungszweck-Felder\r\n";
            _info += "\r\nwurden ersetzt.";
            MessageBox.Show(_info, "Massenänderungen");
        }

        /// <summary>
        /// Sets the static scope flag read by every handler at forward time: marked entries only.
        /// </summary>
        private void rbActive_Click(object sender, RoutedEventArgs e)
        {
            clsSammel.gbChangeAll = false;
        }

        /// <summary>
        /// Switches every handler to the all-rows scope until the dialog closes or another Init
        /// resets it.
        /// </summary>
        private void rbAll_Click(object sender, RoutedEventArgs e)
        {
            clsSammel.gbChangeAll = true;
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closes the four page objects along with the window, whether it closes after a successful
        /// handler or through the close button.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.ersetzen.Close();
            this.suchen.Close();
            this.datum.Close();
            this.gruppe.Close();
        }
    }
}
