/*
 * Lists the payment-transfer files stored for the active account in a grid, and lets the user
 * fetch them, release them (labelled freigeben) or delete them. zeigeDaten rebuilds the grid from
 * the Zahlungsverkehr table whenever the page loads, refreshes or changes account. It also sets
 * which toolbar buttons are enabled, and attaches a ZahlDatei holding amount and execution date to
 * each row ID. Toolbar and grid context-menu keys lead to Abruf, Alle, Markierte, Loeschen and
 * ListeLoeschen. Releasing and deleting first show frmZahlverkehrDatum with the count and total,
 * and queue orders through clsGVs only after its Result is true.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Exe.Forms;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaktionslogik für pageZahlungsverkehr.xaml
    /// </summary>
    public partial class pageZahlungsverkehr : MibelixPageBase
    {
        public pageZahlungsverkehr()
        {
            InitializeComponent();

            this.dock.Init(spDock, spHeader);

            // The second argument is the key that tbUnten_Click switches on and that zeigeDaten
            // passes to tbUnten.Button, so a renamed key has to change in all three places.
            tbUnten.Add("A_bruf", "abruf", "abruf", "Liste der Zahlungen vom Server abrufen");
            tbUnten.Add("Alle freigeben", "alle", "freigeben", "Alle Zahlungen freigeben");
            tbUnten.Add("Markierte freigeben", "mark", "markiertefreigeben", "Markierte Zahlungen freigeben");
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Zahlungen auf dem Server löschen");
            // The "zusatz" popup is not handled in tbUnten_Click: tbUnten_Popup builds its menu,
            // whose only entry "print" goes to tbUnten_PopupClick.
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");
            
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            zeigeDaten();
        }

        public override bool PageClosing()
        {
            return true;
        }

        /// <summary>
        /// Both Aktualisiere and KontoChanged simply rebuild the grid; the query filters on
        /// User.AktivKontoId, so after an account switch the grid shows only that account's
        /// entries.
        /// </summary>
        public override void Aktualisiere()
        {
            zeigeDaten();
        }

        public override void Drucken()
        {
            // If the user cancels the print-range choice, Result is false and nothing is printed;
            // otherwise the grid prints with a one-line title, the shared header and footer, and
            // an empty saetze array.
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.DruckBereit);
            if (!opt.Result) return;

            // Titel
            string[] Titel = new string[1];
            Titel[0] = "Zahlungsverkehrsdateien";

            // Ueberschrift
            string[] ueb = clsDruck.GetHeader();

            // Fusszeile
            string[] fuss = clsDruck.GetFooter();

            // Seitenansatz
            string[] saetze = new string[0];

            grdDaten.Druck(opt, ueb, Titel, fuss, saetze);

        }

        public override void KontoChanged()
        {
            zeigeDaten();
        }

        public override void RefreshLayout()
        {

        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "abruf":
                    Abruf();
                    break;
                case "alle":
                    Alle();
                    break;
                case "mark":
                    Markierte();
                    break;
                case "delete":
                    Loeschen();
                    break;
            }

        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu ctxMenü;
            ctxMenü = new MibelixContextMenu(clickEvent);

            ctxMenü.AddMenu("Drucken", "print");
            tbUnten.SetContextMenu(ctxMenü.GetContextMenu);

        }

        private void tbUnten_PopupClick(string key)
        {

            switch (key)
            {
                case "print":
                    Drucken();
                    break;

            }
        }

        /// <summary>
        /// Column indices that zeigeDaten passes to SetText, placing each database field in its
        /// grid column.
        /// </summary>
        const int COL_ANZ = 0;
        const int COL_TYP = 1;
        const int COL_BET = 2;
        const int COL_DAT = 3;
        const int COL_NAM = 4;
        const int COL_ERS = 5;
        const int COL_INF = 6;
        const int COL_DID = 7;

        /// <summary>
        /// zeigeDaten disables delete and mark after every reload, so they become usable only once
        /// a row has been clicked.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            tbUnten.Button("delete").IsEnabled = true;
            tbUnten.Button("mark").IsEnabled = true;
        }

        private void zeigeDaten()
        {
            String Bezeichnung;
            int Row;
            int ver;
            RecordSet rs;

            // With no accounts at all, only the fetch button is disabled and the title text is
            // left as it was.
            if (User.Konten.Count > 0)
            {
                KontoDaten koKonto = User.AktivKonto;
                if (koKonto != null)
                {
                    Bezeichnung = koKonto.KontoName;
                    // Savings accounts never allow fetching; other accounts allow it when
                    // clsGVs.HbGVErlaubt accepts either "HKBAZ" or "DKBAZ".
                    if (koKonto.KontoTyp == mibelixKontoTyp.SparKonto)
                    {
                        tbTitel.Text = "";
                        tbUnten.Button("abruf").IsEnabled = false;
                    }
                    else
                    {
                        ver = koKonto.HBCIVersion;
                        if (clsGVs.HbGVErlaubt("HKBAZ") || clsGVs.HbGVErlaubt("DKBAZ"))
                        {
                            tbTitel.Text = "Abruf wird unterstützt";
                            tbUnten.Button("abruf").IsEnabled = true;
                        }
                        else
                        {
                            tbTitel.Text = "Abruf von diesem Konto nicht unterstützt";
                            tbUnten.Button("abruf").IsEnabled = false;
                        }
                    }
                }
                else tbTitel.Text = "Abruf nicht möglich";
            }
            else
            {
                tbUnten.Button("abruf").IsEnabled = false;
            }

            Row = 0;
            // Loads every stored entry for the active account; each record becomes one grid row.
            rs = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE KontoID = " + User.AktivKontoId, User.Db);

            // Gridmodus setzen

            grdDaten.Init(MibelixGridBase.eModus.Zahlungsverkehr);
            // Clearing the grid and resetting Rows to 0 before filling keeps rows from a previous
            // account or load from remaining.
            grdDaten.Clear();
            grdDaten.Rows = 0;


            // The recordset is read only when State() returns 1; otherwise the grid stays empty
            // and the buttons keep their earlier state.
            if (rs.State() == 1)
            {
                if (rs.EOF)
                {
                    // With no entries, all three payment actions are disabled and the title keeps
                    // the text set by the account check above.
                    tbUnten.Button("delete").IsEnabled = false;
                    tbUnten.Button("alle").IsEnabled = false;
                    tbUnten.Button("mark").IsEnabled = false;
                }
                else
                {
                    // This overwrites the support message from the account check with the entry
                    // count.
                    tbTitel.Text = rs.RecordCount + " Zahlungen verfügbar";
                    while (!rs.EOF)
                    {
                        // The grid grows one row at a time, and Rows is raised before the
                        // SetRowData and SetText calls address index Row.
                        grdDaten.Rows = Row + 1;

                        // The table ID is stored as row data. Alle reads it back through
                        // GetRowData, while GetSumme, Markierte, Loeschen and ListeLoeschen use
                        // the values in SelectedRows as these IDs.
                        int cellID = rs.GetLong("ID");
                        grdDaten.SetRowData(Row, cellID);

                        grdDaten.SetText(Row, COL_ANZ, rs.GetLong("Anzahl").ToString());
                        grdDaten.SetText(Row, COL_TYP, rs.GetValue("GutLast"));
                        grdDaten.SetText(Row, COL_BET, MibelixProcs.FormatBetragOut(rs.GetValue("Betrag")));
                        grdDaten.SetText(Row, COL_DAT, rs.GetValue("AusführungsDatum"));
                        grdDaten.SetText(Row, COL_NAM, rs.GetValue("Einreichername"));
                        string erstell = rs.GetValue("ErstellDatum");
                        // Cuts the creation date at its first colon when that colon lies past
                        // index 3. For example, "abcd:ef" has its colon at index 4 and becomes
                        // "abcd", while text without a colon (IndexOf returns -1) is kept whole.
                        if (erstell.IndexOf(":") > 3) {
                            erstell = erstell.Substring(0, erstell.IndexOf(":"));
                        }
                        
                        grdDaten.SetText(Row, COL_ERS, erstell);
                        grdDaten.SetText(Row, COL_INF, rs.GetValue("ZusatzInfo"));
                        grdDaten.SetText(Row, COL_DID, rs.GetValue("DateiId"));
                        
                        // The parsed amount and date are stored under the table ID, not the row
                        // index, so Alle and GetSumme can total them without parsing the displayed
                        // text again.
                        ZahlDatei zPack = new ZahlDatei();
                        zPack.Betrag = MibelixProcs.BetragWert(rs.GetValue("Betrag"));
                        zPack.Datum = MibelixProcs.ConvHbci2Date(rs.GetValue("AusführungsDatum"));
                        grdDaten.SetRowDataAsObject(cellID, zPack);
                        zPack = null;

                        Row++;
                        rs.MoveNext();
                    }
                    // After filling, only "release all" is enabled; delete and mark wait for a row
                    // click.
                    tbUnten.Button("delete").IsEnabled = false;
                    tbUnten.Button("alle").IsEnabled = true;
                    tbUnten.Button("mark").IsEnabled = false;
                }
            }
            // Called on every path, including an empty or unread recordset.
            grdDaten.SetItemSource(false);


        }


        /// <summary>
        /// Adds the HKBAZ order through clsGVs, runs the check for new orders and
        /// HbAuftragNeu(true), and then updates the displayed order count.
        /// </summary>
        private void Abruf()
        {

            clsGVs.AddGV_HKBAZ();
            clsGVs.CheckNeueAuftraege(false);
            clsGVs.HbAuftragNeu(true);
            clsAnzeige.ZeigeAnzahlAufträge();
        }

        /// <summary>
        /// Totals the amounts of all rows, skipping rows without a ZahlDatei, and passes the date
        /// of the last row that has one. For example, rows of 100.50 and 20.00 give Summe 120.50
        /// with count 2 in the dialog.
        /// </summary>
        private void Alle()
        {
            double Summe = 0;
            bool AddGVs;
            DateTime Datum = new DateTime();

            if (grdDaten.Rows > 0)
            {
                for (int i = 0; i < grdDaten.Rows; i++)
                {
                    int ID = grdDaten.GetRowData(i);
                    ZahlDatei zPack = grdDaten.GetRowDataAsObject(ID) as ZahlDatei;
                    if (zPack != null)
                    {
                        Summe += zPack.Betrag;
                        Datum = zPack.Datum;
                    }
                }

                frmZahlverkehrDatum frmZahlverkehrDatum = new frmZahlverkehrDatum(grdDaten.Rows, Summe, Datum, false, IsSparkasseDK);
                frmZahlverkehrDatum.ShowDialog();

                AddGVs = false;
                if (frmZahlverkehrDatum.Result)
                {
                    for (int i = 0; i < grdDaten.Rows; i++)
                    {
                        // With |=, every row's call runs, and AddGVs ends up true if any call
                        // returned true; each order gets the date chosen in the dialog.
                        AddGVs |= clsGVs.AddGV_HKZDF(grdDaten.GetRowData(i), frmZahlverkehrDatum.DatumNeu);
                    }
                    // With the single &, HbAuftragNeu() runs even when no order was added;
                    // Markierte uses && instead.
                    if (AddGVs & !clsGVs.HbAuftragNeu())
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Sums the amounts of the selected IDs and writes the date of the last selected entry that
        /// has a ZahlDatei into Datum. An empty selection returns 0 and leaves Datum untouched.
        /// </summary>
        private double GetSumme(ref DateTime Datum)
        {
            double Summe = 0;

            for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
            {
                int ID = grdDaten.SelectedRows[i];
                ZahlDatei zPack = grdDaten.GetRowDataAsObject(ID) as ZahlDatei;
                if (zPack != null)
                {
                    Summe += zPack.Betrag;
                    Datum = zPack.Datum;
                }
            }
            return Summe;
        }

        /// <summary>
        /// Works like Alle, but only on the selected IDs, which are passed straight to AddGV_HKZDF.
        /// </summary>
        private void Markierte()
        {
            bool AddGVs;

            if (grdDaten.SelectedRows.Count > 0)
            {
                AddGVs = false;
                DateTime Datum = new DateTime();
                double Summe = GetSumme(ref Datum);

                frmZahlverkehrDatum frmZahlverkehrDatum = new frmZahlverkehrDatum(grdDaten.SelectedRows.Count, Summe, Datum, false, IsSparkasseDK);
                frmZahlverkehrDatum.ShowDialog();

                if (frmZahlverkehrDatum.Result)
                {
                    for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                    {
                        AddGVs |= clsGVs.AddGV_HKZDF(grdDaten.SelectedRows[i], frmZahlverkehrDatum.DatumNeu);
                    }
                    if (AddGVs && !clsGVs.HbAuftragNeu())
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A selection totalling zero or less shows no dialog and deletes nothing. Otherwise the
        /// dialog opens in its delete mode (fourth argument true) with false for IsSparkasseDK.
        /// </summary>
        private void Loeschen()
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                DateTime Datum = new DateTime();

                double Summe = GetSumme(ref Datum);

                if (Summe > 0)
                {
                    frmZahlverkehrDatum frmZahlverkehrDatum = new frmZahlverkehrDatum(grdDaten.SelectedRows.Count, Summe, Datum, true, false);
                    frmZahlverkehrDatum.ShowDialog();

                    if (frmZahlverkehrDatum.Result)
                    {
                        for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                        {
                            // Each selected ID only queues a deletion order; the grid is not
                            // reloaded here.
                            LoescheZahlung(grdDaten.SelectedRows[i]);
                        }
                        if (!clsGVs.HbAuftragNeu())
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes entries from the local table only and queues no order. Answering No leaves
        /// everything as is, and after deleting, the grid is rebuilt so the rows disappear.
        /// </summary>
        private void ListeLoeschen()
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                if (MessageBox.Show("Möchten Sie diesen Listen-Eintrag löschen?","Aus Liste löschen",MessageBoxButton.YesNo,MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                for (int i = 0; i < grdDaten.SelectedRows.Count; i++)
                {
                    int ID = grdDaten.SelectedRows[i];
                    User.Db.Execute("DELETE FROM Zahlungsverkehr WHERE ID = " + ID);
                }
                zeigeDaten();
            }
        }
        private void LoescheZahlung(int ID)
        {
            clsGVs.AddGV_HKZDL(ID);
        }

        #region -- Menü und Popup
        /// <summary>
        /// ItemKey is not used; only the two table menu keys trigger anything.
        /// </summary>
        private void Dock_MenuClick(string ItemKey, string MenuKey)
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
        /// A new menu is built on every popup, so the enabled state follows the selection at the
        /// moment the menu opens.
        /// </summary>
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu ctxMenü;
            ctxMenü = new MibelixContextMenu(clickEvent);
            zeigePopup(false, ctxMenü);
            grdDaten.CtxMenu = ctxMenü.GetContextMenu;
        }

        private void grdDaten_PopupClick(string key)
        {
            PopupClick(key);
        }

        /// <summary>
        /// With bMehr false the action items are added, each enabled only while at least one row is
        /// selected; "Drucken" is always added and enabled.
        /// </summary>
        private void zeigePopup(bool bMehr, MibelixContextMenu menu)
        {

            bool bSel;
            if (grdDaten.SelectedRows.Count > 0) bSel = true; else bSel = false;

            if (!bMehr)
            {
                menu.AddMenu("Abruf", "abruf", bSel);
                menu.AddSeparator();
                menu.AddMenu("Alle freigeben", "alle", bSel);
                menu.AddMenu("Markierte freigeben", "mark", bSel);
                menu.AddSeparator();
                menu.AddMenu("Datei beim Institut Löschen", "delete", bSel);
                menu.AddSeparator();
                menu.AddMenu("Eintrag nur aus Liste löschen", "liste", bSel);
                menu.AddSeparator();
            }
            menu.AddMenu("Drucken", "drucken");

        }



        /// <summary>
        /// Uses "drucken" for printing, while the toolbar popup uses "print"; "liste"
        /// (ListeLoeschen) can be reached only from this menu.
        /// </summary>
        private void PopupClick(string Key)
        {
            switch (Key)
            {
                case "abruf":
                    Abruf();
                    break;
                case "alle":
                    Alle();
                    break;
                case "drucken":
                    Drucken();
                    break;
                case "mark":
                    Markierte();
                    break;
                case "delete":
                    Loeschen();
                    break;
                case "liste":
                    ListeLoeschen();
                    break;
            }

        }
        #endregion

        /// <summary>
        /// True only when "HKBAZ" is not allowed but "DKBAZ" is; Alle and Markierte pass it to
        /// frmZahlverkehrDatum.
        /// </summary>
        private Boolean IsSparkasseDK
        {
            get
            {

                if (  ! clsGVs.HbGVErlaubt("HKBAZ") && clsGVs.HbGVErlaubt("DKBAZ"))
                {
                    return true;
                }
                else return false;

            }
        }
    }
    /// <summary>
    /// Per-row holder filled in zeigeDaten: Betrag comes from BetragWert and Datum from
    /// ConvHbci2Date.
    /// </summary>
    class ZahlDatei
    {
        public DateTime Datum;
        public double Betrag;

    }
}
