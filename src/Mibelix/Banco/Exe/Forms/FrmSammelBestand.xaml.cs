/*
 * Shows the scheduled collective orders stored for one account, lets the user delete selected
 * entries and fetches the current stock from the bank. ZeigeBestand rebuilds the grid from
 * SammelAufträge for mKontoID and sets mbDatenDa, which enables the delete and more buttons and
 * the context menu entries. Changing the account in the combo box refreshes the list and enables
 * the fetch button only when one of three transaction codes is allowed for that account. Toolbar
 * buttons and Ctrl shortcuts call Delete and Abruf, and PopupClick maps context menu keys to
 * Delete, CSV export and Drucken.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Procs;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms {
    /// <summary>
    /// Interaction logic for FrmSammelBestand.xaml
    /// </summary>
    public partial class frmSammelBestand : MibelixFormBase {
        /// <summary>
        /// Account whose stock is shown; stays 0 until the combo box reports a selection.
        /// </summary>
        private int mKontoID = 0;
        /// <summary>
        /// Set at the end of Init, so selection changes during setup only record the account and
        /// skip the button check and reload.
        /// </summary>
        private bool mbLoaded = false;
        /// <summary>
        /// True when the last ZeigeBestand found at least one row; it drives the enabled state of
        /// buttons and menu entries.
        /// </summary>
        private bool mbDatenDa = false;
        public frmSammelBestand() {
            InitializeComponent();
            Init();
        }
        /// <summary>
        /// Formular initialisieren
        /// </summary>
        private void Init() {
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.bMainPanel);
            tbUnten.Background = Background;
            bestand.Init(spDock, spHeader);
            // If the combo selection changes here, cboKonto_SelectionChanged already stores
            // mKontoID, so the first ZeigeBestand below uses that account.
            User.Konten.Anzeige(cboKonto, false);
            
            tbUnten.Add("Löschen", "delete");
            tbUnten.Add("Abruf", "abruf");
            tbUnten.AddPopup("_Mehr...", "zusatz");
            ZeigeBestand();
            mbLoaded = true;
        }
        /// <summary>
        /// Terminierte Sammelaufträge in das Grid anzeigen 
        /// </summary>
        private void ZeigeBestand() {
            try {
                // Clears and reinitialises the grid so a reload never keeps rows from the
                // previously shown account.
                grdDaten.Clear();
                grdDaten.Init(MibelixGridBase.eModus.Sammelbestand);
                int row = 0;
                // Reads only orders whose Typ equals the atMaster value and whose KontoId equals
                // mKontoID, sorted by Datum, then by Kennung; with mKontoID 0 only rows stored
                // with KontoId 0 match.
                using (RecordSet rsBestand = new RecordSet("SELECT* FROM SammelAufträge WHERE[Typ] = " +((int)mibelixKontoTyp.atMaster) +" AND KontoId = " +mKontoID +" order by Datum, Kennung", User.Db)) {
                    rsBestand.MoveFirst();
                    while (!rsBestand.EOF) {
                        // Grows the grid one row at a time, so after three records Rows is 3.
                        grdDaten.Rows = row+1;
                        // KontoID and Anzahl are written as text; Delete parses them back from
                        // these cells.
                        grdDaten.SetText(row, "Konto", rsBestand.GetLong("KontoID").ToString());
                        grdDaten.SetText(row, "Typ", rsBestand.GetValue("Kennung"));
                        grdDaten.SetText(row, "Aufträge", rsBestand.GetLong("Anzahl").ToString());
                        grdDaten.SetText(row, "Betrag", rsBestand.GetValue("Betrag"));
                        grdDaten.SetText(row, "Währung", rsBestand.GetValue("Währung"));
                        grdDaten.SetText(row, "Auftrags ID", rsBestand.GetValue("AuftragsID"));
                        grdDaten.SetText(row, "Erstellungsdatum", rsBestand.GetValue("Datum"));
                        grdDaten.SetText(row, "Ausführungsdatum", rsBestand.GetValue("AusfDatum"));
                        grdDaten.SetRowData(row, rsBestand.GetLong("ID"));
                        row++;
                        rsBestand.MoveNext();
                    }
                }
                grdDaten.SetItemSource();
                mbDatenDa = row > 0;
                // With no rows, both delete and more are disabled; the fetch button is left as it
                // is.
                tbUnten.Button("delete").IsEnabled = mbDatenDa;
                tbUnten.Button("zusatz").IsEnabled = mbDatenDa;

            } catch (Exception ex) {
                // Any failure while reading or filling is shown as a message with the exception
                // text instead of being passed to the caller.
                MessageBox.Show(clsSammel.MB_FEHLER +ex.ToString(), "ZeigeBestand");
            }
        }
        /// <summary>
        /// Gelistet Termininierte Sammelaufträge löschen bzw. stornieren
        /// </summary>
        private void Delete() {
            // Works on the grid's selected row numbers; with nothing selected it returns before
            // asking.
            List<int> rows = grdDaten.SelectedRowNumbers;
            string sGelisteteSammelaufträge = "";
            if (rows.Count == 0) return;

            // With several rows the question names the count, so 3 rows give "Möchten Sie diese 3
            // ..."; a single row gets the singular text.
            if (rows.Count > 1) sGelisteteSammelaufträge = "Möchten Sie diese " + rows.Count + " Terminierte- Sammelaufträge wirklich löschen?";
            else sGelisteteSammelaufträge = "Möchten Sie den markierten Terminierten Sammelauftrag wirklich löschen?";

            if (MessageBox.Show(sGelisteteSammelaufträge, "Sammelauftragsbestand löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                foreach (int row in rows) {
                    // Values come from the grid cells; a cell that does not parse as an integer
                    // yields 0 for the account ID or order count.
                    int.TryParse(grdDaten.GetText(row, "Konto"), out int iKtoID);
                    int.TryParse(grdDaten.GetText(row, "Aufträge"), out int iAuftAnzahl);
                    // Each selected entry is passed on separately with all its identifying cells
                    // and true as the last argument.
                    clsGVs.SammelBestandLoeschen(iKtoID, grdDaten.GetText(row, "Typ"), grdDaten.GetText(row, "Auftrags ID"), grdDaten.GetText(row, "Erstellungsdatum"), grdDaten.GetText(row, "Ausführungsdatum"), iAuftAnzahl, grdDaten.GetText(row, "Betrag"), true);
                }
            }
        }
        /// <summary>
        /// Terminierte Terminierte Sammelaufträge für das markierte Konto von der Bank holen 
        /// </summary>
        private void Abruf() {
            bool bOkay = false;
            try {
                // The codes are tried in this order and only the first allowed one is queued, so
                // an account allowing both HKCMB and HKDMB gets only the HKCMB request.
                if (clsGVs.HbGVErlaubt("HKCMB", false, mKontoID)) {
                    clsGVs.AddGV_HKCMB(mKontoID, false);
                    bOkay = true;
                } else if (clsGVs.HbGVErlaubt("HKDMB", false, mKontoID)) {
                    clsGVs.AddGV_HKDMB(mKontoID);
                    bOkay = true;
                } else if (clsGVs.HbGVErlaubt("HKBMB", false, mKontoID)) {
                    clsGVs.AddGV_HKBMB(mKontoID, false);
                    bOkay = true;
                }
                // When none of the three is allowed, the user is told and nothing is queued or
                // refreshed.
                if (!bOkay) {
                    MessageBox.Show("Das holen der Bestand von Sammellastschriften wird für dieses Konto nicht unterstützt.", "Sammelauftragsbestand:Abruf");
                    return;
                }
                //Anzeigeobjekte aktualisieren
                clsAnzeige.ZeigeAnzahlAufträge();
                // Marks the user data as changed once a request has been queued.
                User.DataChanged = true;
                // When the user option to send fetches at once is set, the queue is sent
                // immediately; a failed send leaves the orders in the order list, as the message
                // tells the user.
                if (MibelixOption.Serializer.CurUser.Option.Flag.OnlAbrufSofortSnd) {
                    if (!clsSend.HbDoSend(true, false, false)) {
                        MessageBox.Show("Die Aufträge, die nicht gesendet werden konnten befinden sich in der Auftragsliste.", "Sammelauftragsbestand:Abruf");
                    }
                }
                // Reloads the stock from the database; without an immediate send, the list still
                // shows the state from before the queued request goes out.
                ZeigeBestand();
            } catch (Exception ex) {
                MessageBox.Show(clsSammel.MB_FEHLER +ex.ToString(), "Sammelauftragsbestand:Abruf");
            }
        }
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A null selection keeps the previous account ID.
            KontoDaten kto = cboKonto.SelectedItem as KontoDaten;
            if (kto != null) {
                mKontoID = kto.KontoID;
            }
            if (!mbLoaded) return;
            // The fetch button is enabled when any of the three codes tried by Abruf is allowed
            // for the new account.
            bool bAbruf = (clsGVs.HbGVErlaubt("HKCMB", false, mKontoID) || clsGVs.HbGVErlaubt("HKDMB", false, mKontoID) || clsGVs.HbGVErlaubt("HKBMB", false, mKontoID));
            tbUnten.Button("abruf").IsEnabled = bAbruf;
            ZeigeBestand();
        }
        private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            ShowPopup(key, clickEvent, true);
        }
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            ShowPopup(key, clickEvent, false);
        }
        /// <summary>
        /// Kontext Menu für die Dateneingabe anzeigen
        /// </summary>
        private void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true) {
            MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
            // Every entry is enabled only while rows are shown, following mbDatenDa from the last
            // ZeigeBestand.
            menu.AddMenu("Eintrag aus Liste löschen", "delete", mbDatenDa, "Ctrl+L");
            menu.AddSeparator();
            menu.AddMenu("Tabelle als csv exportieren", "csv", mbDatenDa, "Ctrl+R");
            menu.AddSeparator();
            menu.AddMenu("Drucken", "print", mbDatenDa);

            // The grid popup replaces the grid's context menu; the toolbar popup is attached to
            // the toolbar instead.
            if (bGrid) grdDaten.CtxMenu = menu.GetContextMenu;
            else tbUnten.SetContextMenu(menu.GetContextMenu);
        }
        /// <summary>
        /// Druchführen der Aktionen lt. Auswahl im Kontext-Menu
        /// </summary>
        private void PopupClick(string key) {
            // Maps the keys given to the entries in ShowPopup onto Delete, the CSV export and
            // Drucken.
            switch (key) {
                case "delete":
                    Delete();
                    break;
                case "csv":
                    grdDaten.ExportCSV(false);
                    break;
                case "print":
                    Drucken();
                    break;
            }
        }
        public void Drucken() {
            // Stops without a message when printing is not permitted or the user cancels the range
            // dialog.
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.aoDoDrucken)) return;
            DruckOptionen dOp = clsDruck.WähleDruckBereich();
            if (!dOp.Result) return;
            string[] sHeadings = {
                "Sammelauftragsbestand"                
            };
            string[] sHead = clsDruck.GetHeader();
            string[] sFooter = clsDruck.GetFooter();
            // The Betrag column name is handed to Druck in its own array, apart from the headings.
            string[] sBetrag = {"Betrag"};
            grdDaten.Druck(dOp, sHead, sHeadings, sFooter, sBetrag);
        }
        private void tbUnten_Click(string key) {
            switch (key) {
                case "delete":
                    Delete();
                    break;
                case "abruf":
                    Abruf();
                    break;
                case "zusatz":
                    // Clicking the more button runs no action here.
                    break;
            }
        }

        private void bestand_MenuClick(string ItemKey, string MenuKey) {
            // Both menu keys act on the single grid; ItemKey is not looked at.
            if(MenuKey == "tabanpassen") {
                grdDaten.ZeigeOptions();
            } else if(MenuKey == "tabsuche") {
                grdDaten.Search();
            }
        }
        private void MibelixFormBase_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Either Ctrl key with L deletes the selected entries, and with R starts a fetch;
            // other keys are left unhandled.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.L:
                        Delete();
                        break;
                    case Key.R:
                        Abruf();
                        break;
                }
            }
        }
    }
}
