/*
 * A WPF dialog that creates or edits one budget row of the Planung table, tied to a category
 * picked in grdKat. Init chooses the mode from the passed clsBudgetData: Edit reloads the stored
 * row, Unplaned prefills from the object's own fields, and otherwise both date pickers start at
 * their display date. The turnus combo drives which date, amount and adjustment controls are
 * enabled. On OK, Plausi validates, then ChangeBudget updates the row by ID, or SaveBudget reuses
 * a zero-amount row of the same category or appends a new one. clsEdit is the shared state: load
 * methods, grid clicks and the individual-schedule dialog write into it, and both save methods
 * read KatID and Individuell from it.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Exe.Forms
{
	public partial class frmBudgetNeu : MibelixFormBase
	{
		/// <summary>
		/// Entry being edited; grid clicks change its KatID, and btnIndividuell_Click may replace
		/// the whole object.
		/// </summary>
		private clsBudgetData clsEdit;

		/// <summary>
		/// Makes grdKat_GridLoaded select the stored category only once, so a later grid load
		/// cannot override the user's own pick.
		/// </summary>
		private bool bKatSelected = false;

		public frmBudgetNeu()
		{
			this.InitializeComponent();
			this.clsEdit = new clsBudgetData();
			this.Init();
		}

		public frmBudgetNeu(clsBudgetData cls)
		{
			this.InitializeComponent();
			this.clsEdit = cls;
			this.Init();
		}

		/// <summary>
		/// FillTurnusCombo must run before LoadBudget or LoadUnplaned, because both set
		/// cboTurnus.SelectedIndex and need the six items to exist.
		/// </summary>
		private void Init()
		{
			base.Background = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Dialog);
			ControlSettings.Foreground = Mibelix.Banco.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.DialogLetter);
			this.tbUnten.Background = base.Background;
			this.FillTurnusCombo();
			this.grdKat.Init(new Procs.MibelixKategorien(User.Db, false, false), MibelixGridBase.eKategorieModus.NurSelect, false);
			if (this.clsEdit.Edit)
			{
				base.Title = "Budget-Eintrag bearbeiten";
				this.LoadBudget();
			}
			else if (this.clsEdit.Unplaned)
			{
				this.LoadUnplaned();
			}
			else
			{
				// Save reads SelectedDate.Value, so a new entry needs a selected date even if the
				// user never touches the pickers.
				this.dtErstmalig.SelectedDate = new DateTime?(this.dtErstmalig.DisplayDate);
				this.dtLetztmalig.SelectedDate = new DateTime?(this.dtLetztmalig.DisplayDate);
			}
			// These keys are the strings tbUnten_Click compares against.
			this.tbUnten.Add("OK", "ok");
			this.tbUnten.Add("Abbrechen", "cancel");
		}

		private void grdKat_GridLoaded()
		{
			if (this.clsEdit.KatID > 0 && !this.bKatSelected)
			{
				this.bKatSelected = true;
				this.grdKat.SelectKategorie(this.clsEdit.KatID);
			}
		}

		/// <summary>
		/// Order matters: index 0 is the one-time case and the last index (Items.Count - 1) is the
		/// individual schedule, which other methods test by position.
		/// </summary>
		private void FillTurnusCombo()
		{
			this.cboTurnus.Items.Add("einmalig");
			this.cboTurnus.Items.Add("jeden Monat");
			this.cboTurnus.Items.Add("jedes Quartal");
			this.cboTurnus.Items.Add("jedes Halbjahr");
			this.cboTurnus.Items.Add("jedes Jahr");
			this.cboTurnus.Items.Add("Individuell");
			this.cboTurnus.SelectedIndex = 0;
		}

		/// <summary>
		/// Lists the months at which an adjustment can repeat: multiples of the step below 12. The
		/// one-time case returns early with the list empty and the adjustment controls disabled.
		/// </summary>
		private void FillAlleMonateCombo()
		{
			int iMonate = 0;
			int iStart = 0;
			int iSchritt = 0;
			this.cboAlleMonate.Items.Clear();
			switch (this.cboTurnus.SelectedIndex)
			{
			case 0:
				this.EnableAnpassung(false);
				return;
			case 1:
				this.EnableAnpassung(true);
				iStart = 1;
				iSchritt = 1;
				break;
			case 2:
				this.EnableAnpassung(true);
				iStart = 3;
				iSchritt = 3;
				break;
			case 3:
				this.EnableAnpassung(true);
				iStart = 6;
				iSchritt = 6;
				break;
			case 4:
				this.EnableAnpassung(true);
				iStart = 12;
				iSchritt = 12;
				break;
			default:
				this.EnableAnpassung(true);
				iStart = 12;
				iSchritt = 12;
				break;
			}
			// Example: quarterly gives start 3 and step 3, so "3", "6", "9"; half-yearly gives
			// only "6"; yearly and any later index start at 12, so the loop adds nothing.
			iMonate = iStart;
			while (iMonate < 12)
			{
				this.cboAlleMonate.Items.Add(iMonate.ToString());
				iMonate += iSchritt;
			}
			this.cboAlleMonate.SelectedIndex = 0;
		}

		/// <summary>
		/// Switches all adjustment inputs together but leaves chkAnpassung itself alone, so the
		/// user can still turn the adjustment back on.
		/// </summary>
		private void EnableAnpassung(bool bEnb)
		{
			this.lblAlle.IsEnabled = bEnb;
			this.txtAnpassung.IsEnabled = bEnb;
			this.cboPcnt.IsEnabled = bEnb;
			this.cboZuAb.IsEnabled = bEnb;
			this.cboAlleMonate.IsEnabled = bEnb;
			this.txtAnzahl.IsEnabled = bEnb;
			this.cboEinheit.IsEnabled = bEnb;
			this.cboPcnt.IsEnabled = bEnb;
			this.cboZuAb.IsEnabled = bEnb;
		}

		private void LoadBudget()
		{
			// If no row has clsEdit.ID, nothing is filled and the form keeps its defaults.
			using (Db.RecordSet recordSet = new Db.RecordSet("select * from Planung where ID = " + this.clsEdit.ID, User.Db))
			{
				recordSet.MoveFirst();
				if (!recordSet.EOF)
				{
					this.clsEdit.KatID = recordSet.GetLong("KatID");
					// The amount is stored signed; its sign selects income or expense, and only a
					// zero amount, which has no sign, falls back to the category's Einnahme flag.
					this.txtBetrag.Text = MibelixProcs.FormatBetragOut(recordSet.GetValue("Betrag"));
					this.clsEdit.Betrag = this.txtBetrag.Text;
					double dBetrag = MibelixProcs.BetragWert(this.txtBetrag.Text);
					if (dBetrag > 0.0)
					{
						this.rbEin.IsChecked = new bool?(true);
					}
					else if (dBetrag == 0.0)
					{
						this.rbEin.IsChecked = new bool?(User.Kategorien.ItemById(this.clsEdit.KatID).Einnahme);
					}
					else
					{
						this.rbAus.IsChecked = new bool?(true);
					}
					// The stored Turnus code is mapped to a combo index; for the one-time index
					// the adjustment controls are synced to the checkbox.
					this.cboTurnus.SelectedIndex = clsSammel.GetTurnusAsLong_Budget(recordSet.GetLong("Turnus"));
					if (this.cboTurnus.SelectedIndex == 0)
					{
						this.chkAnpassung_Click(null, null);
					}
					// An empty Erstmals falls back to today; otherwise the stored text is
					// converted by ConvHbci2Date.
					if (recordSet.GetValue("Erstmals") == "")
					{
						this.dtErstmalig.DisplayDate = DateTime.Now;
					}
					else
					{
						this.dtErstmalig.DisplayDate = MibelixProcs.ConvHbci2Date(recordSet.GetValue("Erstmals"));
					}
					this.dtErstmalig.SelectedDate = new DateTime?(this.dtErstmalig.DisplayDate);
					string value = recordSet.GetValue("Letztmals");
					// An empty value or "0" means no end date, the same "0" the save methods write
					// when chkLetztmals is off.
					if (value == "" || value == "0")
					{
						this.chkLetztmals.IsChecked = new bool?(false);
						this.dtLetztmalig.DisplayDate = DateTime.Now;
						this.chkLetztmals_Click(null, null);
					}
					else
					{
						this.chkLetztmals.IsChecked = new bool?(true);
						this.dtLetztmalig.DisplayDate = MibelixProcs.ConvHbci2Date(value);
					}
					this.dtLetztmalig.SelectedDate = new DateTime?(this.dtLetztmalig.DisplayDate);
					this.clsEdit.Anpassung = recordSet.GetValue("Anpassung");
					this.clsEdit.Individuell = recordSet.GetValue("Individuell");
					this.txtNotizen.Text = recordSet.GetValue("Notiz");
					// Called directly because assigning SelectedIndex raises SelectionChanged only
					// when the index changes, and a one-time row leaves it at 0, the value
					// FillTurnusCombo already set.
					this.cboTurnus_SelectionChanged(null, null);
					// Anpassung holds five tab-separated fields in the order the save methods
					// write them: value, percent index, plus/minus index, count, unit index.
					// Example "5\t1\t0\t12\t2" checks the box and fills all five controls. A
					// non-numeric index becomes 0, and any other field count leaves the adjustment
					// off.
					if (this.clsEdit.Anpassung.Trim() != "")
					{
						string[] array = this.clsEdit.Anpassung.Split(new char[]
						{
							'\t'
						});
						if (array.Length == 5)
						{
							int selectedIndex = 0;
							this.chkAnpassung.IsChecked = new bool?(true);
							this.txtAnpassung.Text = array[0];
							this.cboPcnt.SelectedIndex = ((int.TryParse(array[1], out selectedIndex) ? selectedIndex : 0));
							this.cboZuAb.SelectedIndex = ((int.TryParse(array[2], out selectedIndex) ? selectedIndex : 0));
							this.txtAnzahl.Text = array[3];
							this.cboEinheit.SelectedIndex = ((int.TryParse(array[4], out selectedIndex) ? selectedIndex : 0));
						}
					}
					this.EnableAnpassung(this.chkAnpassung.IsChecked.Value);
				}
			}
		}

		/// <summary>
		/// Prefills only amount, turnus and first date from clsEdit; since Edit is false here,
		/// saving goes through SaveBudget.
		/// </summary>
		private void LoadUnplaned()
		{
			this.txtBetrag.Text = MibelixProcs.FormatBetragOut(this.clsEdit.Betrag);
			double dBetrag = MibelixProcs.BetragWert(this.txtBetrag.Text);
			if (dBetrag > 0.0)
			{
				this.rbEin.IsChecked = new bool?(true);
			}
			else if (dBetrag == 0.0)
			{
				this.rbEin.IsChecked = new bool?(User.Kategorien.ItemById(this.clsEdit.KatID).Einnahme);
			}
			else
			{
				this.rbAus.IsChecked = new bool?(true);
			}
			this.cboTurnus.SelectedIndex = clsSammel.GetTurnusAsLong_Budget(this.clsEdit.Turnus);
			if (this.cboTurnus.SelectedIndex == 0)
			{
				this.chkAnpassung_Click(null, null);
			}
			this.dtErstmalig.DisplayDate = this.clsEdit.DatErst;
			this.dtErstmalig.SelectedDate = new DateTime?(this.dtErstmalig.DisplayDate);
		}

		private bool Save()
		{
			// Short-circuits, so nothing is written when validation fails or a warning is
			// declined.
			return this.Plausi() && (this.clsEdit.Edit ? this.ChangeBudget() : this.SaveBudget());
		}

		private bool Plausi()
		{
			List<string> lFehler = new List<string>();
			List<string> lWarnungen = new List<string>();
			// A zero amount is an error unless either a top-level category with subdivided entries
			// is being edited, or the individual schedule is chosen and clsEdit.Individuell is
			// non-empty. Example: a new monthly entry with amount 0 fails here.
			if (MibelixProcs.BetragWert(this.txtBetrag.Text) == 0.0 && !(this.clsEdit.Edit && User.Kategorien.ItemById(this.clsEdit.KatID).ParentID == 0 && clsBudget.HasUntergegliedeteEinträge(this.clsEdit.KatID)) && (this.cboTurnus.SelectedIndex != this.cboTurnus.Items.Count - 1 || !(this.clsEdit.Individuell != "")))
			{
				lFehler.Add("Bitte geben Sie einen Betrag ein!");
				this.txtBetrag.Focus();
			}
			// KatID stays 0 until a row is loaded or the user clicks a category.
			if (this.clsEdit.KatID == 0)
			{
				lFehler.Add("Bitte wählen Sie eine Kategorie aus!");
			}
			DateTime? selectedDate;
			bool bVergangenheit;
			// The end date is only checked when its checkbox is on.
			if (this.chkLetztmals.IsChecked.Value)
			{
				selectedDate = this.dtLetztmalig.SelectedDate;
				bVergangenheit = (selectedDate.HasValue && selectedDate.GetValueOrDefault() < DateTime.Now);
			}
			else
			{
				bVergangenheit = false;
			}
			if (bVergangenheit)
			{
				lWarnungen.Add("Datum >Letztmalig< ist in der Vergangenheit!");
			}
			// Each failing field calls Focus in turn, so the last failing field ends up focused.
			if (this.chkAnpassung.IsChecked.Value)
			{
				if (this.txtAnpassung.Text.Trim() == "")
				{
					lFehler.Add("Bitte geben Sie einen Anpassungswert ein!");
					this.txtAnpassung.Focus();
				}
				if (this.txtAnzahl.Text.Trim() == "")
				{
					lFehler.Add("Bitte geben Sie einen Zeitraum für die Anpassung ein!");
					this.txtAnzahl.Focus();
				}
			}
			string sMeldung = "";
			// Errors block saving. Warnings in lWarnungen only ask for confirmation, so a past last
			// date can still be saved.
			if (lFehler.Count > 0)
			{
				for (int i = 0; i < lFehler.Count; i++)
				{
					sMeldung = sMeldung + lFehler[i] + Environment.NewLine;
				}
				MessageBox.Show(sMeldung, "Fehler", MessageBoxButton.OK);
				return false;
			}
			if (lWarnungen.Count > 0)
			{
				for (int j = 0; j < lWarnungen.Count; j++)
				{
					sMeldung = sMeldung + lWarnungen[j] + Environment.NewLine;
				}
				sMeldung = sMeldung + Environment.NewLine + "Möchten Sie diese Budget-Plan trotzdem speichern?";
				if (MessageBox.Show(sMeldung, "Fehler", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Before adding a row, tries HasNullEintrag so a zero-amount row of the same category is
		/// overwritten instead of duplicated; a subcategory first gets its parent added through
		/// AddParentIfNeeded.
		/// </summary>
		private bool SaveBudget()
		{
			bool result;
			try
			{
				double dBetrag = 0.0;
				string sAnpassung = "";
				int iID = this.HasNullEintrag();
				string sql;
				if (iID == 0)
				{
					sql = "Select * from Planung";
				}
				else
				{
					sql = "Select * from Planung where ID = " + iID;
				}
				if (User.Kategorien.ItemById(this.clsEdit.KatID).ParentID != 0)
				{
					clsBudget.AddParentIfNeeded(this.clsEdit.KatID, false);
				}
				using (Db.RecordSet recordSet = new Db.RecordSet(sql, User.Db))
				{
					// The sign is dropped here and set again from the radio buttons; text that
					// does not parse leaves dBetrag at 0.
					double.TryParse(this.txtBetrag.Text, out dBetrag);
					dBetrag = Math.Abs(dBetrag);
					if (iID == 0)
					{
						recordSet.AddNew();
						// Example: if FindLastID returns 41, the new row gets ID 42.
						iID = clsDb.FindLastID("Planung") + 1;
						recordSet.SetLong("ID", iID);
					}
					recordSet.SetLong("Typ", 0);
					recordSet.SetLong("status", 0);
					recordSet.SetLong("KatID", this.clsEdit.KatID);
					recordSet.SetLong("KontoID", 0);
					// A non-individual turnus stores a signed amount and clears Individuell so no
					// old schedule is written; the individual turnus stores only "+" or "-" in
					// Betrag together with the schedule string.
					if (this.cboTurnus.SelectedIndex != this.cboTurnus.Items.Count - 1)
					{
						recordSet.SetLong("Turnus", clsSammel.GetTurnusAsLong(this.cboTurnus.SelectedIndex, false));
						recordSet.SetValue("Betrag", this.rbEin.IsChecked.Value ? dBetrag.ToString() : ("-" + dBetrag.ToString()));
						this.clsEdit.Individuell = "";
					}
					else
					{
						recordSet.SetLong("Turnus", clsBudget.TURNUS_INDIVIDUELL_NUM);
						recordSet.SetValue("Betrag", this.rbEin.IsChecked.Value ? "+" : "-");
					}
					// Zero-based month of the first date, e.g. March gives 2.
					recordSet.SetLong("ZeitEinheit", this.dtErstmalig.SelectedDate.Value.Month - 1);
					recordSet.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(this.dtErstmalig.SelectedDate.Value));
					recordSet.SetValue("Letztmals", this.chkLetztmals.IsChecked.Value ? MibelixProcs.ConvDate2Hbci(this.dtLetztmalig.SelectedDate.Value) : "0");
					if (this.chkAnpassung.IsChecked.Value)
					{
						sAnpassung = string.Concat(new object[]
						{
							this.txtAnpassung.Text,
							"\t",
							this.cboPcnt.SelectedIndex,
							"\t",
							this.cboZuAb.SelectedIndex,
							"\t",
							this.txtAnzahl.Text,
							"\t",
							this.cboEinheit.SelectedIndex
						});
					}
					recordSet.SetValue("Anpassung", sAnpassung);
					recordSet.SetValue("Individuell", this.clsEdit.Individuell);
					recordSet.SetValue("Notiz", this.txtNotizen.Text);
					recordSet.Update();
				}
				result = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "SaveBudget");
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Updates the row with clsEdit.ID; if that row is missing, nothing is written and the
		/// method still returns true.
		/// </summary>
		private bool ChangeBudget()
		{
			bool result;
			try
			{
				double dBetrag = 0.0;
				string sAnpassung = "";
				using (Db.RecordSet recordSet = new Db.RecordSet("Select * from Planung where ID = " + this.clsEdit.ID, User.Db))
				{
					recordSet.MoveFirst();
					if (!recordSet.EOF)
					{
						double.TryParse(this.txtBetrag.Text, out dBetrag);
						dBetrag = Math.Abs(dBetrag);
						recordSet.SetLong("KatID", this.clsEdit.KatID);
						recordSet.SetLong("KontoID", 0);
						// A zero amount outside the individual turnus turns the row into a
						// placeholder: Betrag "0", Turnus -2, Zeiteinheit -1 and both dates "0",
						// while Anpassung and Individuell keep their old values. Plausi lets a
						// zero through here only for a top-level category with subdivided entries.
						if (MibelixProcs.BetragWert(this.txtBetrag.Text) == 0.0 && this.cboTurnus.SelectedIndex != this.cboTurnus.Items.Count - 1)
						{
							recordSet.SetValue("Betrag", "0");
							recordSet.SetLong("Turnus", -2);
							recordSet.SetLong("Zeiteinheit", -1);
							recordSet.SetValue("Erstmals", "0");
							recordSet.SetValue("Letztmals", "0");
						}
						else
						{
							if (this.cboTurnus.SelectedIndex != this.cboTurnus.Items.Count - 1)
							{
								recordSet.SetLong("Turnus", clsSammel.GetTurnusAsLong(this.cboTurnus.SelectedIndex, false));
								recordSet.SetValue("Betrag", this.rbEin.IsChecked.Value ? dBetrag.ToString() : ("-" + dBetrag.ToString()));
								this.clsEdit.Individuell = "";
							}
							else
							{
								recordSet.SetLong("Turnus", clsBudget.TURNUS_INDIVIDUELL_NUM);
								recordSet.SetValue("Betrag", this.rbEin.IsChecked.Value ? "+" : "-");
							}
							recordSet.SetLong("ZeitEinheit", this.dtErstmalig.SelectedDate.Value.Month - 1);
							recordSet.SetValue("Erstmals", MibelixProcs.ConvDate2Hbci(this.dtErstmalig.SelectedDate.Value));
							recordSet.SetValue("Letztmals", this.chkLetztmals.IsChecked.Value ? MibelixProcs.ConvDate2Hbci(this.dtLetztmalig.SelectedDate.Value) : "0");
							if (this.chkAnpassung.IsChecked.Value)
							{
								sAnpassung = string.Concat(new object[]
								{
									this.txtAnpassung.Text,
									"\t",
									this.cboPcnt.SelectedIndex,
									"\t",
									this.cboZuAb.SelectedIndex,
									"\t",
									this.txtAnzahl.Text,
									"\t",
									this.cboEinheit.SelectedIndex
								});
							}
							recordSet.SetValue("Anpassung", sAnpassung);
							recordSet.SetValue("Individuell", this.clsEdit.Individuell);
						}
						recordSet.SetValue("Notiz", this.txtNotizen.Text);
						recordSet.Update();
					}
				}
				result = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "ChangeBudget");
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Returns the ID of the first row of this category whose Betrag evaluates to zero, or 0 if
		/// none exists; SaveBudget treats 0 as "append a new row".
		/// </summary>
		private int HasNullEintrag()
		{
			using (Db.RecordSet recordSet = new Db.RecordSet("Select * from Planung where KatID = " + this.clsEdit.KatID, User.Db))
			{
				recordSet.MoveFirst();
				while (!recordSet.EOF)
				{
					if (MibelixProcs.BetragWert(recordSet.GetValue("Betrag")) == 0.0)
					{
						return recordSet.GetLong("ID");
					}
					recordSet.MoveNext();
				}
			}
			return 0;
		}

		private void grdKat_GridClicked(int Row, int ID)
		{
			this.clsEdit.KatID = ID;
		}

		/// <summary>
		/// DialogResult is set only after a successful save; on failure the dialog stays open for
		/// correction, and cancel closes without setting it.
		/// </summary>
		private void tbUnten_Click(string key)
		{
			if (key == "ok")
			{
				if (this.Save())
				{
					base.DialogResult = new bool?(true);
					base.Close();
					return;
				}
			}
			else if (key == "cancel")
			{
				base.Close();
			}
		}

		private void chkLetztmals_Click(object sender, RoutedEventArgs e)
		{
			this.dtLetztmalig.IsEnabled = this.chkLetztmals.IsChecked.Value;
		}

		private void chkAnpassung_Click(object sender, RoutedEventArgs e)
		{
			this.EnableAnpassung(this.chkAnpassung.IsChecked.Value);
		}

		/// <summary>
		/// The one-time index relabels the date as "am" and forces the end date and adjustment off
		/// and disabled; other indexes enable them. The last index also disables the amount,
		/// because its values are entered in the individual schedule.
		/// </summary>
		private void cboTurnus_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.cboTurnus.SelectedIndex == 0)
			{
				this.lblErstmalig.Content = "am";
				this.txtBetrag.IsEnabled = true;
				this.chkLetztmals.IsChecked = new bool?(false);
				this.chkLetztmals.IsEnabled = false;
				this.chkAnpassung.IsEnabled = false;
				this.lblAnpassung.IsEnabled = false;
				if (this.chkAnpassung.IsChecked.Value)
				{
					this.EnableAnpassung(false);
				}
				this.chkAnpassung.IsChecked = new bool?(false);
			}
			else
			{
				this.lblErstmalig.Content = "erstmalig";
				this.txtBetrag.IsEnabled = true;
				this.chkLetztmals.IsEnabled = true;
				this.chkAnpassung.IsEnabled = true;
				this.lblAnpassung.IsEnabled = false;
			}
			if (this.cboTurnus.SelectedIndex == this.cboTurnus.Items.Count - 1)
			{
				this.txtBetrag.IsEnabled = false;
			}
		}

		/// <summary>
		/// frmBudgetIndividuell works on clsEdit; on OK its Data replaces clsEdit and the combo
		/// jumps to the individual index, which fires SelectionChanged and disables the amount.
		/// </summary>
		private void btnIndividuell_Click(object sender, RoutedEventArgs e)
		{
			frmBudgetIndividuell frmBudgetIndividuell = new frmBudgetIndividuell(this.clsEdit);
			frmBudgetIndividuell.ShowDialog();
			if (frmBudgetIndividuell.DialogResult.Value)
			{
				this.clsEdit = frmBudgetIndividuell.Data;
				this.cboTurnus.SelectedIndex = this.cboTurnus.Items.Count - 1;
			}
		}

		/// <summary>
		/// DoPreviewKeyDown gets the key first; otherwise CheckIsNumber decides whether it is
		/// blocked. txtAnzahl_PreviewKeyDown differs only in passing false.
		/// </summary>
		private void txtBetrag_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (clsBudget.DoPreviewKeyDown(sender, e))
			{
				e.Handled = true;
				return;
			}
			e.Handled = clsBudget.CheckIsNumber(((MibelixTextBox)sender).Text, e.Key, e, true);
		}

		private void txtAnzahl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (clsBudget.DoPreviewKeyDown(sender, e))
			{
				e.Handled = true;
				return;
			}
			e.Handled = clsBudget.CheckIsNumber(((MibelixTextBox)sender).Text, e.Key, e, false);
		}

		/// <summary>
		/// Rewrites the amount through FormatBetragOut when the field loses focus;
		/// txtAnpassung_LostFocus does the same for the adjustment value.
		/// </summary>
		private void txtBetrag_LostFocus(object sender, RoutedEventArgs e)
		{
			this.txtBetrag.Text = MibelixProcs.FormatBetragOut(this.txtBetrag.Text);
		}

		private void txtAnpassung_LostFocus(object sender, RoutedEventArgs e)
		{
			this.txtAnpassung.Text = MibelixProcs.FormatBetragOut(this.txtAnpassung.Text);
		}

		private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
