/*
 * Manages the bank statements (Auszüge) of the active account. It loads the account's rows from
 * the Auszüge table into grdDaten, shows a chosen statement as a PDF or as a printed MT940
 * preview, queues download orders, imports statement files from a folder and deletes entries.
 * KontoChanged reloads the grid and sets which toolbar buttons are enabled and what the title
 * says, based on the account type, the allowed business transactions and the bank parameters. All
 * handlers share the recordset mrsDaten; sucheAuszug moves its cursor onto a record by ID, and
 * later reads and writes act on that position, so it must run first. Toolbar clicks and both popup
 * menus lead into the same handler methods, and every download request ends with
 * clsGVs.CheckNeueAuftraege deciding whether HbAuftragNeu is started.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using System.IO;
using Mibelix.Banco.Option;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Parser;
using MibelixUmsatz = Mibelix.Banco.Parser.MibelixUmsatz;
using MessageBox = System.Windows.MessageBox;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Print.Drawing;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pagekontoauszuege.xaml
    /// </summary>
    public partial class pageKontoauszuege : MibelixPageBase
    {
        /// <summary>
        /// Recordset over the active account's Auszüge rows, reopened by zeigeDaten. Its cursor
        /// position is shared state: sucheAuszug moves it, and the display, edit, delete and
        /// read-mark code then read or write whatever row it points to.
        /// </summary>
        private RecordSet mrsDaten;
        private bool mbLoaded = false;
        /// <summary>
        /// When true, download orders are queued with the PDF flag. KontoChanged sets it from the
        /// stored option, and ToggleEKP flips it and writes it back to that option.
        /// </summary>
        private bool mbEKPAbruf = false;
        /// <summary>
        /// True when HKEKP is allowed for the account. It decides whether the PDF checkbox appears
        /// in the popup and how KontoChanged labels the download mode.
        /// </summary>
        private bool mbEKPErl = false;

        /// <summary>
        /// Grid column indexes used with SetText and GetText. Column 0 is never written by this
        /// page; the record ID is stored as row data instead.
        /// </summary>
        private const int COL_JAHR = 1;
        private const int COL_AZNR = 2;
        private const int COL_EART = 3;
        private const int COL_QUIT = 4;
        private const int COL_ABHO = 5;
        private const int COL_PFAD = 6;

        public pageKontoauszuege()
        {
            InitializeComponent();

            dock.Init(spDock, spHeader);
            dock.Items[0].Title = "Kontoauszüge";

            // The second argument of each Add is the key that tbUnten_Click switches on and that
            // the rest of the page uses to look buttons up, as in Button("holen").
            tbUnten.Add("An_zeigen", "anzeigen", "anzeigen", "Diesen Kontoauszug anzeigen");
            tbUnten.Add("A_bruf", "holen", "abruf", "Diesen Kontoauszug abrufen");
            tbUnten.Add("Liste _holen", "liste", "liste holen", "Die Liste der Kontoauszüge aktualisieren");
            tbUnten.Add("_Löschen", "delete", "delete", "Markierte Auszüge löschen");
            tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading runs the full account refresh, which also fills the grid through zeigeDaten.
            KontoChanged();

            mbLoaded = true;
        }

        /// <summary>
        /// Only reloads the grid; unlike KontoChanged it does not recompute button states or the
        /// download-mode text in the title.
        /// </summary>
        public override void Aktualisiere()
        {
            zeigeDaten();
        }

        public override bool PageClosing()
        {
            // The column layout is saved before closing; returning true lets the page close.
            grdDaten.SaveColumns();
            return true;
        }

        public override void Drucken()
        {
        }

        public override void RefreshLayout()
        {
        }



        /// <summary>
        /// Reloads the grid for the newly active account, then sets the toolbar buttons and the
        /// download-mode text sAbruf. The checks run in this order: a depot account loses list and
        /// fetch; HKEKP sets the PDF flags; HKEKA then chooses between EBICS, a format read from
        /// the bank parameters, or a PDF-only fallback when only HKEKP is allowed. With no accounts
        /// at all, the four list buttons are disabled and sAbruf stays empty.
        /// </summary>
        public override void KontoChanged()
        {
            String sAbruf = "";

            if (User.Konten.Count > 0)
            {
                KontoDaten konto = User.AktivKonto;

                if (konto != null)
                {
                    String sKontoName;
                    // zeigeDaten must run first, because it writes the entry count into tbTitel
                    // and the end of this method appends the download mode to that text.
                    zeigeDaten();

                    sKontoName = konto.KontoName;

                    // For depot accounts only the list and fetch buttons are touched; show and
                    // delete keep the state zeigeDaten gave them.
                    if (konto.KontoTyp == mibelixKontoTyp.kteDepot)
                    {
                        tbUnten.Button("liste").IsEnabled = false;
                        tbUnten.Button("holen").IsEnabled = false;
                    }
                    else
                    {
                        Int32 Version = konto.HBCIVersion;

                        // mbEKPAbruf can only become true when HKEKP is allowed. Otherwise both
                        // flags are cleared, so the popup hides the PDF checkbox.
                        if (clsGVs.HbGVErlaubt("HKEKP"))
                        {
                            mbEKPErl = true;
                            mbEKPAbruf = MibelixOption.Flag.AuszgAbrufEKP;
                        }
                        else
                        {
                            mbEKPErl = false;
                            mbEKPAbruf = false;
                        }

                        if (clsGVs.HbGVErlaubt("HKEKA"))
                        {
                            // EBICS accounts skip the bank parameter lookup and offer only a
                            // single fetch; Abruf then queues that fetch without showing a dialog.
                            if (konto.SecModus == HbSecModus.Ebics)
                            {
                                sAbruf = "Abruf über EBICS";
                                tbUnten.Button("liste").IsEnabled = false;
                                tbUnten.Button("holen").IsEnabled = true;
                            }
                            else
                            {
                                MibelixBPD Bpd = new MibelixBPD();

                                // Loads the bank parameters for the account's bank code and HBCI
                                // version from the application data folder.
                                Bpd.Load(konto.BLZ_Bank, Version, Global.PathAppData, false, false);
                                sAbruf = Bpd.GetValue("HIEKAS", Elements.PinTanKenn, SubElements.Param);
                                // The parameter value is tested for digits in a fixed order: "3"
                                // wins over "1", and "1" wins over "2". So a value containing both
                                // 1 and 3 is labelled as PDF. With "1" alone the label switches to
                                // PDF when the PDF option is on, which matches the flag Abruf
                                // later passes to AddAbruf.
                                if (sAbruf.Contains("3"))
                                {
                                    sAbruf = "Abruf im pdf-Format";
                                }
                                else if (sAbruf.Contains("1"))
                                {
                                    sAbruf = "Abruf im MT940-Format";
                                    if (mbEKPAbruf) sAbruf = "Abruf im pdf-Format";
                                }
                                else if (sAbruf.Contains("2"))
                                {
                                    sAbruf = "Format ISO nicht untertützt!";
                                }
                                else
                                {
                                    // None of the expected digits was found; the show and fetch
                                    // buttons below are still enabled, only the label changes.
                                    sAbruf = "Bankparameter fehlen oder falsche HBCI-Version";
                                }
                                
                                // In this branch show and fetch are enabled whatever the parameter
                                // said; the list button depends only on whether HKKAU is allowed.
                                tbUnten.Button("anzeigen").IsEnabled = true;
                                tbUnten.Button("holen").IsEnabled = true;
                                if (clsGVs.HbGVErlaubt("HKKAU"))
                                    tbUnten.Button("liste").IsEnabled = true;
                                else
                                    tbUnten.Button("liste").IsEnabled = false;
                                Bpd = null;
                            }
                        }
                        else
                        {
                            // Without HKEKA, a PDF fetch through HKEKP remains possible; the list
                            // button stays disabled in this branch either way.
                            if (mbEKPErl)
                            {
                                sAbruf = "Abruf im pdf-Format";
                                tbUnten.Button("anzeigen").IsEnabled = true;
                                tbUnten.Button("holen").IsEnabled = true;
                                tbUnten.Button("liste").IsEnabled = false;
                            }
                            else
                            {
                                sAbruf = "Abruf von diesem Konto nicht unterstützt - Sie finden Ihre Konto-Bewegungen bei 'Umsätze' links in der Navigationsleiste";
                                tbUnten.Button("anzeigen").IsEnabled = false;
                                tbUnten.Button("holen").IsEnabled = false;
                                tbUnten.Button("liste").IsEnabled = false;
                            }
                        }
                    }
                }
                else
                    sAbruf = "Abruf nicht möglich";
            }
            else
            {
                // With no accounts, delete is disabled here as well; in every other branch delete
                // is left to zeigeDaten.
                tbUnten.Button("anzeigen").IsEnabled = false;
                tbUnten.Button("delete").IsEnabled = false;
                tbUnten.Button("holen").IsEnabled = false;
                tbUnten.Button("liste").IsEnabled = false;
            }

            // Example: tbTitel "12 Auszüge verfügbar" and sAbruf "Abruf im pdf-Format" give "12
            // Auszüge verfügbar - Abruf im pdf-Format". If either part has at most two characters,
            // the title becomes sAbruf alone. So an empty list (title "") shows just the mode, and
            // having no accounts (sAbruf "") clears the title.
            String sTitel = tbTitel.Text;

            if (sTitel.Length > 2 && sAbruf.Length > 2)
            {
                sTitel = sTitel + " - " + sAbruf;
            }
            else
            {
                sTitel = sAbruf;
            }
            tbTitel.Text = sTitel;
            dock.Items[0].Title = "Kontoauszüge";
        }

        /// <summary>
        /// Uses the same keys as PopupClick, so a toolbar button and the menu entry with that key
        /// run the same method.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "anzeigen":
                    zeigeAuszug();
                    break;
                case "holen":
                    Abruf();
                    break;
                case "liste":
                    ListeAbruf();
                    break;
                case "delete":
                    Loesche();
                    break;
            }
        }

        /// <summary>
        /// bMehr is true here, so this popup leaves out the entries already on the toolbar. The
        /// menu is rebuilt on every open, which picks up the current selection and flags.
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

        private void grdDaten_GridClicked(int Row, int ID)
        {
        }

        /// <summary>
        /// Shows the statement in the grid's current row (grdDaten.Row).
        /// </summary>
        private void grdDaten_GridDblClicked(int Row, int ID)
        {
            zeigeAuszug();
        }

        /// <summary>
        /// Built with bMehr false, so the grid menu also contains the show, fetch and list entries.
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
        /// Uses the first selected entry. Its SelectedRows value is what sucheAuszug compares with
        /// record IDs, and the dialog receives mrsDaten already positioned on that record. The grid
        /// is reloaded only when the dialog reports Result.
        /// </summary>
        public void Edit()
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                Int32 Row = grdDaten.SelectedRows[0];
                if (sucheAuszug(Row))
                {
                    frmKontoauszugNeu frm = new frmKontoauszugNeu();
                    frm.rsDaten = mrsDaten;
                    frm.Edit = true;
                    frm.ShowDialog();

                    if (frm.Result)
                    {
                        zeigeDaten();
                    }
                }
            }
        }

        /// <summary>
        /// The dialog gets the shared recordset with Edit false; its cursor is wherever the last
        /// search or reload left it.
        /// </summary>
        public void NeuManuell()
        {
            frmKontoauszugNeu frm = new frmKontoauszugNeu();
            frm.rsDaten = mrsDaten;
            frm.Edit = false;
            frm.ShowDialog();

            if (frm.Result)
            {
                zeigeDaten();
            }
        }

        /// <summary>
        /// A selection change only updates the button states.
        /// </summary>
        private void grdDaten_AfterSelChange(long OldRowSel, long OldColSel, long NewRowSel, long NewColSel)
        {
            zeigeButtons();
        }

        private void grddaten_DblClick()
        {
            zeigeAuszug();
        }

        /// <summary>
        /// Reopens mrsDaten for the active account, ordered by year and then statement number, and
        /// rebuilds the grid row by row. Each grid row stores the record ID as row data, which
        /// zeigeAuszug reads back to find the record. It also resets tbTitel to the entry count, so
        /// callers that extend the title, such as KontoChanged, must run after it.
        /// </summary>
        private void zeigeDaten()
        {
            Int32 iRow = 0;
            String sDruckvorgabe;
            String sInfo = "";
            String sKInfo = "";

            if (mrsDaten == null)
            {
                mrsDaten = new RecordSet();
            }
            else
            {
                // An open recordset (state 1) is closed and the same object is reused for the new
                // query.
                if (mrsDaten.State() == 1) mrsDaten.Close();
            }

            // The account id is concatenated into the SQL text as a number.
            mrsDaten.Open("SELECT * FROM Auszüge WHERE KontoID = " + User.AktivKontoId + " ORDER BY Jahr, AuszugsNummer", User.Db);
            grdDaten.Init(MibelixGridBase.eModus.Kontoauszug);
            grdDaten.Clear();
            // The row count is reset to zero and then raised by one per record inside the loop, so
            // SetText always writes to an existing row.
            grdDaten.Rows = 0;

            if (mrsDaten.State() == 1)
            {
                if (!mrsDaten.EOF) mrsDaten.MoveFirst();

                // An empty list disables delete and show; fetch and list keep whatever state
                // KontoChanged set.
                if (mrsDaten.EOF)
                {
                    tbUnten.Button("delete").IsEnabled = false;
                    tbUnten.Button("anzeigen").IsEnabled = false;
                }
                else
                {
                    tbUnten.Button("delete").IsEnabled = true;

                    sInfo = mrsDaten.RecordCount + " Auszüge verfügbar";

                    while (!mrsDaten.EOF)
                    {
                        grdDaten.Rows = iRow + 1;
                        grdDaten.SetRowData(iRow, mrsDaten.GetLong("ID"));
                        grdDaten.SetText(iRow, COL_JAHR, mrsDaten.GetValue("Jahr"));
                        grdDaten.SetText(iRow, COL_AZNR, mrsDaten.GetLong("AuszugsNummer").ToString());
                        grdDaten.SetText(iRow, COL_EART, mrsDaten.GetValue("Erstellart"));

                        // Quittung 0 shows "unnötig", 1 shows "ok", and any other value shows
                        // "offen".
                        if (mrsDaten.GetLong("Quittung") == 0)
                            sDruckvorgabe = "unnötig";
                        else
                        {
                            if (mrsDaten.GetLong("Quittung") == 1)
                                sDruckvorgabe = "ok";
                            else
                                sDruckvorgabe = "offen";
                        }
                        grdDaten.SetText(iRow, COL_QUIT, sDruckvorgabe);

                        // Abholung 0 shows "nein"; every other value shows "ja".
                        if (mrsDaten.GetLong("Abholung") == 0)
                            sDruckvorgabe = "nein";
                        else
                            sDruckvorgabe = "ja";

                        grdDaten.SetText(iRow, COL_ABHO, sDruckvorgabe);

                        // The path column has three cases. An empty Auszugname shows a "not
                        // fetched yet" text. InDb 1 shows only the stored name, without a
                        // backslash, and Loesche relies on that to skip file deletion. Otherwise
                        // it shows the full path built from the statement root folder and the
                        // stored Auszug value, which zeigeAuszug opens directly.
                        String sPfad = "";

                        if (mrsDaten.GetValue("Auszugname") == "")
                        {
                            sPfad = "Dieser Auszug wurde noch nicht abgerufen";
                        }
                        else
                        {
                            if (mrsDaten.GetLong("InDb") == 1)
                            {
                                sPfad = mrsDaten.GetValue("Auszugname");
                            }
                            else
                            {
                                sPfad = MibelixOption.GetFullPath(User.AuszugRootPath, mrsDaten.GetValue("Auszug"));
                            }
                        }

                        grdDaten.SetOutlineLevel(iRow, 0);
                        grdDaten.SetText(iRow, COL_PFAD, sPfad);

                        // Flags is compared with ==, so only a value exactly equal to SetRead
                        // shows the row in bold; any other value, including one with extra bits,
                        // shows normal.
                        if (mrsDaten.GetLong("Flags") == (Int64)MibelixGridBase.eFlags.SetRead)
                        {
                            grdDaten.SetBold(iRow, true);
                        }

                        iRow++;
                        mrsDaten.MoveNext();
                    }
                }
            }

            // With no records sInfo stays empty, so tbTitel is cleared.
            if (sKInfo.Length > 0) sInfo = sInfo + " - " + sKInfo;
            tbTitel.Text = sInfo;
            dock.Items[0].Title = "Kontoauszüge";
            // Called once, after all rows have been filled.
            grdDaten.SetItemSource(false);
        }

        /// <summary>
        /// When HKKAU is allowed, queues a request for the list of available statements and lets
        /// clsGVs decide whether to start processing new orders. Otherwise it tells the user to
        /// fetch a single statement instead.
        /// </summary>
        private void ListeAbruf()
        {

            if (clsGVs.HbGVErlaubt("HKKAU"))
            {
                clsGVs.AddGV_HKKAU(User.AktivKontoId);
                if (clsGVs.CheckNeueAuftraege()) clsGVs.HbAuftragNeu(true);
            }
            else
            {

                MibelixOption.MsgBox("Ihr Institut unterstützt keinen Abruf der verfügbaren Kontoauszüge.\r\nBitte klicken Sie auf 'Abruf', um den aktuellsten Kontoauszug abzurufen.", "Kontoauszüge");

            }
        }

        private void Abruf()
        {
            var konto = User.AktivKonto;
            if (konto != null && konto.SecModus == HbSecModus.Ebics)
            {
                // EBICS fetch: statement number 0, empty year and no PDF flag; no dialog is shown
                // and the selection is ignored.
                AddAbruf(0, "", false);

                if (clsGVs.CheckNeueAuftraege())
                {
                    clsGVs.HbAuftragNeu(true);
                }
            }
            else
            {
                // The dialog offers the "marked" mode only when at least one row is selected.
                Boolean bMarkiert = false;

                if (grdDaten.SelectedRows.Count > 0)
                {
                    bMarkiert = true;
                }

                frmKontoauszugAbruf frm = new frmKontoauszugAbruf(bMarkiert);
                frm.ShowDialog();

                if (frm.Result)
                {
                    if (frm.Modus == frmKontoauszugAbruf.eMode.Markiert)
                    {
                        AbrufMarkiert();
                    }
                    else
                    {
                        // Any mode other than "marked" queues one order, with the number and year
                        // from the dialog and the PDF flag from the current option.
                        AddAbruf(frm.Auszug, frm.Jahr, mbEKPAbruf);

                        if (clsGVs.CheckNeueAuftraege()) clsGVs.HbAuftragNeu(true);
                    }
                }
            }
        }

        /// <summary>
        /// Opens one empty Aufträge recordset (via ID = 0) that collects one order per selected
        /// row; a single Update then writes them all. AuftrID starts one above the highest existing
        /// ID and is passed by ref, so the value each AddGV_AuszugAbruf call leaves becomes the
        /// starting point for the next selected row.
        /// </summary>
        private void AbrufMarkiert()
        {
            RecordSet rsAuftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
            Int32 AuftrID = clsDb.FindLastID("Aufträge") + 1;

            for (Int32 iSel = 0; iSel < grdDaten.SelectedRows.Count; iSel++)
            {
                Int32 Row = grdDaten.SelectedRows[iSel];
                // The SelectedRows value is passed as the row argument, while SelectedRowNumbers
                // gives the grid row used to read the number and year texts.
                Int32 RowNr = grdDaten.SelectedRowNumbers[iSel];

                Int32 iAuszugsNummer = grdDaten.GetText(RowNr, COL_AZNR).StringToInt();
                String sJahr = grdDaten.GetText(RowNr, COL_JAHR);

                clsGVs.AddGV_AuszugAbruf(rsAuftrag, User.AktivKontoId, ref AuftrID, iAuszugsNummer, sJahr, Row, mbEKPAbruf);
            }

            rsAuftrag.Update();
            rsAuftrag.Close();
            rsAuftrag = null;

            if (clsGVs.CheckNeueAuftraege()) clsGVs.HbAuftragNeu(true);
        }

        /// <summary>
        /// Show is disabled only for a multi-row selection; delete needs at least one selected row.
        /// Examples: 0 selected gives show on and delete off; 1 gives both on; 3 gives show off and
        /// delete on.
        /// </summary>
        private void zeigeButtons()
        {
            if (grdDaten.SelectedRows.Count > 1)
            {
                tbUnten.Button("anzeigen").IsEnabled = false;
                tbUnten.Button("delete").IsEnabled = true;
            }
            else
            {
                tbUnten.Button("anzeigen").IsEnabled = true;

                if (grdDaten.SelectedRows.Count == 1)
                    tbUnten.Button("delete").IsEnabled = true;
                else
                    tbUnten.Button("delete").IsEnabled = false;
            }

            // The tooltip matches what Abruf will offer: one selected row means that statement,
            // anything else means the newest one.
            if (grdDaten.SelectedRows.Count == 1)
                tbUnten.Button("holen").ToolTip = "Diesen Kontoauszug abrufen";
            else
                tbUnten.Button("holen").ToolTip = "Neuesten Kontoauszug abrufen";
        }

        private void zeigePopup(Boolean bMehr, MibelixContextMenu menu)
        {
            Boolean bSel = grdDaten.SelectedRows.Count > 0;
            Boolean bSelOne = grdDaten.SelectedRows.Count == 1;

            // "Auszug anzeigen" appears only in the grid menu and only for exactly one selected
            // row.
            if (bSelOne && !bMehr)
            {
                menu.AddMenu("Auszug anzeigen", "anzeigen");
                menu.AddSeparator();
            }

            // Download entries appear only for giro accounts with HKEKA allowed. Other account
            // types get none, even when KontoChanged enabled the fetch button through HKEKP.
            if (User.AktivKonto != null && User.AktivKonto.KontoTyp == mibelixKontoTyp.kteGirokonto)
            {
                if (clsGVs.HbGVErlaubt("HKEKA"))
                {
                    if (!bMehr)
                    {
                        // The fetch entries copy the toolbar button's IsEnabled, while the list
                        // entry copies the list button's IsVisible.
                        if (bSelOne)
                            menu.AddMenu("Diesen Kontoauszug abrufen", "holen", tbUnten.Button("holen").IsEnabled);
                        else if (bSel)
                            menu.AddMenu("Markierte Kontoauszüge abrufen", "holen", tbUnten.Button("holen").IsEnabled);
                        menu.AddMenu("Liste der Kontoauszüge aktualisieren", "liste", tbUnten.Button("liste").IsVisible);
                        menu.AddSeparator();
                    }
                    // "neu" is dispatched to Abruf in PopupClick, just like "holen".
                    menu.AddMenu("Neuesten Kontoauszug abrufen", "neu");
                    menu.AddSeparator();
                }
            }

            // Delete and read-marking need at least one selected row; editing, below, needs
            // exactly one.
            if (bSel)
            {
                menu.AddMenu("Kontoauszug löschen", "delete");
                menu.AddSeparator();
            }

            if (bSelOne)
            {
                menu.AddMenu("Kontoauszug ändern", "edit");
                menu.AddSeparator();
            }

            if (bSel)
            {
                menu.AddMenu("Auszug als gelesen markieren", "read");
                menu.AddSeparator();
            }

            // The manual add entry, the folder import and the settings section are present in
            // every menu.
            menu.AddMenu("Kontoauszug manuell hinzufügen", "manuell");

            menu.AddMenu("Kontoauszüge automatisch aus Verzeichnis lesen", "dir");

            menu.AddHeader("Einstellungen");
            menu.AddMenu("Speicher-Optionen für Kontoauszüge einstellen", "opt");
            menu.AddMenu("Automatische Kontoauszug-Abfrage einstellen", "auto");
            // The checkbox shows the stored option; clicking it sends "kundinfo", which flips that
            // option.
            menu.AddCheckBox("Bei MT940-Auszügen Kundenbedingungen anzeigen/drucken", "kundinfo", MibelixOption.Flag.AuszgKundenInfos);
            // The PDF checkbox is added only when mbEKPErl is true and shows the current
            // mbEKPAbruf.
            if (mbEKPErl) menu.AddCheckBox("Sofern möglich statt Abruf im MT940-Format Auszug im pdf-Format abrufen", "ekp", mbEKPAbruf);
        }

        /// <summary>
        /// The dispatcher shared by both popup menus; any key not listed does nothing.
        /// </summary>
        public void PopupClick(String Key)
        {
            switch (Key)
            {
                case "anzeigen":
                    zeigeAuszug();
                    break;
                case "holen":
                    Abruf();
                    break;
                case "liste":
                    ListeAbruf();
                    break;
                case "delete":
                    Loesche();
                    break;
                case "edit":
                    Edit();
                    break;
                case "ekb":
                    break;
                case "manuell":
                    NeuManuell();
                    break;
                case "dir":
                    LesePfad();
                    break;
                case "pfad":
                    frmAuszugPfad frmPath = new frmAuszugPfad();
                    frmPath.ShowDialog();
                    break;
                case "opt":
                    Optionen();
                    break;
                case "neu":
                    Abruf();
                    break;
                case "auto":
                    AutoAbfrage();
                    break;
                case "kundinfo":
                    ToggleKundenInfo();
                    break;
                case "ekp":
                    ToggleEKP();
                    break;
                case "read":
                    AuszugGelesen();
                    break;
            }
        }

        private void zeigeAuszug()
        {
            String sFile, sInfoRech, sInfoKunde;
            // Works on the grid's current row, not on the selection list. The row data holds the
            // record ID that zeigeDaten stored.
            Int32 Row = grdDaten.Row;
            Int32 DbRow = grdDaten.GetRowData(Row);

            if (sucheAuszug(DbRow))
            {
                sInfoRech = mrsDaten.GetValue("InfoRechnung");
                sInfoKunde = mrsDaten.GetValue("InfoKunde");

                if (mrsDaten.GetLong("InDb") == 1)
                {
                    sFile = mrsDaten.GetValue("Auszugname");

                    // Format 3 means PDF content stored in the record. Format 1 means MT940 text
                    // in the Auszug field, which is parsed and shown as a print preview. Any other
                    // value shows a message with that value.
                    if (mrsDaten.GetLong("Format") == 3)
                    {
                        clsAuszug.ReadPdfFromFileAndShow(mrsDaten, sFile);
                    }
                    else if (mrsDaten.GetLong("Format") == 1)
                    {
                        zeigeAuszugMT940(mrsDaten.GetValue("Auszug"), grdDaten.GetText(Row, COL_AZNR), grdDaten.GetText(Row, COL_JAHR), sInfoRech, sInfoKunde);
                    }
                    else
                    {
                        MibelixOption.MsgBox("Auszug hat kein gültiges Format: " + mrsDaten.GetLong("Format"));
                    }


                    // In the database branch the unread flag is cleared after the display attempt,
                    // even when the format was invalid. The statement counters and the account
                    // tree are then refreshed and the grid row is toggled.
                    if (mrsDaten.GetLong("Flags") == (Int64)MibelixGridBase.eFlags.SetRead)
                    {
                        mrsDaten.SetLong("Flags", 0);
                        mrsDaten.Update();
                        clsAnzeige.ZeigeAnzahlKtoAuszug();
                        Global.MainWin.RefreshKonten(true);
                        grdDaten.ToggleRead();
                    }
                }
                else
                {
                    // The file branch takes its path from the grid's path column (the full path
                    // built in zeigeDaten), not from the record.
                    string file = grdDaten.GetText(Row, COL_PFAD);
                    string fileonly = Path.GetFileName(file);

                    // File names shorter than three characters are rejected; for example "ab"
                    // fails before any file lookup.
                    if (string.IsNullOrEmpty(fileonly) || fileonly.Length < 3)
                    {
                        MessageBox.Show("Kein gültiger Dateiname.", "Auszug");
                    }
                    else if (!File.Exists(file))
                    {
                        MessageBox.Show("Datei nicht gefunden.", "Auszug");
                    }
                    else
                    {
                        // Both extension checks ignore case. A PDF is opened with an external
                        // program through Global.StartProgram; a .sta file is read as an MT940
                        // file.
                        if (IsPdf(file))
                        {
                            string path = Path.GetDirectoryName(file);
                            Global.StartProgram(file, "");
                        }
                        else if (file.ToUpper().EndsWith(".STA"))
                        {
                            zeigeAuszugMT940Datei(file, grdDaten.GetText(Row, COL_AZNR), grdDaten.GetText(Row, COL_JAHR), sInfoRech, sInfoKunde);
                        }
                        else
                        {
                            MibelixOption.MsgBox("Datei hat keine gültige Endung (.pdf / .sta)");
                        }

                        // Here the unread flag is cleared only when the name was valid and the
                        // file exists.
                        if (mrsDaten.GetLong("Flags") == (Int64)MibelixGridBase.eFlags.SetRead)
                        {
                            mrsDaten.SetLong("Flags", 0);
                            mrsDaten.Update();
                            clsAnzeige.ZeigeAnzahlKtoAuszug();
                            Global.MainWin.RefreshKonten(true);
                            grdDaten.ToggleRead();
                        }
                    }
                }
            }
        }

        private void Loesche()
        {
            // Demo data is protected: the method returns before any prompt.
            if (User.IsDemoDaten)
            {
                MibelixOption.MsgBox("Die Kontoauszüge der Demo-Daten können nicht gelöscht werden.");
                return;
            }

            if (grdDaten.SelectedRows.Count > 0)
            {
                if (MibelixOption.MsgBox("Möchten Sie die Einträge der markierten Kontoauszüge in der Datenbank löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The records are removed first, using the SelectedRows values as IDs for
                    // sucheAuszug, and one Update after the loop writes the deletions.
                    for (Int32 Row = 0; Row < grdDaten.SelectedRows.Count; Row++)
                    {
                        int iRow = grdDaten.SelectedRows[Row];

                        if (sucheAuszug(iRow))
                        {
                            mrsDaten.Delete(true);
                        }
                    }

                    mrsDaten.Update();

                    // File deletion reads the path column from the grid, which still shows the old
                    // rows because zeigeDaten runs only at the end. Reloading earlier would lose
                    // these paths.
                    if (MibelixOption.MsgBox("Möchten Sie die zugehörige(n) Datei(en) ebenfalls löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            for (Int32 Row = 0; Row < grdDaten.SelectedRows.Count; Row++)
                            {
                                Int32 iRow = grdDaten.SelectedRowNumbers[Row];
                                String sFile = grdDaten.GetText(iRow, COL_PFAD);

                                // Only paths containing a backslash are treated as files. Entries
                                // stored in the database show just a name, and entries not fetched
                                // yet show a message text.
                                if (sFile.Contains("\\"))
                                {
                                    if (File.Exists(sFile))
                                    {
                                        File.Delete(sFile);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception ends the loop, so later files stay on disk; the
                            // database records are already deleted at this point.
                            MibelixOption.MsgBox("Beim Löschen der Kontoauszüge ist folgender Fehler aufgetreten:\r\n" + ex.Message);
                        }
                    }

                    // Counters and grid are refreshed whether or not files were deleted.
                    clsAnzeige.ZeigeAnzahlKtoAuszug();
                    zeigeDaten();
                }
            }
        }

        /// <summary>
        /// Scans linearly from the first record, comparing each ID. On a match it returns true and
        /// leaves the cursor on that record for the caller's GetValue, SetLong or Delete. On no
        /// match, or if the recordset is not open, it returns false; after a full scan the cursor
        /// is at EOF.
        /// </summary>
        private Boolean sucheAuszug(Int32 ID)
        {
            if (mrsDaten != null)
            {
                if (mrsDaten.State() == 1)
                {
                    mrsDaten.MoveFirst();
                    while (!mrsDaten.EOF)
                    {
                        if (mrsDaten.GetLong("ID") == ID)
                        {
                            return true;
                        }
                        mrsDaten.MoveNext();
                    }
                }
            }
            return false;
        }

        private void AutoAbfrage()
        {
            // The automatic statement query is set up per account, here for the active one.
            clsForms.ShowKontoAbfrage(User.AktivKontoId);
        }

        /// <summary>
        /// The file must begin with the marker text. The content that follows the marker and two
        /// further characters is parsed as MT940. Any other file only gets a message; read errors
        /// from ReadAllText are not caught here.
        /// </summary>
        private void zeigeAuszugMT940Datei(String Datei, String Nr, String Jahr, String InfoRech, String InfoKunde)
        {
            String MT940;
            String Inhalt = File.ReadAllText(Datei);

            if (Inhalt.StartsWith("MIBELIXBanCo_EKA-1"))
            {
                MT940 = Inhalt.Substring("MIBELIXBanCo_EKA-1".Length + 2);
                zeigeAuszugMT940(MT940, Nr, Jahr, InfoRech, InfoKunde);
            }
            else
            {
                MibelixOption.MsgBox("Kein gültiges MT940-Datei-Format!");
            }
        }

        /// <summary>
        /// Balances are completed and the preview built only when the parser found at least one
        /// entry (Count).
        /// </summary>
        private void zeigeAuszugMT940(String MT940, String Nr, String Jahr, String InfoRech, String InfoKunde)
        {
            MibelixMT940 parser = new MibelixMT940(MT940);

            if (parser.Count > 0)
            {
                pCheckSalden(parser);
                DruckeAuszug(parser, Nr, Jahr, InfoRech, InfoKunde);
            }
            else
            {
                MibelixOption.MsgBox("Keine Umsätze und keine Salden in der Datei enthalten!");
            }
        }

        /// <summary>
        /// Builds a print document with the account header, a footer, a five-column table and a
        /// heading with number and year. The Rechnungsabschluss text is always added, the
        /// Kundenbedingungen text only when that option is set, and then the preview opens. Column
        /// captions use the active account's currency.
        /// </summary>
        private void DruckeAuszug(MibelixMT940 parser, String Nr, String Jahr, String InfoRech, String InfoKunde)
        {
            MibelixUmsatz umsatz;
            String sText;
            Print.Print print;
            PrintDirector pd;

            clsDruck.PrintInit(out print, out pd);

            clsDruck.PrintHeaderKonto(pd, "", User.AktivKontoId);
            clsDruck.PrintFooter(pd, "", "");

            Table table = clsDruck.PrintCreateTable(pd);
            table.AutoRowHeight = true;
            // Column widths are 250, 250, 700, 300 and 300; Vorgang is the widest because it holds
            // multi-line text.
            table.Columns.Add("Buchung", "Buchung", 250, eHorizontalAlignment.Left, eVerticalAlignment.Middle);
            table.Columns.Add("Wert", "Wertstellung", 250, eHorizontalAlignment.Left, eVerticalAlignment.Middle);
            table.Columns.Add("Vorgang", "Vorgang", 700, eHorizontalAlignment.Left, eVerticalAlignment.Middle);
            table.Columns.Add("Betrag", "Betrag in " + User.AktivKonto.KontoWährung, 300, eHorizontalAlignment.Left, eVerticalAlignment.Middle);
            table.Columns.Add("Saldo", "Saldo in " + User.AktivKonto.KontoWährung, 300, eHorizontalAlignment.Left, eVerticalAlignment.Middle);

            TableRow row;

            // With no entries only two rows are printed: the start balance and the end balance.
            if (parser.Count == 0)
            {
                row = table.Rows.Add();
                row.Cells["Buchung"].Text = parser.AnfangsSaldo.Datum.ConvHbci2DateString();
                row.Cells["Vorgang"].Text = "Ausgangssaldo";
                row.Cells["Saldo"].Text = parser.AnfangsSaldo.Wert;
                row = table.Rows.Add();
                row.Cells["Buchung"].Text = parser.SchlussSaldo.Datum.ConvHbci2DateString();
                row.Cells["Vorgang"].Text = "Endsaldo";
                row.Cells["Saldo"].Text = parser.SchlussSaldo.Wert;
            }
            else
            {
                for (Int32 iPar = 0; iPar < parser.Umsaetze.Count; iPar++)
                {
                    umsatz = parser.Umsaetze[iPar];
                    row = table.Rows.Add();
                    row.Cells["Buchung"].Text = umsatz.Buchungsdatum.ConvHbci2DateString();
                    row.Cells["Wert"].Text = umsatz.Wertstellungsdatum.ConvHbci2DateString();
                    // Vorgang text is built in this order: booking text; name parts with tabs
                    // turned into spaces; counter-account number and bank code when a number
                    // exists; then purpose parts, where each tab becomes a line break. For
                    // example, purpose parts "A\tB" print "A" and "B" on separate lines.
                    sText = "";
                    if (umsatz.Buchungstext != "") sText = sText + umsatz.Buchungstext + Environment.NewLine;
                    if (umsatz.Name.GetAll('\t') != "") sText = sText + umsatz.Name.GetAll('\t').Replace('\t', ' ') + Environment.NewLine;
                    if (umsatz.GegenKonto.Nummer != "") sText = sText + "Konto-Nr.: " + umsatz.GegenKonto.Nummer + " / BLZ: " + umsatz.GegenKonto.BLZ + Environment.NewLine;
                    sText = sText + umsatz.VWZ.GetAll('\t').Replace('\t'.ToString(), Environment.NewLine);

                    row.Cells["Vorgang"].Text = sText;
                    // Amount and balance are printed as stored strings. The balance is the running
                    // value pCheckSalden filled in.
                    row.Cells["Betrag"].Text = umsatz.Betrag.Wert;
                    row.Cells["Saldo"].Text = umsatz.SchlussSaldo.Wert;
                    umsatz = null;
                }
            }

            Block block = pd.NewBlock("Tabelle", "1");
            block.AddHeader(1, "Kontoauszug " + Nr + " / " + Jahr, "");
            block.AddTable(table);

            DruckeInfo(pd, "Rechnungsabschluss", InfoRech);
            if (MibelixOption.Flag.AuszgKundenInfos) DruckeInfo(pd, "Kundenbedingungen", InfoKunde);

            print.ShowPreview(pd);
        }

        private void DruckeInfo(PrintDirector pd, String titel, String Info)
        {
            Int32 iC = 0, iVon = 0;
            String sB = Info, sZeile;

            Table table = clsDruck.PrintCreateTable(pd);

            Block block = (Block)pd.NewBlock(titel, titel);
            block.AddSpacer(1);
            block.AddHeader(1, titel, "");

            iVon = 0;
            for (Int32 iP = 0; iP < sB.Length; iP++)
            {
                if (sB.Substring(iP, 1) == "\r")
                {
                    iC++;
                    if (iC > 5)
                    {
                        block = (Block)pd.NewBlock(titel + iP, titel + iP);
                        sZeile = sB.Substring(iVon, iP - iVon);
                        DruckeInfoZeile(block, sZeile);
                        iVon = iP + 2;
                        iC = 0;
                    }
                }
            }

            if (iVon < sB.Length)
            {
                sZeile = sB.Substring(iVon);
                DruckeInfoZeile(block, sZeile);
            }
        }

        private void DruckeInfoZeile(Block Block, String s)
        {
            // Empty chunks are skipped, so an empty Info prints only the heading.
            if (s != "")
                Block.AddText(3, s);
        }

        private void ToggleKundenInfo()
        {
            // Changes the stored option directly; it takes effect at the next print.
            MibelixOption.Flag.AuszgKundenInfos = !MibelixOption.Flag.AuszgKundenInfos;
        }

        private void ToggleEKP()
        {
            // Updates both the field and the stored option; the download-mode text in the title is
            // not recomputed until KontoChanged runs again.
            mbEKPAbruf = !mbEKPAbruf;
            MibelixOption.Flag.AuszgAbrufEKP = mbEKPAbruf;
        }

        /// <summary>
        /// For each selected value other than 0, finds the record and clears Flags if it is exactly
        /// SetRead, updating each record on its own. The grid's ToggleRead runs once afterwards,
        /// followed by the counter and account tree refresh.
        /// </summary>
        private void AuszugGelesen()
        {
            if (grdDaten.SelectedRows.Count > 0)
            {
                for (Int32 Row = 0; Row < grdDaten.SelectedRows.Count; Row++)
                {
                    int iRow = grdDaten.SelectedRows[Row];

                    if (iRow != 0)
                    {
                        if (sucheAuszug(iRow))
                        {
                            if (mrsDaten.GetLong("Flags") == (Int64)MibelixGridBase.eFlags.SetRead)
                            {
                                mrsDaten.SetLong("Flags", 0);
                                mrsDaten.Update();
                            }
                        }
                    }
                }

                grdDaten.ToggleRead();
                clsAnzeige.ZeigeAnzahlKtoAuszug();
                Global.MainWin.RefreshKonten(true);
            }
        }

        /// <summary>
        /// Fills missing start and end balances from the previous entry. sNew carries the end
        /// balance forward: an entry without a start balance takes it, and an entry without an end
        /// balance gets start plus amount, formatted by Betrag2String. Example: start 100, amount
        /// -20, no end gives 80; the next entry has no start and so gets 80, and amount +5 then
        /// gives 85. An entry with an empty amount keeps sX and sY from the previous loop pass.
        /// </summary>
        private void pCheckSalden(MibelixMT940 mt)
        {
            MibelixUmsatz umsatz;
            String sX = "", sNew = "", sY = "";

            for (Int32 y = 0; y < mt.Count; y++)
            {
                umsatz = mt.Umsaetze[y];

                if (umsatz.Betrag.Wert != "")
                {
                    sX = umsatz.AnfangsSaldo.Wert;
                    sY = umsatz.SchlussSaldo.Wert;

                    if (sNew != "")
                    {
                        if (sX == "") sX = sNew;
                    }

                    if (sX != "")
                    {
                        if (sY == "")
                            sY = MibelixProcs.Betrag2String(sX.BetragWert() + umsatz.Betrag.Wert.BetragWert());
                    }
                }

                sNew = sY;
                umsatz.AnfangsSaldo.Wert = sX;
                umsatz.SchlussSaldo.Wert = sNew;
            }
        }

        /// <summary>
        /// Queues one order in its own recordset, with row argument 0 and an order ID one above the
        /// highest existing ID.
        /// </summary>
        private void AddAbruf(Int32 Auszug, String Jahr, Boolean bEKPAbruf)
        {
            Int32 AuftrID = clsDb.FindLastID("Aufträge") + 1;
            RecordSet rsAuftrag = new RecordSet("SELECT * FROM Aufträge WHERE ID = 0", User.Db);

            clsGVs.AddGV_AuszugAbruf(rsAuftrag, User.AktivKontoId, ref AuftrID, Auszug, Jahr, 0, bEKPAbruf);

            rsAuftrag.Update();
            rsAuftrag.Close();
            rsAuftrag = null;
        }

        private void Optionen()
        {
            // Reloads the grid only when the options dialog reports Result, since paths shown
            // depend on those options.
            frmAuszugOptionen frm = new frmAuszugOptionen();
            frm.ShowDialog();

            if (frm.Result)
            {
                zeigeDaten();
            }
        }

        /// <summary>
        /// The dialog returns a folder, a name prefix, a format pattern, the database-storage flag
        /// and the overwrite flag. Prefix plus format form the search pattern. Matching files are
        /// counted, the user is asked once, and the number actually imported is reported.
        /// </summary>
        private void LesePfad()
        {
            frmAuszugLesen frm = new frmAuszugLesen();
            frm.ShowDialog();

            if (frm.Result)
            {
                Int32 Anz = CountFiles(frm.sAuszDir, frm.sAnfang + frm.sFormat);

                if (Anz > 0)
                {
                    if (MibelixOption.MsgBox("In diesem Verzeichnis befinden sich " + Convert.ToString(Anz) + " Dateien im gewählten Format\r\nMöchten Sie diese als Auszüge für das aktuelle Konto übernehmen?",
                                                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Anz = AddFiles(frm.sAuszDir, frm.sAnfang + frm.sFormat, frm.bSaveInDb, Anz, frm.bOverwrite);
                        MibelixOption.MsgBox(Convert.ToString(Anz) + " Auszüge wurden übernommen");
                        zeigeDaten();
                    }
                }
            }
        }

        /// <summary>
        /// Counts files matching a wildcard search pattern. Directory.GetFiles throws for a missing
        /// folder, and that exception is not caught here.
        /// </summary>
        public static Int32 CountFiles(String path, String FileFilter)
        {
            String[] binDirFiles = Directory.GetFiles(path, FileFilter);

            return binDirFiles.Length;
        }

        /// <summary>
        /// A progress window is shown only for more than 10 files stored in the database. Progress
        /// is index divided by Anz; for example, Anz 20 and iDat 5 give 25. Returns the number of
        /// successful imports, which can be lower than the number of files.
        /// </summary>
        private Int32 AddFiles(String Pfad, String FileFilter, Boolean bInDB, Int32 Anz, Boolean bOverwrite)
        {
            MibelixProgress frm = null;
            Int32 nImpor = 0;
            String[] sFiles = Directory.GetFiles(Pfad, FileFilter);

            if (sFiles.Length != 0)
            {
                if (Anz > 10 && bInDB)
                {
                    frm = new MibelixProgress();
                    frm.Show("Auszüge einlesen", Anz + "Auszüge einlesen", false);
                }

                for (Int32 iDat = 0; iDat < sFiles.Length; iDat++)
                {
                    if (AddFileAsAuszug(sFiles[iDat], bInDB, bOverwrite)) nImpor++;
                    if (Anz > 10 && bInDB) frm.Progress = (((Double)iDat / (Double)Anz) * 100);
                }

                if (Anz > 10 && bInDB)
                {
                    frm.Close();
                    frm = null;
                }
            }

            return nImpor;
        }

        /// <summary>
        /// Derives year, statement number and date range from the file name, checks for an existing
        /// entry, and inserts a new Auszüge record. Returns true only when a record was inserted;
        /// any exception is shown and gives false.
        /// </summary>
        private Boolean AddFileAsAuszug(String sFile, Boolean bInDB, Boolean bOverwrite)
        {
            try
            {
                Int32 n;
                String[] split = null;
                Int32 iAnr = 0;
                String sJahr = "", sVon = "", sBis = "";
                Boolean bDoppelt = false;

                String sName = Path.GetFileNameWithoutExtension(sFile);
                // An underscore is the separator when one appears after the first character;
                // otherwise a dash is used. A name that starts with the separator (index 0) is not
                // split.
                n = sName.IndexOf("_");
                if (n > 0)
                {
                    split = sName.Split('_');
                }
                else
                {
                    n = sName.IndexOf("-");
                    if (n > 0) split = sName.Split('-');
                }

                // No separator, or a single part, leaves number 0 and an empty year.
                if (split == null || split.Length == 1)
                {
                    // keine Info
                }
                else if (split.Length == 2)
                {
                    // Two parts: a second part of ten characters containing dashes, as in
                    // "name_YYYY-NN-DD", gives the year from the first piece and the number from
                    // the second. The start date is the three pieces joined, kept only when it has
                    // 8 characters.
                    if (split[1].Length == 10 && split[1].Contains("-"))
                    {
                        String[] split2;
                        split2 = split[1].Split('-');

                        if (split2.Length > 2)
                        {
                            sJahr = split2[0];
                            iAnr = split2[1].StringToInt();
                            sVon = split2[0] + split2[1] + split2[2];
                            if (sVon.Length != 8) sVon = "";
                        }
                    }
                }
                else if (split.Length > 2)
                {
                    // Three or more parts: a 4-character second part is the year and the third
                    // part the number, as in "name_YYYY_7" giving 7. An 8-character second part is
                    // the start date; the third part is cut at its first dot and kept as the end
                    // date when it has 8 characters.
                    if (split[1].Length == 4)
                    {
                        sJahr = split[1];
                        iAnr = split[2].StringToInt();
                    }
                    else if (split[1].Length == 8)
                    {

                        sVon = split[1];
                        if (split[2].Contains(".")) split[2] = split[2].Left(split[2].IndexOf("."));
                        if (split[2].Length == 8) sBis = split[2];

                        // The year is the first four characters of the start date and is kept only
                        // within 1980–2200. The number is the fifth and sixth characters, kept
                        // only when 1–12; for example, a start "YYYY07DD" gives number 7.
                        sJahr = sVon.Left(4);
                        int iTemp = sJahr.StringToInt();
                        if (iTemp < 1980 || iTemp > 2200) sJahr = "";
                        iAnr = (sVon.Substring(4, 2).StringToInt());
                        if (iAnr < 1 || iAnr > 12) iAnr = 0;
                    }
                }

                // The duplicate check runs only with a 4-character year and a number from 1 to
                // 9998; other files are inserted without any check.
                if (sJahr.Length == 4 && iAnr > 0 && iAnr < 9999) // prüfe auf Duplikate
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = " + User.AktivKontoId + " AND AuszugsNummer = " + iAnr + " AND Jahr = '" + sJahr.Replace("'", "''") + "'", User.Db);

                    if (rs.State() == 1)
                    {
                        // Only the first matching row is examined. If it has an empty Auszug it is
                        // always removed; if it has content it is removed only when overwriting is
                        // on. Otherwise the file counts as a duplicate and nothing is inserted.
                        if (!rs.EOF)
                        {
                            if (string.IsNullOrEmpty(rs.GetValue("Auszug")))
                                rs.Delete(true);
                            else if (bOverwrite)
                                rs.Delete(true);
                            else
                                bDoppelt = true;
                        }
                        rs.Close();
                    }
                    rs = null;
                }

                if (bOverwrite || !bDoppelt)
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Auszüge WHERE ID = 0", User.Db);

                    rs.AddNew();
                    // The new ID is one above the highest existing ID, read in a separate query.
                    rs.SetLong("ID", clsDb.FindLastID("Auszüge") + 1);
                    rs.SetLong("KontoID", User.AktivKontoId);
                    rs.SetLong("Flags", 0);
                    rs.SetLong("AuszugsNummer", iAnr);
                    rs.SetValue("Jahr", sJahr);
                    rs.SetLong("Abholung", 0);
                    rs.SetLong("Quittung", 0);
                    rs.SetValue("DatumVon", sVon);
                    rs.SetValue("DatumBis", sBis);
                    rs.SetValue("Erstellart", "manuell hinzugefügt");
                    // Format 3 is set for a .pdf extension and 1 for any other extension.
                    if (IsPdf(sFile))
                        rs.SetLong("Format", 3);
                    else
                        rs.SetLong("Format", 1);
                    rs.SetValue("InfoRechnung", "");
                    rs.SetValue("InfoKunde", "");

                    sName = Path.GetFileName(sFile);

                    // When stored in the database, the file content goes into the Auszug field and
                    // InDb is 1. Otherwise Auszug holds the path, relative to the statement root
                    // when that option is set; zeigeDaten turns it back into a full path with
                    // GetFullPath.
                    if (bInDB)
                    {
                        if (IsPdf(sFile))
                            clsAuszug.WritePdfFileToDB(rs, "Auszug", sFile);
                        else
                            clsAuszug.WriteTextFileToDB(rs, "Auszug", sFile);

                        rs.SetLong("InDb", 1);
                        rs.SetValue("Auszugname", sName);
                    }
                    else
                    {
                        rs.SetLong("InDb", 0);
                        if (User.AuszugRelativ)
                            rs.SetValue("Auszug", MibelixOption.GetRelativePath(sFile, User.AuszugRootPath));
                        else
                            rs.SetValue("Auszug", sFile);
                        rs.SetValue("Auszugname", sName);
                    }

                    rs.Update();
                    rs.Close();
                    rs = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Anlegen eines Kontoauszugs:\r\n" + ex.Message, "AddFileAsAuszug");
            }

            return false;
        }

        /// <summary>
        /// Moves every stored statement of the active account between database and file storage. It
        /// selects the rows with the opposite InDB value, counts those with a non-empty Auszug,
        /// asks once, then walks the rows again and calls MoveToFromDB for each non-empty one. A
        /// progress window appears for more than three entries, and its counter rises for every row
        /// visited. Errors are shown in a message box.
        /// </summary>
        public static void MoveAllToFromDB(Boolean bMoveToDB)
        {
            Int32 iAnz = 0;
            String sDB, sQuestion;
            MibelixProgress frm = null;
            Int32 iProz = 0;

            try
            {
                if (bMoveToDB)
                {
                    sDB = "0";
                    sQuestion = "die nicht in der Datenbank gespeichert sind, in der Datenbank speichern?";
                }
                else
                {
                    sDB = "1";
                    sQuestion = "die in der Datenbank gespeichert sind, als Dateien speichern?";
                }

                // Moving into the database selects rows with InDB 0; moving out selects rows with
                // InDB 1.
                RecordSet rsAuszug = new RecordSet("SELECT * FROM Auszüge WHERE  InDB = " + sDB + " AND KontoID = " + User.AktivKontoId, User.Db);

                if (!rsAuszug.EOF)
                {
                    while (!rsAuszug.EOF)
                    {
                        if (!string.IsNullOrEmpty(rsAuszug.GetValue("Auszug")))
                        {
                            iAnz++;
                        }
                        rsAuszug.MoveNext();
                    }
                    // Rewinds after counting so the second pass covers the same rows.
                    rsAuszug.MoveFirst();

                    if (iAnz > 0)
                    {
                        if (MibelixOption.MsgBox("Möchten Sie die " + iAnz + " Auszüge des aktuellen Kontos, " + sQuestion, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            if (iAnz > 3)
                            {
                                frm = new MibelixProgress();
                                frm.Show("Auszüge verschieben", iAnz + " Auszüge verschieben", true);
                            }

                            while (!rsAuszug.EOF)
                            {
                                if (!string.IsNullOrEmpty(rsAuszug.GetValue("Auszug")))
                                {
                                    MoveToFromDB(rsAuszug, bMoveToDB);
                                }
                                if (iAnz > 3)
                                {
                                    iProz += 1;
                                    frm.Progress = (((Double)iProz / (Double)iAnz) * 100);
                                }

                                rsAuszug.MoveNext();
                            }

                            if (iAnz > 3)
                            {
                                frm.Close();
                                frm = null;
                            }
                        }
                    }
                    rsAuszug.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler:\r\n" + ex.Message, "MoveAllToFromDb");
            }
        }

        /// <summary>
        /// Moves one record, which the caller has positioned on its row. Errors are shown in a
        /// message box and the remaining records are still processed by the caller.
        /// </summary>
        private static void MoveToFromDB(RecordSet rs, Boolean bMoveToDB)
        {
            try
            {
                String sFile;

                if (bMoveToDB)
                {
                    // Into the database: the file path is resolved from the statement root. A .pdf
                    // extension sets format 3 and a .sta extension format 1. Any other extension
                    // shows a message and returns before Update, so that record stays unchanged.
                    sFile = MibelixOption.GetFullPath(User.AuszugRootPath, rs.GetValue("Auszug"));

                    if (IsPdf(sFile))
                    {
                        rs.SetLong("Format", 3);
                        clsAuszug.WritePdfFileToDB(rs, "Auszug", sFile);
                    }
                    else if (sFile.ToUpper().EndsWith(".STA"))
                    {
                        rs.SetLong("Format", 1);
                        clsAuszug.WriteTextFileToDB(rs, "Auszug", sFile);
                    }
                    else
                    {
                        MibelixOption.MsgBox("Datei hat keine gültige Endung (.pdf / .sta): \r\n" + sFile);
                        return;
                    }

                    rs.SetLong("InDb", 1);
                    rs.SetValue("Auszugname", Path.GetFileName(sFile));
                }
                else
                {
                    // Out of the database: the content is written to PdfPath plus Auszugname,
                    // joined by plain concatenation, so PdfPath needs its trailing separator.
                    // Auszug then holds that full path and InDb becomes 0.
                    sFile = rs.GetValue("Auszugname");
                    String sPfad = MibelixOption.Setting.PdfPath;

                    if (IsPdf(sFile))
                    {
                        clsAuszug.ReadPdfFileFromDB(rs.GetValue("Auszug"), sPfad + sFile);
                    }
                    else
                    {
                        clsAuszug.ReadTextFileFromDB(rs.GetValue("Auszug"), sPfad + sFile);
                    }

                    rs.SetValue("Auszug", sPfad + sFile);
                    rs.SetLong("InDb", 0);
                }

                rs.Update();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Schreiben/Lesen des Kontoauszugs in die/aus der Datenbank:\r\n" + ex.Message, "MoveToFromDB");
            }
        }

        /// <summary>
        /// Fills a combo box with giro accounts and accounts that allow HKEKA, and preselects the
        /// active account. With no matching account, a placeholder text is shown and the box is
        /// disabled.
        /// </summary>
        private void pKontoAnzeige(ComboBox cboKonto)
        {
            Int32 iSelect = 0;
            KontoDaten konto;
            Int32 i;

            cboKonto.Items.Clear();

            if (User.Konten.Count > 0)
            {
                for (i = 0; i < User.Konten.Count; i++)
                {
                    konto = User.Konten.Items[i];

                    if (konto.KontoTyp == mibelixKontoTyp.kteGirokonto || konto.GVErlaubt("HKEKA"))
                    {
                        cboKonto.Items.Add(konto);

                        if (User.AktivKontoId == konto.KontoID) iSelect = cboKonto.Items.Count - 1;
                    }
                }
            }
            if (cboKonto.Items.Count == 0)
            {
                cboKonto.Items.Add("Keine Konten vorhanden");
                cboKonto.SelectedIndex = 0;
                cboKonto.IsEnabled = false;
            }
            else
            {
                cboKonto.SelectedIndex = iSelect;
            }
        }

        /// <summary>
        /// The dock menu keys open the grid's column options or its search.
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
        /// Case-insensitive test for a .pdf extension, used when showing, importing and moving
        /// statements.
        /// </summary>
        private static Boolean IsPdf(String file)
        {
            return file.ToUpper().EndsWith(".PDF");
        }
    }
}
