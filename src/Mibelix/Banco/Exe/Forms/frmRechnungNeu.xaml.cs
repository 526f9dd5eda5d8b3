/*
 * A WPF dialog that creates or edits an invoice. Each invoice is stored as a row in Zahlungen plus
 * a linked row in Rechnungen, which holds the account, discount (Skonto), discount date and due
 * date. A positive constructor ID loads the joined rows through ShowData; otherwise the user's
 * last Skonto setting is filled in. SetData stores a snapshot of the form in mData, and
 * CheckChanged compares the form against it before navigating, clearing or closing, offering to
 * save. Back and forward step through the caller's ID list, which is replaced by the current
 * pageRechnung's list after each save.
 */
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{

    public partial class frmRechnungNeu : MibelixFormBase
    {
        /// <summary>
        /// True when an existing invoice is shown, which sends saves to ChangeRechnung instead of
        /// SaveRechnung. DoNew resets it to false.
        /// </summary>
        private bool mbEdit = false;
        /// <summary>
        /// Invoice shown in the form: set by the constructor and Toggle, then overwritten from the
        /// loaded row in ShowData.
        /// </summary>
        private int mRechID = 0;
        /// <summary>
        /// Account of the invoice, taken from the loaded row or the combo selection. It is 0 when
        /// the placeholder entry or nothing is selected.
        /// </summary>
        private int mKontoID = 0;
        /// <summary>
        /// Zahlungen row linked to the loaded invoice; ChangeRechnung updates exactly this row.
        /// </summary>
        private int mZahlID = 0;
        /// <summary>
        /// Snapshot of the form values that CheckChanged compares against. It stays null until
        /// SetData runs.
        /// </summary>
        private clsRechnungData mData;
        /// <summary>
        /// Index into RechIDs used by Toggle. It starts at 0 whatever ID the form was opened with.
        /// </summary>
        private int mPosID = 0;
        /// <summary>
        /// Numeric discount value, kept in step with txtsKonto by its TextChanged handler.
        /// </summary>
        private Double dSkonto = 0;
        private bool mReshow = false;
        /// <summary>
        /// IDs the back and forward buttons cycle through; replaced by the page's list after each
        /// save.
        /// </summary>
        private List<int> RechIDs = new List<int>();

        public frmRechnungNeu(string SQL, List<int> RechnungIDs, int ID = 0)
        {
            InitializeComponent();

            mRechID = ID;
            // An ID of 0 or less opens the form for a new invoice.
            mbEdit = ID > 0;
            RechIDs = RechnungIDs;
            Init();
        }

        public Boolean Reshow
        {
            get
            {
                return mReshow;
            }
        }

        private void Init()
        {
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Dialog);
            tbUnten.Background = Background;
            // The payment control gets the user's database, categories and accounts, and runs in
            // invoice mode.
            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            mibelixZahl.Modus = WpfControls.MibelixZahlform.MibelixZahlModus.Rech;
            // Must run before ShowData so that the loaded KontoID can be matched against the combo
            // items.
            FillCboKonto();

            if (mbEdit)
            {
                Title = "Rechnung bearbeiten";
                ShowData();
            } else
            {
                String skonto = MibelixOption.Serializer.CurUser.Option.Setting.Skonto;
                // An empty stored setting leaves the text box unchanged.
                if (skonto != "")
                    txtsKonto.Text = skonto;
                // Taking the snapshot now means CheckChanged finds no changes in an untouched
                // form.
                SetData();
            }

            // Navigation buttons are added only when editing and at least one account is listed.
            if (mbEdit && lblNoKonto.Visibility == Visibility.Collapsed)
            {
                tbUnten.Add("Zurück", "back", "rueck");
                tbUnten.Add("Weiter", "forward", "vor");
                tbUnten.Add("Neu", "neu", "new");
            }

            tbUnten.Add("Schließen", "cancel");
            mibelixZahl.Focus();
        }

        private void FillCboKonto()
        {
            // Lists Einzug accounts for which the user has changeData or requestData rights.
            User.Konten.Anzeige(cboKonto, false, mibelixKontoTyp.Einzug,
                MibelixOption.mibelixRights.changeData | MibelixOption.mibelixRights.requestData);
            if (cboKonto.Items.Count == 0)
            {
                lblNoKonto.Visibility = Visibility.Visible;
                cboKonto.Visibility = Visibility.Collapsed;
                mibelixZahl.IsEnabled = false;
            }
            else
            {
                lblNoKonto.Visibility = Visibility.Collapsed;
                cboKonto.Visibility = Visibility.Visible;
                mibelixZahl.IsEnabled = true;
                // Placeholder string at index 0. For this reason the loop in ShowData starts at 1,
                // and SaveRechnung treats index 0 or less as no account.
                cboKonto.Items.Insert(0, "keine Zuordnung");
            }
        }

        private void ShowData()
        {
            try
            {

                // The join delivers the payment fields (Betrag, Vwz, Turnus, …) and the invoice
                // fields from one record.
                Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Rechnungen R INNER JOIN Zahlungen Z ON R.ZahlID = Z.ID where R.ID = " + mRechID.ToString(), User.Db);
                rs.MoveFirst();
                if (!rs.EOF)
                {

                    mibelixZahl.Clear(true);
                    mibelixZahl.EmpfID = (int)rs.GetLong("EmpfID");
                    // Account number, bank code and name of the recipient are looked up separately
                    // in Empfänger by EmpfID.
                    mibelixZahl.EmpfKontoNr = clsSammel.GetFieldValue("Empfänger", "KontoNummer", "ID", rs.GetValue("EmpfID"));
                    mibelixZahl.EmpfBLZ = clsSammel.GetFieldValue("Empfänger", "Bankleitzahl", "ID", rs.GetValue("EmpfID"));
                    mibelixZahl.EmpfName = clsSammel.GetFieldValue("Empfänger", "Name", "ID", rs.GetValue("EmpfID"));
                    mibelixZahl.Betrag = rs.GetValue("Betrag");
                    mibelixZahl.Währung = rs.GetValue("Währung");
                    mibelixZahl.Vwz = rs.GetValue("Vwz");
                    mibelixZahl.Notiz = rs.GetValue("Notiz");
                    mibelixZahl.AusfDatum = rs.GetValue("Faellig");
                    mibelixZahl.Turnus = (int)rs.GetLong("Turnus");
                    mibelixZahl.Kategorie = (int)rs.GetLong("Kategorie");
                    mibelixZahl.EndDatum = rs.GetValue("Letztmals");
                    mRechID = (int)rs.GetLong("ID");
                    mKontoID = (int)rs.GetLong("KontoID");
                    mZahlID = (int)rs.GetLong("ZahlID");

                    // Skips the placeholder. If no account matches, the current selection stays as
                    // it is.
                    for (int i = 1; i < cboKonto.Items.Count; i++)
                    {
                        KontoDaten kt = cboKonto.Items[i] as KontoDaten;
                        if (kt.KontoID == mKontoID)
                        {
                            cboKonto.SelectedItem = kt;
                            break;
                        }
                    }
                    // The discount is formatted for display, and dSkonto is parsed back from that
                    // text.
                    txtsKonto.Text = MibelixProcs.FormatBetragOut(rs.GetValue("Skonto"));
                    dSkonto = MibelixProcs.BetragWert(txtsKonto.Text);
                    //Datum ist noch hbci, nicht converted
                    if (rs.GetValue("SkontoDatum") != "")
                        dtSkonto.SelectedDate = MibelixProcs.ConvHbci2Date(rs.GetValue("SkontoDatum"));
                    else
                        dtSkonto.SelectedDate = DateTime.Now;
                    // Moves the calendar's visible month to the selected discount date.
                    dtSkonto.DisplayDate = (DateTime)dtSkonto.SelectedDate;
                    // Snapshot taken after loading, so only edits made from here on count as
                    // changes.
                    SetData();

                }
                rs.Close();

            }
            catch (Exception) { }
        }

        private void SetData()
        {
            // The discount date is passed as a string, so the snapshot compares it in the same
            // form CheckChanged uses.
            mData = new clsRechnungData(mibelixZahl, dSkonto, mKontoID, MibelixProcs.ConvDate2String((DateTime)dtSkonto.SelectedDate));
        }

        /// <summary>
        /// Handles the save and clear keys raised by the payment control.
        /// </summary>
        private void mibelixZahl_ButtonClick(string Key, int ID, string Reserve)
        {
            switch (Key)
            {
                case "save":
                    {
                        Save();
                        break;
                    }
                case "clear":
                    {
                        DoNew();
                        break;
                    }
            }
        }

        /// <summary>
        /// Keys match those registered on tbUnten in Init.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "back":
                    {
                        Toggle(false);
                        break;
                    }
                case "forward":
                    {
                        Toggle(true);
                        break;
                    }
                case "neu":
                    {
                        DoNew();
                        break;
                    }
                case "cancel":
                    {
                        DoClose();
                        break;
                    }
            }
        }

        /// <summary>
        /// Offers to save pending changes first, then clears the form and switches to insert mode,
        /// so the next save creates a new invoice.
        /// </summary>
        private void DoNew()
        {
            CheckChanged();
            mibelixZahl.Clear(true);
            mbEdit = false;
        }
        private void Toggle(bool forward)
        {
            try
            {
                CheckChanged();
                if (forward)
                    mPosID = (mPosID == RechIDs.Count - 1 ? 0 : mPosID + 1);
                else
                    mPosID = (mPosID < 1 ? RechIDs.Count - 1 : mPosID - 1);
                mRechID = RechIDs[mPosID];
                ShowData();
                // Highlights the newly shown invoice on the current page.
                SelectRechnung();
            }
            catch { }
        }

        private void DoClose()
        {
            // Runs before Close, so unsaved edits can still be kept.
            CheckChanged();
            Close();
        }

        private void AddRechnung()
        {
            // The hard cast assumes the current page is a pageRechnung; only a null page is
            // skipped.
            pageRechnung Page = (pageRechnung)Global.CurrentPage;
            if (Page != null)
            {
                Page.AddRechnung(mRechID);
            }
        }

        private void SelectRechnung()
        {
            pageRechnung Page = (pageRechnung)Global.CurrentPage;
            if (Page != null)
            {
                Page.SelectEinzel(mRechID);
            }
        }

        private void UpdateRechnung()
        {
            pageRechnung Page = (pageRechnung)Global.CurrentPage;
            if (Page != null)
            {
            }
        }

        /// <summary>
        /// Compares the form with the snapshot. On Yes it saves through the edit or insert path and
        /// takes a new snapshot. On No the snapshot is kept, so the same prompt appears at the next
        /// check. It returns true in every case.
        /// </summary>
        private bool CheckChanged()
        {
            if (mData != null)
            {
                if (!mData.Check(mibelixZahl, dSkonto, mKontoID, MibelixProcs.ConvDate2String((DateTime)dtSkonto.SelectedDate)))
                {
                    MessageBoxResult res = MessageBox.Show("Der Auftrag wurde geändert. Möchten Sie die Änderungen übernehmen?", "Änderungen vorhanden",
                                                                 MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (res == MessageBoxResult.Yes)
                    {
                        if (mbEdit)
                        {
                            ChangeRechnung();
                        }
                        else
                            SaveRechnung();
                        // Both save paths clear the payment control, so this snapshot captures the
                        // cleared form.
                        SetData();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Plausi can cancel the save. Afterwards the discount text is stored as the user's default
        /// that Init fills into new invoices, and Reshow reports that something was saved.
        /// </summary>
        private void Save()
        {
            if (!Plausi())
                return;
            if (mbEdit)
                ChangeRechnung();
            else
                SaveRechnung();
            MibelixOption.Serializer.CurUser.Option.Setting.Skonto = txtsKonto.Text;
            mReshow = true;
            if (mData != null)
                mData.Clear(dSkonto, mibelixZahl.AusfDatum, mKontoID, MibelixProcs.ConvDate2String((DateTime)dtSkonto.SelectedDate));
        }

        private bool Plausi()
        {
            // Asks for confirmation when the first execution date is earlier than the same day one
            // month before today. Answering No cancels the save.
            DateTime dt = MibelixProcs.ConvHbci2Date(mibelixZahl.AusfDatum);
            if (dt < DateTime.Today.AddMonths(-1))
            {
                MessageBoxResult res = MessageBox.Show("Das erstmalige Datum liegt mehr als 1 Monat in der Vergangenheit. Möchten Sie die Änderungen trotzdem übernehmen?", "Änderungen vorhanden",
                                                                       MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.No)
                    return false;
            }
            return true;
        }

        private void SaveRechnung()
        {
            // Carries the new payment ID over to the Rechnungen row so that the two rows are
            // linked.
            int lastZahlID = 0;
            int empfID = 0;

            try
            {
                empfID = mibelixZahl.EmpfID;
                // A recipient that is not yet stored is saved first, so it has an EmpfID to
                // reference.
                if (empfID == 0)
                {
                    mibelixZahl.SaveEmpf();
                    empfID = mibelixZahl.EmpfID;
                }

                using (Db.RecordSet rs2 = new Db.RecordSet("Select * from Zahlungen", User.Db))
                {

                    rs2.AddNew();
                    // The new ID is the highest existing ID plus 1; the running number Nr comes
                    // separately from DbGetNextNr.
                    lastZahlID = clsDb.FindLastID("Zahlungen") + 1;
                    rs2.SetLong("ID", lastZahlID);
                    rs2.SetLong("Nr", clsDb.DbGetNextNr("Zahlungen"));
                    rs2.SetLong("EmpfID", empfID);
                    rs2.SetLong("KontoID", mKontoID);
                    rs2.SetLong("Typ", (int)clsHbSubs.TransTyp.Ra);
                    rs2.SetValue("Betrag", MibelixProcs.FormatBetrag(mibelixZahl.Betrag));
                    rs2.SetValue("Währung", mibelixZahl.Währung);
                    rs2.SetValue("Vwz", mibelixZahl.Vwz);
                    rs2.SetValue("TextSchl", mibelixZahl.TextSchl);
                    rs2.SetLong("Kategorie", mibelixZahl.Kategorie);
                    rs2.SetValue("Erstmals", mibelixZahl.AusfDatum);
                    rs2.SetValue("Letztmals", mibelixZahl.EndDatum);
                    rs2.SetValue("NextTermin", mibelixZahl.AusfDatum);
                    rs2.SetLong("Turnus", mibelixZahl.Turnus);
                    rs2.SetValue("Notiz", mibelixZahl.Notiz);
                    rs2.SetValue("EndToEndId", mibelixZahl.EndToEndId);
                    rs2.Update();

                }

                using (Db.RecordSet rs = new Db.RecordSet("select * from Rechnungen", User.Db))
                {
                    rs.AddNew();
                    rs.SetLong("ID", clsDb.FindLastID("Rechnungen") + 1);
                    rs.SetLong("ZahlID", lastZahlID);
                    rs.SetLong("EmpfID", empfID);
                    // Index 0 (placeholder) or -1 (no selection) stores account 0; otherwise the
                    // selected account's ID is stored.
                    if (cboKonto.SelectedIndex <= 0)
                        rs.SetLong("KontoID", 0);
                    else
                        rs.SetLong("KontoID", ((KontoDaten)cboKonto.SelectedItem).KontoID);
                    rs.SetLong("Typ", 1);
                    String s = txtsKonto.Text;
                    // Skonto and SkontoDatum are written only for a non-zero discount; otherwise
                    // they keep their column defaults.
                    if (MibelixProcs.BetragWert(s) != 0)
                    {
                        rs.SetValue("Skonto", txtsKonto.Text);
                        // Stored in HBCI date format, which ShowData converts back with
                        // ConvHbci2Date.
                        rs.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci((DateTime)dtSkonto.SelectedDate));
                    }
                    rs.SetValue("Faellig", (String)mibelixZahl.AusfDatum);
                    rs.SetValue("Notiz", mibelixZahl.Notiz);
                    rs.SetLong("Flags", 2);
                    rs.Update();
                }

                // Refreshes the page and takes its ID list, so navigation includes the new
                // invoice.
                pageRechnung Page = (pageRechnung)Global.CurrentPage;
                if (Page != null)
                {
                    Page.Aktualisiere();
                    RechIDs = Page.RechIDs;
                }

                // Clears the form so it is ready for the next entry.
                mibelixZahl.Clear(true);
            }

            catch (Exception cc)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + cc.Message, "SaveEinzel: Speichern");
            }
        }

        /// <summary>
        /// Updates the rows identified by mZahlID and mRechID in place. A row that is not found
        /// (EOF) is left untouched.
        /// </summary>
        private void ChangeRechnung()
        {
            int empfID = 0;

            try
            {
                empfID = mibelixZahl.EmpfID;

                using (Db.RecordSet rs2 = new Db.RecordSet("Select * from Zahlungen where ID = " + mZahlID.ToString(), User.Db))
                {
                    rs2.MoveFirst();
                    if (!rs2.EOF)
                    {
                        rs2.SetLong("EmpfID", empfID);
                        rs2.SetLong("KontoID", mKontoID);
                        rs2.SetLong("Typ", (int)clsHbSubs.TransTyp.Ra);
                        rs2.SetValue("Betrag", MibelixProcs.FormatBetrag(mibelixZahl.Betrag));
                        rs2.SetValue("Währung", mibelixZahl.Währung);
                        rs2.SetValue("Vwz", mibelixZahl.Vwz);
                        rs2.SetValue("TextSchl", mibelixZahl.TextSchl);
                        rs2.SetValue("Notiz", mibelixZahl.Notiz);
                        rs2.SetLong("Kategorie", mibelixZahl.Kategorie);
                        rs2.SetValue("Erstmals", mibelixZahl.AusfDatum);
                        rs2.SetValue("Letztmals", mibelixZahl.EndDatum);
                        rs2.SetValue("NextTermin", mibelixZahl.AusfDatum);
                        rs2.SetLong("Turnus", mibelixZahl.Turnus);
                        rs2.SetValue("EndToEndId", mibelixZahl.EndToEndId);
                        rs2.Update();
                    }
                }

                using (Db.RecordSet rs = new Db.RecordSet("select * from Rechnungen where ID = " + mRechID.ToString(), User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        KontoDaten kt = cboKonto.SelectedItem as KontoDaten;
                        // The placeholder string is not KontoDaten, so it yields null and account
                        // 0 is stored.
                        rs.SetLong("KontoID", kt != null ? kt.KontoID : 0);
                        rs.SetLong("EmpfID", empfID);
                        rs.SetLong("ZahlID", mZahlID);
                        rs.SetLong("Typ", 1);
                        String s = txtsKonto.Text;
                        // Unlike the insert path, a zero discount here actively blanks Skonto and
                        // SkontoDatum, removing a discount saved earlier.
                        if (MibelixProcs.BetragWert(s) != 0)
                        {
                            rs.SetValue("Skonto", txtsKonto.Text);
                            rs.SetValue("SkontoDatum", MibelixProcs.ConvDate2Hbci((DateTime)dtSkonto.SelectedDate));
                        }
                        else
                        {
                            rs.SetValue("Skonto", "");
                            rs.SetValue("SkontoDatum", "");
                        }
                        rs.SetValue("Faellig", (String)mibelixZahl.AusfDatum);
                        rs.SetValue("Notiz", mibelixZahl.Notiz);
                        rs.SetLong("Flags", 2);
                        rs.Update();
                    }
                }

                pageRechnung Page = (pageRechnung)Global.CurrentPage;
                if (Page != null)
                {
                    Page.Aktualisiere();
                    RechIDs = Page.RechIDs;
                }

                mibelixZahl.Clear(true);
                // After clearing, the interval is also reset to 0.
                mibelixZahl.Turnus = 0;
            }

            catch (Exception cc)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + cc.Message, "ChangeEinzel: Speichern");
            }
        }

        /// <summary>
        /// Selecting the placeholder makes KtD null, and the resulting exception sends control to
        /// the catch, which sets account 0.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                KontoDaten KtD = cboKonto.SelectedItem as KontoDaten;
                mKontoID = KtD.KontoID;
            }
            catch
            {
                mKontoID = 0;
            }
        }

        private void btnKonto_Click(object sender, RoutedEventArgs e)
        {
            // Creates a new offline Einzug account, then rebuilds the combo list so the new
            // account can be chosen.
            clsHbSubs.NeuesOfflineKonto(mibelixKontoTyp.Einzug);
            cboKonto.Items.Clear();
            FillCboKonto();
        }

        private void txtsKonto_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps dSkonto current, so CheckChanged and SetData compare the numeric discount
            // rather than the raw text.
            dSkonto = MibelixProcs.BetragWert(txtsKonto.Text);
        }

    }
}
