/*
 * Shows a preview of upcoming account movements for the active account in the grid grdUmsVor, with
 * income, expenses and an end balance in three labels. Rows come from clsGrid.GridFillUmsVor and
 * carry an UmsVorData whose Typ decides which table an action touches: Bestand, Aufträge or
 * OffeneUmsätze. The grid's context menu and the toolbar's "Mehr" popup are both built by
 * zeigePopup and both send clicks to PopupClick, while the toolbar buttons and double-clicks lead
 * to the same detail and delete routines. Every change that alters data or the chosen period ends
 * with zeigeDaten, which refills the grid and disables edit and delete until the user clicks a row
 * again. The mbLoaded flag keeps control events from saving settings or reloading before the page
 * has restored its stored state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Chipcard;
using System.Windows.Ink;
using Mibelix.Banco.Print;
using Mibelix.Banco.Import;
using System.Net.Mail;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Export;
using Mibelix.Banco.Charts;
using Mibelix.Banco.Update;
using Mibelix.Banco.Login;
using DockControlElements = Mibelix.Banco.DockControls.DockControlElements;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for pageumsatzvorschau.xaml
    /// </summary>
    public partial class pageUmsatzvorschau : MibelixPageBase
    {
        /// <summary>
        /// Preview period read from the UmsVorZeitraum setting and from the first two characters of
        /// the chosen combo box item.
        /// </summary>
        int mVorZeitraum;
        /// <summary>
        /// Stays false while Loaded restores the combo box and check box, so their change events
        /// neither write settings back nor reload the grid.
        /// </summary>
        bool mbLoaded;
        bool mbOfflineKto;
        long mUmsVorOrder;

        public pageUmsatzvorschau()
        {
            InitializeComponent();
            this.dock.Init(this.spDock, this.spHeader);
            tbUnten.Add("_Ändern", "edit");
            tbUnten.Add("_Löschen", "delete");
            tbUnten.Add("_Kategorien", "kategorie", "kategorien");
            tbUnten.AddPopup("_Mehr", "zusatz", "Klicken Sie hier für weitere Funktionen...");
        }

        #region Page-Funktionen

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = false;
            // The stored setting picks the combo box entry: "3" selects index 2, and every value
            // from 7 to 12 maps to the last entry, index 6. Values below 0 or above 12 are reset
            // to 1, which selects index 0.
            mVorZeitraum = MibelixProcs.StringToInt(MibelixOption.Setting.UmsVorZeitraum);
            if (mVorZeitraum < 0 | mVorZeitraum > 12)
                mVorZeitraum = 1;
            if (mVorZeitraum < 7)
                cboZeitraum.SelectedIndex = mVorZeitraum - 1;
            else
                cboZeitraum.SelectedIndex = 6;
            chkMonat.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmsVorschauOhneMonat);
            // The flag is set only after both controls hold their stored values, so the grid is
            // filled once, by the next line.
            mbLoaded = true;
            zeigeDaten();
        }

        public override void Aktualisiere()
        {
        }

        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
        }

        public override void Drucken()
        {
            // Printing goes ahead only when the print-range dialog returns a positive result; the
            // grid prints itself with the shared logo and footer lines, a one-line title and no
            // lines at the bottom.
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Automat);
            if (opt.Result)
            {
                string[] strHeader =
                {
                    "Umsatzvorschau"
                };
                string[] strLogo = clsDruck.GetHeader();
                string[] strFooter = clsDruck.GetFooter();
                string[] strBottom = new string[] { };
                grdUmsVor.Druck(opt, strLogo, strHeader, strFooter, strBottom);
            }
        }
        #endregion

        public override void KontoChanged()
        {
            zeigeDaten();
        }

        private void cboZeitraum_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbLoaded)
            {
                ComboBoxItem item = cboZeitraum.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    // The period is read from the first two characters of the item text, so every
                    // combo box item must have at least two characters or Substring throws; only
                    // values from 0 to 12 are stored and shown.
                    mVorZeitraum = MibelixProcs.StringToInt(item.Content.ToString().Substring(0, 2));
                    if (mVorZeitraum >= 0 & mVorZeitraum <= 12)
                    {
                        MibelixOption.Setting.UmsVorZeitraum = mVorZeitraum.ToString();
                        zeigeDaten();
                    }
                }
            }
        }

        private void chkMonat_Click(object sender, RoutedEventArgs e)
        {
            if (mbLoaded)
            {
                // The check box state is saved as a flag first and read back by the grid fill
                // through the options.
                MibelixOption.SetFlag(MibelixOption.mibelixFlags.UmsVorschauOhneMonat, chkMonat.IsChecked.Value);
                zeigeDaten();
            }
        }

        private void zeigeDaten()
        {
            double dEin;
            double dAus;
            double dEnd;
            string sEnd = "";
            // Nothing happens until the page has loaded and an account is active; without the
            // UmsAnzeigen right the user gets a message and the grid keeps its previous content.
            if (mbLoaded && User.AktivKonto != null )
            {
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.UmsAnzeigen, User.AktivKontoId))
                {
                    // dEnd starts from the account balance and goes to the grid fill by ref; dEin
                    // and dAus are out values that the fill always assigns.
                    dEnd = MibelixProcs.BetragWert(User.AktivKonto.Saldo);
                    if (clsGrid.GridFillUmsVor(grdUmsVor, ref dEnd, out dEin, out dAus))
                    {

                    }
                    // The end balance is shown only when there is income or expense and the user
                    // also has the UmsDetailsAnzeigen right; otherwise that label stays empty.
                    if (dEin > 0 | dAus > 0)
                    {
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.UmsDetailsAnzeigen, User.AktivKontoId))
                            sEnd = MibelixProcs.FormatBetragOut(dEnd);
                        ZeigeEinAusSaldo(dEin, dAus, sEnd);
                    }
                    else
                    {
                        ZeigeEinAusSaldo(0, 0, "");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("Sie haben nicht das Recht, für dieses Konto Umsätze zu sehen. Bitte wählen Sie ein anderes Konto.", "Umsätze");
                }
                // After each refill no row is counted as selected for the buttons, so edit and
                // delete stay off until grdUmsVor_GridClicked turns them back on.
                tbUnten.Button("delete").IsEnabled = false;
                tbUnten.Button("edit").IsEnabled = false;
            }
        }

		/// <summary>
		/// Static so other pages can build the same menu; fromPageUms adds the item for assigning
		/// to a marked entry. It returns false and adds nothing when the grid is empty or nothing
		/// is selected, and otherwise returns true.
		/// </summary>
		public static bool zeigePopup(MibelixDataGrid grd, MibelixContextMenu menu, bool fromPageUms = false)
		{
			int Row;
			UmsVorData rd;

			if (grd.Rows == 0 || grd.SelectedRows.Count == 0)
			{
				return false;
			}

			// multi is true only when exactly one row is selected, so the per-row items below are
			// added once, for that single row, and never for a multi-selection.
			bool multi = (grd.SelectedRows.Count == 1), normale = true, normaleMT942 = false;
			bool showZahlung = false;
			Row = 0;
			rd = null;

			RecordSet rs;
			for (int i = 0; i < grd.SelectedRows.Count; ++i)
			{
				Row = grd.SelectedRows[i];

				rd = grd.GetRowDataAsObject(Row) as UmsVorData;
				if (rd == null)
					continue;

				// normale stays true only if every selected Bestand row found in the database has
				// a Typ from 32 to 41 and no row of another type is selected; it controls the
				// "next date" item and, for a single row, "Zahlung erstellen". A Bestand entry
				// that is not found leaves both flags unchanged.
				switch (rd.Typ)
				{
					case UmsVorData.etyp.Bestand:
						rs = new RecordSet();
						if (clsDb.sucheBestand(rd.ID, rs))
						{
							int typ = rs.GetLong("Typ");
							if (typ < 32 || typ > 41)
							{
								normale = false;
								if (multi)
								{
									// A single Bestand row with Typ 6 or 4 sets showZahlung.
									if (rs.GetLong("Typ") == 6 || rs.GetLong("Typ") == 4)
										showZahlung = true;
								}
							}
							else if (typ == 41)
								normaleMT942 = true;
						}
						break;
					default:
						normale = false;
						break;
				}
				if (multi)
				{
					// Bestand and Auftrag rows get the editing caption; Sent and MT942 rows can
					// only be viewed.
					if (rd.Typ == UmsVorData.etyp.Bestand
						|| rd.Typ == UmsVorData.etyp.Auftrag)
					{
						menu.AddMenu("Ändern / Details anzeigen", "vorDetails");
					}
					else
						menu.AddMenu("Details anzeigen", "vorDetails");

					if (fromPageUms)
					{
						menu.AddSeparator();
						menu.AddMenu("Markiertem Umsatz zuordnen", "vorUms", multi & grd.SelectedRows.Count == 1);
					}
					menu.AddSeparator();

					if (normale)
					{
						menu.AddMenu("Zahlung erstellen", "vorZahlung");
						menu.AddSeparator();
					}
				}
			}

			// Delete, export and print are offered for any selection; with two selected rows, for
			// example, only these items and the "next date" item appear.
			menu.AddMenu("Löschen (markierte Einträge)", "vorDel");
			menu.AddSeparator();
			if (normale)
			{
				if (normaleMT942)
					menu.AddMenu("Bekannte Lastschrift auf nächsten Termin setzen", "vorNext");
                else
                    menu.AddMenu("Geplante Zahlung auf nächsten Termin setzen", "vorNext");
                menu.AddSeparator();
			}

			menu.AddMenu("Umsatz-Vorschau exportieren", "vorExport", true);
			menu.AddSeparator();
			menu.AddMenu("Umsatz-Vorschau drucken", "vorDruck", true);

			return true;
		}

        public void PopupClick(string Key)
        {
            switch (Key)
            {
                // The key is matched exactly, including its capital letter, so it must match how
                // the menu item key is spelled.
                case "Kategorien": clsForms.ShowKatWindow(0);
                    break;
                case "vorDel": Loesche();
                    break;
                case "vorDetails":
                    zeigeDetails(grdUmsVor);
                    break;
                case "vorExport": ExportVorschau();
                    break;
                case "vorDruck": Drucken();
                    break;
                case "vorNext": VorNext();
                    break;
                case "vorZahlung": ZahlungAusVorschau();
                    break;
                default:
                    // Keys like "delListe42" carry a Bestand ID after the 8-character prefix, so
                    // this call deletes ID 42.
                    if (Key.StartsWith("delListe"))
                        LoescheListe(MibelixProcs.StringToInt(Key.Substring(8)));
                    break;
            }
        }

		///<summary>
		///Details per Doppelklick anzeigen
		///</summary>
		public static void zeigeDetails(MibelixDataGrid grd)
		{
			// Details open only for a single selected row, and only for the four row types handled
			// here.
			if (grd.SelectedRows.Count == 1)
			{
				int row = grd.SelectedRows[0];
				UmsVorData rd;

				rd = grd.GetRowDataAsObject(row) as UmsVorData;
				if (rd != null)
				{
					switch (rd.Typ)
					{
						case UmsVorData.etyp.Bestand:
							EditBestand(rd.ID);
							break;
						case UmsVorData.etyp.Auftrag:
							clsGVs.EditAuftrag(rd.ID);
							break;
						case UmsVorData.etyp.Sent:
							ZeigeDetailsUmsOffen(rd.ID);
							break;
						case UmsVorData.etyp.MT942:
							ZeigeDetailsUmsOffen(rd.ID);
							break;
					}
				}
			}
		}

        private static void EditBestand(int ID)
        {
            RecordSet rs = new RecordSet();
            if (clsDb.sucheBestand(ID, rs))
            {
                // Bestand entries with Typ 32 or higher open the planning editor and lower types
                // open the payment editor; the record set is closed only when the entry was found.
                if (!(rs.GetLong("Typ") < 32))
                    clsPages.PlanungEdit(User.AktivKontoId, ID);
                else
                    clsPages.ZahlungEdit(User.AktivKontoId, ID, 0);

                rs.Close();
            }
        }

        private static void ZeigeDetailsUmsOffen(int ID)
        {
            clsForms.ShowUmsOffenDetails(ID);
        }

        #region Sonstige Aktionen

        private void ZeigeEinAusSaldo(double Ein, double Aus, string Saldo)
        {
            // Income and expenses always go through the amount formatter, but the balance arrives
            // already formatted, so an empty string clears that label.
            lblEinnahmen.Text = MibelixProcs.FormatBetragOut(Ein);
            lblAusgaben.Text = MibelixProcs.FormatBetragOut(Aus);
            lblEndSaldo.Text = Saldo;
        }

        private void Loesche()
        {
            int i = 0;
            string sText;
			RecordSet rs = new RecordSet();
			// The question names the count, e.g. three rows give "die 3 markierten Einträge".
			if (grdUmsVor.SelectedRows.Count > 0)
            {
                sText = "Möchten Sie ";
                if (grdUmsVor.SelectedRows.Count == 1)
                    sText += "den markierten Eintrag";
                else
                    sText += "die " + grdUmsVor.SelectedRows.Count + " markierten Einträge";
                sText += " der Umsatz-Vorschau löschen?";
                for (int i2 = 0; i2 < grdUmsVor.SelectedRowNumbers.Count; i2++)
	            {
		            int row = grdUmsVor.SelectedRowNumbers[i2];
                    UmsVorData rd = grdUmsVor.GetRowDataAsObject(row) as UmsVorData;
                    if (rd != null && rd.Typ == UmsVorData.etyp.Bestand)
                    {
						if (clsDb.sucheBestand(rd.ID, rs))
                        {
                            // The first selected Bestand entry with Status 8 adds the warning once
                            // and stops the scan.
                            if (rs.GetLong("Status") == 8)
                            {
                                sText = sText + Environment.NewLine + "Achtung: Manuelle Aufträge werden komplett gelöscht!";
                                break;
                            }
                            rs.Close();
                        }
                    }
	            }

                // The dialog defaults to No, so nothing is deleted unless the user actively
                // confirms.
                if (MibelixOption.MsgBox(sText, "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    for (int i2 = 0; i2 < grdUmsVor.SelectedRowNumbers.Count; i2++)
                    {
                        int row = grdUmsVor.SelectedRowNumbers[i2];
                        UmsVorData rd = grdUmsVor.GetRowDataAsObject(row) as UmsVorData;
                        switch (rd.Typ)
                        {
                            case UmsVorData.etyp.Bestand:
                                // i counts only Bestand deletions that LoescheBestand reports as
                                // true, i.e. online deletion orders, which the final message
                                // reports in singular or plural.
                                if (LoescheBestand(rd.ID))
                                    i++;
                                break;
                            case UmsVorData.etyp.Auftrag:
                                LoescheAuftrag(rd.ID);
                                break;
                            case UmsVorData.etyp.Sent:
                            case UmsVorData.etyp.MT942:
                                LoescheOffenUms(rd.ID);
                                break;
                        }
                    }
                    zeigeDaten();
                    if (i == 1)
                        MibelixOption.MsgBox("Es wurde ein Auftrag zum Löschen in der Auftragsliste erzeugt.");
                    else if (i > 1)
                        MibelixOption.MsgBox("Es wurden " + i + " Aufträge zum Löschen in der Auftragsliste erzeugt.");
                }
            }
        }

        private bool LoescheBestand(int ID)
        {
            RecordSet rs = new RecordSet();
            if (clsDb.sucheBestand(ID, rs))
            {
                // Entries with Status 8 or Typ 16 and above are deleted locally and return false;
                // e.g. Typ 20 with Status 0 is deleted here. All others go to
                // clsGVs.LoescheOnlineBestand, whose result is returned; an entry that is not
                // found returns false.
                if (rs.GetLong("Status") == 8 || rs.GetLong("Typ") >= 16)
                    rs.Delete();
                else
                    return clsGVs.LoescheOnlineBestand(rs);
            }
            return false;
        }

        private void LoescheAuftrag(int ID)
        {
			// The ID is an int, so the built SQL holds only a number.
			User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + ID);
        }

        private void LoescheOffenUms(int ID)
        {
            User.Db.Execute("DELETE FROM OffeneUmsätze WHERE ID = " + ID);
        }
        #endregion

        private void grdUmsVor_GridDblClicked(int Row, int ID)
        {
            zeigeDetails(grdUmsVor);
        }

        /// <summary>
        /// Only one selected Bestand row can start a new payment, prefilled with its recipient,
        /// bank code, name, amount, reference text and category; other types and multiple
        /// selections do nothing.
        /// </summary>
        private void ZahlungAusVorschau()
        {
            string sEmpf, sBLZ;
            string sName, sBetrag, sVwz;

			RecordSet rs = new RecordSet();
            if (grdUmsVor.SelectedRows.Count == 1)
            {
                int Row = grdUmsVor.SelectedRows[0];
                UmsVorData vd = grdUmsVor.GetRowDataAsObject(Row) as UmsVorData;
                switch (vd.Typ)
                {
                    case UmsVorData.etyp.Bestand:
                        if (clsDb.sucheBestand(vd.ID, rs))
                        {
                            sEmpf = rs.GetValue("EmpfKonto");
                            sBLZ = rs.GetValue("EmpfBLZ");
                            sName = rs.GetValue("Name");
                            sBetrag = rs.GetValue("Betrag");
                            sVwz = rs.GetValue("Vwz");
                            clsPages.ZahlungAusDaten(
                                User.AktivKontoId, sEmpf, sBLZ, sName, sBetrag, sVwz,
                                rs.GetLong("Kategorie"), false);
                            rs.Close();
                        }
                        break;
                }
            }
        }

        private void VorNext()
        {
            // One RecordSet is reused across all selected rows and closed after each lookup.
            RecordSet rs = new RecordSet();
            if (grdUmsVor.SelectedRows.Count >= 1)
            {
                for (int i = 0; i < grdUmsVor.SelectedRows.Count; i++)
                {
                    int row = grdUmsVor.SelectedRows[i];
                    UmsVorData vd = grdUmsVor.GetRowDataAsObject(row) as UmsVorData;
                    switch (vd.Typ)
                    {
                        case UmsVorData.etyp.Bestand:
                            if (clsDb.sucheBestand(vd.ID, rs))
                            {
                                // Only Bestand entries with Typ 32 to 41 move to their next date;
                                // other rows are skipped, and the grid is reloaded once after the
                                // loop.
                                if (rs.GetLong("Typ") >= 32 && rs.GetLong("Typ") <= 41)
                                {
                                    clsUms.PlanNextTermin(rs);
                                }
                                rs.Close();
                            }
                            break;
                    }
                }
                zeigeDaten();
            }
        }

        private void SetKat(int ID, int KatID)
        {
            int x;
            RecordSet rs = new RecordSet();
            UmsVorData rd = grdUmsVor.GetRowDataAsObject(ID) as UmsVorData;
            switch (rd.Typ)
            {
                case UmsVorData.etyp.Bestand:
                    if (clsDb.sucheBestand(rd.ID, rs))
                    {
                        x = KatID;
                        // Category 0 becomes -1 when the amount is negative, e.g. Betrag "-12,50"
                        // stores -1 while a positive amount keeps 0; the same rule applies in each
                        // branch.
                        if (x == 0)
                        {
                            if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0)
                                x = -1;
                        }
                        rs.SetLong("Kategorie", x);
                        rs.Update();
                        rs.Close();
                    }
                    break;
                case UmsVorData.etyp.Auftrag:
					if (clsDb.sucheAuftrag(rd.ID, rs))
					{
						x = KatID;
						if (x == 0)
						{
							if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0)
								x = -1;
						}
						// Aufträge keeps the category in KategorieID, whereas Bestand and
						// OffeneUmsätze use Kategorie.
						rs.SetLong("KategorieID", x);
						rs.Update();
						rs.Close();
					}
                    break;
                case UmsVorData.etyp.Sent:
                    // Sent rows are looked up directly in OffeneUmsätze; if no record matches,
                    // nothing is changed.
                    rs.Open("SELECT * FROM OffeneUmsätze WHERE ID = " + rd.ID, User.Db);
                    if (rs.EOF)
                    {
                    }
                    else
                    {
                        x = KatID;
                        if (x == 0)
                        {
                            if (MibelixProcs.BetragWert(rs.GetValue("Betrag")) < 0)
                                x = -1;
                        }
                        rs.SetLong("Kategorie", x);
                        rs.Update();
                        rs.Close();
                    }
                    rs.Close();
                    break;
            }
        }

        private void LoescheListe(int ID)
        {
            if (MibelixOption.MsgBox("Möchten Sie diesen Eintrag aus der Liste löschen?", "Aus Liste löschen",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The Bestand entry is deleted directly, without the Status or Typ checks that
                // LoescheBestand makes.
                User.Db.Execute("DELETE FROM Bestand WHERE ID = " + ID);
                zeigeDaten();
            }
        }

        private void ExportVorschau()
        {
            grdUmsVor.ExportCSV(false);
        }

        #region Details-Grids

        public void FillBestandDetails(MibelixDataGrid grdDetails, RecordSet rs)
        {
        }

        public void FillOffenDetails(MibelixDataGrid grdDetails, int ID)
        {
        }

        private void FillAuftragDetails(MibelixDataGrid grdDetails, int ID)
        {
        }

        public void zeigeDetailMarkierung()
        {
        }

        #endregion

        #region Tools / Toolbar / Buttons

        /// <summary>
        /// The keys match the buttons added in the constructor.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "edit":
                    zeigeDetails(grdUmsVor);
                    break;
                case "kategorie":
                    clsForms.ShowKatWindow(0);
                    break;
                case "delete":
                    Loesche();
                    break;
            }
        }

        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
                // A new menu is built on each opening, so its items always reflect the current
                // selection; if zeigePopup adds nothing, an empty menu is attached.
                MibelixContextMenu ctx = new MibelixContextMenu(clickEvent);
                zeigePopup(grdUmsVor, ctx,  false);
                tbUnten.SetContextMenu(ctx.GetContextMenu);
        }

        private void tbUnten_PopupClick(string key)
        {
            PopupClick(key);
        }
        #endregion

        #region Events / Toolbar

        private void grdUmsVor_PopupClick(string key)
        {
            PopupClick(key);
        }

        private void grdUmsVor_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
                MibelixContextMenu ctx = new MibelixContextMenu(clickEvent);
                zeigePopup(grdUmsVor, ctx, false);
                grdUmsVor.CtxMenu = ctx.GetContextMenu;
		}

        private void grdUmsVor_GridClicked(int Row, int ID)
        {
            // Edit needs exactly one selected row, because zeigeDetails acts only then; delete
            // needs at least one.
            if (grdUmsVor.SelectedRows.Count == 1)
            {
                this.tbUnten.Button("edit").IsEnabled = true;
            }
            else
            {
                this.tbUnten.Button("edit").IsEnabled = false;
            }
            if (grdUmsVor.SelectedRows.Count == 0)
            {
                this.tbUnten.Button("delete").IsEnabled = false;
            }
            else
            {
                this.tbUnten.Button("delete").IsEnabled = true;
            }
		}

        private void dock_MenuClick(string ItemKey, string MenuKey)
        {
            // Only the dock item "umsvorschau" is handled; its menu keys open the grid's column
            // options or its search.
            if (ItemKey == "umsvorschau")
            {
                if (MenuKey == "tabanpassen") {
                    grdUmsVor.ZeigeOptions();
                }
                else if (MenuKey == "tabsuche") {
                    grdUmsVor.Search();
                }
            }
        }

        private void GrdUmsVor_KategorieChanged(int Row, int KatID)
        {
            // The row's data value is looked up first and passed to SetKat as ID.
            int ID = grdUmsVor.GetRowData(Row);
            SetKat(ID, KatID);
        }

        #endregion
    }
}
