/*
 * Lets the user split one bank booking (rsUms, amount Betrag) into several split rows. These rows
 * live in the UmsZusatz table and are filtered by split type, KontoID and BuchungsID. Loading
 * opens that row set, fills the grid through Aktualisiere and primes the MibelixZahl entry control
 * with the unsplit remainder. Toolbar buttons, the entry control's buttons and the context menus
 * all route to Neu, Edit, Delete and related actions. Each save goes through SetRS, which writes
 * the row, reopens the set, flags the parent booking and refreshes the grid. Closing with a
 * remainder offers to book it as one more split row.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for FrmSplit.xaml
    /// </summary>
    public partial class frmSplitbuchung : MibelixFormBase
    {
        /// <summary>
        /// Split rows of the current booking; opened on load, reopened after every save in SetRS,
        /// closed on unload. FindRSToRow moves its cursor onto the selected row before Edit, Delete
        /// or a counter-booking acts on it.
        /// </summary>
        private RecordSet mrsUmsZusatz;
        /// <summary>
        /// False while Aktualisiere refills the grid, so grdDaten_GridClicked ignores clicks raised
        /// during the refill.
        /// </summary>
        private bool mbShown;
        /// <summary>
        /// Whether a split row counts as selected; it enables the counter-booking entries in
        /// zeigePopup.
        /// </summary>
        private bool mbEditRS;

        /// <summary>
        /// The caller must set rsUms, BuchungsID, KontoID and Betrag before the form loads, because
        /// the Loaded handler reads all of them; Gesamt is recomputed by Aktualisiere.
        /// </summary>
        public RecordSet rsUms;
        public string BuchungsID;
        public int KontoID;
        public double Betrag;
        public double Gesamt;
        public bool Result;

        public frmSplitbuchung()
        {
            InitializeComponent();

            // The keys "delete" and "cancel" are dispatched in tbUnten_Click; the "zusatz" popup
            // is built in tbUnten_Popup.
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Empfänger löschen");
            tbUnten.AddPopup("_Mehr", "zusatz", "Klicken Sie hier für weitere Funktionen...");
            tbUnten.Add("_Schließen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "delete":
                    Delete();
                    break;

                case "cancel":
                    Close();
                    break;
            }
        }

        private void Delete()
        {
            // If no stored row matches the selected grid row, nothing is deleted and Result stays
            // unchanged.
            if (FindRSToRow() == true)
            {
                mrsUmsZusatz.Delete(true);
                Aktualisiere();
                Result = true;
            }
        }

        private void Edit()
        {
            if (FindRSToRow() == true)
            {
                // The old amount and the remainder must be read before SetRS, which reopens the
                // row set and recomputes Gesamt. Example: Betrag -100 with splits -40 and -20
                // (Gesamt -60), and the -20 row is changed to 30 as an expense. RestBetrag gives
                // -60-30 = -90, minus the old -20 gives -70, and -100-(-70) = -30, so the entry
                // shows 30 as an expense.
                double alt = MibelixProcs.BetragWert(mrsUmsZusatz.GetValue("Betrag"));
                double rest = RestBetrag(alt);
                SetRS();
                MibelixZahl.Clear(true);
                MibelixZahl.Betrag = MibelixProcs.Betrag2String(Math.Abs(rest));
                {
                    // The remainder sign is read the same way as in Neu, since RestBetrag
                    // also gives Betrag minus the new split total.
                    if (rest > 0.0) { optEinnahme.IsChecked = true; } else { optAusgabe.IsChecked = true; };
                }
                Result = true;
            }
        }

        private void Leeren()
        {
            MibelixZahl.Clear(true);
            // Works on absolute values, without rounding and without touching the income/expense
            // choice: Betrag -100 with Gesamt -60 gives 40.
            double rest = Math.Abs(Betrag) - Math.Abs(Gesamt);
            MibelixZahl.Betrag = MibelixProcs.Betrag2String(rest);
        }

        private void Neu()
        {
            try
            {
                // The new key is the table's highest ID plus one. AddNew leaves the cursor on the
                // new row, which SetRS then fills and saves.
                int ID = clsDb.FindLastID("UmsZusatz") + 1;
                mrsUmsZusatz.AddNew();
                mrsUmsZusatz.SetLong("ID", ID);
                SetRS();
                MibelixZahl.Clear(true);
                // Gesamt already includes the new row here, because SetRS refreshed it. Example:
                // Betrag -100 with Gesamt -70 gives -30, so the entry shows 30 and the expense
                // option is chosen. A zero remainder also selects expense.
                double rest = Math.Round(Betrag - Gesamt, 2);
                MibelixZahl.Betrag = MibelixProcs.Betrag2String(Math.Abs(rest));
                if (rest > 0.0) { optEinnahme.IsChecked = true; } else { optAusgabe.IsChecked = true; }
                MibelixZahl.EmpfName = clsDb.DbSplitWert(rsUms.GetValue("Name"), 1);
                // The parent's category is only carried over when it is a positive ID.
                if (rsUms.GetLong("Kategorie") > 0) MibelixZahl.Kategorie = rsUms.GetLong("Kategorie");
                Result = true;
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "Neue Splitbuchung");
            }
        }

        /// <summary>
        /// "send" stores the entry as a new split row; "save" overwrites the selected one.
        /// </summary>
        private void MibelixZahl_ButtonClick(string Key, int ID, string Reserve)
        {
            switch (Key)
            {
                case "send":
                    Neu();
                    break;

                case "save":
                    Edit();
                    break;
            }
        }

        private string BuchungsIDSql()
        {
            long id;
            // The ID is spliced into query text, so only an invariant-culture integer, or "0" for
            // empty or non-numeric input, ever reaches the SQL.
            if (long.TryParse(BuchungsID, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                return id.ToString(CultureInfo.InvariantCulture);
            return "0";
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            Result = false;
            // Opened before Aktualisiere, so FindRSToRow has rows to search once the grid is
            // shown.
            mrsUmsZusatz = new RecordSet("SELECT * FROM UmsZusatz WHERE Typ = " + ((int)MibelixBooker.MibelixSatzTyp.mibelixSplitBuchung).ToString() +
                                        " AND KontoID = " + KontoID.ToString() + " AND BuchungsID = " + BuchungsIDSql(), User.Db);
            Aktualisiere();
            MibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            // Uses the Gesamt that Aktualisiere has just computed; the amount is shown unsigned,
            // and the options set below carry the sign.
            MibelixZahl.Betrag = MibelixProcs.Betrag2String(Math.Abs(Betrag) - Math.Abs(Gesamt));
            MibelixZahl.EmpfName = clsDb.DbSplitWert(rsUms.GetValue("Name"), 1);
            if (rsUms.GetLong("Kategorie") > 0) MibelixZahl.Kategorie = rsUms.GetLong("Kategorie");
            tbBuchung.Text = "Gesplittet wird Buchung vom " + MibelixProcs.ConvHbci2DateString(rsUms.GetValue("Buchungsdatum")) +
                            " mit Betrag " + MibelixProcs.FormatBetragOut(Betrag);
            // A negative booking starts in expense mode, and zero or positive in income mode.
            if (Betrag < 0.0) { optAusgabe.IsChecked = true; } else { optEinnahme.IsChecked = true; }
        }

        private void Aktualisiere()
        {
            mbShown = false;
            // Gesamt is taken from what clsUms.zeigeSplitBuchung returns after it fills the grid
            // for this booking.
            Gesamt = clsUms.zeigeSplitBuchung(grdDaten, rsUms);

            // Delete stays disabled when there are no splits or the grid's current row is below 1.
            if (Gesamt == 0.0 | grdDaten.Row < 1)
            {
                tbUnten.Button("delete").IsEnabled = false;
                mbEditRS = false;
            }
            else
            {
                tbUnten.Button("delete").IsEnabled = true;
                mbEditRS = true;
            }
            if (Gesamt == 0)
            {
                header.Title = "Buchung nicht gesplittet";
            }
            else
            {
                // Rounded to cents and shown unsigned: Betrag 100 with Gesamt 75 gives
                // "Restbetrag: 25".
                double rest = Math.Round(Betrag - Gesamt, 2);
                header.Title = "Gesamtbetrag der Splitbuchungen: " + MibelixProcs.Betrag2String(Gesamt) + "  Restbetrag: " +
                            MibelixProcs.Betrag2String(Math.Abs(rest));
            }
            mbShown = true;
        }

        private void MibelixFormBase_Closing(object sender, CancelEventArgs e)
        {
            double rest = Math.Round(Betrag - Gesamt, 2);

            // Only asks when at least one split exists and a nonzero remainder is left.
            if (rest != 0.0 & Gesamt != 0.0)
            {
                MessageBoxResult res = MibelixOption.MsgBox("Es gibt noch einen Restbetrag von " + MibelixProcs.FormatBetragOut(rest) + Environment.NewLine + 
                                                        "Soll eine Zusätzliche Buchung über diesen Betrag erzeugt werden?",
                                                        MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                {
                    // Yes adds a row carrying the signed remainder with empty Name and Vwz, and
                    // closing goes on. Cancel keeps the form open. No closes without a new row.
                    // Unlike SetRS, this path sets neither dates, category, EditStatus nor a
                    // refresh.
                    int ID = clsDb.FindLastID("UmsZusatz") + 1;
                    mrsUmsZusatz.AddNew();
                    mrsUmsZusatz.SetLong("ID", ID);
                    mrsUmsZusatz.SetValue("BuchungsID", BuchungsID);
                    mrsUmsZusatz.SetLong("KontoID", KontoID);
                    mrsUmsZusatz.SetLong("Typ", (int)MibelixBooker.MibelixSatzTyp.mibelixSplitBuchung);
                    mrsUmsZusatz.SetValue("Name", "");
                    mrsUmsZusatz.SetValue("Vwz", "");
                    mrsUmsZusatz.SetValue("Betrag", MibelixProcs.Betrag2String(rest));
                    mrsUmsZusatz.Update();
                    Result = true;
                }
                else if (res == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        private bool FindRSToRow()
        {
            // The grid stores each row's UmsZusatz ID as row data; an ID of zero or less means no
            // stored split sits on that row.
            int ID = grdDaten.GetRowData(grdDaten.Row);
            if (ID > 0)
            {
                mrsUmsZusatz.MoveFirst();
                // Linear scan. On a match the cursor stays on that row for the caller. Otherwise
                // it ends at EOF and false is returned.
                while (!mrsUmsZusatz.EOF)
                {
                    if (mrsUmsZusatz.GetLong("ID") == ID)
                    {
                        return true;
                    }
                    mrsUmsZusatz.MoveNext();
                }
            }
            return false;
        }

        /// <summary>
        /// Expects the cursor on the row to write, either a fresh row from AddNew or one found by
        /// FindRSToRow.
        /// </summary>
        private void SetRS()
        {
            try
            {
                mrsUmsZusatz.SetValue("BuchungsID", BuchungsID);
                mrsUmsZusatz.SetLong("KontoID", KontoID);
                mrsUmsZusatz.SetLong("Typ", (int)MibelixBooker.MibelixSatzTyp.mibelixSplitBuchung);
                // MibelixZahl.Betrag holds an unsigned amount, so expenses are stored with a
                // leading minus.
                if (optAusgabe.IsChecked == true)
                    mrsUmsZusatz.SetValue("Betrag", "-" + MibelixZahl.Betrag);
                else
                    mrsUmsZusatz.SetValue("Betrag", MibelixZahl.Betrag);
                mrsUmsZusatz.SetValue("Name", MibelixZahl.EmpfName);
                mrsUmsZusatz.SetValue("Vwz", MibelixZahl.Vwz);
                mrsUmsZusatz.SetValue("Notiz", MibelixZahl.Notiz);
                mrsUmsZusatz.SetLong("Kategorie", MibelixZahl.Kategorie);
                mrsUmsZusatz.SetValue("Buchungsdatum", rsUms.GetValue("Buchungsdatum"));
                mrsUmsZusatz.SetValue("AuswDatum", rsUms.GetValue("Buchungsdatum"));
                mrsUmsZusatz.Update();
                // Closing and reopening with the same filter as on load reloads the set, so a
                // newly added row becomes findable by ID.
                mrsUmsZusatz.Close();
                mrsUmsZusatz.Open("SELECT * FROM UmsZusatz WHERE Typ = " + ((int)MibelixBooker.MibelixSatzTyp.mibelixSplitBuchung).ToString() +
                                " AND KontoID = " + KontoID.ToString() + " AND BuchungsID = " + BuchungsIDSql(), User.Db);

                // Bit 2 of the parent's EditStatus marks it as split. It is written only when not
                // yet set, and other bits are kept.
                if ((rsUms.GetLong("EditStatus") & 2) == 0)
                {
                    rsUms.SetLong("EditStatus", rsUms.GetLong("EditStatus") | 2);
                    rsUms.Update();
                }
                Aktualisiere();
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "Set RS");
            }
        }

        private double RestBetrag(double Alt)
        {
            // The entry is unsigned; as in SetRS, the expense choice gives it its sign.
            double Wert = Gesamt + (optAusgabe.IsChecked == true ? -1 : 1) * MibelixProcs.BetragWert(MibelixZahl.Betrag);
            if (Alt != 0.0) Wert = Math.Round(Wert - Alt, 3);
            return Math.Round(Betrag - Wert, 3);
        }

        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {
            try
            {
                // The grid's context menu (bMehr false) also gets Neu, Ändern and Löschen; the
                // toolbar's "Mehr" popup starts with the counter-booking entries.
                if (bMehr == false)
                {
                    menu.AddMenu("Neu", "Neu");
                    menu.AddSeparator();
                    menu.AddMenu("Ändern", "edit");
                    menu.AddSeparator();
                    menu.AddMenu("Löschen", "delete");
                    menu.AddSeparator();
                }
                // The counter-booking submenu is enabled only when a split row is selected and the
                // user holds the permission to change processes.
                var mit = menu.AddMenu("Gegenbuchung auf Offline-Konto", "umbtop", mbEditRS && MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Prozesse_Ändern, false));
                if (rsUms.GetLong("UmbID") != 0) menu.AddMenu("Gegenbuchung löschen", "delumb", mbEditRS);
                bool bOffline = false;
                // The loop starts at index 1, so Items[0] is never offered. Each offline account
                // other than the active one is added with the key "umb:" plus its KontoID.
                for (int i = 1; i < User.Konten.Count; i++)
                {
                    KontoDaten kon = User.Konten.Items[i];
                    if (kon.KontoTyp == mibelixKontoTyp.mibelixKontoOffline & kon.KontoID != User.AktivKontoId)
                    {
                        bOffline = true;
                        menu.AddMenu(mit, kon.KontoName, "umb:" + kon.KontoID.ToString());
                    }
                }
                // When no offline account qualifies, a disabled placeholder is shown instead.
                if (bOffline == false) menu.AddMenu("keine Offline-Konten vorhanden", "umbtop", false);
                menu.AddSeparator();
                menu.AddMenu("Alle Splitbuchungen löschen", "delall");
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "zeigePopup");
            }
        }

        public void PopupClick(string Key)
        {
            switch (Key)
            {
                case "Neu":
                    Neu();
                    break;

                case "edit":
                    Edit();
                    break;

                case "delete":
                    Delete();
                    break;

                case "empty":
                    Leeren();
                    break;

                case "delall":
                    DeleteAll();
                    break;

                case "delumb":
                    DelUmbuchung();
                    break;

                default:
                    // Account keys carry the target ID after the four-character prefix: "umb:7"
                    // books against account 7.
                    if (Key.StartsWith("umb:")) Umbuchung(MibelixProcs.StringToInt(Key.Substring(4)));
                    break;
            }
        }

        private void DeleteAll()
        {
            // Each pass selects row 0 and deletes it; Delete's refresh refills the grid. The loop
            // stops when the grid is empty or its first row holds no stored ID. Leeren then resets
            // the entry to the remainder.
            for (; grdDaten.Rows > 0; grdDaten.Row = 0, Delete())
            {
                if (grdDaten.GetRowData(0) == 0) { break; }
            }
            Leeren();
        }

        /// <summary>
        /// This parameter is the target account and hides the KontoID field. The selected split
        /// row, not the whole booking, is handed to clsUms.DoUmbuchung.
        /// </summary>
        private void Umbuchung(int KontoID)
        {
            if (FindRSToRow())
                clsUms.DoUmbuchung(KontoID, mrsUmsZusatz, true, rsUms);
            else
                MibelixOption.MsgBox("Umbuchung: Splitbuchung nicht gefunden");
        }

        private void DelUmbuchung()
        {
            // The parent's link is cleared and saved before the linked booking is looked up. If
            // that booking no longer exists, only the link is removed and no message appears.
            if (rsUms.GetLong("UmbID") != 0)
            {
                int UmbID = rsUms.GetLong("UmbID");
                rsUms.SetLong("UmbID", 0);
                rsUms.Update();
                RecordSet rsDel = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + UmbID.ToString(), User.Db);
                // A State of 1 is taken as an open row set; only then is the counter-booking
                // deleted.
                if (rsDel.State() == 1)
                {
                    if (!rsDel.EOF)
                    {
                        string sDate = rsDel.GetValue("Buchungsdatum");
                        int NextKonto = rsDel.GetLong("KontoID");
                        rsDel.Delete(true);
                        // After the deletion, balances of the counter-booking's account are
                        // recalculated from its booking date, and the account list is reloaded.
                        MibelixProcs.UmsBerechneSaldoAb(NextKonto, User.Db, sDate);
                        User.FillKonten();
                        MibelixOption.MsgBox("Die Gegenbuchung wurde gelöscht.");
                    }
                    rsDel.Close();
                }
            }
        }

        private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
        {
            // Guards against a second unload, because the field is set to null after closing.
            if (mrsUmsZusatz != null)
            {
                mrsUmsZusatz.Close();
                mrsUmsZusatz = null;
            }
        }

        private void grdDaten_GridClicked(int Row, int ID)
        {
            try
            {
                // Clicks are skipped during a refill and on rows without an ID. FindRSToRow reads
                // grdDaten.Row rather than the Row argument.
                if (mbShown == true)
                {
                    if (ID > 0)
                    {
                        if (FindRSToRow() == true)
                        {
                            string wert = mrsUmsZusatz.GetValue("Betrag");
                            // The entry shows the stored amount unsigned, and its sign picks the
                            // income or expense option; SetRS reverses this when saving.
                            MibelixZahl.Betrag = MibelixProcs.Betrag2String(Math.Abs(MibelixProcs.BetragWert(wert)));
                            if (MibelixProcs.BetragWert(wert) < 0.0) { optAusgabe.IsChecked = true; } else { optEinnahme.IsChecked = true; }
                            MibelixZahl.EmpfName = clsDb.DbSplitWert(mrsUmsZusatz.GetValue("Name"), 1);
                            MibelixZahl.Vwz = mrsUmsZusatz.GetValue("Vwz");
                            MibelixZahl.Kategorie = mrsUmsZusatz.GetLong("Kategorie");
                            MibelixZahl.Notiz = mrsUmsZusatz.GetValue("Notiz");
                            tbUnten.Button("delete").IsEnabled = true;
                            mbEditRS = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "Grid_Clicked");
            }
        }

        private void optEinnahme_Checked(object sender, RoutedEventArgs e)
        {
            // Keeps the entry control's type in line with the options that SetRS and RestBetrag
            // read for the sign.
            MibelixZahl.Typ = WpfControls.MibelixZahlform.MibelixZahlTyp.Income;
        }

        private void optAusgabe_Checked(object sender, RoutedEventArgs e)
        {
            MibelixZahl.Typ = WpfControls.MibelixZahlform.MibelixZahlTyp.Expense;
        }

        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu popup = new MibelixContextMenu(clickEvent);
            // The grid gets the full menu; the toolbar popup below gets the version without Neu,
            // Ändern and Löschen. Clicks from both menus end in PopupClick.
            zeigePopup(false, popup);
            grdDaten.CtxMenu = popup.GetContextMenu;
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu popup = new MibelixContextMenu(clickEvent);
            zeigePopup(true, popup);
            tbUnten.SetContextMenu(popup.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }

    }
}
