/*
 * Hosts the program's main window and routes every page change and ribbon, menu, dock and
 * account-list command. The constructor checks the database setting and single-instance rule, sets
 * up Global.Comm and starts the update check, then shows the start page with the side column and
 * ribbon collapsed. Window_Loaded restores the window position, runs the update check, wizard and
 * user setup, and FirstPage later picks the first real page. Commands reach pages through
 * ribbon_Click, GotoPage and NavigateToPage, which check licensed functions and rights before
 * calling fraMain.Navigate. fraMain_Navigated then calls ShowPage, which keeps Global.CurrentPage,
 * mCurrentPage, the menus and the account list in step. The archive, backup, import and SQL
 * conversion dialogs close, replace or reopen User.Db and usually run User.Init again afterwards.
 */
namespace Mibelix.Banco.Exe
{
	#region Using directives
	using Mibelix.Banco.Archiv;
	using Mibelix.Banco.Auswertung;
	using Mibelix.Banco.Backup;
	using Mibelix.Banco.Charts;
	using Mibelix.Banco.Comm;
	using Mibelix.Banco.DockControls;
	using Mibelix.Banco.Exe.Pages;
	using Mibelix.Banco.Export;
	using Mibelix.Banco.Import;
	using Mibelix.Banco.Login;
	using Mibelix.Banco.Option;
	using Mibelix.Banco.Print;
	using Mibelix.Banco.Procs;
	using Mibelix.Banco.Secure;
	using Mibelix.Banco.Serialize;
	using Mibelix.Banco.SQLConvert;
	using Mibelix.Banco.WpfControls;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Effects;
	using System.Windows.Navigation;
	using System.Windows.Threading;
	using mibelixOption = Mibelix.Banco.Option.MibelixOption;
	using pageZahlung = Mibelix.Banco.Exe.Pages.pageZahlung;
	#endregion
	public partial class MainWindow : Window
	{
		/********************************************************************
		 * Öffentliche Deklarationen
		 ********************************************************************/

		#region MibelixRibbon
		mibelixOption.mibelixPages mCurrentPage = mibelixOption.mibelixPages.none;
		/// <summary>
		/// Set whenever startup is abandoned; Window_Closing checks it, so a window closed during
		/// startup skips PageClosing, saving its position and Global.Programmende.
		/// </summary>
		Boolean mCancelLoad = false;
		/// <summary>
		/// Set only by CloseByUpdate and passed to Global.Programmende when the window closes.
		/// </summary>
		Boolean mCloseByUpdate = false;
		/// <summary>
		/// Set by FirstPage; fraMain_Navigated clears the back history on the next completed
		/// navigation and then resets the flag, so only that one navigation loses its history.
		/// </summary>
		Boolean mFirstPage = false;

		/// <summary>
		/// The startup steps run in a fixed order: settings check, log reset, single-instance
		/// check, Comm creation, update check, InitializeComponent, Global.Init, then the start
		/// page. Any exception is shown in a message box and leaves the window partly built.
		/// </summary>
		public MainWindow()
		{
			try
			{
				// Registered before anything else, so later exceptions on this dispatcher go to
				// OnDispatcherUnhandledException, which marks them handled instead of letting them
				// end the process.
				this.Dispatcher.UnhandledException += OnDispatcherUnhandledException;

				String SettDb = MibelixOption.GetSetting(mibelixOption.mibelixSettings.DbPfad);
				// With no database path configured the process exits with code 0 before the log is
				// reset or any control exists; mCancelLoad is set first.
				if (string.IsNullOrEmpty(SettDb))
				{
					mCancelLoad = true;
					Environment.Exit(0);
					return;
				}

				// The log is emptied here, so each run's log starts at this point.
				Log.ClearLog();
				Log.Add("Start MainWindow");

				// IsAppRunning shows its own message and requests shutdown; here the constructor
				// only marks the load as cancelled and stops before InitializeComponent.
				if (IsAppRunning())
				{
					mCancelLoad = true;
					return;
				}

				clsFramework.Check();

				// Comm initialisieren
				Log.Add("Comm initialisieren");
				// Global.Comm must exist before Window_Loaded, FirstPage, DoExport, DoSql and
				// DoImport read Global.Comm.User.
				Global.Comm = new GardaRia();

				clsUpdate.StartCheckAutoUpdate();

				// Log version number
				Log.Add("Version BanCo = " + Mibelix.Banco.Option.MibelixOption.GetSetting(mibelixOption.mibelixSettings.BanCoSetting));
				Log.Add("Version Exe   = " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

				Assembly assembly = Assembly.GetExecutingAssembly();
				// The file version comes from the assembly file on disk and is logged next to the
				// assembly version above; the two values can differ.
				FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
				Log.Add("VersionExeFile= " + fileVersionInfo.FileVersion);

				Log.Add("InitializeComponent");
				// InitializeComponent creates the named elements (mainMenu, ribbon, colLeft,
				// fraMain and others), so it must run before any of them is used below.
				this.InitializeComponent();
				// Global.MainWin is set only after the controls exist; Window_Loaded later calls
				// ShowUpgrade through it.
				Global.MainWin = this;
				Log.Add("Init");
				Global.Init();
				mainMenu.Click += new MibelixMainMenu.ClickDel(Menu_Click);
				Log.Add("Init Ribbon");
				ribbon.Init(Global.Images);

				// The side column, splitter and ribbon row start at zero. FirstPage later gives
				// the side column its width, and ribbon_MinimizeChanged is the only code in this
				// class that sets a height for the ribbon row again.
				this.colLeft.Width = new GridLength(0);
				this.colSplit.Width = new GridLength(0);
				this.rowRibbon.Height = new GridLength(0);
				this.fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageStart());
			}
			catch (Exception ex)
			{
				MessageBox.Show("Fehler:\n" + ex.ToString(), "BanCo_MainWindow");
			}
		}

		/// <summary>
		/// Reports an exception that no other code caught and keeps the program running. The
		/// version text is built in its own try block, so if reading it fails the report still goes
		/// out with whatever text was read before the failure.
		/// </summary>
		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			string whichVersion = "";
            try
            {
				whichVersion = MibelixOption.GetSetting(mibelixOption.mibelixSettings.BanCoSetting);
				whichVersion = whichVersion + " - " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			catch (Exception)
            {
            }
			// Marking every exception handled means the dispatcher keeps running, even after the
			// message box.
			e.Handled = true;
			string text = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
			Log.Add("Sender: " + sender.ToString());
			Log.Add(text);
			// An exception is only logged if its text contains all three parts. Example: an
			// ArgumentOutOfRangeException whose text mentions TimeSpan and Int32.MaxValue is
			// logged as "TimeSpan-Fehler ignorieren" and shows no message box.
			if (text.Contains("System.ArgumentOutOfRangeException") && text.Contains("TimeSpan") && text.Contains("Int32.MaxValue"))
			{
				Log.Add("TimeSpan-Fehler ignorieren");
			}
			else
			{
				MessageBox.Show(text, "Allgemeiner Fehler in MIBELIX-BanCo " + whichVersion, MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		#endregion

		#region "Events"

		#region mibelixRibbon_Click
		/// <summary>
		/// The key is ignored; only a real page value navigates, so clicks that map to none do
		/// nothing here.
		/// </summary>
		private void Menu_Click(string key, mibelixOption.mibelixPages page)
		{
			if (page != mibelixOption.mibelixPages.none)
			{
				NavigateToPage(page);
			}
		}

		/// <summary>
		/// Content that is not a MibelixPageBase skips ShowPage, but it still goes through the
		/// history clearing below.
		/// </summary>
		private void fraMain_Navigated(object sender, NavigationEventArgs e)
		{
			MibelixPageBase page = e.Content as MibelixPageBase;
			if (page != null)
			{
				ShowPage(page);
			}
			if (mFirstPage)
			{
				// Nach der ersten Seite keinen Zurück-Verlauf behalten
				while (fraMain.NavigationService.CanGoBack)
				{
					fraMain.NavigationService.RemoveBackEntry();
				}
			}
			// The flag is reset after every navigation, so only the first one after FirstPage
			// clears the back history.
			mFirstPage = false;
		}

		/// <summary>
		/// Moves forward only when the frame journal has a forward entry; Zurueck is the matching
		/// backward step.
		/// </summary>
		private void MibelixTopMenu_ClickRight()
		{
			if (fraMain.NavigationService.CanGoForward)
			{
				fraMain.NavigationService.GoForward();
			}
		}

		/// <summary>
		/// Opens a page by its enum value, creating a new page instance for each request. A request
		/// for the page already shown is ignored, except for Zahlung: a fresh payment page is
		/// created unless the current pageZahlung is already in mode neu.
		/// </summary>
		public void NavigateToPage(mibelixOption.mibelixPages page)
		{
            if (page == mCurrentPage)
			{
				if (page == mibelixOption.mibelixPages.Zahlung)
				{
					// Wenn eine Zahlung geöffnet ist und über Hambuch wird erneut die Eingabe aufgerufen, dann
					// soll eine leere Eingabe angezeigt werden. Wird das nicht gemacht, dann kann es bei einer
					// angezeigten Überweisung zu einer Doppeleingabe kommen.
					pageZahlung pgZahlung = Global.CurrentPage as pageZahlung;
					if (pgZahlung != null)
					{
						// Example: the current page is a pageZahlung in mode dauer and Zahlung is
						// requested again, so this test fails and a new, empty pageZahlung is
						// opened. If the current page were in mode neu, the method would return
						// here.
						if (pgZahlung.mFormModus == MibelixZahlform.MibelixZahlModus.neu)
						{
							return;
						}
					}
				}
				else
				{
					return;
				}
			}

			// Most cases first call FunctionAllowed, which itself navigates to pageNotAllowed when
			// the function is not licensed, and then check a right. Only the Auswertung case shows
			// a message of its own when that check fails; the other cases simply do not navigate.
			switch (page)
			{
				// Four enum values lead to the same order page; the false argument selects the
				// non-PDF view that PDFAufträge opens with true.
				case mibelixOption.mibelixPages.Aufträge:
				case mibelixOption.mibelixPages.OffeneAufträge:
				case mibelixOption.mibelixPages.Auftraege:
				case mibelixOption.mibelixPages.TaskSend:
					fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageAuftraege(false));
					break;
				case mibelixOption.mibelixPages.PDFAufträge:
					fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageAuftraege(true));
					break;
				case mibelixOption.mibelixPages.Auswertung:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.AUSWERTUNG))
					{
						// Both rights are required here. Global.pageAusw, when set, is shown again
						// instead of a new page, so it keeps the state it already had.
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightAll(mibelixOption.mibelixRights.Auswertung) && Mibelix.Banco.Option.MibelixOption.Rechte.HasRightAll(mibelixOption.mibelixRights.Statistik))
						{
							if (Global.pageAusw == null )
								fraMain.Navigate(new pageAuswertung());
							else
								fraMain.Navigate(Global.pageAusw);
						}
						else
							MessageBox.Show("Sie besitzen nicht die nötigen Rechte, um Auswertungen zu erstellen.", "Fehlende Rechte");
					}
					break;
				case mibelixOption.mibelixPages.Budgetplanung:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.BUDGET))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightAll(mibelixOption.mibelixRights.Auswertung,true))
						{
							fraMain.Navigate(new pageBudget());
						}
					}
					break;
				case mibelixOption.mibelixPages.Depot:
				case mibelixOption.mibelixPages.DepotListe:
				case mibelixOption.mibelixPages.pgUmsWertpapier:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.DEPOT))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightKonten(true))
						{
							fraMain.Navigate(new pageDepot());
						}
					}
					break;
				case mibelixOption.mibelixPages.DepotChart:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.DEPOTHANDEL))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightKonten(true))
						{
							fraMain.Navigate(new pageDepotChart());
						}
					}
					break;
				case mibelixOption.mibelixPages.DepotKauf:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.DEPOTHANDEL))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightKonten(true))
						{
							fraMain.Navigate(new pageDepotKauf());
						}
					}
					break;
				case mibelixOption.mibelixPages.DepotOrderbuch:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.DEPOTHANDEL))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightKonten(true))
						{
							fraMain.Navigate(new pageDepotOrderBuch());
						}
					}
					break;
				case mibelixOption.mibelixPages.FreistellungKF:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.FREISTELL))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightKonten(true))
						{
							fraMain.Navigate(new pageFreistell());
						}
					}
					break;
				case mibelixOption.mibelixPages.HandyLaden:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.HANDY))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightAll(mibelixOption.mibelixRights.Ueberweisung, true))
						{
							fraMain.Navigate(new pageHandy());
						}
					}
					break;
				// Info does not navigate; it shows the Comm information and updates the message
				// count.
				case mibelixOption.mibelixPages.Info:
					// BanCo-Info
					Global.Comm.ShowInfos();
					clsAnzeige.ZeigeAnzahlNachrichten();
					break;
				case mibelixOption.mibelixPages.KIM:
					clsHbSubs.zeigeKIM();
					break;
				case mibelixOption.mibelixPages.Konten:
				case mibelixOption.mibelixPages.Zusatz:
				case mibelixOption.mibelixPages.Kontenverwaltung:
				case mibelixOption.mibelixPages.NeueVerwaltungKonten:
					if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightKonten(true))
					{
						fraMain.Navigate(new pageKontenverwaltung());
					}
					break;
				case mibelixOption.mibelixPages.Kontoauszüge:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.KTOAUSZ))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Auswertung, true))
						{
							fraMain.Navigate(new pageKontoauszuege());
						}
					}
					break;
				case mibelixOption.mibelixPages.Kundenmeldung:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.KUNDENMELDUNG))
					{
						fraMain.Navigate(new pageKundenmeldung());
					}
					break;
				case mibelixOption.mibelixPages.LastschAbbuchungen:
				case mibelixOption.mibelixPages.LastschriftMandate:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.LASTAKT))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Ueberweisung, true))
						{
							fraMain.Navigate(new pagePlanung(true));
						}
					}
					break;
				case mibelixOption.mibelixPages.LastschriftGeplant:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.LASTPLAN))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Ueberweisung, true))
						{
							fraMain.Navigate(new pagePlanung(false));
						}
					}
					break;
				case mibelixOption.mibelixPages.Rechnungen:
				case mibelixOption.mibelixPages.umsRechnungen:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.RECHNUNG))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Ueberweisung, true))
						{
							fraMain.Navigate(new pageRechnung());
						}
					}
					break;
				case mibelixOption.mibelixPages.Sammelaufträge:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.SAMMEL))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Ueberweisung, true))
							fraMain.Navigate(new pageSammelauftraege());
					}
					break;
				case mibelixOption.mibelixPages.Suche:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.SUCHE))
					{
						fraMain.Navigate(new pageSuche());
					}
					break;
				case mibelixOption.mibelixPages.Umsätze:
				case mibelixOption.mibelixPages.UmsatzUms:
				case mibelixOption.mibelixPages.pageUmsatz:
				case mibelixOption.mibelixPages.pageUmsatzakt:
				case mibelixOption.mibelixPages.pageUmsatzkredit:
				case mibelixOption.mibelixPages.pgUmsätze:
				case mibelixOption.mibelixPages.pgSparbrief:
					if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Auswertung, true))
					{
						fraMain.Navigate(new pageUmsaetze());
					}
					break;
				case mibelixOption.mibelixPages.Umsatzvorschau:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.UVORS))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Auswertung, true))
						{
							fraMain.Navigate(new pageUmsatzvorschau());
						}
					}
					break;
				case mibelixOption.mibelixPages.Übersicht:
					// The overview page is created once, kept in clsPages.pgUebersicht and reused;
					// FirstPage fills the same cache.
					if (clsPages.pgUebersicht == null)
					{
						clsPages.pgUebersicht = new pageUebersicht();
					}
					fraMain.Navigate(clsPages.pgUebersicht);
					break;
				case mibelixOption.mibelixPages.Wiederkehrend:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.WIEDERKEHRZ))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Ueberweisung, true))
						{
							fraMain.Navigate(new pageWiederkehrend());
						}
					}
					break;
				// Payment pages are checked only against the transfer right, not against a
				// licensed function.
				case mibelixOption.mibelixPages.Zahlung:
				case mibelixOption.mibelixPages.pageNeueZahlungNeu:
					if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Ueberweisung, true))
						fraMain.Navigate(new pageZahlung());
					break;
				case mibelixOption.mibelixPages.Zahlungsverkehr:
					if (FunctionAllowed(mibelixOption.mibelixFunctions.UEBANZ))
					{
						if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightOne(mibelixOption.mibelixRights.Ueberweisung, true))
						{
							fraMain.Navigate(new pageZahlungsverkehr());
						}
					}
					break;
				case mibelixOption.mibelixPages.Zugänge:
				case mibelixOption.mibelixPages.NeuerBankKontakt:
					if (Mibelix.Banco.Option.MibelixOption.Rechte.HasRightKonten(true))
					{
						fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageZugaenge());
					}
					break;
			}
			// This runs for every value that got past the same-page test, including values that
			// were denied or have no case here, such as Datei and Verwalten from GetPageFromTitle.
			ribbon.AddAuto(MibelixOption.GetPageTitle(page));
		}

		/// <summary>
		/// Navigates to a page object built by the caller, with no same-page test and no rights
		/// check. GotoPage and FunctionAllowed use this overload, and page.Page supplies the title
		/// passed to ribbon.AddAuto.
		/// </summary>
		public void NavigateToPage(MibelixPageBase page)
		{
			fraMain.Navigate(page);
			ribbon.AddAuto(MibelixOption.GetPageTitle(page.Page));
		}

		/// <summary>
		/// Global.CurrentPage is updated for every page, including the start page. mCurrentPage,
		/// the menus, the background and the account list change only for other pages, so while the
		/// start page is shown mCurrentPage stays none and RefreshKonten does nothing.
		/// </summary>
		private void ShowPage(MibelixPageBase page)
		{
			if (page == null)
				return;
			mibelixOption.mibelixPages newPage = page.Page;

			Global.CurrentPage = page;

			if (page.Page != mibelixOption.mibelixPages.Start)
			{
				// Removing the handler before adding it keeps one subscription when the same page
				// instance is shown again, such as the cached overview page or Global.pageAusw.
				page.KontoChangedEvent -= Page_KontoChangedEvent;
				page.KontoChangedEvent += Page_KontoChangedEvent;

				mCurrentPage = newPage;
				mainMenu.Page = newPage;
				mainDock.Page = newPage;
				page.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.BanCo);

				RefreshKonten();
			}
		}

		/// <summary>
		/// When a page reports a new account, that account becomes the user's active account and
		/// the account list selects it, keeping both in step.
		/// </summary>
		private void Page_KontoChangedEvent(Int32 newId)
		{
			User.SetzeAktivesKonto(newId);
			ktoListe.KontoID = newId;
		}
		#endregion
		#endregion

		#region Allgemeine Funktionen

		#region RefreshKonten
		/// <summary>
		/// Refills the account list for the current page type; it does nothing while mCurrentPage
		/// is none. SelectAlleKonten is passed on unchanged.
		/// </summary>
		public void RefreshKonten(Boolean SelectAlleKonten = true)
		{
			if (mCurrentPage != mibelixOption.mibelixPages.none)
			{
				Log.Add("MainWin: RefreshKonten - FillKontoListe");
				if (ktoListe == null)
				{
					Log.Add("ktoListe == null");
				}
				else
				{
					User.FillKontoListe(ktoListe, mCurrentPage, SelectAlleKonten);
				}
			}
		}
		#endregion

		#region RefreshLayout
		/// <summary>
		/// The window and splitter always get the current BanCo color. Only when byMenu is true are
		/// the ribbon, account list and current page recolored as well.
		/// </summary>
		public void RefreshLayout(Boolean byMenu)
		{
			// Hintergrund
			Brush background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.BanCo);
			this.Background = background;
			splitter.Background = background;
			if (byMenu)
			{
				// Alles neuzeichnen
				ribbon.SetColors();
				ktoListe.SetColors();
				if (Global.CurrentPage != null)
				{
					Global.CurrentPage.Background = background;
					Global.CurrentPage.RefreshLayout();
				}
			}
		}
		#endregion

		#region FirstPage
		/// <summary>
		/// Chooses and opens the first working page. Due invoices take priority, then open manual
		/// orders, then the page named in the WinAfterLogin setting. The flag set first makes
		/// fraMain_Navigated clear the back history after that navigation.
		/// </summary>
		public void FirstPage()
		{
			Log.Add("FirstPage: Start");
			mFirstPage = true;
			Boolean manuellExists = false;
			Boolean rechnungExists = false;
			int width = MibelixProcs.StringToInt(MibelixOption.Setting.MenuWidth);
			// A stored menu width outside 10 to 600 is replaced: a width of 5 or 800 becomes 200,
			// while 350 is kept. BanCoPosWrite stores the width that is read back here.
			if (width < 10 || width > 600)
			{
				width = 200;
			}
			colLeft.Width = new GridLength(width);
			colSplit.Width = new GridLength(10);

			// Open manual orders are checked only when the FREIGABE function is licensed;
			// otherwise manuellExists stays false.
			if (MibelixOption.IsAllowed(mibelixOption.mibelixFunctions.FREIGABE, false))
			{
				Log.Add("InitUser: CheckManuellAufträge");
				manuellExists = clsManuell.CheckManuellAuftraege();
			}
			// The due-invoice check runs only for accounts whose Comm e-mail ends with one
			// particular domain; all others skip it.
			if (Global.Comm.User.EMail.EndsWith("ingenieurbuero.example"))
			{
				Log.Add("InitUser: CheckFaelligeRechnungen");
				rechnungExists = clsRechnung.CheckFaelligeRechnungen();
			}
			else
			{
				Log.Add("InitUser: No CheckFaelligeRechnungen");
			}
			if (rechnungExists)
			{
				Log.Add("InitUser: ToRechnungen");
				fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageRechnung(true));
			}
			else if (!manuellExists)
			{
				// This branch runs only when no manual orders exist. When they do, FirstPage does
				// not navigate at all and mFirstPage stays set until the next navigation.
				String startPage = MibelixOption.GetSetting(mibelixOption.mibelixSettings.WinAfterLogin);
				Log.Add("MainWin: Startfenster=" + startPage);
				// For "Letzte Seite" the stored page title goes through GotoPage, and an unknown
				// title falls back to the overview page. GotoPage also returns true when a known
				// title was then refused for lack of rights. Any other setting value not listed
				// below, including an empty one, also opens the overview page.
				if (startPage == "Letzte Seite")
				{
					String page = MibelixOption.GetSetting(mibelixOption.mibelixSettings.LastPage);
					Log.Add("Page = " + page);
					if (GotoPage(page) == false)
					{
						if (clsPages.pgUebersicht == null)
						{
							clsPages.pgUebersicht = new Mibelix.Banco.Exe.Pages.pageUebersicht();
						}
						fraMain.Navigate(clsPages.pgUebersicht);
					}
				}
				else if (startPage == "Umsätze")
					fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageUmsaetze());
				else if (startPage == "Einzelüberweisung")
					fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageZahlung());
				else if (startPage == "Sammelüberweisung")
					fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageSammelauftraege());
				else if (startPage == "Aufträge")
					fraMain.Navigate(new Mibelix.Banco.Exe.Pages.pageAuftraege(false));
				else
				{
					if (clsPages.pgUebersicht == null)
					{
						clsPages.pgUebersicht = new Mibelix.Banco.Exe.Pages.pageUebersicht();
					}
					fraMain.Navigate(clsPages.pgUebersicht);
				}
			}
		}
		#endregion

		#endregion 'Allgemeine Funktionen

		#region 'Ribbon Funktionen
		#region 'Main Window
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		private void ktoHeader_KontoChanged(int NewKontoId)
		{
			User.SetzeAktivesKonto(NewKontoId);
			// The content is assumed to be an MibelixPageBase; any other content would throw a
			// NullReferenceException here.
			MibelixPageBase page = fraMain.Content as MibelixPageBase;
			page.KontoChanged();
		}

		/// <summary>
		/// Two ribbon captions are first renamed to the internal keys KontoEdit and Zugang so that
		/// they hit those cases. Any key not listed is treated as a page title by GotoPage; its
		/// false result is ignored, so an unknown key does nothing.
		/// </summary>
		private void ribbon_Click(string Key)
		{
			// Austauschen der Keys
			if (Key == "Konten verwalten")
				Key = "KontoEdit";
			if (Key == "Zugänge/Medien")
				Key = "Zugang";

			switch (Key)
			{
				case "Archivierung":
					ArchivOpen();
					break;
				case "Baufi":
					Global.ZeigeBaufi();
					break;
				case "Beenden":
					// Close raises Window_Closing, which can still cancel the close.
					this.Close();
					break;
				case "Benutzer wechseln":
					User.Change(ribbon);
					break;
				case "BenutzerNeu":
					User.Add(ribbon);
					break;
				case "BenutzerEdit":
					User.Edit();
					break;
				case "BenutzerLoeschen":
					User.Delete();
					break;
				case "Daten sichern":
					// The three data commands share DoBackup and differ only in the eModus value
					// passed to it.
					DoBackup(eModus.backup);
					break;
				case "Daten wiederherstellen":
					DoBackup(eModus.restore);
					break;
				case "Umzug":
					DoBackup(eModus.umzug);
					break;
				case "Demo-Daten":
					User.StartDemoDaten(ribbon, true);
					break;
				case "Drucken":
					Drucken();
					break;
				case "Empfänger":
					clsForms.ShowEmpfWindow();
					break;
				case "Export":
					DoExport(false);
					break;
				case "Fernwartung":
					DoFernwartung();
					break;
				case "Freischaltung":
					clsComm.StartWizard();
					break;
				case "Handbuch":
					Global.ZeigeHandbuch();
					break;
				case "Import":
					DoImport("");
					break;
				case "Internet":
					Global.ZeigeHP();
					break;
				case "Kategorien":
					clsForms.ShowKatWindow(0, false);
					break;
				case "Kartenleser":
					clsChipcard.Einrichten();
					break;
				case "Chipkarten":
					clsChipcard.Verwaltung(this);
					break;
				case "Konten abrufen":
					KontenAbrufen();
					break;
				case "KontoNeu":
					clsHbSubs.NeuesKontoNeueBank(0);
					break;
				case "KontoEdit":
					NavigateToPage(mibelixOption.mibelixPages.Konten);
					break;
				case "Kostenstellen":
					clsForms.ShowKostenWindow();
					break;
				case "Layout":
					clsForms.ShowLayout();
					break;
				case "Optionen":
					MibelixOption.ShowOptions(User.IsSqlServer);
					break;
				case "Produktinfo":
					clsForms.ShowInfoWindow();
					break;
				case "Rechte":
					Forms.frmRechte.DoRechteVerwaltung();
					break;
				case "Regeln":
					clsForms.ShowRegelWindow();
					break;
				case "SQLServer":
					DoSql();
					break;
				case "Suche":
					NavigateToPage(mibelixOption.mibelixPages.Suche);
					break;
				case "Sofort-Export":
					DoExport(true);
					break;
				case "Support":
					Global.ZeigeSupport();
					break;
				case "Festgeld":
					Global.ZeigeFestgeld();
					break;
				case "Tagesgeld":
					Global.ZeigeTagesgeld();
					break;
				case "Update":
					clsUpdate.ShowUpdate();
					break;
                case "Zugang":
					NavigateToPage(mibelixOption.mibelixPages.Zugänge);
					break;
				case "Zurück":
					Zurueck();
					break;
				case "Sendeprotokolle":
					clsForms.ShowSendeprotokolle(this);
					break;
				default:
					GotoPage(Key);
					break;
			}
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Stores the maximized state, the current bounds and the side column width for the next
		/// start. The bounds are cast to int, so a Left of 100.7 is stored as 100. The width is
		/// stored as the GridLength text, so a pixel width of 250 becomes "250" and FirstPage can
		/// read it back.
		/// </summary>
		private void BanCoPosWrite()
		{
			if (this.WindowState == WindowState.Maximized)
				MibelixOption.SettAllUser.Pos.IsMaximised = true;
			else
				MibelixOption.SettAllUser.Pos.IsMaximised = false;
			MibelixOption.SettAllUser.Pos.Left = (int)this.Left;
			MibelixOption.SettAllUser.Pos.Top = (int)this.Top;
			MibelixOption.SettAllUser.Pos.Width = (int)this.Width;
			MibelixOption.SettAllUser.Pos.Height = (int)this.Height;
			MibelixOption.Setting.MenuWidth = this.colLeft.Width.ToString();
		}

		/// <summary>
		/// Restores the saved window bounds only if they lie roughly on the virtual screen;
		/// otherwise the window is maximized. Example with a virtual screen at 0/0 of 1920x1080: a
		/// saved Left of 1850 exceeds 1820, and a saved Width of 1950 exceeds 1940, so either one
		/// maximizes the window.
		/// </summary>
		private void BanCoPosRead()
		{
			bool Maximized = MibelixOption.SettAllUser.Pos.IsMaximised;
			double screenLeft = SystemParameters.VirtualScreenLeft;
			double screenTop = SystemParameters.VirtualScreenTop;
			double screenWidth = SystemParameters.VirtualScreenWidth;
			double screenHeight = SystemParameters.VirtualScreenHeight;
			double screenMaxPos = screenLeft + screenWidth;
			Log.Add("Screen: Left/Top: " + screenLeft.ToString() + " / " + screenTop.ToString());
			Log.Add("Screen: Width/Height/Max: " + screenWidth.ToString() + " / " + screenHeight.ToString() + " / " + screenMaxPos.ToString());
			Log.Add("PosRead: Max = " + Maximized.ToString());

			int wl = MibelixOption.SettAllUser.Pos.Left;
			int wt = MibelixOption.SettAllUser.Pos.Top;
			int ww = MibelixOption.SettAllUser.Pos.Width;
			int wh = MibelixOption.SettAllUser.Pos.Height;
			Log.Add("PosRead: x = " + wl.ToString() + " / y = " + wt.ToString());
			Log.Add("PosRead: w = " + ww.ToString() + " / h = " + wh.ToString());
			if (wl < (screenLeft - 20) || wt < (screenTop - 20) || wl > (screenMaxPos - 100) ||
				wt > (screenHeight - 100) || ww > (screenWidth + 20) || wh > (screenHeight + 20))
			{
				Log.Add("PosRead: Außer Bereich - maximize");
				WindowState = WindowState.Maximized;
			}
			else if (Maximized)
			{
				// The saved position is applied in the normal state before maximizing, so the
				// window maximizes on the screen where it was last placed; the saved size is not
				// used in this case.
				WindowState = WindowState.Normal;
				Left = wl;
				Top = wt;
				WindowState = WindowState.Normal;
				WindowState = WindowState.Maximized;
			}
			else
			{
				// Sizes are raised to at least 400x300; a saved 300x200 becomes 400x300 while the
				// saved position is kept.
				if (ww < 400)
					ww = 400;
				if (wh < 300)
					wh = 300;

				Left = wl;
				Top = wt;
				Width = ww;
				Height = wh;
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (mCancelLoad == false)
			{
				// PageClosing may refuse, for example while an edit is open; then the close is
				// cancelled, as it is when Programmende returns false.
				if (Global.CurrentPage.PageClosing())
				{
					// A running evaluation is told to cancel before the position is saved and
					// program shutdown starts.
					if (Mibelix.Banco.Auswertung.Global.Busy)
					{
						Log.Add("Auswertung.Cancel");
						Mibelix.Banco.Auswertung.Global.Cancel = true;
					}
					// The position is saved even if Programmende then returns false and the close
					// is cancelled.
					BanCoPosWrite();
					if (Global.Programmende(mCloseByUpdate) == false)
					{
						e.Cancel = true;
					}
				}
				else
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Opens a page from a display title. Titles known to GetPageFromTitle go through
		/// NavigateToPage and return true even if rights then refuse. Payment titles build a
		/// pageZahlung, pagePlanung or pageSammelauftraege directly. Any other title returns false.
		/// Example: "Lastschrift" maps to none, passes FunctionAllowed(LASTNEU) and opens
		/// pageZahlung for the active account in mode last.
		/// </summary>
		private Boolean GotoPage(String title)
		{
			mibelixOption.mibelixPages page = GetPageFromTitle(title);
			if (page != mibelixOption.mibelixPages.none)
			{
				NavigateToPage(page);
			}
			else
			{
				MibelixPageBase newPage;
				// The active account id is read once and given to whichever page is built below.
				int mibelixId = User.AktivKontoId;
				switch (title)
				{
					case "Dauerauftrag":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.FREIGABE))
						{
							newPage = new pageZahlung(mibelixId, MibelixZahlform.MibelixZahlModus.dauer);
							NavigateToPage(newPage);
						}
						break;
					case "Terminüberweisung":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.FREIGABE))
						{
							newPage = new pageZahlung(mibelixId, MibelixZahlform.MibelixZahlModus.termin);
							NavigateToPage(newPage);
						}
						break;
					case "Umbuchung":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.UMBUCHEN))
						{
							newPage = new pageZahlung(mibelixId, MibelixZahlform.MibelixZahlModus.umbuchen);
							NavigateToPage(newPage);
						}
						break;
					case "Lastschrift":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.LASTNEU))
						{
							newPage = new pageZahlung(mibelixId, MibelixZahlform.MibelixZahlModus.last);
							NavigateToPage(newPage);
						}
						break;
					case "Auslandsüberweisung":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.AUSLAND))
						{
							newPage = new pageZahlung(mibelixId, MibelixZahlform.MibelixZahlModus.sepa);
							NavigateToPage(newPage);
						}
						break;
					case "Geplante Zahlungen":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.LASTPLAN))
						{
							newPage = new pagePlanung(mibelixId, false, 0, 0);
							NavigateToPage(newPage);
						}
						break;
					case "Bekannte Lastschriften":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.LASTAKT))
						{
							newPage = new pagePlanung(mibelixId, true, 0, 0);
							NavigateToPage(newPage);
						}
						break;
					case "Sammellastschrift":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.SAMMEL))
						{
							newPage = new pageSammelauftraege(false);
							NavigateToPage(newPage);
						}
						break;
					case "Sammelüberweisung":
						if (FunctionAllowed(mibelixOption.mibelixFunctions.SAMMEL))
						{
							newPage = new pageSammelauftraege(true);
							NavigateToPage(newPage);
						}
						break;
					default:
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Maps ribbon captions and stored page titles to page values; "Aufträge" and "Offene
		/// Aufträge" both give Aufträge, and any other text gives none.
		/// </summary>
		private mibelixOption.mibelixPages GetPageFromTitle(String title)
		{
			switch (title)
			{
				case "Aufträge":
				case "Offene Aufträge":			return mibelixOption.mibelixPages.Aufträge;
				case "Auswertung":				return mibelixOption.mibelixPages.Auswertung;
				case "Budgetplanung":			return mibelixOption.mibelixPages.Budgetplanung;
				case "Chart":					return mibelixOption.mibelixPages.DepotChart;
				case "Datei":					return mibelixOption.mibelixPages.Datei;
				case "Depot":					return mibelixOption.mibelixPages.Depot;
				case "Freistellungsaufträge":	return mibelixOption.mibelixPages.FreistellungKF;
				case "Handy laden":				return mibelixOption.mibelixPages.HandyLaden;
				case "Kauf und Verkauf":		return mibelixOption.mibelixPages.DepotKauf;
				case "Kontoauszüge":			return mibelixOption.mibelixPages.Kontoauszüge;
				case "Orderbuch":				return mibelixOption.mibelixPages.DepotOrderbuch;
				case "Rechnungen":				return mibelixOption.mibelixPages.Rechnungen;
				case "Sammelaufträge":			return mibelixOption.mibelixPages.Sammelaufträge;
				case "Übersicht":				return mibelixOption.mibelixPages.Übersicht;
				case "Überweisung":				return mibelixOption.mibelixPages.Zahlung;
				case "Umsätze":					return mibelixOption.mibelixPages.Umsätze;
				case "Umsatzvorschau":			return mibelixOption.mibelixPages.Umsatzvorschau;
				case "Verwalten":				return mibelixOption.mibelixPages.Verwalten;
				case "Wiederkehrende Zahlungen":return mibelixOption.mibelixPages.Wiederkehrend;
				case "Zusatz":					return mibelixOption.mibelixPages.Zusatz;
				default:						return mibelixOption.mibelixPages.none;
			}
		}

		public void Zurueck()
		{
			if (fraMain.NavigationService.CanGoBack)
			{
				fraMain.NavigationService.GoBack();
			}
		}
		#endregion Main Window

		#region Archiv
		/// <summary>
		/// Toggles archive mode: if an archive is open it is closed. Otherwise the working database
		/// is closed before the archive dialog opens, and every path afterwards either reopens it
		/// or switches to the chosen archive.
		/// </summary>
		private void ArchivOpen()
		{
			if (Mibelix.Banco.Option.MibelixOption.IsAllowed(mibelixOption.mibelixFunctions.ARCHIV,true))
			{
				if (User.Archiv)
				{
					ArchivClose();
				}
				else
				{
					User.Db.Close();
					MibelixNetArchiv mibelixNetArchiv = new MibelixNetArchiv(User.DbPath);
					mibelixNetArchiv.ShowDialog();
					String archivName = mibelixNetArchiv.Result;
					mibelixNetArchiv.Close();

					// A result shorter than six characters counts as cancel; an empty result, for
					// example, reopens the database and returns.
					if (archivName.Length < 6)
					{
						User.OpenDb();
						return; // Abbruch
					}

					clsCounter.AddFuncCount("ARC");
					// The extension comparison is exact, so ".aba7" switches to archive mode,
					// while ".ABA7" and any other extension reach the last branch and simply
					// reopen the database.
					if (Path.GetExtension(archivName) == ".aba")
					{
						// On this path the database that was closed above is opened again after the message.
						MibelixOption.MsgBox(
							"Dieses Archiv ist in einem älteren Format (aus Version 6 oder früher) und kann nicht mehr geöffnet werden" + Environment.NewLine +
							"Das Archiv kann mit Version 7 geöffnet und in das neue Format konvertiert werden.");
						User.OpenDb();
						return;
					}
					else if (Path.GetExtension(archivName) == ".aba7" || Path.GetExtension(archivName) == ".aba8")
					{
						// User.Archiv is set before the logout and User.InitArchiv. On success the
						// 30-pixel close bar appears and the menu switches to archive mode; on
						// failure ArchivClose undoes the switch.
						User.Archiv = true;
						User.Logout(false);
						User.ArchivPfad = archivName;
						if (User.InitArchiv(ribbon))
						{
							rowArchivClose.Height = new GridLength(30);
							mainMenu.Archiv = true;
						}
						else
						{
							ArchivClose();
						}
					}
					else
					{
						User.OpenDb();
					}
				}
			}
		}

		/// <summary>
		/// Leaves archive mode: closes the current database, clears both archive flags and lets
		/// User.Init set the user up again with the ribbon. The archive bar link and a failed
		/// User.InitArchiv both end here.
		/// </summary>
		public void ArchivClose()
		{
			User.CloseDb();
			User.Archiv = false;
			mainMenu.Archiv = false;
			User.Init(ribbon);
		}
		#endregion Archiv

		#region Backup
		/// <summary>
		/// Not available with demo data. The dialog receives User.Db by reference. Any result above
		/// 0 takes backup.DB as the new database, and result 2 forces the program to close.
		/// Example: a restore that returns 1 replaces User.Db and then runs User.Init; a backup
		/// that returns 1 only replaces User.Db.
		/// </summary>
		public void DoBackup(eModus modus)
		{
			if (User.IsDemoDaten)
				Mibelix.Banco.Option.MibelixOption.MsgBox("Datensicherung ist bei den Demo-Daten nicht möglich.");
			else
			{
				int result;
				MibelixBackup backup = new MibelixBackup(modus, ref User.Db);
				backup.ShowDialog();
				result = backup.Result;
				if (result > 0)
				{
					User.Db = backup.DB;
				}
				backup.Close();
				if (result == 2)
				{
					MibelixOption.MsgBox(Global.ProgrammName + " muss nun beendet werden, um die Datensicherung/Wiederherstellung korrekt abzuschließen.");
					this.Close();
				}
				else if (result != 0 && modus == eModus.restore)
				{
					User.Init(ribbon);
				}
			}
		}
		#endregion Backup

		#region Export
		private void DoExport(bool sofort = false)
		{
			// Export needs a Comm user state other than Fehler or Leer.
			if ((Global.Comm.User.State == gardaRiaState.Fehler) || (Global.Comm.User.State == gardaRiaState.Leer))
				MibelixOption.MsgBox("Um Daten zu exportieren müssen Sie Ihre BanCo-Version zuerst freischalten!", "Export");
			else
			{
				clsCounter.AddFuncCount("EXP");
				MibelixExport exp;
				if (sofort)
				{
					// The quick path only constructs the export object with quickExport and shows
					// no dialog from here.
					exp = new MibelixExport(eExportParams.quickExport, User.Db);
				}
				else
				{
					exp = new MibelixExport(eExportParams.exportBanco, User.Db);
					// Splitting by category is switched on only for one specific Comm e-mail
					// address.
					if (Global.Comm.User.EMail == "kunde1@mail.example")
					{
						exp.KategorieSplitten = true;
					}
					else
					{
						exp.KategorieSplitten = false;
					}
					exp.ShowDialog();
					exp.Close();
				}
			}
		}
		#endregion

		#region Import
		/// <summary>
		/// "opos" is the only parameter value with a meaning here: it requires the OPOS function
		/// and returns when that is not allowed. The number of accounts before the import decides
		/// the refresh afterwards. For example, going from 0 to 2 accounts runs the full User.Init,
		/// while an import into existing accounts only reloads categories and refreshes the
		/// display. A result of 0 refreshes nothing.
		/// </summary>
		public void DoImport(string Param = "")
		{
			if (Param == "opos")
			{
				if (!MibelixOption.IsAllowed(mibelixOption.mibelixFunctions.OPOS))
					return;
			}

			clsCounter.AddFuncCount("IMP");

			int preKonten = User.Konten.Count;
			if (preKonten == 0)
				MibelixOption.MsgBox("Sie haben noch kein Konto eingerichtet und können deshalb viele Import-Funktionen nicht nutzen",
					"Import", MessageBoxButton.OK, MessageBoxImage.Information);

			string savedUser = "";
			// With the four-eyes rule active, the name returned by clsUserSave is handed to the
			// import dialog.
			if (User.Is4AugenPrinzip)
			{
				savedUser = clsUserSave.AuftrSetSavedUser(User.UserName, "", true, false);
			}

			var import = new frmImport(User.Db, "", User.Konten, savedUser);
			// The depot order book import is enabled only for two specific Comm e-mail addresses.
			if (Global.Comm.User.EMail == "kunde2@mail.example" || Global.Comm.User.EMail == "kunde3@mail.example")
			{
				import.DepotOrderbuchImport = true;
			}

			import.ShowDialog();
			int result = import.Result;
			import.Close();
			if (result > 0)
			{
				User.FillKonten();
				if (preKonten == 0 && User.Konten.Count > 0)
					User.Init(ribbon);
				else
				{
					User.Kategorien.Fill(User.Db);
					clsAnzeige.AktualisiereAnzeige();
					Global.CurrentPage.Aktualisiere();
				}
			}
		}
		#endregion

		#region ProgrammOptionen
		/// <summary>
		/// Moves the database to a SQL server. This requires activation, a database that is not
		/// already on SQL Server and the SQLSERVER function. An empty connection string from the
		/// login dialog counts as cancel.
		/// </summary>
		private void DoSql()
		{
			if ((Global.Comm.User.State == gardaRiaState.Fehler) || (Global.Comm.User.State == gardaRiaState.Leer))
				Mibelix.Banco.Option.MibelixOption.MsgBox("Um den SQL-Server-Umzug zu nutzen, müssen Sie Ihre BanCo-Version zuerst freischalten!");
			else if (User.IsSqlServer)
				Mibelix.Banco.Option.MibelixOption.MsgBox("Sie nutzen bereits eine Datenbank auf einem SQL-Server.", "SQL-Server");
			else if (Mibelix.Banco.Option.MibelixOption.IsAllowed(mibelixOption.mibelixFunctions.SQLSERVER, true))
			{
				// Connection erstellen
				MibelixLogin mibelixLogin = new MibelixLogin();
				string newConnection = mibelixLogin.ConvertToSQLServer();

				if (!String.IsNullOrEmpty(newConnection))
				{
					MibelixNetSQLConvert convert = new MibelixNetSQLConvert(User.Db, newConnection);
					convert.ShowDialog();
					int result = convert.Result;
					convert.Close();

					if (result == 1)
					{
						string newDbPath = "";
						// The extension check ignores case, so "bank.ALFDB8" becomes
						// "bank.alfsql8"; any other extension only shows a message and leaves
						// newDbPath empty, so the stored path stays unchanged.
						if (Path.GetExtension(User.DbPath).ToUpper() == ".alfdb8".ToUpper())
							newDbPath = User.DbPath.Substring(0, User.DbPath.Length - ".alfdb8".Length) + ".alfsql8";
						else
							MibelixOption.MsgBox("Der Datenbank-Name endet nicht auf .alfdb8" + Environment.NewLine + User.DbPath, "SQL-Server-Umzug");
						if (newDbPath != "")
						{
							if (mibelixLogin.ChangePath(User.UserId, newDbPath))
							{
								MibelixOption.MsgBox(
									"Die Konvertierung war erfolgreich" + Environment.NewLine + Global.ProgrammName + " wird jetzt beendet." + Environment.NewLine +
									"Bitte starten Sie das Programm selbst neu, um mit der konvertierten Datenbank zu arbeiten.",
									"SQL-Server-Umzug");
								// Environment.Exit ends the process directly, so Window_Closing,
								// the position save and Programmende do not run after a successful
								// move.
								Environment.Exit(0);
							}
							else
								MibelixOption.MsgBox("Der Datenbank-Name konnte nicht geändert werden",
									"SQL-Server-Umzug");
						}
					}
				}
			}
		}

		private void DoFernwartung()
		{
			// The first program name is tried, then the second, and a message appears only when
			// neither exists. Both are built by string concatenation, so Global.PathBanCo has to
			// end with a directory separator.
			if (!File.Exists(Global.PathBanCo + "MIBELIX-Fernwartung.exe"))
			{
				if (!File.Exists(Global.PathBanCo + "MIBELIX-Fernwartung-idcthnnkg5.exe"))
				{
					Mibelix.Banco.Option.MibelixOption.MsgBox("Das Fernwartungs-Programm ist nicht installiert." + Environment.NewLine +
						"Bitte installieren Sie MIBELIX-BanCo ggf. neu oder starten Sie die Fernwartung über unsere Homepage www.hersteller.example");
				}
				else
				{
					Global.StartProgram(Global.PathBanCo + "MIBELIX-Fernwartung-idcthnnkg5.exe", "");
				}
			}
			else
			{
				Global.StartProgram(Global.PathBanCo + "MIBELIX-Fernwartung.exe", "");
			}
		}

		private void Drucken()
		{
			if (Global.CurrentPage != null)
				Global.CurrentPage.Drucken();
		}

		private void KontenAbrufen()
		{
			// The AbrufAlleKonten flag decides whether all accounts or only the marked ones are
			// fetched; the other arguments are the same either way.
			if (MibelixOption.GetFlag(mibelixOption.mibelixFlags.AbrufAlleKonten))
				clsGVs.AlleAktualisieren(true, -1);
			else
				clsGVs.MarkierteKontenAktualisieren(true, -1);
		}
		#endregion
		#endregion

		#region SonstigeEvents
		/// <summary>
		/// Runs the remaining startup in order: window position, update check, wizard, then user
		/// setup. Each failure sets mCancelLoad before Close, so Window_Closing skips the shutdown
		/// work. A failed User.Init also shuts down the application.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				Log.Add("Window_Loaded");
				Log.Add("PosRead");
				BanCoPosRead();

				Log.Add("CheckUpdate");
				if (clsUpdate.UpdateCheck())
				{
					mCancelLoad = true;
					Close();
					return;
				}

				Log.Add("Comm.ShowWizard");
				if (!Global.Comm.ShowWizard(true))
				{
					mCancelLoad = true;
					Close();
					return;
				}

				Log.Add("InitUser");
				if (!User.Init(ribbon))
				{
					mCancelLoad = true;
					Log.Add("InitUser = false -> EXIT");
					Close();
					System.Windows.Application.Current.Shutdown();
					return;
				}

				// Both account-specific flags are set to true or false on every start, so neither
				// keeps a value from earlier. These checks lower-case the e-mail first, unlike the
				// check in FirstPage.
				if (Global.Comm.User.EMail.ToLower().EndsWith("kunde-pp.example"))
				{
					MibelixOption.Flag.PayPalDetailsAbruf = true;
					Log.Add("Customizing PayPal Details aktiviert");
				}
				else
				{
					MibelixOption.Flag.PayPalDetailsAbruf = false;
				}

				if (Global.Comm.User.EMail.ToLower().StartsWith("kunde4@mail"))
				{
					MibelixOption.Flag.KontenGruppiertDrucken = true;
					Log.Add("Flag für Konten gruppiert drucken aktiviert");
				}
				else
				{
					MibelixOption.Flag.KontenGruppiertDrucken = false;
				}

				Global.MainWin.ShowUpgrade();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "MainWindow_Loaded");
			}
		}

		/// <summary>
		/// The ribbon row is 28 pixels when the ribbon is minimized and 120 otherwise.
		/// </summary>
		private void ribbon_MinimizeChanged()
		{
			if (ribbon.IsMinimized)
			{
				this.rowRibbon.Height = new GridLength(28);
			}
			else
			{
				this.rowRibbon.Height = new GridLength(120);
			}
		}

		/// <summary>
		/// Ignored while no page is current. Unlike Page_KontoChangedEvent, it informs the page
		/// rather than the account list, since the list is the source of the change.
		/// </summary>
		private void ktoListe_KontoChanged(int NewKontoId)
		{
			if (Global.CurrentPage != null)
			{
				User.SetzeAktivesKonto(NewKontoId);
				Global.CurrentPage.KontoChanged();
			}
		}

		public void CloseByUpdate()
		{
			// The flag is set before Close, so Window_Closing passes true to Programmende.
			mCloseByUpdate = true;
			Close();
		}

		#endregion SonstigeEvents

		/// <summary>
		/// As a preview event, F5 reaches the window before the focused control handles it; the
		/// account list is refreshed before the current page.
		/// </summary>
		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.F5)
			{
				if (Global.CurrentPage != null)
				{
					RefreshKonten();
					Global.CurrentPage.Aktualisiere();
				}
			}
		}

		private void LinkUpgrade_Click(object sender, RoutedEventArgs e)
		{
			clsUpdate.ShowUpgrade();
		}

		/// <summary>
		/// Shows the 26-pixel upgrade bar and starts a 100 ms timer that reveals the text step by
		/// step; a 30-character text takes 30 ticks, about 3 seconds, before the timer stops.
		/// </summary>
		public void ShowUpgrade()
		{
			if (clsUpdate.UpgradeExists)
			{
				rowUpgrade.Height = new GridLength(26);
				DispatcherTimer dispatcherTimer = new DispatcherTimer();
				dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
				dispatcherTimer.Tick += UpgradeTick;
				dispatcherTimer.Start();
			}
		}

		/// <summary>
		/// Number of characters already shown, kept between timer ticks.
		/// </summary>
		int UpgradeZeichen = 0;
		/// <summary>
		/// Each tick raises the count by one and shows MibelixProcs.Left of the upgrade text with
		/// that count; the timer stops once the count reaches the text length.
		/// </summary>
		private void UpgradeTick(object sender, EventArgs e)
		{
			UpgradeZeichen++;
			tbUpgrade.Text = MibelixProcs.Left(clsUpdate.UpgradeText, UpgradeZeichen);
			if (UpgradeZeichen >= clsUpdate.UpgradeText.Length)
			{
				DispatcherTimer timer = sender as DispatcherTimer;
				if (timer != null)
				{
					timer.Stop();
				}
			}
		}

		#region DockLeftSide

		/// <summary>
		/// For the "funktionen" key the context menu gets two entries. Any other key instead opens
		/// the account options dialog at once, refreshes the accounts when it reports a result, and
		/// hands null back through the ref parameter instead of a menu.
		/// </summary>
		private void mainDock_MenuOpen(string key, ref ContextMenu conMenu)
		{
			if (key == "funktionen")
			{
				MenuItem tauschen = new MenuItem();
				tauschen.Header = "Position von Funktionen und Konten tauschen";
				tauschen.Click += menuFunkKontenTausch_Click;
				conMenu.Items.Add(tauschen);
				conMenu.Items.Add(new Separator());

				MenuItem anpass = new MenuItem();
				anpass.Header = "Sichtbare Funktionen anpassen";
				anpass.Click += menuFunktionenAnpassen_Click;
				conMenu.Items.Add(anpass);
			}
			else
			{
				Forms.frmOptionenKonten frmKonten = new Forms.frmOptionenKonten();
				frmKonten.Owner = this;
				frmKonten.ShowDialog();
				if (frmKonten.Result)
				{
					RefreshKonten();
				}
				conMenu = null;
			}
		}

		/// <summary>
		/// BeginInvoke queues the update on the window's dispatcher, so it can be called from other
		/// threads; the bar changes only when the dispatcher runs the queued action.
		/// </summary>
		public void Send_Progress(int prozent)
		{
			this.Dispatcher.BeginInvoke((System.Action)(() =>
			{
				prgSenden.Value = prozent;
			}));
		}

		public void SendStart()
		{
			// The bar is reset to 0 before the 24-pixel row appears, so it does not show an old
			// value; SendFinished collapses the row again.
			Send_Progress(0);
			rowSendProgress.Height = new GridLength(24);
		}

		public void SendFinished()
		{
			this.rowSendProgress.Height = new GridLength(0);
		}

		/// <summary>
		/// Returns whether the function is licensed. On refusal it already navigates to
		/// pageNotAllowed, so callers only need to stop.
		/// </summary>
		private Boolean FunctionAllowed(mibelixOption.mibelixFunctions function)
		{
			Boolean result = false;
			if (MibelixOption.IsAllowed(function))
			{
				result = true;
			}
			else
			{
				this.NavigateToPage(new pageNotAllowed(function));
			}
			return result;
		}

		private void ktoListe_KontoAdd()
		{
			clsHbSubs.NeuesKontoNeueBank(0);
		}

		private void ktoListe_MenuClick(string key, Int32 kontoId)
		{
			if (key == "Kontenverwaltung")
			{
				// Skipped when the account management page is already shown; the other keys start
				// reading for one account or for all, and unknown keys do nothing.
				if (mCurrentPage != mibelixOption.mibelixPages.Konten)
				{
					NavigateToPage(mibelixOption.mibelixPages.Konten);
				}
			}
			else if (key == "ReadKonto")
			{
				clsUms.KontoAllRead(kontoId);
			}
			else if (key == "ReadAll")
			{
				clsUms.AllRead();
			}
		}

		/// <summary>
		/// Closes the open database and runs User.Init again.
		/// </summary>
		private void LinkDemo_Click(object sender, RoutedEventArgs e)
		{
			User.CloseDb();
			User.Init(ribbon);
		}

		/// <summary>
		/// The page being left gets PageClosing, but its result is ignored here, so the navigation
		/// is never cancelled, unlike a refusal in Window_Closing.
		/// </summary>
		private void FraMain_Navigating(object sender, NavigatingCancelEventArgs e)
		{
			if (Global.CurrentPage != null)
				Global.CurrentPage.PageClosing();
		}

		private void KtoListe_DoubleClick(int NewKontoId)
		{
			clsPages.NavitateToUms(NewKontoId);
		}

		private void LinkArchiv_Click(object sender, RoutedEventArgs e)
		{
			ArchivClose();
		}

		#endregion DockLeftSide

		#region private

		/// <summary>
		/// Only processes with the same process name in the same session count. Instances in other
		/// sessions, such as other users logged on to the same machine, do not block this start.
		/// When another instance is found, this method shows the message and requests shutdown
		/// itself.
		/// </summary>
		private Boolean IsAppRunning()
		{
			Log.Add("IsAppRunning");
			Process currentProcess = Process.GetCurrentProcess();
			int thisSessionId = currentProcess.SessionId;   // os-specific session identifier! not the same as OS PID
			int thisPID = currentProcess.Id;                // process identifier
			Log.Add("processID: " + thisPID);
			Log.Add("sessionID: " + thisSessionId);

			// since our EXE is called the same as this process name
			// we can use the results from the initial GetCurrentProcess() call
			// but we have to search for all processes
			Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

			Log.Add("processes: " + processes.Length);

			foreach (Process p in processes)
			{
				Log.Add("Check with processID: " + p.Id + " / sessionID: " + p.SessionId);
				if (p.SessionId == thisSessionId)
				{
					// is our process
					if (thisPID != p.Id)
					{
						// but not us (the one performing the check)
						// then there is another instance running
						Log.Add("MIBELIX-BanCo läuft bereits");
						MessageBox.Show("MIBELIX-BanCo 8 wird bereits ausgeführt.", "MIBELIX-BanCo 8");
						System.Windows.Application.Current.Shutdown();
						return true;
					}
				}
			}
			Log.Add("IsAppRunning = false");
			return false;
		}

		private void menuFunktionenAnpassen_Click(object sender, RoutedEventArgs e)
		{
			Forms.frmOptionenMenu frmMenu = new Forms.frmOptionenMenu();
			frmMenu.Owner = this;
			frmMenu.ShowDialog();
			// The menu is rebuilt only when the dialog reports a result.
			if (frmMenu.Result)
			{
				mainMenu.RefreshMenu();
			}
		}

		private void menuFunkKontenTausch_Click(object sender, RoutedEventArgs e)
		{
			mainDock.SwapKontenFunktionen();
		}

		#endregion
	}
}
