/*
 * Shows a dialog listing the banks that have orders queued for sending, and lets the user untick
 * banks or pick another security medium or TAN method per bank. `zeige` decides from the option
 * flags whether to show the dialog at all, then fills the grid through `zeigeDaten`, which calls
 * `zeigeMedien` to build each row's combo choices from the bank database. A combo change reaches
 * `SetMedium`, which rewrites the in-memory `Global.BankSend` entry, the bank record and the
 * linked account records. On OK, `Ok` zeroes the order count of every unticked bank and returns
 * whether any bank stays ticked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Send;

public partial class frmSendeListe : Window
{
	// Spaltenvereinbarungen
	const int COL_CHECK  = 0;
	const int COL_AUFTRG = 1;
	const int COL_INSTIT = 2;
	const int COL_MEDIUM = 3;
	const int COL_SUMZAH = 4;
	const int COL_SUMLAS = 5;

	/// <summary>
	/// Static because `zeige` fills it before the dialog instance exists; `zeigeDaten` passes it to
	/// every BPD load.
	/// </summary>
	static string mPathAppData;
	/// <summary>
	/// Set only by `Ok`, so closing through Cancel, Escape or the window frame leaves it false and
	/// `zeige` reports that nothing should be sent.
	/// </summary>
	bool   mbResult   = false;
	bool   mbNoClick  = false;

	public frmSendeListe()
	{
		InitializeComponent();
		Owner = Global.Owner;

		// The background image comes from a URI stored in the settings, so that value must parse
		// as an absolute `Uri` or the constructor throws.
		BitmapImage imgSource   = new BitmapImage();

		imgSource.BeginInit();
		imgSource.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.ImageFrmSende));
		imgSource.EndInit();
		imgBack.Source = imgSource;
		imgBack.Stretch = Stretch.Fill;
	}

	private void cmdCancel_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		// A positive `AktivKontoId` marks the single-account mode named in the label. Hiding
		// `chkShow` here also stops `Window_Unloaded` from changing the prompt flags in that mode.
		if (Global.AktivKontoId > 0)
		{
			lblBasis.Visibility = Visibility.Visible;
			lblBasis.Text = "Sie nutzen die Basis-Version und können nur Aufträge für folgendes Konto versenden: "
							+ Global.Konten.ItemByID(Global.AktivKontoId).KontoName;
			
			chkShow.Visibility = Visibility.Collapsed;;
		}
		else
		{
			lblBasis.Visibility = Visibility.Collapsed;
		}

	}

	private void cmdOk_Click(object sender, RoutedEventArgs e)
	{
		Ok();
	}

	private void grdDaten_CBSelectionChanged(int row, int col, int ID)
	{
		if (mbNoClick)
			return;

		Log.Add(" cboMedium_Click für Row = " + row);
		// The grid row stores the `Global.BankSend` index, and the medium list is keyed by that
		// index, not by the row number.
		int i = grdDaten.GetRowData(row);
		colMedien medien = grdDaten.GetRowDataAsObject(i) as colMedien;
		if (medien == null)
		{
			Log.Add("medien = null");
			return;
		}

		// The combo item ID is the index into `medien.Medien`, because `zeigeMedien` builds each
		// `CBItem` with its list position.
		SetMedium(ID, medien);
	}

	void Ok()
	{
		int AuftragsRow = 0;

		mbResult = false;

		// Both loops share `AuftragsRow` and it is never reset, so this relies on the grid rows
		// being in the same order as `Global.BankSend`, as `zeigeDaten` writes them. Example: with
		// three banks and row 1 unticked, r = 1 stops at row 1 and sets
		// `BankSend.Items[1].AnzAuftr` to 0, and r = 2 resumes the scan at row 1.
		for (int r = 0; r < Global.BankSend.Count; r++)
		{
			while (AuftragsRow < grdDaten.Rows)
			{
				if (grdDaten.GetRowData(AuftragsRow) == r)
				{
					if (grdDaten.GetText(AuftragsRow, COL_CHECK) == "True")
						mbResult = true;
					else
						Global.BankSend.Items[r].AnzAuftr = 0;

					break;
				}

				AuftragsRow++;
			}
		}

		Close();
	}

	public static bool zeige(bool bMultiMedien )
	{
		try
		{
			mPathAppData = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PfadAppData);

			bool bShow = MibelixOption.GetFlag(MibelixOption.mibelixFlags.SENDENACHFRAGEN);

			// If multiple media are possible, the prompt is off and `QUIETMULTIMEDIA` is set, the
			// list is shown this time. The flags are then switched so the prompt stays on for
			// later sends.
			if (bMultiMedien
					& (! bShow))
			{
				if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.QUIETMULTIMEDIA))
				{
					bShow = true;
					MibelixOption.SetFlag(MibelixOption.mibelixFlags.QUIETMULTIMEDIA, false);
					MibelixOption.SetFlag(MibelixOption.mibelixFlags.SENDENACHFRAGEN, true);
				}

			}

			// In single-account mode the list is always shown, whatever the flags say.
			if (bShow
				|| Global.AktivKontoId > 0)
			{
				frmSendeListe frmDlg;

				// die Auswahl
				Log.Add("Sendeliste anzeigen");
				frmDlg = new frmSendeListe();
				frmDlg.chkShow.IsChecked = true;

				frmDlg.zeigeDaten();

				frmDlg.ShowDialog();
				// True only when OK was used and at least one bank stayed ticked.
				return frmDlg.mbResult;
			}
			else
				// direkt senden
				return true;
		}
		catch (Exception ex)
		{
			// An error here returns false, so the caller does not send.
			MessageBox.Show(ex.ToString(), "frmSendeListe.zeige");
			return false;
		}
	}

	void zeigeDaten()
	{
		try
		{
			int GridRow = 0;
			long lastPos;
			MibelixBPD bpd = new MibelixBPD();

			grdDaten.Init(MibelixGridBase.eModus.SendListe );

			for (int BankIndex = 0; BankIndex < Global.BankSend.Count; BankIndex++)
			{
				// The grid grows by one row per bank, so row index equals `BankSend` index.
				grdDaten.Rows = GridRow + 1;

				clsBank bank = Global.BankSend.Items[BankIndex];
				
				grdDaten.SetText(GridRow, COL_CHECK, "True" );

				grdDaten.SetText(GridRow, COL_AUFTRG, bank.AnzAuftr.ToString());

				grdDaten.SetText(GridRow, COL_INSTIT, bank.BankName);
				// This comparison depends on the enum order: BPD data is loaded only for modes
				// declared before `EBICS_27`. The same `bpd` object is reused for every bank.
				if (bank.Modus < HbSecModus.EBICS_27)
					bpd.Load(bank.BLZ, bank.HBCIVersion, mPathAppData, true, false);

				grdDaten.SetText(GridRow, COL_SUMZAH, MibelixProcs.Betrag2String(bank.Zahl));
				grdDaten.SetText(GridRow, COL_SUMLAS, MibelixProcs.Betrag2String(bank.Last));

				colMedien medien = new colMedien();
				zeigeMedien(BankIndex, bank.BankID, GridRow, bpd, medien);

				// The index stored here is what `Ok` and `grdDaten_CBSelectionChanged` use to find
				// the bank and its medium list.
				grdDaten.SetRowData(GridRow, BankIndex );
				grdDaten.SetRowDataAsObject(BankIndex, medien );

				lastPos = GridRow;
				GridRow++;
			}

			bpd = null;

			grdDaten.RowVirtualization = false;
			grdDaten.SetItemSource(false);
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, "frmSendeListe.zeigeDaten");
		}
	}

	void zeigeMedien(int BankNr, int AktivBankId, int GridRow, MibelixBPD bpd, colMedien medien)
	{
		string[] pos;
		string MedienStr;
		clsBank BankItem = Global.BankSend.Items[BankNr];
		Log.Add("  zeigeMedien für " + BankItem.BankID + " / " + BankItem.BankName);

		// PayPal and screen-scraping banks get one fixed entry and no database lookup.
		if (BankItem.Modus == HbSecModus.EBICS_PPUPC)
		{
			AddMedium(clsMedium.eTyp.Medium, BankItem.BankID, BankNr, "PayPal", "", medien);
		}
		else if (BankItem.Modus == HbSecModus.SCREENSCRAPEPIN_TAN
				|| BankItem.Modus == HbSecModus.SCREENSCRAPEINCL_KK)
		{
			AddMedium(clsMedium.eTyp.Medium, BankItem.BankID, BankNr, "Screenscraping", "", medien);
		}
		else
		{
			// `Medien` holds tab-separated bank IDs. A single entry, an empty string or "-" means
			// the bank has only its own record, so its permitted TAN methods are offered instead.
			MedienStr = BankItem.Medien;

			if (!String.IsNullOrEmpty(MedienStr)
				&& MedienStr != "-")
			{
				pos = MedienStr.Split('\t');

				if (pos.Length == 1)
				{
					LeseTANVerf(BankItem.BankID, BankNr, bpd, medien);
				}
				else
				{
					for (int i = 0; i < pos.Length; i++)
					{
						LeseMedium(MibelixProcs.StringToInt(pos[i]), BankNr, bpd, medien);
					}

				}
			}
			else
			{

				LeseTANVerf(BankItem.BankID, BankNr, bpd, medien);
			}
		}

		// If nothing was found, the bank's own record is used as the single choice.
		if (medien.Count == 0)
			LeseMedium(AktivBankId, BankNr, bpd, medien);

		if (medien.Count > 0)
		{
			CBItem[] items = new CBItem[medien.Count];
			// When several entries match, the last one wins. Example: `Medien` = "12\t15" with
			// `AktivBankId` 15 gives entries 0 (bank 12) and 1 (bank 15), so the preset is 1.
			int iPreset = 0;		// Default, falls was nicht passt

			for (int i = 0; i < medien.Count; i++)
			{
				clsMedium m = medien.Medien[i];
				items[i] = new CBItem(i, m.Name);

				if (m.Typ == clsMedium.eTyp.Medium)
				{
					if (AktivBankId == medien.Medien[i].BankId)
					{
						iPreset = i;
					}
				}
				else
				{
					if (BankItem.TANVerf == m.TANVerf)
					{
						iPreset = i;
					}
				}
			}

			grdDaten.SetCBItems(GridRow, COL_MEDIUM, items, iPreset);
		}
	}

	void LeseMedium(int BankID, int BankSendNr, MibelixBPD bpd, colMedien medien)
	{
		string sMedium;
		string sTANVerf;
		// Adds nothing if no bank record has this ID.
		RecordSet rsBank = new RecordSet();

		if (clsDb.SucheBankByID(BankID, rsBank))
		{
			sTANVerf = rsBank.GetValue("TANVerfahren");
			sMedium = MakeMediumName(rsBank.GetValue("MediumName"),
										(HbSecModus)rsBank.GetLong("Sicherheitsmodus"),
										(HbMedium)rsBank.GetLong("Sicherheitsmedium"),
										bpd, sTANVerf);

			string KundenID = rsBank.GetValue("KundenID");
			AddMedium(clsMedium.eTyp.Medium, BankID, BankSendNr, sMedium, sTANVerf, medien, KundenID);

		}

		rsBank.Close();
		rsBank = null;
	}

	void LeseTANVerf(int BankID, int BankSendNr, MibelixBPD bpd, colMedien medien)
	{
		RecordSet rsBank = new RecordSet();

		if (clsDb.SucheBankByID(BankID, rsBank))
		{
			// TAN-method choices are built only for records whose `Sicherheitsmodus` is 2. Other
			// records add nothing here.
			if (rsBank.GetLong("Sicherheitsmodus") == 2)
			{
				string vTANVerf = rsBank.GetValue("TANVerfErlaubt");

				if (vTANVerf == "")
				{
					AddMedium(clsMedium.eTyp.TANVerf, BankID, BankSendNr, "PIN/TAN", "", medien);
				}
				else
				{
					// `TANVerfErlaubt` is a colon-separated list. Only three-character codes
					// become entries, so "abc:de:fgh" yields two.
					string[] vTANVerfs = vTANVerf.Split(':');

					foreach (var vtan in vTANVerfs)
					{
						if (vtan is string s && s.Length == 3)
						{
							AddMedium(clsMedium.eTyp.TANVerf, BankID, BankSendNr, "PIN/TAN: " + bpd.TANVerfName(s), s, medien);
						}
					}
				}
			}

			rsBank.Close();
			rsBank = null;
		}
	}

	/// <summary>
	/// `KundenID` appears only in the log; `clsMedium` has no field for it.
	/// </summary>
	void AddMedium(clsMedium.eTyp Typ, int BankID, int BankSendNr, string sName, string TANVerf,
					colMedien medien, string KundenID = "")
	{
		Log.Add("    AddMedium " + BankID + " / " + sName + " / KID=" +KundenID);
		clsMedium m = new clsMedium();

		m.Typ = Typ;
		m.BankId = BankID;
		m.BankSendNr = BankSendNr;
		m.Name = sName;
		m.TANVerf = TANVerf;

		medien.Medien.Add(m);
	}

	/// <summary>
	/// es wurde oben im grid nach einem Medium oder TANVerf gewählt!
	/// </summary>

	void SetMedium(int MediumNr, colMedien medien)
	{
		try
		{
			int altID;
			int BankSendNr;
			int KontoID;			// Konto-DB-ID
			HbSecModus modus;
			string OldKundenID;
			bool gUserSave = false;
			KontoDaten AktKonto;
			RecordSet rsBank = new RecordSet();
			RecordSet rsKonto = new RecordSet();

			Log.Add(" SetMedium " + MediumNr + " Medien.Count = " + medien.Count);


			// `MediumNr` is the list index (see `zeigeMedien`). The bank record looked up next is
			// the chosen one, not the row's current bank.
			clsMedium medium = medien.Medien[MediumNr];

			BankSendNr = medium.BankSendNr;

			if (clsDb.SucheBankByID(medium.BankId, rsBank))
			{
				clsBank bankItem = Global.BankSend.Items[BankSendNr];
				if (bankItem != null)
				{
					altID = bankItem.BankID;

					if (medium.Typ == clsMedium.eTyp.TANVerf)
					{
						Log.Add("  Nur TAN-Verfahren");

						// A TAN-method choice changes only the stored method of the chosen bank
						// record, and only when it differs.
						if (medium.TANVerf != rsBank.GetValue("TANVerfahren"))
						{
							bankItem.TANVerf = medium.TANVerf;
							Log.Add("  Neues TAN-Verfahren = " + medium.TANVerf);
							rsBank.SetValue("TANVerfahren", medium.TANVerf);
							rsBank.Update();
						}

						return;
					}
					else
					{

						// Re-selecting the medium already in use changes nothing.
						if (bankItem.BankID == medium.BankId)
						{
							Log.Add("  Gleiche ID angeklickt: " + bankItem.BankID);
							return;
						}

						// den BankSendItem die Werte für die neue ID zuweisen
						modus = bankItem.Modus;
						OldKundenID = bankItem.KundenID;

						Log.Add("  oldKundenID = " + OldKundenID);
						bankItem.BankID = medium.BankId;
						bankItem.Medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
						bankItem.Modus = (HbSecModus)rsBank.GetLong("Sicherheitsmodus");
						bankItem.MediumName = rsBank.GetValue("MediumName");
						Log.Add("  MediumName = " + bankItem.MediumName);
						bankItem.KundenID = rsBank.GetValue("KundenID");
						Log.Add("  newKundenID = " + bankItem.KundenID);

						// For a PIN/TAN target, the TAN method comes from the first list entry for
						// that bank. It is written back to the record only if the previous mode
						// was also PIN/TAN; otherwise it is set in memory only.
						if (bankItem.Modus == HbSecModus.PINTAN)
						{
							foreach (var m in medien.Medien)
							{
								if (m.BankId == medium.BankId)
								{
									if (modus == HbSecModus.PINTAN)
									{
										if (m.TANVerf != rsBank.GetValue("TANVerfahren"))
										{
											bankItem.TANVerf = m.TANVerf;
											Log.Add("  TAN-Verfahren = " + m.TANVerf);
											rsBank.SetValue("TANVerfahren", m.TANVerf);
											rsBank.Update();
										}
									}
									else
									{
										bankItem.TANVerf = m.TANVerf;
									}

									break;
								}
							}
						}

						if (altID != bankItem.BankID)
						{
							// Per-user storage requires a logged-in user name and the
							// `MEDIENWAHLMERKEN` function. Without them, the account's `BankID`
							// column is overwritten directly.
							if (UserSave.Name != "")
								gUserSave = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.MEDIENWAHLMERKEN, false);

							for (int p = 0; p < bankItem.Konten.Count; p++)
							{
								KontoID = bankItem.Konten[p].KontoID;

								if (clsDb.SucheKontoByID(KontoID, rsKonto))
								{
									if (gUserSave)
									{
										// neue Bankdaten beim Konto speichern
										if (modus == HbSecModus.EBICS_27
											&& bankItem.Modus == HbSecModus.EBICS_27)
										{
											// EBICS ohne Medium Änderung
											MedienUserClear(bankItem.BankID, rsKonto);
										}
										else
										{
											MedienUserSave(bankItem.BankID, rsKonto);
										}
									}
									else
									{
										rsKonto.SetLong("BankID", bankItem.BankID);
										rsKonto.Update();
									}
								}

								rsKonto.Close();

								// BankID auch im Konten-Array neu eintragen!
								AktKonto = Global.Konten.ItemByID(KontoID);
								AktKonto.BankID = bankItem.BankID;
								if (AktKonto.KundenID == OldKundenID)
									AktKonto.KundenID = bankItem.KundenID;

								AktKonto = null;
							}
						}
					}
				}


				rsBank.Close();
				rsBank = null;

			}
			else
			{
				Log.Add("Bank nicht gefunden: " + medium.BankId);
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.ToString(), "SendeListe.SetMedium");
		}
	}

	bool HasMedien(int BankNr)
	{
		clsBank bankItem = Global.BankSend.Items[BankNr];

		if (bankItem.Medien == ""
				||	bankItem.Medien == "-")
		{
		}
		else
		{
			string[] pos = bankItem.Medien.Split('\t');
			if (pos.Length > 1)
				return true;

			if (pos[0] != bankItem.BankID.ToString())
				return true;
		}

		return false;
	}

	/// <summary>
	/// Builds the combo text from the mode, the medium and the stored name. Example: PIN/TAN with a
	/// TAN method that has no BPD name and `MediumName` "Karte" gives "PIN/TAN Karte".
	/// </summary>
	string MakeMediumName(string MediumName, HbSecModus Modus, HbMedium Medium, MibelixBPD bpd, string TANVerf = "")
	{
		string rText = "";

		if (Modus == HbSecModus.PINTAN)
		{
			if (bpd.TANVerfName(TANVerf) == "")
				rText = "PIN/TAN";
			else
				rText = "PIN/TAN: " + bpd.TANVerfName(TANVerf);
		}
		else if (Modus == HbSecModus.EBICS_27)
		{
			switch (Medium)
			{
				case HbMedium.EBICSSIGDATEI:
					rText = "EBICS mit Sicherheitsdatei";
					break;

				case HbMedium.EBICSCHIPPKW:
					rText = "EBICS mit Chipkarte";
					break;
			}
		}
		else if (Modus == HbSecModus.SCREENSCRAPEPIN_TAN)
		{
			rText = "PIN/TAN über Screenscraping";
		}
		else
		{
			switch (Medium)
			{
				case HbMedium.HBCIDATEI:
					rText = "Sicherheitsdatei";
					break;

				case HbMedium.HBCICHIPPKW:
					rText = "HBCI-Chipkarte";
					break;
			}
		}

		if (MediumName == "")
			return rText;
		else
			return rText + " " + MediumName;
	}

	/// <summary>
	/// `BenutzerMedien` holds tab-separated "user:bankID" entries. Example with user U and `BankID`
	/// 7: "U:3\tV:5" becomes "U:7\tV:5", while for user W it becomes "U:3\tV:5\tW:7". The trailing
	/// colon in the prefix test keeps user U from matching "UX:".
	/// </summary>
	void MedienUserSave(int BankID, RecordSet rsKonto )
	{
		string[] pos;
		string Medien;
		long j;
		bool Geaendert = false;

		Medien = rsKonto.GetValue("BenutzerMedien");

		if (Medien == "" )
		{
			Medien = UserSave.Name + ":" + Convert.ToString(BankID);
		}
		else		// im vorhan. Konto
		{
			pos = Medien.Split('\t');

			for (j = 0; j < pos.Length; j++)
			{
				if (pos[j].StartsWith(UserSave.Name + ":"))
				{
					pos[j] = UserSave.Name + ":" + BankID.ToString();
					Geaendert = true;
				}
			}

			Medien = String.Join("\t", pos);

			if (!Geaendert)
			{
				// neuer Benutzer für Konto noch unbekannt
				Medien = Medien + "\t" + UserSave.Name + ":" + BankID.ToString();
			}

		}

		Log.Add("MedienUserSave: " + Medien);

		rsKonto.SetValue("BenutzerMedien", Medien);
		rsKonto.Update();
	}

	/// <summary>
	/// Sets the bank directly on the account and drops all per-user choices.
	/// </summary>
	void MedienUserClear(int BankID, RecordSet rsKonto )
	{
		rsKonto.SetLong("BankID", BankID);
		rsKonto.SetValue("BenutzerMedien", "");
		rsKonto.Update();
	}

	private void Window_Unloaded(object sender, RoutedEventArgs e)
	{
		// `chkShow` is hidden in single-account mode, so the flags change only when the user can
		// see the box and unticks it.
		if (chkShow.Visibility == Visibility.Visible)
		{
			if (!chkShow.IsChecked.Value)
			{
				MibelixOption.SetFlag(MibelixOption.mibelixFlags.SENDENACHFRAGEN, false);
				MibelixOption.SetFlag(MibelixOption.mibelixFlags.QUIETMULTIMEDIA, false);
			}
		}
	}

	private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key == Key.Enter)
		{
			// Marking the key as handled stops further processing of Enter after `Ok` has run.
			e.Handled = true;
			Ok();
		}
		else if (e.Key == Key.Escape)
		{
			// Escape closes without `Ok`, so `mbResult` stays false.
			Close();
		}
	}

	// hier stehen die möglichen Medien
	class colMedien
	{
		public List<clsMedium> Medien = new List<clsMedium>();
		public int Count
		{
			get { return Medien.Count; }
		}
	}


	// für jede Zeile der Gruppentabelle gibt es in der Liste grdDaten.RowData ein clsMedien !
	class clsMedium
	{
		public enum eTyp
		{
			Medium,
			TANVerf
		}
		public eTyp Typ;
		public int BankSendNr;
		public int BankId;
		public string Name;
		public string TANVerf;
	}
}
