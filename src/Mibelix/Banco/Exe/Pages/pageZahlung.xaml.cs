/*
 * Lets the user enter a single payment in an embedded form, choose its mode and account, and save
 * it as an online order row, a manual Bestand entry or an offline booking. The left grid
 * grdBestand lists open orders or Bestand entries for the list mode in mBestandAnz. Filling it in
 * zeigeBestandTab sets mBestandTab, which then steers context menus, deleting, printing and how a
 * clicked row is loaded. The right grid grdZusatz lists favourites, recipients, sent orders or
 * turnover, and a click copies that row into the form. Edit flags set by the constructors and by
 * grid clicks decide in Ok whether a row is updated, replaced or newly added; Ok clears
 * mbEditAuftrag and mbEditBestand once it runs to its end.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Print;
using Mibelix.Banco.Print.Drawing;
using Mibelix.Banco.Print.Objects;
using Mibelix.Banco.Procs;
using Mibelix.Banco.WpfControls;
using static Mibelix.Banco.WpfControls.MibelixZahlform;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Pages
{
  public partial class pageZahlung : MibelixPageBase
  {
    private const int MIN_SPLIT = 200;
    /// <summary>
    /// True while no account is chosen for the payment. CheckOk then refuses to save, and the dock
    /// titles ask for an account. Loaded sets it when the option to take over the active account is
    /// off; KontoChanged clears it.
    /// </summary>
    bool mbKontoChoose = false;

    //Modi der Listen
    enum Bestand_Anz
    {
      /// <summary>
      /// UEB is 0, so it is also the default value of any Bestand_Anz field. The members then count
      /// up 0..5, and AUS is pinned to 7, so 6 belongs to no member.
      /// </summary>
      UEB = 0,
      DAS,
      TUS,
      LAS,
      UMB,
      //Echtzeit
      IPZ,
      AUS = 7,
    }

    //Modi der Tabs
    enum Bestand_Tab
    {
      /// <summary>
      /// AUFT starts at 1, so the 0 assigned by the first constructor matches no member until
      /// zeigeBestandTab sets a real one; the later members follow as 2..5.
      /// </summary>
      AUFT = 1,
      BEST,
      UMSA,

      LAST,
      EMPF
    }

    /// <summary>
    /// Only ever read and never reassigned here, so zeigeZusatzTab always takes its fill branch.
    /// </summary>
    private bool mFavRechts = true;
    /// <summary>
    /// True while the form holds an existing order or Bestand entry instead of a new payment. Ok
    /// combines it with the flags below to choose between replacing a row and adding one.
    /// </summary>
    bool mbEdit = false;
    bool mbEditBestand = false;
    bool mbEditAuftrag = false;
    /// <summary>
    /// Set only by the constructor for an existing order. While it is true, grid clicks are
    /// ignored, the delete button stays disabled, and after saving Ok navigates back instead of
    /// clearing the form. Leeren resets it.
    /// </summary>
    bool mbEditExtern = false;
    /// <summary>
    /// Selects which list grdBestand shows. SetModus and SetBestandAnz derive it from the form
    /// mode, and ZahlSetzeKonto forces DAS for offline accounts.
    /// </summary>
    private Bestand_Anz mBestandAnz = Bestand_Anz.UEB;
    /// <summary>
    /// Says what the IDs in grdBestand are after zeigeBestandTab. AUFT rows hold Aufträge IDs and
    /// BEST rows hold Bestand IDs. LAST rows mix both, with Aufträge IDs stored as negative values.
    /// </summary>
    private Bestand_Tab mBestandTab;
    /// <summary>
    /// ID of the Bestand record being edited, 0 when there is none. ZeigeBestand overwrites it with
    /// the ID of the record it loads.
    /// </summary>
    private int mBestandID = 0;
    /// <summary>
    /// ID of the Aufträge row being edited. It is stored without sign: EditBestand strips the minus
    /// of LAST rows before keeping it.
    /// </summary>
    private int mAuftrID;
    /// <summary>
    /// First execution date in Hbci string form, read from the loaded Bestand record and handed to
    /// ZahlZeigeTerminDaten.
    /// </summary>
    private string mDAErstmals;
    /// <summary>
    /// Mode chosen for the payment, kept apart from the form's own Modus. For offline accounts the
    /// form shows Offline while this field still holds the mode picked before, so ZahlSetzeKonto
    /// can restore it when an online account is chosen again.
    /// </summary>
    public MibelixZahlModus mFormModus;
    /// <summary>
    /// Code string for the current mode, set by SetModus, SetBestandAnz and pZeigeAuftrag.
    /// </summary>
    private string mKennung;


    private bool mbNoModusChange;
    private bool mbKontoChanged = false;
    /// <summary>
    /// Code of the order loaded by pZeigeAuftrag. OnlineAuftrag keeps this code for an edited order
    /// when it already fits the mode.
    /// </summary>
    private string mKennungAuftrag;
    private string mAutoEPayKonto;
    /// <summary>
    /// Lets Form_Activate run CheckAutoEPay only once per load: Loaded sets it and the first
    /// activation clears it.
    /// </summary>
    private bool mbAutoEPay;
    /// <summary>
    /// False until Loaded has finished. Before that, grid clicks are ignored and ZahlSetzeKonto
    /// skips zeigeModus.
    /// </summary>
    private bool mbLoaded;
    /// <summary>
    /// Mode caption chosen by zeigeModus and reused in the dock title of the form panel.
    /// </summary>
    private string msAuftrText;
    private int mEmpfAbRow;
    private int mBreiteLinks;
    private int mLastBreiteLks;
    private bool mbZeigeAuftrag;
    /// <summary>
    /// When true, ZahlSetzeKonto keeps the creditor ID already in the form instead of loading the
    /// one stored for the account. It is set after an existing order is shown and cleared whenever
    /// the form is emptied after saving.
    /// </summary>
    private bool mbGIDFix;
    /// <summary>
    /// Status of the loaded order. SetAuftragStatus toggles it between 0 and 1, zeigePopup picks
    /// the lock or unlock entry from it, and OnlineAuftrag writes 1 back when an edited order had
    /// 1.
    /// </summary>
    private int mAuftStatus;

    /// <summary>
    /// Zahlung mit neuen Daten, mit Modus aus aktuellem Konto
    /// </summary>
    public pageZahlung()
    {
      InitializeComponent();
      mBestandAnz = Bestand_Anz.UEB;
      mBestandTab = 0;
      // DoInit only adds the toolbar buttons and side tabs; the account, mode and grids are set up
      // later in Loaded.
      DoInit();
    }
    /// <summary>
    /// Vorhandener Auftrag zum Bearbeiten
    /// </summary>
    /// <param name="BestandID"></param>
    /// <param name="AuftrID"></param>
    public pageZahlung(int BestandID, int AuftrID)
    {
      InitializeComponent();
      mBestandID = BestandID;
      mAuftrID = AuftrID;
      mbEdit = true;
      mbEditExtern = true;
      // A nonzero BestandID selects editing a Bestand entry; otherwise AuftrID is taken as an
      // Aufträge row. Exactly one of the two flags ends up true, and Loaded reads them to show the
      // record.
      if (BestandID != 0)
      {
        mbEditBestand = true;
        mbEditAuftrag = false;
      }
      else
      {
        mbEditBestand = false;
        mbEditAuftrag = true;
      }
      DoInit();
      mbKontoChanged = false;
      zeigeModus(true);
    }
    /// <summary>
    /// Neue Zahlung mit angegebenem Modus und Konto
    /// </summary>
    /// <param name="KontoID"></param>
    /// <param name="modus"></param>
    public pageZahlung(int KontoID, MibelixZahlModus modus)
    {
      InitializeComponent();
      mFormModus = modus;
      mbEditAuftrag = false;
      mbEditBestand = false;
      mBestandAnz = Bestand_Anz.UEB;

      // The form mode is set before SetBestandAnz, which derives mKennung and mBestandAnz from it.
      // SetBestandAnz is used instead of SetModus because the toolbar buttons SetModus touches are
      // only added later by DoInit.
      MibelixZahlformular1.Modus = modus;
      SetBestandAnz();
      mbEdit = false;
      mbEditExtern = false;
      DoInit();
      // Making KontoID the active account lets Loaded pick it up when the take-over option is set.
      User.SetzeAktivesKonto(KontoID);
      mbKontoChanged = false;
      zeigeModus(true);
    }
    /// <summary>
    ///   Init bzw. Constructor-Funktionen
    /// </summary>
    private void DoInit()
    {
      // Called from every constructor. The toolbar keys added here ("send", "liste", "delete",
      // "holen") are the keys tbUnten_Click switches on and that zeigeModus, SetModus and
      // zeigeBestandTab use to show or enable buttons.
      dock.Init(spDock);
      MibelixZahlformular1.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
      //
      tbUnten.Add("Alle _senden", "send", "senden");
      tbUnten.Add("Zur A_uftragsliste", "liste", "auswertung", "Zur Auftragsliste wechseln");
      tbUnten.Add("_Löschen", "delete", "delete", "Markierte Aufträge löschen");
      tbUnten.Add("Ab_ruf", "holen", "abruf", "Holt den aktuellen Bestand online vom Institut");
      tbUnten.AddPopup("_Mehr ...", "zusatz", "Klicken Sie hier für weitere Funktionen ...");
      //
      tabZusatz.Add("Favoriten", "favs", "Die am häufigsten verwendeten Empfänger");
      tabZusatz.Add("Empfänger", "empf", "Liste aller Empfänger");
      tabZusatz.Add("Überweisungen", "zahl", "Gesendete Überweisungen");
      tabZusatz.Add("Lastschriften", "last", "Gesendete Lastschriften");
      tabZusatz.Add("Umsätze", "ums", "Liste der letzen Umsätze des gewählten Kontos.");
    }
    /// <summary>
    ///   Overrides for Base class
    /// </summary>
    public override void Aktualisiere()
    {
      // The form is switched and both grids refilled only when the active account differs from the
      // form's account or is 0; otherwise ZahlSetzeKonto only runs zeigeModus, and only once
      // loading is done.
      ZahlSetzeKonto(User.AktivKontoId, true);
    }
    public override bool PageClosing()
    {
      // Closing is never blocked, even while the form holds unsaved changes.
      return true;
    }
    public override void RefreshLayout()
    {
      MibelixZahlformular1.Background = Background;
      grdZahl.Background = Background;
      tbUnten.Background = Background;
    }
    public override void KontoChanged()
    {
      // An account chosen from outside ends the choose-account state before the form is switched
      // to it, so the dock titles show the account again.
      mbKontoChoose = false;
      ZahlSetzeKonto(User.AktivKontoId, true);
    }
    /// <summary>
    ///   Handler für gesamtes XAML  
    /// </summary>
    private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
    {
      RefreshLayout();
      // mbLoaded stays false during setup so that ZahlSetzeKonto below skips zeigeModus; it
      // becomes true only at the end.
      mbLoaded = false;
      mbAutoEPay = true;
      mbGIDFix = false;
      mLastBreiteLks = 0;
      headerZusatz.Background = MibelixOption.GetPageColor(MibelixOption.mibelixPages.Zahlung2);
      MibelixZahlformular1.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
      // With the take-over option on, the active account is used. Otherwise the form starts with
      // account 0 and waits for the user to choose, which CheckOk enforces before saving.
      if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.ZahlungKontoUebernehmen))
        ZahlSetzeKonto(User.AktivKontoId, true);
      else
      {
        mbKontoChoose = true;
        ZahlSetzeKonto(0, true);
      }
      mbKontoChanged = false;
      // An existing order takes precedence over a Bestand entry; the second constructor sets only
      // one of the two flags.
      if (mbEditAuftrag)
      {
        pZeigeAuftrag(mAuftrID);
      }
      else if (mbEditBestand)
        ZeigeBestand(mBestandID);
      zeigeModus(true);

      //Splitterposition wieder herstellen
      int items = Procs.MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.ZahlSplitPos));
      // The stored splitter width is applied only when it is above 150 and below the page width
      // minus 10. With ActualWidth 800, a stored 300 is used, while 150 or 790 leave the width
      // from XAML.
      if (items > 150 && items < this.ActualWidth - 10)
      {
        colLeft.Width = new GridLength(items);
      }

      MibelixZahlformular1.SetFocus();
      mbLoaded = true;
    }
    /// <summary>
    ///   Toolbar-Buttons
    /// </summary>
    private void tbUnten_Click(string key)
    {
      // Keys come from the buttons added in DoInit; the "Mehr" button opens a popup through
      // tbUnten_Popup instead.
      switch (key)
      {
        case "send":
          Senden();
          break;
        case "liste":
          clsPages.NavigateToPage(MibelixOption.mibelixPages.Zahlung);
          break;
        case "delete":
          Loeschen();
          break;
        case "holen":
          Abruf();
          break;
      }
    }
    private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      // The menu is built anew on each opening, so its entries reflect the current mode, list and
      // form state.
      MibelixContextMenu menu = new MibelixContextMenu(clickEvent);
      zeigePopup(true, menu);
      tbUnten.SetContextMenu(menu.GetContextMenu);
    }
    private void tbUnten_PopupClick(string key)
    {
      PopupClick(key);
    }
    /// <summary>
    ///   Kategorie ändern
    /// </summary>
    /// <param name="KatID"></param>
    private void KatChanged(int KatID)
    {
      RecordSet recBest;

      // Only in DAuftrag, TUeberweisung and Lastschrift, and only while a Bestand entry is being
      // edited, is the new category written straight to the database; in every other case it just
      // stays in the form until saving.
      if (mFormModus == MibelixZahlModus.Lastschrift
             || mFormModus == MibelixZahlModus.DAuftrag
             || mFormModus == MibelixZahlModus.TUeberweisung)
      {
        if (mbEditBestand)
        {
          recBest = new RecordSet();
          if (clsDb.sucheBestand(mBestandID, recBest))
          {
            recBest.SetLong("Kategorie", KatID);
            recBest.Update();
            recBest.Close();
          }
          recBest = null;
          // Writes the category name into column 0 of the selected row, so the list shows the
          // change without being reloaded.
          grdBestand.SetText(grdBestand.Row, 0, User.Kategorien.NameByID(KatID));
        }
      }
    }
    /// <summary>
    ///   Konto wechseln
    /// </summary>
    /// <param name="KontoID"></param>
    private void ZahlSetzeKonto(int KontoID, bool fillBestand = true)
    {
      KontoDaten k;
      bool ua;
      // Real work is done only for a new account or for 0. Repeated calls with the form's current
      // account go straight to zeigeModus, while 0 always resets the form into the choose-account
      // state.
      if (KontoID == 0 || MibelixZahlformular1.KontoId != KontoID)
      {
        MibelixZahlformular1.KontoId = KontoID;
        if (KontoID > 0)
        {
          User.SetzeAktivesKonto(KontoID);
          // While mbGIDFix is set, a creditor ID taken from a loaded order is kept instead of the
          // account default.
          if (!mbGIDFix)
          {
            MibelixZahlformular1.GlaeubigerId = User.GID.GetIDByKonto(KontoID);
          }
          FillWährungslist();
          //
          if (User.Konten.Count > 0)
          {
            k = User.AktivKonto;
            if (k != null)
            {
              imgIcon.Source = Global.Images.KontoIconByName(k.Icon).Image;
              dock.Items[0].Icon = Global.Images.KontoIconByName(k.Icon).Image;
              // Foreign transfers keep the currency entered in the form; every other mode takes
              // the account currency.
              if (mFormModus != MibelixZahlModus.AuslandsUeberweisung)
              {
                MibelixZahlformular1.Währung = k.KontoWährung;
              }
              // Offline accounts put the form into Offline mode and map the chosen mode onto a
              // booking type: DAuftrag gives Einzahlung, TUeberweisung gives Umbuchung, any other
              // mode Auszahlung. The list mode is set to DAS.
              if (k.KontoTyp == mibelixKontoTyp.Offline)
              {
                MibelixZahlformular1.Modus = MibelixZahlModus.Offline;
                if (mFormModus == MibelixZahlModus.DAuftrag)
                  MibelixZahlformular1.Typ = MibelixZahlTyp.Einzahlung;
                else if (mFormModus == MibelixZahlModus.TUeberweisung)
                  MibelixZahlformular1.Typ = MibelixZahlTyp.Umbuchung;
                else
                  MibelixZahlformular1.Typ = MibelixZahlTyp.Auszahlung;
                mBestandAnz = Bestand_Anz.DAS;
              }
              else
              {
                // Offline is not a valid mode for an online account, so when coming back from an
                // offline account Ueberweisung is taken instead.
                if (mFormModus == MibelixZahlModus.Offline)
                  mFormModus = MibelixZahlModus.Ueberweisung;
                // SetModus runs only on a real change of mode, since it recomputes mKennung,
                // mBestandAnz, the fetch button and the manual flag.
                if (MibelixZahlformular1.Modus != mFormModus)
                {
                  MibelixZahlformular1.Modus = mFormModus;
                  string sGV = "";
                  SetModus(ref sGV);
                }
                MibelixZahlformular1.AuslandAUPErlaubt = k.GVErlaubt("HKAUP");
              }
            }
          }
        }
        //
        if (mbKontoChoose)
        {
          // In choose-account state the list title asks for an account and the main window's
          // account list is set to 0.
          dock.Items[1].Title = "Einzelaufträge";
          dock.Items[1].TitleRight = "Bitte wählen Sie das Konto";
          Global.MainWin.ktoListe.KontoID = 0;
        }
        // The grids are refilled after the mode handling above, so zeigeBestandTab reads the
        // updated mBestandAnz.
        if (fillBestand)
        {
          zeigeBestandTab(0);
          zeigeZusatzTab("", true);
        }
        mbKontoChanged = true;
      }
      if (mbLoaded)
        zeigeModus(true);
    }
    /// <summary>
    ///   Button exe im Zahlungsformular
    /// </summary>
    private void MibelixZahlformular1_ButtonClick(string Key, int ID, string Reserve)
    {
      // Keys come from the form's own buttons: save stores without sending, send stores and sends
      // at once, clear empties the form, split books offline in parts. EmpfSuche needs no action
      // here.
      if (Key == "save")
        Ok(false);
      else if (Key == "send")
        Ok(true);
      else if (Key == "clear")
        Leeren();
      else if (Key == "split")
        OfflineZahlung(true);
      else if (Key == "EmpfSuche")
      {
        return;
      }
      else if (Key == "KatChanged")
        KatChanged(ID);
    }
    /// <summary>
    ///   Formular aktiviert
    /// </summary>
    private void Form_Activate()
    {
      MibelixZahlformular1.Focus();
      // Only the first activation after loading runs the automatic check; later activations just
      // focus the form.
      if (mbAutoEPay)
      {
        mbAutoEPay = false;
        CheckAutoEPay();
      }
    }
    /// <summary>
    ///   Anzeigen eines existierenden Auftrages
    /// </summary>
    /// <param name="ID"></param>
    private void pZeigeAuftrag(int ID)
    {
      if (mbLoaded)
        mbZeigeAuftrag = true;
      // The loader fills the form from the Aufträge row and returns that row's account ID, and
      // passes the order's code and status back through the two ref fields.
      int kid = clsZahlung.ZahlZeigeAuftrag(ID, MibelixZahlformular1, ref mKennungAuftrag, ref mAuftStatus);
      // May ask the user and switch accounts, so the mode is read back from the form only
      // afterwards.
      CheckAuftragKonto(kid);
      // The loaded order decides the mode, so mFormModus follows the form here, unlike in
      // ZahlSetzeKonto.
      mFormModus = MibelixZahlformular1.Modus;
      mKennung = mKennungAuftrag;
      // Fixing the creditor ID keeps the order's value when a later account switch would otherwise
      // load the account default.
      mbGIDFix = true;
      mbZeigeAuftrag = false;
      zeigeModus(true);
    }
    private void ZeigeBestand(int ID)
    {
      string s, empfKonto;
      int typ;
      RecordSet rsBest = new RecordSet();

      // An unknown ID leaves the form untouched. Otherwise the record's account becomes active and
      // the form is cleared before any field is filled.
      if (clsDb.sucheBestand(ID, rsBest))
      {
        User.SetzeAktivesKonto(rsBest.GetLong("KontoID"));
        MibelixZahlformular1.Clear(true);
        MibelixZahlformular1.Betrag = rsBest.GetValue("Betrag");
        MibelixZahlformular1.Währung = rsBest.GetValue("Währung");
        // Tabs in the stored name are replaced by spaces before the name is put into the form.
        MibelixZahlformular1.EmpfName = rsBest.GetValue("Name").Replace('\t', ' ');
        MibelixZahlformular1.Vwz = rsBest.GetValue("Vwz");
        MibelixZahlformular1.Kategorie = rsBest.GetLong("Kategorie");
        MibelixZahlformular1.TextSchl = rsBest.GetValue("TextSchl");
        MibelixZahlformular1.EndToEndId = rsBest.GetValue("EndToEndId");

        // A Bestand record with Status 8 is shown as a manual entry.
        if (rsBest.GetLong("Status") == 8)
          MibelixZahlformular1.Manuell = true;
        else
          MibelixZahlformular1.Manuell = false;
        // From here on saves and KatChanged target this record's ID.
        mBestandID = rsBest.GetLong("ID");
        empfKonto = rsBest.GetValue("EmpfKonto");
        typ = rsBest.GetLong("Typ");
        // The record type picks the mode: the first group maps to DAuftrag, the second to
        // TUeberweisung, the third to Lastschrift; any other type leaves the mode as it was.
        switch (typ)
        {
          case 1:
          case mibelixDBestandAuftrag.suebauftrag:
          case 8:
          case 12:
            mDAErstmals = rsBest.GetValue("Erstmals");
            s = rsBest.GetValue("Letztmals");
            clsZahlung.ZahlZeigeTerminDaten(MibelixZahlformular1, mDAErstmals, s, rsBest.GetValue("ZeitEinheit"), rsBest.GetLong("Turnus"), mbEditAuftrag, "");
            // On an offline account the Offline mode stays and the sign of Betrag picks the
            // booking type: "-12.50" gives Auszahlung with mFormModus Ueberweisung, "12.50" gives
            // Einzahlung with mFormModus DAuftrag.
            if (MibelixZahlformular1.Modus != MibelixZahlModus.Offline)
            {
              mFormModus = MibelixZahlModus.DAuftrag;
              MibelixZahlformular1.Modus = MibelixZahlModus.DAuftrag;
              // For manual entries (Status 8) PruefeDADatum moves a past first date on to the next
              // due date.
              if (rsBest.GetLong("Status") == 8)
                PruefeDADatum(rsBest);
            }
            else
            {
              string ds = rsBest.GetValue("Betrag");
              mbNoModusChange = true;
              if (ds.StartsWith("-"))
              {
                MibelixZahlformular1.Typ = MibelixZahlTyp.Auszahlung;
                mFormModus = MibelixZahlModus.Ueberweisung;
              }
              else
              {
                MibelixZahlformular1.Typ = MibelixZahlTyp.Einzahlung;
                mFormModus = MibelixZahlModus.DAuftrag;
              }
              mbNoModusChange = false;
            }
            break;
          case 2:
          case mibelixDBestandAuftrag.ubauftrag:
          case 9:
          case 13:
            mFormModus = MibelixZahlModus.TUeberweisung;
            MibelixZahlformular1.Modus = MibelixZahlModus.TUeberweisung;
            MibelixZahlformular1.AusfDatum = rsBest.GetValue("AusfDatum");
            break;
          case 5:
          case 14:
          case 15:
          case mibelixDBestandAuftrag.sepadc:
          case mibelixDBestandAuftrag.sepalastschrift:
            mFormModus = MibelixZahlModus.Lastschrift;
            MibelixZahlformular1.Modus = MibelixZahlModus.Lastschrift;
            // The stored code picks the debit type; any code other than the two named ones gives
            // sepalastschrift.
            if (rsBest.GetValue("Kennung") == "HKBSE")
              MibelixZahlformular1.Typ = MibelixZahlTyp.sepabankeinzug;
            else if (rsBest.GetValue("Kennung") == "HKDSC")
              MibelixZahlformular1.Typ = MibelixZahlTyp.HKDSC;
            else
              MibelixZahlformular1.Typ = MibelixZahlTyp.sepalastschrift;
            // Recurring debit types get their dates the same way as the DAuftrag group; one-off
            // types show a single execution date, and Turnus ends up 0.
            if (typ == mibelixDBestandAuftrag.sepadc || typ == 14)
            {
              MibelixZahlformular1.Turnus = rsBest.GetLong("Turnus");
              s = rsBest.GetValue("Letztmals");
              mDAErstmals = rsBest.GetValue("Erstmals");
              PruefeDADatum(rsBest);
              clsZahlung.ZahlZeigeTerminDaten(MibelixZahlformular1, mDAErstmals, s, rsBest.GetValue("ZeitEinheit"), rsBest.GetLong("Turnus"), mbEditAuftrag, "");
            }
            else
            {
              MibelixZahlformular1.Turnus = rsBest.GetLong("Turnus");
              MibelixZahlformular1.AusfDatum = rsBest.GetValue("AusfDatum");
              MibelixZahlformular1.Turnus = 0;
            }
            s = rsBest.GetValue("Memo");
            string gid;
            // Mandate reference and creditor ID are both parsed out of the Memo field.
            MibelixZahlformular1.MandatsRef = clsManuell.GetMandatFromBestandMemo(s, out gid);
            MibelixZahlformular1.GlaeubigerId = gid;
            if (rsBest.GetLong("Status") == 8)
              MibelixZahlformular1.Manuell = true;
            break;
        }
        // Recipient bank code and account are set last, after the mode change, for every record
        // type.
        MibelixZahlformular1.EmpfBLZ = rsBest.GetValue("EmpfBLZ");
        MibelixZahlformular1.EmpfKontoNr = empfKonto;
      }
    }
    private void PruefeDADatum(RecordSet rsBestand)
    {
      DateTime dt, dt1;
      int intterm, ii;
      // Steps forward from the first date in whole intervals until reaching today or later and
      // shows that as the next execution date; a first date not in the past leaves AusfDatum as it
      // is.
      dt = Procs.MibelixProcs.ConvHbci2Date(rsBestand.GetValue("Erstmals"));
      dt1 = dt;
      intterm = rsBestand.GetLong("Turnus");
      // AddMonths or AddDays with 0 would never leave the past, so a Turnus of 0 is counted as 1.
      if (intterm == 0)
        intterm = 1;
      if (dt < DateTime.Today)
      {
        // Unit "M" steps in months, any other unit in weeks of 7 days times Turnus. Each step
        // starts from the previous result, so a first date on the 31st lands on the last day of
        // the next shorter month and keeps that day number afterwards.
        if (rsBestand.GetValue("ZeitEinheit").Trim() == "M")
        {
          do
          {
            dt1 = dt1.AddMonths(intterm);
          }
          while (dt1 < DateTime.Today);
        }
        else
        {
          do
          {
            dt1 = dt1.AddDays(7 * intterm);
          }
          while (dt1 < DateTime.Today);
        }
        MibelixZahlformular1.AusfDatum = Procs.MibelixProcs.ConvDate2Hbci(dt1);
      }
    }
    /// <summary>
    ///   Kontextmenu Grid
    /// </summary>
    private void zeigePopup(bool bMehr, MibelixContextMenu menu)
    {
      MibelixOption.mibelixPages fenster;

      bool bAdd = !bMehr | mFavRechts;
      // The grid menu adds delete and Abruf first; the toolbar popup leaves them out, since the
      // toolbar already has those buttons.
      if (!bMehr)
      {
        menu.AddMenu("Löschen", "delete");
        menu.AddSeparator();
        menu.AddMenu("Abruf", "abruf");
        menu.AddSeparator();
      }

      // The lock or unlock entry appears only in the UEB list, labelled from the loaded order's
      // status: 0 offers locking, any other value unlocking. Both go to SetAuftragStatus through
      // the "Status" key.
      if (mBestandAnz == Bestand_Anz.UEB)
      {
        if (mAuftStatus == 0)
          menu.AddMenu("Auftrag sperren", "Status");
        else
          menu.AddMenu("Auftrag freigeben", "Status");
        menu.AddSeparator();
      }
      menu.AddMenu("Zahlung in Zwischenablage kopieren", "clipboard");
      menu.AddSeparator();
      menu.AddMenu("Kategorien verwalten", "Kat");
      menu.AddSeparator();
      menu.AddMenu("Empfänger verwalten", "empf");
      menu.AddSeparator();
      menu.AddMenu("Zahlungs-Optionen", "Optionen");
      if (MibelixZahlformular1.Modus != MibelixZahlModus.Offline)
      {
      }

      // Removing an entry only from the list is offered for BEST, where rows are Bestand records.
      if (mBestandTab == Bestand_Tab.BEST)
      {
        menu.AddSeparator();
        menu.AddMenu("Eintrag aus Liste löschen", "Eintrag");
      }

      // Manual entries get execution choices: Lastschrift only the scheduled online collection;
      // DAuftrag immediate execution, the next term or conversion into an online order; other
      // modes immediate or scheduled execution.
      if (MibelixZahlformular1.Manuell)
      {
        menu.AddSeparator();
        if (mFormModus == MibelixZahlModus.Lastschrift)
          menu.AddMenu("SEPA-Lastschrift zum gewählten Termin online durch Institut einziehen lassen", "termin");
        else
        {
          menu.AddMenu("Auftrag sofort ausführen", "sofort");
          if (mFormModus == MibelixZahlModus.DAuftrag)
          {
            menu.AddMenu("Auftrag zum nächsten Termin durch Institut ausführen lassen", "termin");
            menu.AddMenu("Auftrag in Online-Dauerauftrag umwandeln und durch Institut ausführen lassen", "online_da");
          }
          else
            menu.AddMenu("Auftrag zum gewählten Termin durch Institut ausführen lassen", "termin");
        }
      }

      if (mBestandTab == Bestand_Tab.BEST)
      {
        menu.AddSeparator();
        menu.AddMenu("Auftrag kopieren", "copy");
      }
      // Printing is offered only for BEST and LAST lists.
      if (mBestandTab == Bestand_Tab.BEST || mBestandTab == Bestand_Tab.LAST)
      {
        menu.AddSeparator();
        menu.AddMenu("Drucken", "drucken");
      }
    }
    /// <summary>
    ///   Zeze Formularmodus in Formular und Header
    /// </summary>
    private void zeigeModus(bool zeigeKonten = true)
    {
      MibelixZahlModus Modus;
      string sGV = "";

      // Offline form modes are mapped onto an online mode for the caption only: Auszahlung to
      // Ueberweisung, Einzahlung to DAuftrag, anything else to TUeberweisung.
      Modus = MibelixZahlformular1.Modus;
      if (Modus == MibelixZahlModus.Offline)
      {
        mnuPage.Offline = true;
        // The selected menu keys set here are the same keys mnu_Click handles.
        switch (MibelixZahlformular1.Typ)
        {
          case MibelixZahlTyp.Auszahlung:
            mnuPage.Selected = "OffAus";
            break;
          case MibelixZahlTyp.Einzahlung:
            mnuPage.Selected = "OffEin";
            break;
          case MibelixZahlTyp.Umbuchung:
            mnuPage.Selected = "OffUmb";
            break;
        }
        if (MibelixZahlformular1.Typ == MibelixZahlTyp.Auszahlung)
        {
          Modus = MibelixZahlModus.Ueberweisung;
          msAuftrText = "Auszahlung von";
        }
        else if (MibelixZahlformular1.Typ == MibelixZahlTyp.Einzahlung)
        {
          Modus = MibelixZahlModus.DAuftrag;
          msAuftrText = "Einzahlung auf";
        }
        else
        {
          Modus = MibelixZahlModus.TUeberweisung;
          msAuftrText = "Umbuchung von";
        }
        // For Offline the send-all button is hidden and the form is enabled without any permission
        // check.
        tbUnten.Button("send").Visibility = Visibility.Collapsed;
        sGV = "HKUEB";
        MibelixZahlformular1.GVErlaubt = true;
      }
      else
      {
        mnuPage.Offline = false;
        switch (Modus)
        {
          case MibelixZahlModus.Ueberweisung:
            mnuPage.Selected = "Ueb";
            msAuftrText = "Überweisung von";
            break;
          case MibelixZahlModus.IPZ:
            mnuPage.Selected = "Echt";
            msAuftrText = "Echtzeitüberweisung von";
            break;
          case MibelixZahlModus.DAuftrag:
            mnuPage.Selected = "DA";
            msAuftrText = "Dauerauftrag von";
            break;
          case MibelixZahlModus.TUeberweisung:
            mnuPage.Selected = "TU";
            msAuftrText = "Terminüberweisung von";
            break;
          case MibelixZahlModus.Umbuchung:
            mnuPage.Selected = "Umb";
            msAuftrText = "Umbuchung von";
            break;
          case MibelixZahlModus.Lastschrift:
            mnuPage.Selected = "Last";
            msAuftrText = "Lastschrift auf";
            break;
          case MibelixZahlModus.AuslandsUeberweisung:
            mnuPage.Selected = "Aus";
            msAuftrText = "Auslandsüberweisung von";
            break;
        }
        tbAuftrag.Text = msAuftrText;

        // The send-all button is shown only for Ueberweisung, IPZ and Umbuchung, and enabled only
        // if the user has the send right on the active account.
        if (Modus == MibelixZahlModus.Ueberweisung || Modus == MibelixZahlModus.IPZ || Modus == MibelixZahlModus.Umbuchung)
        {
          tbUnten.Button("send").Visibility = Visibility.Visible;
          tbUnten.Button("send").IsEnabled = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.Send, User.AktivKontoId);
        }
        else
        {
          tbUnten.Button("send").Visibility = Visibility.Collapsed;
        }
        // SetModus fills sGV with the code whose permission decides whether the form is usable;
        // for DAuftrag and TUeberweisung that code is "HKCCS".
        SetModus(ref sGV);
        bool bAuthStrent = true;
        // When the main code is not allowed, "HKCUM" falls back to "HKUMB" and "HKDSE" to "HKBSE";
        // any other refusal disables the form.
        if (!GVErlaubt(sGV))
        {
          if (sGV == "HKCUM")
          {
            if (!GVErlaubt("HKUMB"))
              bAuthStrent = false;
          }
          else if (sGV == "HKDSE")
          {
            if (!GVErlaubt("HKBSE"))
              bAuthStrent = false;
          }
          else
          {
            bAuthStrent = false;
          }
        }
        MibelixZahlformular1.GVErlaubt = bAuthStrent;
      }
      // In choose-account state the form stays enabled and the title asks for an account;
      // otherwise the title joins the mode text with the active account name, and the right side
      // shows the balance.
      if (mbKontoChoose)
      {
        dock.Items[0].Title = "Einzelaufträge";
        dock.Items[0].TitleRight = "Bitte wählen Sie das Konto";
        MibelixZahlformular1.GVErlaubt = true;
      }
      else
      {
        dock.Items[0].Title = "Einzelaufträge - " + msAuftrText + " Konto " + User.AktivKonto.KontoName;
        dock.Items[0].TitleRight = User.SaldoString;
      }
    }
    /// <summary>
    ///   Buttons prüfen, Konto vorhanden
    /// </summary>
    private bool CheckOk()
    {
      // Guards Ok: with no accounts, or while no account is chosen, a message is shown and false
      // returned.
      if (User.Konten.Count == 0)
      {
        MibelixOption.MsgBox("Es sind keine aktiven Konten vorhanden!");
        return false;
      }
      else if (mbKontoChoose)
      {
        MibelixOption.MsgBox("Bitte wählen Sie das Konto für diese Zahlung.");
        return false;
      }
      else
        return true;
    }
    /// <summary>
    ///   Default-Währung füllen
    /// </summary>
    private void FillWährungslist()
    {
    }
    /// <summary>
    ///    Zusatztabelle (Empf/Favoriten/last/zahl)
    /// </summary>
    private void zeigeZusatzTab(string NewTab = "", bool bFill = true)
    {
      if (mFavRechts)
      {
        // An empty key keeps the stored tab. A new key is saved in the settings first, because
        // ZahlZusatzClick and grdZusatz_Popup read the current tab from there.
        if (NewTab != "")
        {
          MibelixOption.Setting.ZahlTabZusatz = NewTab;
        }
        headerZusatz.Title = clsZahlung.ZahlFillZusatzTab(grdZusatz, tabZusatz, mFavRechts);
      }
      else
      {
      }
    }
    /// <summary>
    ///   Bestandsgrid
    ///   sucht den zuletzt bearbeiteten Eintrag in der Zahlungsliste,
    ///   wird nach dem Laden und beim Tabwechsel durch zeigeBestandTab aufgerufen
    /// </summary>
    private void zeigeBestandEdit()
    {
      int row, id;

      // Selects the row whose data ID matches the edited order or Bestand entry, scanning from row
      // 1, so row 0 is never matched; with no match the selection stays as it was.
      if (mbEditAuftrag)
        id = mAuftrID;
      else
        id = mBestandID;
      for (row = 1; row < grdBestand.Rows; row++)
      {
        if (id == grdBestand.GetRowData(row))
        {
          grdBestand.Row = row;
          break;
        }
      }
    }
    /// <summary>
    ///  Bestands-Doppelklick ist eigentlich Editieren
    /// </summary>
    /// <param name="ID"></param>
    private void EditBestand(int ID)
    {
      // Unsaved form changes must be confirmed first; a No answer leaves the form and all flags
      // untouched.
      if (!CheckChanged())
        return;
      // Both edit kinds are cleared and set again only for the kind loaded below; mbEdit is true
      // for every tab, including UMSA.
      mbKontoChanged = false;
      mbNoModusChange = true;
      mbEditAuftrag = false;
      mbEditBestand = false;
      mbEdit = true;
      switch (mBestandTab)
      {
        case Bestand_Tab.AUFT:
          mAuftrID = ID;
          pZeigeAuftrag(mAuftrID);
          if (mbEdit)
            mbEditAuftrag = true;
          break;
        case Bestand_Tab.BEST:
          ZeigeBestand(ID);
          mbEditBestand = true;
          break;
        // UMSA rows only copy recipient, currency, amount and purpose from the turnover; no edit
        // kind is set, so saving adds a new order.
        case Bestand_Tab.UMSA:
          //nur Empfängerdaten übernehmen
          RecordSet rsUms = new RecordSet("SELECT * FROM Umsätze WHERE ID = " + ID, User.Db);
          if (!rsUms.EOF)
          {
            // Only the first part of the stored name (index 1 of DbSplitWert) is taken.
            MibelixZahlformular1.EmpfName = clsDb.DbSplitWert(rsUms.GetValue("Name"), 1);
            MibelixZahlformular1.EmpfKontoNr = rsUms.GetValue("KontoNummer");
            MibelixZahlformular1.EmpfBLZ = rsUms.GetValue("BLZ_Konto");
            MibelixZahlformular1.Währung = rsUms.GetValue("Währung");
            MibelixZahlformular1.Betrag = rsUms.GetValue("Betrag");
            MibelixZahlformular1.Vwz = rsUms.GetValue("Vwz");
          }
          rsUms.Close();
          break;
        // LAST rows hold negative IDs for Aufträge rows and positive ones for Bestand records; for
        // example -42 loads order 42 and stores mAuftrID as 42.
        case Bestand_Tab.LAST:
          mAuftrID = ID;
          if (mAuftrID < 0)
          {
            pZeigeAuftrag(Math.Abs(mAuftrID));
            mbEditAuftrag = true;
            mAuftrID = Math.Abs(mAuftrID);
          }
          else
          {
            ZeigeBestand(mAuftrID);
            mbEditBestand = true;
          }
          break;
      }
      mbNoModusChange = false;
    }
    /// <summary>
    ///  Auftrag senden
    /// </summary>
    /// <param name="bSendNow"></param>
    private void Ok(bool bSendNow)
    {
      bool bAendern;
      int newId = 0;
      // The account check comes first; the AktuellVormerkungen page is refreshed before anything
      // is written.
      if (!CheckOk())
        return;
      clsPages.Refresh(MibelixOption.mibelixPages.AktuellVormerkungen);

      //Prüfung, ob der Bestandsauftrag noch aktuell ist (evtl. wurde von anderem Benutzer geändert)
      if (MibelixZahlformular1.Modus != MibelixZahlModus.Offline)
      {
        // Editing an online Bestand entry requires the record to be unchanged in the database and
        // the change code to be allowed; if either fails the save stops with nothing written.
        if (mbEditBestand & !(MibelixZahlformular1.Manuell))
        {
          if (!pCheckBestandAktuell())
            return;
          if (!CanChangeOnline())
          {
            return;
          }
        }
      }

      //Edit beachten, wenn es ein Bestandseintrag ist
      bool bEdit = mbEdit;
      if (bEdit && this.mbEditBestand)
      {
        if (!(MibelixZahlformular1.Manuell))
        {
          bEdit = false;
        }
      }

      // Marks user data as changed before any branch writes.
      User.DataChanged = true;
      if (MibelixZahlformular1.Modus == MibelixZahlModus.Offline)
      {
        OfflineZahlung(false);
      }
      else
      {
        // Manual entries need the ZahlungManuell function; ZahlManuellAuftrag gets the Bestand
        // edit state and ID and returns the ID that EditBestand later reloads.
        if (MibelixZahlformular1.Manuell)
        {
          if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungManuell, true))
          {
            newId = clsZahlung.ZahlManuellAuftrag(MibelixZahlformular1, mbEditBestand, mBestandID);
            // An order loaded from Aufträge and saved as manual is moved: its Aufträge row is
            // deleted and the order count refreshed.
            if (mbEdit & mbEditAuftrag)
            {
              User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + mAuftrID);
              clsAnzeige.ZeigeAnzahlAufträge();
            }
          }
          else
            return;
        }
        else
        {
          // After an online save, a manual Bestand entry (Status 8) that was being edited is
          // deleted, so it does not remain beside the new online order.
          OnlineAuftrag(bSendNow);
          if (mbEdit && mbEditBestand)
            User.Db.Execute("DELETE FROM Bestand WHERE ID = " + mBestandID + " AND Status = 8");
        }
        // For DAuftrag and TUeberweisung the manual choice is stored as the account default by
        // SetManuellStandard, which SetManuell reads for the next payment.
        if (MibelixZahlformular1.Modus == MibelixZahlModus.DAuftrag || MibelixZahlformular1.Modus == MibelixZahlModus.TUeberweisung)
          SetManuellStandard();

        // After a manual save, an external call does nothing more; a new entry is announced
        // (unless UmbuchAendernO is set), sent if asked, and the form cleared; an edited entry is
        // reloaded by its returned ID so editing can go on.
        if (MibelixZahlformular1.Manuell)
        {
          if (mbEditExtern)
          {
            // Aufruf aus HBCI-Handler, der zum gewünschten Konto wechselt
          }
          else if (!mbEditBestand)
          {
            if (!MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmbuchAendernO))
              MibelixOption.MsgBox("Dieser Auftrag wird zum angegebenen Zeitpunkt von BanCo ausgeführt.");
            SendOrGoto(bSendNow);
            MibelixZahlformular1.Clear(true);
            mbEdit = false;
            mbGIDFix = false;
            zeigeBestandTab(0);

          }
          else
          {
            MibelixZahlformular1.Clear(true);
            mbGIDFix = false;
            zeigeBestandTab(newId);
            EditBestand(newId);
          }
        }
        else
        {
          // For new online orders CheckNeueAuftraege decides whether to go on; an edited order
          // always goes on.
          if (!mbEditAuftrag)
            bAendern = clsGVs.CheckNeueAuftraege(false);
          else
            bAendern = true;
          if (bAendern)
          {
            // An external edit saved without sending returns to the previous page at once.
            if (mbEditExtern & !bSendNow)
            {
              clsPages.Zurueck();
            }
            else
            {
              SendOrGoto(bSendNow);
              // Sending may navigate away, so the form is cleared only when this page is still
              // current afterwards.
              if (Global.CurrentPage.Page == MibelixOption.mibelixPages.Zahlung2)
              {
                if (mbEditExtern)
                  clsPages.Zurueck();
                else
                {
                  MibelixZahlformular1.Clear(true);
                  mbGIDFix = false;
                  mbEdit = false;
                  zeigeBestandTab(0);
                }

              }
            }
          }
          clsGVs.NeueAuftraegeOK(false);
          if (!mbEditExtern)
            clsAnzeige.ZeigeAnzahlAufträge();
        }
      }
      // Reached by every path that did not return early; the side grid selection is dropped so the
      // next click there copies afresh.
      mbEditAuftrag = false;
      mbEditBestand = false;
      grdZusatz.UnSelectAll();
    }
    /// <summary>
    ///   Prüfung ob Änderungen beim Verlassen der Seite verloren gehen
    /// </summary>
    private bool CheckChanged()
    {
      // Returns true when nothing changed or the user agrees to discard the changes; only a No
      // answer returns false.
      if (MibelixZahlformular1.UserChanged)
      {
        if (MibelixOption.MsgBox("Die Daten im Formular wurden geändert. Falls Sie fortfahren, gehen diese Änderungen verloren." + Environment.NewLine + "Möchten Sie fortfahren?", "Daten geändert",
                          MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
      return true;
    }
    /// <summary>
    ///   Offline-Auftrag
    /// </summary>
    /// <param name="bSplit"></param>
    private void OfflineZahlung(bool bSplit)
    {
      // Needs the ZahlungOffline function, plus ZahlungSplitten for a split; each refusal returns
      // before anything is counted or written.
      string ausfDat;
      //
      if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungOffline, true))
        return;
      if (bSplit)
      {
        if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungSplitten, true))
          return;
      }
      //
      clsCounter.AddFuncCount("OFB");
      //
      if (MibelixZahlformular1.Turnus != 0)
      {
        // A recurring booking (Turnus not 0) cannot be split; the message is shown and nothing is
        // saved.
        if (bSplit)
        {
          MibelixOption.MsgBox("Ein splitten der Buchung ist bei vorhandenem Turnus (z.B. monatlich) nicht möglich.");
          return;
        }
        // A recurring booking is stored as a manual Bestand entry instead of being booked once;
        // the returned ID must be positive for the catch-up below.
        int intBestId = clsZahlung.ZahlManuellAuftrag(MibelixZahlformular1, mbEditBestand, mBestandID);
        if (intBestId > 0)
        {
          // A start date whose Hbci string sorts before today's offers to create the bookings that
          // are already due.
          if (string.Compare(MibelixZahlformular1.AusfDatum, MibelixProcs.TodayHbci()) < 0)
          {
            if (MibelixOption.MsgBox("Das Start-Datum liegt in der Vergangenheit. Möchten Sie die Buchungen ab diesem Datum erzeugen?",
                             MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
              bool bOk;
              RecordSet rsBest = new RecordSet();
              if (clsDb.sucheBestand(intBestId, rsBest))
              {
                // Each pass books the occurrence at AusfDatum and moves the record on with
                // DANextTermin; the loop ends when AusfDatum lies after today or DANextTermin
                // reports bOk true.
                do
                {
                  ausfDat = rsBest.GetValue("AusfDatum");
                  if (!(string.Compare(ausfDat, MibelixProcs.TodayHbci()) > 0))
                  {
                    clsManuell.DoOfflineBuchung(rsBest);
                    clsManuell.DANextTermin(rsBest, out bOk);
                  }
                  else
                    break;
                }
                while (!bOk);
              }
            }
          }
          zeigeBestandTab(0);
        }
      }
      else
      {
        // A single booking; false from ZahlOfflineBuchung returns at once, with the form and
        // balance left as they are.
        if (!clsZahlung.ZahlOfflineBuchung(MibelixZahlformular1, bSplit))
        {
          return;
        }
      }

      // After every successful offline booking the balance of the active account is recalculated
      // and the account list refilled before the title shows User.SaldoString.
      MibelixProcs.UmsBerechneSaldoAb(User.AktivKontoId, User.Db, "");
      if (MibelixOption.Setting.ZahlTabZusatz == "ums")
        zeigeBestandTab(0);
      User.FillKonten();
      MibelixZahlformular1.Clear(true);
      // If the form's account is no longer the active one, the form is switched to it, which also
      // refills both grids; otherwise only the side grid is refilled.
      if (MibelixZahlformular1.KontoId == User.AktivKontoId)
        zeigeZusatzTab("", true);
      else
        ZahlSetzeKonto(User.AktivKontoId, true);
      dock.Items[0].TitleRight = User.SaldoString;
      if (MibelixOption.Flag.AnzKontenSaldo)
      {
        Global.MainWin.RefreshKonten(true);
      }
    }
    /// <summary>
    ///   Neuer online Auftrag in DB stellvertretend für Datei j.a.page
    /// </summary>
    /// <param name="SendNow"></param>
    private void OnlineAuftrag(bool SendNow)
    {
      // Writes one row to Aufträge: an edited order is updated in place, a new one is added with
      // FindLastID plus 1. The code stored with it depends on the mode and on whether an order, a
      // Bestand entry or nothing was being edited.
      String sKennung = "HKCCS";
      RecordSet rsAuf = new RecordSet();
      RecordSet rsBest = new RecordSet();

      // Foreign transfers are written by a separate routine and skip everything below.
      if (mFormModus == MibelixZahlModus.AuslandsUeberweisung)
      {
        clsGVs.AuslandAuftragErstellen(MibelixZahlformular1, mbEditAuftrag, mAuftrID);
        clsCounter.AddFuncCount("AUB");
      }
      else
      {
        if (mbEditAuftrag)
        {
          if (!clsDb.sucheAuftrag(mAuftrID, rsAuf))
          {
            MibelixOption.MsgBox("Auftrag zum Ändern nicht gefunden", "Zahlung.OnlineAuftrag");
            return;
          }
          // With User.Is4AugenPrinzip set, an order may be changed only if UserCanEdit accepts its
          // stored signature; otherwise nothing is saved.
          if (User.Is4AugenPrinzip)
          {
            var sigInAuftrag = rsAuf.GetValue("Signatur");
            if (!User.UserCanEdit(sigInAuftrag, true))
            {
              return;
            }
          }
        }
        else
        {
          // Opening with ID 0 gives an empty record set to add to; the new ID is one more than
          // FindLastID returns for Aufträge.
          rsAuf.Open("SELECT * FROM Aufträge WHERE ID = 0", User.Db);
          rsAuf.AddNew();
          rsAuf.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
        }
        rsAuf.SetValue("EmpfKonto", MibelixZahlformular1.EmpfKontoNr);
        rsAuf.SetValue("EmpfBLZ", MibelixZahlformular1.EmpfBLZ);
        rsAuf.SetValue("Name", MibelixZahlformular1.EmpfName);
        rsAuf.SetValue("Betrag", MibelixZahlformular1.Betrag);
        rsAuf.SetValue("Währung", MibelixZahlformular1.Währung);
        rsAuf.SetValue("Vwz", MibelixZahlformular1.Vwz);
        rsAuf.SetLong("KategorieID", MibelixZahlformular1.Kategorie);
        rsAuf.SetValue("TextSchl", MibelixZahlformular1.TextSchl);
        rsAuf.SetValue("EndToEndId", MibelixZahlformular1.EndToEndId);
        rsAuf.SetValue("Notiz", MibelixZahlformular1.Notiz);
        // An edited order starts from its own code; the mode switch below may replace it.
        if (mbEditAuftrag)
        {
          sKennung = mKennungAuftrag;
        }
        switch (MibelixZahlformular1.Modus)
        {
          case MibelixZahlModus.Ueberweisung:
            sKennung = "HKCCS";
            clsCounter.AddFuncCount("UEB");
            break;
          case MibelixZahlModus.IPZ:
            sKennung = "HKIPZ";
            clsCounter.AddFuncCount("IPZ");
            break;
          // Umbuchung uses "HKCUM" when the account allows it; otherwise it uses "HKUMB" and, if
          // GetKontoFromIBAN can split the recipient IBAN, stores account number and BIC instead.
          case MibelixZahlModus.Umbuchung:
            if (clsGVs.HbGVErlaubt("HKCUM", false, User.AktivKontoId))
            {
              sKennung = "HKCUM";
            }
            else
            {
              sKennung = "HKUMB";
              string bic, konto;
              if (clsSepa.GetKontoFromIBAN(MibelixZahlformular1.EmpfKontoNr, out bic, out konto))
              {
                rsAuf.SetValue("EmpfKonto", konto);
                rsAuf.SetValue("EmpfBLZ", bic);
              }
            }
            clsCounter.AddFuncCount("UMB");
            break;
          case MibelixZahlModus.DAuftrag:
            string ausfDat;
            ausfDat = MibelixZahlformular1.AusfDatum;
            rsAuf.SetValue("DatumVon", ausfDat);
            rsAuf.SetValue("DatumBis", MibelixZahlformular1.EndDatum);
            // Turnus encodes the interval: 0 means once, a positive value months and a negative
            // value weeks. For example -2 is stored as ZeitEinheit "W", Turnus 2 and the weekday
            // of AusfDatum.
            if (MibelixZahlformular1.Turnus == 0)
            {
              rsAuf.SetLong("Turnus", 0);
              rsAuf.SetValue("ZeitEinheit", "");
            }
            else if (MibelixZahlformular1.Turnus > 0)
            {
              rsAuf.SetValue("ZeitEinheit", "M");
              rsAuf.SetLong("Turnus", MibelixZahlformular1.Turnus);
              DateTime dt;
              int monat, tag;
              dt = Procs.MibelixProcs.ConvHbci2Date(ausfDat);
              monat = dt.Month;
              tag = dt.Day;

              // A start on the last day of a month is stored as day 99: the 30th in a 30-day month
              // or the 28th of a February with 28 days; the 30th of a 31-day month stays 30.
              if (DateTime.DaysInMonth(dt.Year, monat) == tag)
              {
                tag = 99;   // Letzter Tag im Monat Sonderfall
              }
              else
              {
                // Nothing
              }
              rsAuf.SetLong("AusfTag", tag);
            }
            else
            {
              rsAuf.SetValue("ZeitEinheit", "W");
              rsAuf.SetLong("Turnus", Math.Abs(MibelixZahlformular1.Turnus));
              rsAuf.SetLong("AusfTag", Procs.MibelixProcs.HbciDayOfWeek(ausfDat));
            }
            // An edited order keeps its code when it is already one of the two DAuftrag codes; an
            // edited Bestand entry gets "HKCDN" and is linked by BestandID and its AuftragsID; a
            // new one gets "HKCDE".
            if (mbEditAuftrag)
            {
              // Auftrag-Edit
              if (mKennungAuftrag != "HKCDE" & mKennungAuftrag != "HKCDN")
                sKennung = "HKCDE";
            }
            else if (mbEditBestand)
            {
              // Bestand-Edit
              sKennung = "HKCDN";
              rsAuf.SetLong("BestandID", mBestandID);
              if (clsDb.sucheBestand(mBestandID, rsBest))
              {
                rsAuf.SetValue("AuftragsID", rsBest.GetValue("AuftragsID"));
                rsBest.Close();
              }
            }
            else
            {
              // Neuer DA
              sKennung = "HKCDE";
            }
            clsCounter.AddFuncCount("DAU");
            break;
          case MibelixZahlModus.TUeberweisung:
            rsAuf.SetValue("AusfDatum", MibelixZahlformular1.AusfDatum);
            // Follows the same three cases as DAuftrag, with "HKCSE" for new orders and "HKCSA"
            // for an edited Bestand entry.
            if (mbEditAuftrag)
            {
              // Auftrag-Edit
              if (mKennungAuftrag != "HKCSE" & mKennungAuftrag != "HKCSA")
                sKennung = "HKCSE";
            }
            else if (mbEditBestand)
            {
              // Bestand-Edit
              sKennung = "HKCSA";
              rsAuf.SetLong("BestandID", mBestandID);
              if (clsDb.sucheBestand(mBestandID, rsBest))
              {
                rsAuf.SetValue("AuftragsID", rsBest.GetValue("AuftragsID"));
                rsBest.Close();
              }
            }
            else
            {
              // Neuer TU
              sKennung = "HKCSE";
            }
            clsCounter.AddFuncCount("TUE");
            break;
          case MibelixZahlModus.Lastschrift:
            rsAuf.SetValue("AusfDatum", MibelixZahlformular1.AusfDatum);
            string sLA;

            // The prefix depends on the debit type, with "E" or "A" appended as for the codes
            // above: a new sepabankeinzug becomes "HKBSE", an edited Bestand debit of another type
            // "HKDSA".
            if (MibelixZahlformular1.Typ == MibelixZahlTyp.sepabankeinzug) sLA = "HKBS"; else sLA = "HKDS";

            if (mbEditAuftrag)
            {
              // Auftrag-Edit
              if (mKennungAuftrag != sLA + "E" & mKennungAuftrag != sLA + "A")
              {
                sKennung = sLA + "E";
              }
            }
            else if (mbEditBestand)
            {
              // Bestand-Edit
              sKennung = sLA + "A";
              rsAuf.SetLong("BestandID", mBestandID);
              if (clsDb.sucheBestand(mBestandID, rsBest))
              {
                rsAuf.SetValue("AuftragsID", rsBest.GetValue("AuftragsID"));
                rsBest.Close();
              }
            }
            else
            {
              // Neu
              sKennung = sLA + "E";
            }
            //Direct-Debit ohne Mandatsreferenz erlaubt
            if (sKennung == "HKDSE" && MibelixZahlformular1.Typ == MibelixZahlTyp.HKDSC)
            {
              sKennung = "HKDSC";
            }
            rsAuf.SetValue("MandatsRef", MibelixZahlformular1.MandatsRef);
            rsAuf.SetValue("GläubigerID", MibelixZahlformular1.GlaeubigerId);
            User.GID.Add(MibelixZahlformular1.GlaeubigerId, User.AktivKontoId, User.Db);
            clsCounter.AddFuncCount("LAS");
            break;
        }

        // The common order data for the chosen code and the active account is set after all
        // mode-specific fields.
        clsGVs.SetAuftrBaseData(rsAuf, sKennung, User.AktivKontoId);
        // Status rules: an edited locked order (1) stays locked; an order not sent now is marked 1
        // when the ZahlungVormerken flag is set; a send refused by UserCanSend counts as not
        // sending.
        if (mbEditAuftrag && mAuftStatus == 1)
        {
          rsAuf.SetLong("Status", 1);
        }

        if (SendNow)
        {
          if (User.Is4AugenPrinzip)
          {
            var sigInAuftrag = rsAuf.GetValue("Signatur");
            if (!User.UserCanSend(sigInAuftrag, true))
            {
              SendNow = false;
            }
          }
        }
        if (!SendNow && mbEditAuftrag && rsAuf.GetLong("Status") == 1)
        {
          rsAuf.SetLong("Status", 1);
        }
        // Vormerken zur Sicherheit
        else if (!SendNow && MibelixOption.GetFlag(MibelixOption.mibelixFlags.ZahlungVormerken))
        {
          rsAuf.SetLong("Status", 1);
        }

        // With SaveBuch the signature records the saving user; UserCanEdit and UserCanSend read
        // this field when the order is changed or sent later.
        if (User.SaveBuch)
        {
          rsAuf.SetValue("Signatur", clsUserSave.AuftrSetSavedUser(User.UserName, "", User.SaveBuch, User.SaveSend));
        }
        rsAuf.Update();
        rsAuf.Close();
      }
    }
    /// <summary>
    ///   Auftrag an zuständige Jobsteuerung übergeben
    /// </summary>
    /// <param name="bSendNow"></param>
    private void SendOrGoto(bool bSendNow)
    {
      // Only sending is done here; with bSendNow false the call has no effect.
      if (bSendNow)
      {
        if (!clsSend.HbDoSend(true, false, false))
        {
        }
      }
    }
    /// <summary>
    ///   Bereich Urlauben
    /// </summary>
    private void Leeren()
    {
      // After confirmation, all edit flags are cleared, including mbEditExtern, and the list
      // refilled, so the page then behaves as for a new payment; declining keeps everything.
      if (CheckChanged())
      {
        mbEdit = false;
        mbEditAuftrag = false;
        mbEditBestand = false;
        mbEditExtern = false;
        mbGIDFix = false;
        zeigeBestandTab(0);
      }
    }
    /// <summary>
    ///   Popup-Menü-Eintrag geklickt
    /// </summary>
    public void PopupClick(string Key)
    {
      // Shared by the toolbar, grdBestand and grdZusatz menus, so keys must differ across all
      // three.
      switch (Key)
      {
        case "abruf":
          Abruf();
          break;
        case "delete":
          Loeschen();
          break;
        case "Eintrag":
          LoescheEintrag();
          break;
        case "empf":
          clsForms.ShowEmpfWindow();
          break;
        case "Kat":
          clsForms.ShowKatWindow(0, false);
          break;
        case "clipboard":
          CopyToClipboard();
          break;
        case "pin":
          break;
        case "medium":
          break;
        case "drucken":
          Drucken();
          break;
        case "sofort":
          ManuellSofort();
          break;
        case "termin":
          ManuellTermin();
          break;
        case "online_da":
          ManuellTermin(true);
          break;
        case "Optionen":
          MibelixOption.ShowOptions("Zahlung");
          break;
        // Only drops the edit flags, so the next save creates a new order from the data in the
        // form.
        case "copy":
          mbEdit = false;
          mbEditBestand = false;
          MibelixOption.MsgBox("Sie können nun die gewünschten Daten ändern. Wenn Sie auf 'Senden' oder 'Speichern' klicken, wird ein neuer Auftrag mit diesen Daten angelegt.");
          break;
        case "favadd":
          clsZahlung.ZahlFavoritAdd(grdZusatz.GetRowData(grdZusatz.Row));
          break;
        case "favdel":
          clsZahlung.ZahlFavoritDel(grdZusatz.SelectedRows);
          zeigeZusatzTab("", true);
          break;
        case "empfdel":
          clsZahlung.ZahlEmpfDel(grdZusatz.GetRowData(grdZusatz.Row));
          zeigeZusatzTab("", true);
          break;
        case "Status":
          SetAuftragStatus();
          break;
        default:
          // Keys starting with "z_" select a side tab by the rest of the key, e.g. "z_favs" shows
          // favs.
          if (Key.StartsWith("z_"))
          {
            zeigeZusatzTab(Key.Substring(2));
          }
          break;
      }
    }
    /// <summary>
    ///   Zahlung via Clipboard kopieren
    /// </summary>
    private void CopyToClipboard()
    {
      clsZahlung.ZahlCopyToClipboard(MibelixZahlformular1);
    }
    /// <summary>
    ///   Online Daten abholen
    /// </summary>
    private void Abruf()
    {
      string bankansR = "";

      // Only DAuftrag, TUeberweisung and Lastschrift have a fetch code; when the code is allowed,
      // the matching fetch dialog runs and the list is refilled.
      if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungAbfrageOnline))
      {
        switch (MibelixZahlformular1.Modus)
        {
          case MibelixZahlModus.DAuftrag:
            bankansR = "HKCDB";
            break;
          case MibelixZahlModus.TUeberweisung:
            bankansR = "HKCSB";
            break;
          case MibelixZahlModus.Lastschrift:
            bankansR = "HKDBS";
            break;
        }
        if (clsGVs.HbGVErlaubt(bankansR, true, 0))
        {
          switch (bankansR)
          {
            case "HKCDB":
              frmBestandHolen.HoleDA(false, 0);
              break;
            case "HKCSB":
              frmBestandHolen.HoleTU(false, 0);
              break;
            case "HKDBS":
              frmBestandHolen.HoleLast(false);
              break;
          }
          zeigeBestandTab(0);
        }
      }
    }
    /// <summary>
    ///   Löschen von Bestand
    /// </summary>
    private void Loeschen()
    {
      int bestId;
      int intStatus;
      bool bMehr;
      bool bMsgList = false;
      bool bLoeschOK = false;
      RecordSet rsBest = new RecordSet();

      // Deletion depends on mBestandTab: AUFT rows are removed from Aufträge; BEST manual entries
      // (Status 8) are deleted locally and online ones handed to LoescheOnlineBestand; LAST rows
      // go to Aufträge when negative and to Bestand otherwise.
      if (grdBestand.SelectedRows.Count > 0)
      {
        MessageBoxResult result;
        if (grdBestand.SelectedRows.Count == 1)
          result = MibelixOption.MsgBox("Möchten Sie diesen Auftrag wirklich löschen?", "Löschen",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        else
          result = MibelixOption.MsgBox("Möchten Sie diese " + grdBestand.SelectedRows.Count + " Aufträge wirklich löschen?", "Löschen",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        if (result == MessageBoxResult.Yes)
        {
          for (int i = 0; i < grdBestand.SelectedRows.Count; i++)
          {
            bestId = grdBestand.SelectedRows[i];
            if (mBestandTab == Bestand_Tab.AUFT)
              User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + bestId);
            else if (mBestandTab == Bestand_Tab.BEST)
            {
              if (clsDb.sucheBestand(bestId, rsBest))
              {
                if (rsBest.GetLong("Status") == 8)
                {
                  bLoeschOK = true;
                  rsBest.Delete(true);
                }
                else
                {
                  bMehr = grdBestand.SelectedRows.Count == 1;
                  if (clsGVs.LoescheOnlineBestand(rsBest))
                    bMsgList = true;
                }
                rsBest.Close();
              }
            }
            else if (mBestandTab == Bestand_Tab.LAST)
            {
              if (bestId < 0)
                User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + Math.Abs(bestId));
              else
                User.Db.Execute("DELETE FROM Bestand WHERE ID = " + bestId);
            }
          }
          // If LoescheOnlineBestand returned true for any row, the new-order check and
          // HbAuftragNeu run once after the loop.
          if (bMsgList)
          {
            clsGVs.CheckNeueAuftraege(false);
            clsGVs.HbAuftragNeu();
          }
          mbEdit = false;
          mbEditAuftrag = false;
          mbEditBestand = false;
        }
      }
      // The list is refilled even when nothing was selected or the prompt was declined, but only
      // while this page is shown.
      if (Global.CurrentPage.Page == MibelixOption.mibelixPages.Zahlung2) zeigeBestandTab(0);
      if (mBestandTab == Bestand_Tab.AUFT) clsAnzeige.ZeigeAnzahlAufträge();
      // The reminder file is rewritten only after a manual entry was deleted.
      if (bLoeschOK)
        clsManuell.WriteRemindDatei();
    }

    private void LoescheAltenAuftrag()
    {
      if (grdZusatz.SelectedRows.Count > 0)
      {
        MessageBoxResult result;
        if (grdZusatz.SelectedRows.Count == 1)
          result = MibelixOption.MsgBox("Möchten Sie diesen Auftrag wirklich löschen?", "Löschen",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        else
          result = MibelixOption.MsgBox("Möchten Sie diese " + grdZusatz.SelectedRows.Count + " Aufträge wirklich löschen?", "Löschen",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        if (result == MessageBoxResult.Yes)
        {
          for (int i = 0; i < grdZusatz.SelectedRows.Count; i++)
          {
            int bestId = grdZusatz.SelectedRows[i];
            User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + bestId);
          }
        }
      }
    }

    private void LoescheEintrag()
    {
      // Removes Bestand rows from the local table only, as the prompt tells the user; form and
      // list are reset even when nothing was deleted.
      if (grdBestand.SelectedRows.Count > 0)
      {
        MessageBoxResult result;
        if (grdBestand.SelectedRows.Count == 1)
          result = MibelixOption.MsgBox("Möchten Sie diesen Auftrag aus der Liste entfernen?" + Environment.NewLine +
                            "Dadurch wird der Auftrag nicht beim Institut gelöscht! Wählen Sie dazu bitte 'Löschen'", "Löschen",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        else
          result = MibelixOption.MsgBox("Möchten Sie diese " + grdBestand.SelectedRows.Count + " Aufträge aus der Liste entfernen?" + Environment.NewLine +
                            "Dadurch werden die Aufträge nicht beim Institut gelöscht! Wählen Sie dazu bitte 'Löschen'", "Löschen",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        if (result == MessageBoxResult.Yes)
        {
          for (int i = 0; i < grdBestand.SelectedRows.Count; i++)
          {
            int bestId = grdBestand.SelectedRows[i];
            User.Db.Execute("DELETE FROM Bestand WHERE ID = " + bestId);
          }
        }
      }
      MibelixZahlformular1.Clear(true);
      zeigeBestandTab(0);
    }
    /// <summary>
    ///   Druck vorbereiten
    /// </summary>
    public override void Drucken()
    {
      bool bOne = false;
      Print.Print pr;
      Print.PrintDirector pd;
      DruckOptionen opt;
      bool bMustDetails = false;

      if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Drucken))
      {
        if (mBestandTab == Bestand_Tab.BEST | mBestandTab == Bestand_Tab.LAST)
          bMustDetails = true;
        // Printing needs at least one row and a nonzero data ID in row 0, otherwise a no-data
        // message is shown; the layout chosen in the dialog then picks detail or list printing.
        if (grdBestand.Rows > 0)
        {
          if (grdBestand.GetRowData(0) != 0)
          {
            if (grdBestand.SelectedRows.Count > 0)
            {
              if (grdBestand.SelectedRows[0] > 0)
                bOne = true;
            }
            //
            opt = clsDruck.WähleDruckBereich(DruckModus.MibelixGrid);
            if (!opt.Result)
              return;
            if (opt.Darstellung == DruckDarstellung.Details)
              DruckeDetails(opt);
            else
              DruckeListe(opt);
          }
          else
            MibelixOption.MsgBox("Es sind keine Daten zum Drucken vorhanden.");
        }
        else
          MibelixOption.MsgBox("Es sind keine Daten zum Drucken vorhanden.");
      }
    }
    /// <summary>
    ///   Druck in Liste
    /// </summary>
    /// <param name="opt"></param>
    public void DruckeListe(DruckOptionen opt)
    {
      string title = "";
      string[] Col;
      string[] Head;
      string[] Foot;

      // The title follows the list mode; UMB, IPZ and AUS lists print with an empty title.
      switch (mBestandAnz)
      {
        case Bestand_Anz.UEB:
          title = "Offene Überweisungen";
          break;
        case Bestand_Anz.DAS:
          title = "Bestand an Daueraufträgen";
          break;
        case Bestand_Anz.TUS:
          title = "Bestand an Terminüberweisungen";
          break;
        case Bestand_Anz.LAS:
          title = "Offene und Termin-Lastschriften";
          break;
      }
      Col = new string[] { title };
      //
      Head = clsDruck.GetHeader();
      Foot = clsDruck.GetFooter();
      string[] Graph = new string[0];
      //
      grdBestand.Druck(opt, Head, Col, Foot, Graph);
    }
    /// <summary>
    ///   Details drucken
    /// </summary>
    /// <param name="opt"></param>
    public void DruckeDetails(DruckOptionen opt)
    {
      //
      string title = "";
      RecordSet rsBest = new RecordSet();
      Print.Print pr;
      Print.PrintDirector pd;
      clsDruck.PrintInit(out pr, out pd);
      clsDruck.PrintHeaderKonto(pd, "Details", 0);

      // Only DAS, TUS and LAS have a detail title; other lists print with an empty one.
      switch (mBestandAnz)
      {
        case Bestand_Anz.DAS:
          title = "Dauerauftrag";
          break;
        case Bestand_Anz.TUS:
          title = "Terminüberweisung";
          break;
        case Bestand_Anz.LAS:
          title = "Lastschrift";
          break;
      }
      // Prints selected rows or all rows; in LAS a negative ID is an Aufträge row, printed with
      // the "Offener Auftrag" prefix that DruckSatzDetails checks for.
      if (opt.Bereich == DruckBereich.Selected)
      {
        for (int i = 0; i < grdBestand.SelectedRows.Count; i++)
        {
          int id = grdBestand.SelectedRows[i];
          if (mBestandAnz == Bestand_Anz.LAS && id < 0)
          {
            if (clsDb.sucheAuftrag(-id, rsBest))
            {
              DruckSatzDetails(pd, rsBest, "Offener Auftrag - " + title, opt.Querformat, i);
              rsBest.Close();
            }
          }
          else
          {
            if (clsDb.sucheBestand(id, rsBest))
            {
              DruckSatzDetails(pd, rsBest, title, opt.Querformat, i);
              rsBest.Close();
            }
          }
        }
      }
      else
      {
        // Each record gets its row index as block key, so blocks from different rows stay
        // distinct.
        for (int row = 0; row < grdBestand.Rows; row++)
        {
          int id = grdBestand.GetRowData(row);
          if (mBestandAnz == Bestand_Anz.LAS && id < 0)
          {
            if (clsDb.sucheAuftrag(Math.Abs(id), rsBest))
            {
              DruckSatzDetails(pd, rsBest, "Offener Auftrag - " + title, opt.Querformat, row);
              rsBest.Close();
            }
          }
          else if (clsDb.sucheBestand(id, rsBest))
          {
            DruckSatzDetails(pd, rsBest, title, opt.Querformat, row);
            rsBest.Close();
          }
        }
      }
      pr.ShowPreview(pd);
    }
    /// <summary>
    ///   Satz mit Detaildaten einem Druck hinzufügen
    /// </summary>
    private void DruckSatzDetails(Print.PrintDirector pd, RecordSet rs, string Typ, bool bLandscape, int Index)
    {
      Table tb;
      Block bl;
      string sErstDat = "";
      long lCount;
      string s;
      string sZeile;
      string sVwz;

      // Titles starting with "Offen" mark Aufträge rows, which print "offen"; Bestand rows get
      // "ab" plus first date and interval text for recurring types, or the execution date for
      // one-off types.
      if (Typ.StartsWith("Offen"))
        sErstDat = "offen";
      else
      {
        switch (rs.GetLong("Typ"))
        {
          case 1:
          case mibelixDBestandAuftrag.suebauftrag:
          case 8:
          case 12:
          case mibelixDBestandAuftrag.sepadc:
            sErstDat = "ab " + MibelixProcs.ConvHbci2DateString(rs.GetValue("Erstmals")) + " " + clsHbSubs.HbDATurnusText(rs.GetValue("ZeitEinheit"), rs.GetLong("Turnus"));
            break;
          case 2:
          case mibelixDBestandAuftrag.ubauftrag:
          case 9:
          case 13:
          case mibelixDBestandAuftrag.sepalastschrift:
            sErstDat = MibelixProcs.ConvHbci2DateString(rs.GetValue("AusfDatum"));
            break;
        }
      }
      tb = clsDruck.PrintCreateTable(pd);
      tb.Header = false;
      clsDruck.TableAdd2Columns(tb, bLandscape);
      clsDruck.TableAddRow(tb, "Ausführen", sErstDat);
      // Optional rows are only added when their field is non-empty.
      if (rs.GetValue("Letztmals") != "")
      {
        clsDruck.TableAddRow(tb, "Enddatum", MibelixProcs.ConvHbci2DateString(rs.GetValue("Letztmals")));
      }
      if (rs.GetValue("EmpfKonto") != "")
      {
        clsDruck.TableAddRow(tb, "Empfängerkonto:", clsSepa.FormatIBAN(rs.GetValue("EmpfKonto")) + " / " + rs.GetValue("EmpfBLZ"));
      }
      if (rs.GetValue("Name") != "")
      {
        clsDruck.TableAddRow(tb, "Empfänger:", rs.GetValue("Name").Replace('\t', ' '));
      }
      clsDruck.TableAddRow(tb, "Betrag:", rs.GetValue("Währung") + " " + rs.GetValue("Betrag"));
      lCount = 0;
      s = "";
      sVwz = rs.GetValue("Vwz");
      // Up to 14 purpose lines are read with DbSplitWert and joined with line breaks, skipping
      // empty parts.
      for (int i = 1; i <= 14; i++)
      {
        sZeile = clsDb.DbSplitWert(sVwz, i);
        if (sZeile != "")
        {
          if (s != "")
            s += "\n";
          s += sZeile;
          lCount++;
        }
      }

      clsDruck.TableAddRow(tb, "Verwendungszweck:", s, true);
      string ref1;
      string glaeubig;
      ref1 = rs.GetValue("MandatsRef");
      // The mandate reference is printed together with the extra text GetMandatsRef returns in s,
      // which is reused after the purpose text was already added.
      if (ref1 != "")
      {
        ref1 = clsSepa.GetMandatsRef(ref1, out glaeubig, out s);
        clsDruck.TableAddRow(tb, "Mandatsreferenz", ref1 + " " + s);
        clsDruck.TableAddRow(tb, "Gläubiger-ID", rs.GetValue("GläubigerID"));
      }

      bl = pd.NewBlock(Index.ToString(), Index.ToString());
      bl.AddHeader(1, Typ, "");
      bl.StartRegion();
      bl.AddTable(tb);
      bl.AddSpacer(1);
      bl.AddText(1, "  ");
      bl.EndRegion();
    }
    /// <summary>
    /// Returns whether a code is allowed for the current account. Some codes are checked through
    /// another code, and the debit codes fall back to alternatives when
    /// ZahlungLastschriftErgaenzung is allowed: a refused "HKDSE" is retried as "HKDME", while
    /// "HKUMB" is retried as "DKURK" without that check.
    /// </summary>
    private bool GVErlaubt(string Kennung)
    {
      bool bGVOK = false;
      // TU, DA und Last gehen auch wenn TU nicht unterstützt ist
      if (Kennung == "HKTUE" | Kennung == "HKDAE")
        bGVOK = clsGVs.HbGVErlaubt("HKUEB", false, 0);
      else if (Kennung == "HKCDE" | Kennung == "HKCSE")
        bGVOK = clsGVs.HbGVErlaubt("HKCCS", false, 0);
      else
        bGVOK = clsGVs.HbGVErlaubt(Kennung, false, 0);
      if (!bGVOK)
      {
        if (Kennung == "HKLAS")
        {
          if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungLastschriftErgaenzung, false))
            bGVOK = clsGVs.HbGVErlaubt("HKSLA", false, 0);
        }
        else if (Kennung == "HKDSE")
        {
          if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungLastschriftErgaenzung, false))
            bGVOK = clsGVs.HbGVErlaubt("HKDME", false, 0);
        }
        else if (Kennung == "HKBSE")
        {
          if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungLastschriftErgaenzung, false))
            bGVOK = clsGVs.HbGVErlaubt("HKBME", false, 0);
        }
        else if (Kennung == "HKDSC")
        {
          if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungLastschriftErgaenzung, false))
            bGVOK = clsGVs.HbGVErlaubt("HKDMC", false, 0);
        }
        else if (Kennung == "HKUMB")
          bGVOK = clsGVs.HbGVErlaubt("DKURK", false, 0);
      }
      return bGVOK;
    }

    private void ManuellSofort()
    {
      string frage = "";
      string antw = "";
      int typ = 0;
      bool bLast;
      // Works on the selected grid row as a Bestand record; nothing happens if it is not found.
      RecordSet rs = new RecordSet();
      // Manuellen Auftrag jetzt ausführen

      if (clsDb.sucheBestand(grdBestand.GetRowData(grdBestand.Row), rs))
      {
        typ = rs.GetLong("Typ");
        bLast = false;
        // Question texts follow the list; in LAS, sepalastschrift or Turnus 0 means the entry is
        // deleted after running, and sepadc means it moves to the next term.
        if (mBestandAnz == Bestand_Anz.DAS)
        {
          frage = "diesen manuellen Dauerauftrag";
          antw = "dieser Dauerauftrag anschließend auf den nächsten Termin gesetzt wird?";
        }
        else if (mBestandAnz == Bestand_Anz.TUS)
        {
          frage = "diesen manuellen Terminauftrag";
          antw = "dieser Terminauftrag anschließend gelöscht wird?";
        }
        else if (mBestandAnz == Bestand_Anz.LAS)
        {
          frage = "diese manuelle Lastschrift";
          bLast = true;
          if (typ == mibelixDBestandAuftrag.sepalastschrift || rs.GetLong("Turnus") == 0)
            antw = "diese Termin-Lastschrift anschließend gelöscht wird?";
          else if (typ == mibelixDBestandAuftrag.sepadc)
            antw = "diese Termin-Lastschrift anschließend auf den nächsten Termin gesetzt wird?";
        }
        else if (mBestandAnz == Bestand_Anz.LAS)
        {
          frage = "diese manuelle SEPA-Lastschrift";
          bLast = true;
          if (typ == 15 || rs.GetLong("Turnus") == 0) // HKDSE
            antw = "diese SEPA-Termin-Lastschrift anschließend gelöscht wird?";
          else if (typ == 14)
            antw = "diese SEPA-Dauer-Lastschrift anschließend auf den nächsten Termin gesetzt wird?";
        }
        // Two prompts: the first confirms creating the order, the second asks about cleanup;
        // Cancel on the second aborts, No creates the order but keeps the entry unchanged.
        if (MibelixOption.MsgBox("Möchten Sie für " + frage + " jetzt einen Auftrag erstellen?",
                           MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          MessageBoxResult result = MibelixOption.MsgBox("Möchten Sie, dass " + antw, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
          if (result != MessageBoxResult.Cancel)
          {
            bool bGesendet;
            if (clsManuell.DoManuellAuftrag(rs, out bGesendet))
            {
              clsAnzeige.ZeigeAnzahlAufträge();
              if (result == MessageBoxResult.Yes)
              {
                // Yes deletes one-off types (9, sepalastschrift, 15 or Turnus 0) and moves
                // recurring ones (8, 12, sepadc, 14) to their next term.
                if (typ == 9 || typ == mibelixDBestandAuftrag.sepalastschrift || typ == 15 || rs.GetLong("Turnus") == 0)
                  rs.Delete(true);
                else if (typ == 8 || typ == 12 || typ == mibelixDBestandAuftrag.sepadc || typ == 14)
                {
                  bool bOk;
                  clsManuell.DANextTermin(rs, out bOk);
                }
              }
              zeigeBestandTab(0);
              clsManuell.WriteRemindDatei();
            }
          }
        }
        rs.Close();
      }
    }

    private void ManuellTermin(bool bOnlineDA = false)
    {
      string frage;
      string bankansR;
      string antw;
      bool isSEPADA = false;
      RecordSet rs = new RecordSet();
      // Manuellen Auftrag zum gewählten Termin ausführen
      if (clsDb.sucheBestand(grdBestand.GetRowData(grdBestand.Row), rs))
      {
        // The list picks the code to send: DAS "HKCDE", TUS "HKCSE", LAS the record's own Kennung
        // or "HKDSE" when that is empty; other lists are refused with a message.
        if (mBestandAnz == Bestand_Anz.DAS)
        {
          frage = "diesen manuellen SEPA-Dauerauftrag";
          bankansR = "HKCDE";
          isSEPADA = true;
        }
        else if (mBestandAnz == Bestand_Anz.TUS)
        {
          frage = "diesen manuellen SEPA-Terminauftrag";
          bankansR = "HKCSE";
        }
        else if (mBestandAnz == Bestand_Anz.LAS)
        {
          frage = "diese manuelle SEPA-Lastschrift";
          if (rs.GetValue("Kennung") != "")
            bankansR = rs.GetValue("Kennung");
          else
            bankansR = "HKDSE";
        }
        else
        {
          MibelixOption.MsgBox("Diese Funktion ist für diesen Typ nicht möglich: " + mBestandAnz);
          return;
        }
        // GVErlaubt, with its fallbacks, decides whether the code can be sent; otherwise only a
        // message is shown.
        if ((GVErlaubt(bankansR)))
        {
          if (bOnlineDA && isSEPADA)
            antw = "Möchten Sie diesen " + frage + " jetzt in einen Online-Dauerauftrag umwandeln und an das Institut senden?";
          else
            antw = "Möchten Sie für " + frage + " jetzt einen Auftrag mit gewähltem Termin erstellen und an das Institut senden?";
          if (MibelixOption.MsgBox(antw, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
          {
            MessageBoxResult result = MibelixOption.MsgBox("Möchten Sie, dass der manuelle Auftrag nach erfolgreicher Übermittlung gelöscht bzw. auf den nächsten Termin gesetzt wird?", MessageBoxButton.YesNoCancel,
                              MessageBoxImage.Question);
            if (result != MessageBoxResult.Cancel)
            {
              if ((clsManuell.SendManuellAuftrag(rs, bOnlineDA)))
              {
                // After a successful send, Yes moves type 14 and non-converted DAS entries to the
                // next term; everything else, including a DAS entry converted to an online order,
                // is deleted.
                if (result == MessageBoxResult.Yes)
                {
                  bool bOk;
                  if (rs.GetLong("Typ") == 14)
                    clsManuell.DANextTermin(rs, out bOk);
                  else if (isSEPADA && !bOnlineDA)
                    clsManuell.DANextTermin(rs, out bOk);
                  else
                    rs.Delete(true);
                }
              }
              else
                MibelixOption.MsgBox("Der Auftrag wurde nicht erfolgreich an das Institut gesendet und befindet sich noch in der Auftragsliste");
              zeigeBestandTab(0);
              clsAnzeige.ZeigeAnzahlAufträge();
              clsManuell.WriteRemindDatei();
            }
          }
        }
        else
          MibelixOption.MsgBox("Dieser Auftrag wird online vom Institut für Ihr Konto nicht unterstützt.");
        rs.Close();
      }
    }
    /// <summary>
    ///   Standardeinstellung zu Manuell im Konto setzen
    /// </summary>
    private void SetManuellStandard()
    {
      int flags;
      RecordSet rsKonto = new RecordSet("SELECT * FROM Konten WHERE ID = " + User.AktivKontoId, User.Db);

      // Records in the account flags whether DAuftrag or TUeberweisung orders are manual, by OR
      // with the IST constant or AND with the ISNOT constant; the row and cached account are only
      // written when the value changed.
      if (rsKonto.State() == RecordSetState.Used)
      {
        flags = rsKonto.GetLong("Flags");
        if ((MibelixZahlformular1.Modus == MibelixZahlModus.DAuftrag))
        {
          if ((MibelixZahlformular1.Manuell))
            flags |= MibelixOption.ALFFLAG_IST_MANUELL_DA;
          else
            flags &= MibelixOption.ALFFLAG_ISNOT_MANUELL_DA;
        }
        else if ((MibelixZahlformular1.Modus == MibelixZahlModus.TUeberweisung))
        {
          if ((MibelixZahlformular1.Manuell))
            flags |= MibelixOption.ALFFLAG_IST_MANUELL_TU;
          else
            flags &= MibelixOption.ALFFLAG_ISNOT_MANUELL_TU;
        }
        if (flags != rsKonto.GetLong("Flags"))
        {
          rsKonto.SetLong("Flags", flags);
          rsKonto.Update();
          User.AktivKonto.KontoFlags = flags;
        }
        rsKonto.Close();
      }
    }
    /// <summary>
    ///   Manuellen Flag nach Konto setzen
    /// </summary>
    private void SetManuell()
    {
      KontoDaten kzeitkonttrol;
      kzeitkonttrol = User.AktivKonto;
      if (kzeitkonttrol != null)
      {
        // DAuftrag and TUeberweisung start manual when the account flag says so or the new-order
        // code is not allowed; every other mode starts not manual.
        switch (mFormModus)
        {
          case MibelixZahlModus.DAuftrag:
            if ((kzeitkonttrol.KontoFlags & MibelixOption.ALFFLAG_IST_MANUELL_DA) == MibelixOption.ALFFLAG_IST_MANUELL_DA)
              MibelixZahlformular1.Manuell = true;
            else if (clsGVs.HbGVErlaubt("HKCDE", false, 0))
              MibelixZahlformular1.Manuell = false;
            else
              MibelixZahlformular1.Manuell = true;
            break;
          case MibelixZahlModus.TUeberweisung:
            if ((kzeitkonttrol.KontoFlags & MibelixOption.ALFFLAG_IST_MANUELL_TU) == MibelixOption.ALFFLAG_IST_MANUELL_TU)
              MibelixZahlformular1.Manuell = true;
            else if (clsGVs.HbGVErlaubt("HKCSE", false, 0))
              MibelixZahlformular1.Manuell = false;
            else
              MibelixZahlformular1.Manuell = true;
            break;
          default:
            MibelixZahlformular1.Manuell = false;
            break;
        }
      }
    }
    /// <summary>
    ///   Autoeinstellung EPay-Konto
    /// </summary>
    private void CheckAutoEPay()
    {
      MibelixZahlformular1.CheckAutoEPay();
    }
    /// <summary>
    ///   Selektierten Tab hinzufügen
    /// </summary>
    /// <param name="ID"></param>
    private void zeigeBestandTab(int ID = 0)
    {
      // Fills grdBestand for mBestandAnz and sets mBestandTab to match; ID is handed only to the
      // Aufträge fills for UEB, IPZ and AUS.
      string caption = "";
      RecordSet rsBest = new RecordSet();
      switch (mBestandAnz)
      {
        case Bestand_Anz.UEB:
          mBestandTab = Bestand_Tab.AUFT;
          clsGrid.GridFillAuftr(grdBestand, ref rsBest, false, true, "HKCCS", ID);
          caption = "Offene Überweisungen";
          break;
        case Bestand_Anz.IPZ:
          mBestandTab = Bestand_Tab.AUFT;
          clsGrid.GridFillAuftr(grdBestand, ref rsBest, false, true, "HKIPZ", ID);
          caption = "Offene Echtzeit-Überweisungen";
          break;
        case Bestand_Anz.DAS:
          clsGrid.GridFillBestand(grdBestand, ref rsBest, mibelixDBestandAuftrag.suebauftrag, 0, 0, -1, false);
          caption = "Daueraufträge";
          mBestandTab = Bestand_Tab.BEST;
          break;
        case Bestand_Anz.TUS:
          clsGrid.GridFillBestand(grdBestand, ref rsBest, mibelixDBestandAuftrag.ubauftrag, 0, 0, -1, false);
          caption = "Terminüberweisungen";
          mBestandTab = Bestand_Tab.BEST;
          break;
        case Bestand_Anz.LAS:
          clsGrid.GridFillLast(grdBestand);
          caption = "Offene und terminierte SEPA-Lastschriften";
          mBestandTab = Bestand_Tab.LAST;
          break;
        case Bestand_Anz.UMB:
          clsGrid.GridFillAuftr(grdBestand, ref rsBest, false, false, "HKCUM");
          caption = "Offene Umbuchungen";
          mBestandTab = Bestand_Tab.AUFT;
          break;
        case Bestand_Anz.AUS:
          mBestandTab = Bestand_Tab.AUFT;
          clsGrid.GridFillAuftr(grdBestand, ref rsBest, false, true, "HKAUB", ID);
          caption = "Offene Auslandsüberweisungen";
          break;
      }
      dock.Items[1].Title = caption;
      // During an external edit the edited row is selected and deleting stays disabled.
      if (mbEditExtern)
        zeigeBestandEdit();
      if (mbEditExtern)
      {
        tbUnten.Button("delete").IsEnabled = false;
      }
      else if (mBestandTab == Bestand_Tab.AUFT | mBestandTab == Bestand_Tab.BEST | mBestandTab == Bestand_Tab.LAST)
        tbUnten.Button("delete").IsEnabled = true;
      else
        tbUnten.Button("delete").IsEnabled = false;
      // Fetching is enabled only for online BEST lists, for TUS or DAS, and only when the account
      // allows the matching fetch code; every other case disables it.
      if (!mbEditExtern && (mBestandTab == Bestand_Tab.BEST && MibelixZahlformular1.Modus != MibelixZahlModus.Offline))
      {
        switch (mBestandAnz)
        {
          case Bestand_Anz.TUS:
            tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCSB", false, 0);
            break;
          case Bestand_Anz.DAS:
            tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCDB", false, 0);
            break;
        }
      }
      else
        tbUnten.Button("holen").IsEnabled = false;
    }
    /// <summary>
    ///   Zusatztabeneintrag kopiere
    /// </summary>
    private void CopyZusatz(int ID)
    {
      // Offline Umbuchung ignores side-grid clicks; otherwise, after confirming unsaved changes,
      // the row is copied with mbEditAuftrag and mbEditBestand cleared, so saving creates a new
      // order.
      if (MibelixZahlformular1.Modus == MibelixZahlModus.Offline && MibelixZahlformular1.Typ == MibelixZahlTyp.Umbuchung)
      {
      }
      else
      {
        if (CheckChanged())
        {
          mbKontoChanged = false;
          mbNoModusChange = true;
          mbEditAuftrag = false;
          mbEditBestand = false;
          ZahlZusatzClick(grdZusatz, MibelixZahlformular1, ID);
          mbNoModusChange = false;
        }
      }
    }
    /// <summary>
    ///   Versendet alle offenen Aufträge
    /// </summary>
    private void Senden()
    {
      bool b = false;
      RecordSet rs = new RecordSet();

      // Only AUFT lists are sent: each row with Status 0 is set to 5, and HbDoSend runs once if
      // any row was marked; rows with another status stay as they are.
      if (mBestandTab == Bestand_Tab.AUFT)
      {
        try
        {
          // With User.Is4AugenPrinzip set, rows whose signature UserCanSend rejects are skipped
          // and keep Status 0.
          for (int i = 0; i < grdBestand.Rows; i++)
          {
            var auftrag = grdBestand.GetRowData(i);
            if (clsDb.sucheAuftrag(auftrag, rs))
            {
              if (rs.GetLong("Status") == 0)
              {
                if (User.Is4AugenPrinzip)
                {
                  var sigInAuftrag = rs.GetValue("Signatur");
                  if (!User.UserCanSend(sigInAuftrag, true))
                  {
                    continue;
                  }
                }
                rs.SetLong("Status", 5);
                rs.Update();
                b = true;
              }
              rs.Close();
            }
          }
          if (b)
          {
            clsSend.HbDoSend(true, false, true);
            clsGVs.NeueAuftraegeOK(false);
            if (Global.CurrentPage.Page == MibelixOption.mibelixPages.Zahlung2)
              zeigeBestandTab(0);
            clsAnzeige.ZeigeAnzahlAufträge();
          }
          else
          {
            MibelixOption.MsgBox("Es gibt keine offenen Aufträge, die versendet werden können.");
          }
        }
        catch (Exception ex)
        {
          // Any exception while marking or sending is shown in a message box and stops the rest.
          System.Windows.MessageBox.Show(ex.Message, "Senden");
        }
      }
    }
    /// <summary>
    ///   Anzeigeart setzen
    /// </summary>
    private void SetBestandAnz()
    {
      // Like SetModus but without touching buttons, manual flags or IBAN data, and it maps IPZ to
      // UEB instead of IPZ.
      switch (MibelixZahlformular1.Modus)
      {
        case MibelixZahlModus.Ueberweisung:
          mKennung = "HKCCS";
          mBestandAnz = Bestand_Anz.UEB;
          break;
        case MibelixZahlModus.IPZ:
          mKennung = "HKIPZ";
          mBestandAnz = Bestand_Anz.UEB;
          break;
        case MibelixZahlModus.DAuftrag:
          mKennung = "HKCDE";
          mBestandAnz = Bestand_Anz.DAS;
          break;
        case MibelixZahlModus.TUeberweisung:
          mKennung = "HKCSE";
          mBestandAnz = Bestand_Anz.TUS;
          break;
        case MibelixZahlModus.Lastschrift:
          mKennung = "HKDSE";
          mBestandAnz = Bestand_Anz.LAS;
          break;
        case MibelixZahlModus.Umbuchung:
          mKennung = "HKCUM";
          mBestandAnz = Bestand_Anz.UMB;
          break;
        case MibelixZahlModus.AuslandsUeberweisung:
          mKennung = "HKAUB";
          mBestandAnz = Bestand_Anz.AUS;
          break;
      }
    }
    /// <summary>
    ///   Form in Standard-Modus setzen
    /// </summary>
    private void SetModus(ref string sGV)
    {
      // Maps the form mode to mKennung, mBestandAnz, the permission code returned in sGV and the
      // fetch button; DAuftrag and TUeberweisung also reset the manual flag via SetManuell.
      switch (MibelixZahlformular1.Modus)
      {
        case MibelixZahlModus.Ueberweisung:
          mKennung = "HKCCS";
          sGV = mKennung;
          tbUnten.Button("holen").IsEnabled = false;
          mBestandAnz = Bestand_Anz.UEB;
          break;
        case MibelixZahlModus.IPZ:
          mKennung = "HKIPZ";
          sGV = mKennung;
          tbUnten.Button("holen").IsEnabled = false;
          mBestandAnz = Bestand_Anz.IPZ;
          break;
        case MibelixZahlModus.DAuftrag:
          mKennung = "HKCDE";
          sGV = "HKCCS";
          tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCDB", false, 0);
          mBestandAnz = Bestand_Anz.DAS;
          SetManuell();
          break;
        case MibelixZahlModus.TUeberweisung:
          mKennung = "HKCSE";
          sGV = "HKCCS";
          tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCSB", false, 0);
          mBestandAnz = Bestand_Anz.TUS;
          SetManuell();
          break;
        case MibelixZahlModus.Lastschrift:
          mKennung = "HKDSE";
          sGV = mKennung;
          tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKDBS", false, 0);
          mBestandAnz = Bestand_Anz.LAS;
          break;
        case MibelixZahlModus.Umbuchung:
          mKennung = "HKCUM";
          sGV = mKennung;
          tbUnten.Button("holen").IsEnabled = clsGVs.HbGVErlaubt("HKCUB", false, 0);
          mBestandAnz = Bestand_Anz.UMB;
          break;
        case MibelixZahlModus.AuslandsUeberweisung:
          mKennung = "HKAUB";
          sGV = mKennung;
          tbUnten.Button("holen").IsEnabled = false;
          mBestandAnz = Bestand_Anz.AUS;
          break;
      }

      // With an account chosen and "HKCCS" allowed, CheckAndGetIbanBic is run for the active
      // account.
      if (!mbKontoChoose)
      {
        if (clsGVs.HbGVErlaubt("HKCCS", false, 0))
        {
          if (!clsSepa.CheckAndGetIbanBic(User.AktivKontoId, true))
          {
          }
        }
      }
    }
    /// <summary>
    ///   Ändern bestandseintrag wirklich möglich
    /// </summary>
    private bool CanChangeOnline()
    {
      // Editing an online DAuftrag or TUeberweisung needs the change code to be allowed; every
      // other mode passes.
      if (MibelixZahlformular1.Modus == MibelixZahlModus.DAuftrag)
        return clsGVs.HbGVErlaubt("HKCDN", true, 0);
      else if (MibelixZahlformular1.Modus == MibelixZahlModus.TUeberweisung)
        return clsGVs.HbGVErlaubt("HKCSA", true, 0);
      else
        return true;
    }
    /// <summary>
    /// Auftragsstatus mit Rechtsklick ändern
    /// </summary>
    private void SetAuftragStatus()
    {
      RecordSet rs = new RecordSet();

      // Only for an order loaded from Aufträge: toggles mAuftStatus, so 0 becomes 1 and any other
      // value 0, writes it, and refills the list with the order's ID.
      if (mbEditAuftrag)
      {
        if (clsDb.sucheAuftrag(mAuftrID, rs))
        {
          if (mAuftStatus == 0)
          {
            mAuftStatus = 1;
          }
          else
          {
            mAuftStatus = 0;
          }
          rs.SetLong("Status", mAuftStatus);
          rs.Update();
          rs.Close();
          zeigeBestandTab(mAuftrID);
        }
      }
    }
    /// <summary>
    /// Prüfung ob Daueraufträge der online Zugriff geändert werden darf
    /// </summary>
    private bool pCheckBestandAktuell()
    {
      bool bAktuell = false;
      RecordSet rsB = new RecordSet();
      // A missing record counts as not current, so Ok stops.
      if (clsDb.sucheBestand(mBestandID, rsB))
      {
        bAktuell = clsGVs.CheckBestandAktuell(rsB);
        rsB.Close();
      }
      return bAktuell;
    }

    #region Eventhandler
    /// <summary>
    ///   Bestands-Grid Klick
    /// </summary>
    private void grdBestand_GridClicked(int Row, int ID)
    {
      // Ignores clicks before loading is done, on rows with ID 0 or below, and during an external
      // edit.
      if (mbLoaded && ID > 0)
      {
        if (!mbEditExtern)
          EditBestand(ID);
      }
    }
    /// <summary>
    /// Auftrag im Bestand mit Rechts klicken
    /// </summary>
    private void grdBestand_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      var menu = new MibelixContextMenu(clickEvent);
      // The menu is rebuilt on every right-click, so its entries match the current state.
      zeigePopup(false, menu);
      grdBestand.CtxMenu = menu.GetContextMenu;
    }
    /// <summary>
    /// Aufruf PopupClick aus grdBestand
    /// </summary>
    private void grdBestand_PopupClick(string key)
    {
      PopupClick(key);
    }
    /// <summary>
    ///   Zusatz-Grid-Klick (letzte Empfänger etc.)
    /// </summary>
    private void grdZusatz_GridClicked(int Row, int ID)
    {
      // Same guards as the list grid: loaded page, positive ID and no external edit.
      if (mbLoaded & ID > 0)
      {
        if (!mbEditExtern)
          CopyZusatz(ID);
      }
    }
    /// <summary>
    /// Zusatztabelle mit Rechts-Klick Art ändern
    /// </summary>
    private void grdZusatz_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      var menu = new MibelixContextMenu(clickEvent);
      // Only the favs and empf tabs get a menu; other tabs keep whatever menu was set before.
      if ((MibelixOption.Setting.ZahlTabZusatz == "favs"))
      {
        menu.AddMenu("Empfänger aus Favoriten entfernen", "favdel");
        grdZusatz.CtxMenu = menu.GetContextMenu;
      }
      else if ((MibelixOption.Setting.ZahlTabZusatz == "empf"))
      {
        menu.AddMenu("Empfänger zu Favoriten hinzufügen", "favadd");
        menu.AddMenu("Empfänger verwalten", "empf");
        menu.AddMenu("Empfänger löschen", "empfdel");
        grdZusatz.CtxMenu = menu.GetContextMenu;
      }
    }
    /// <summary>
    /// Aufruf PopupClick aus grdZusatz
    /// </summary>
    private void grdZusatz_PopupClick(string key)
    {
      PopupClick(key);
    }
    /// <summary>
    ///   Menüclick Modus
    /// </summary>
    private void mnu_Click(string key)
    {
      switch (key)
      {
        // Online keys set the mode; the Off keys only set the booking type and keep the Offline
        // mode.
        case "Ueb":
          MibelixZahlformular1.Modus = MibelixZahlModus.Ueberweisung;
          break;
        case "Echt":
          MibelixZahlformular1.Modus = MibelixZahlModus.IPZ;
          break;
        case "DA":
          MibelixZahlformular1.Modus = MibelixZahlModus.DAuftrag;
          break;
        case "TU":
          MibelixZahlformular1.Modus = MibelixZahlModus.TUeberweisung;
          break;
        case "Umb":
          MibelixZahlformular1.Modus = MibelixZahlModus.Umbuchung;
          break;
        case "Last":
          MibelixZahlformular1.Modus = MibelixZahlModus.Lastschrift;
          break;
        case "Aus":
          MibelixZahlformular1.Modus = MibelixZahlModus.AuslandsUeberweisung;
          break;
        case "OffAus":
          MibelixZahlformular1.Typ = MibelixZahlTyp.Auszahlung;
          break;
        case "OffEin":
          MibelixZahlformular1.Typ = MibelixZahlTyp.Einzahlung;
          break;
        case "OffUmb":
          MibelixZahlformular1.Typ = MibelixZahlTyp.Umbuchung;
          break;
      }
      // zeigeModus runs before zeigeBestandTab because its SetModus call updates mBestandAnz,
      // which the list fill reads.
      mFormModus = MibelixZahlformular1.Modus;
      zeigeModus();
      zeigeBestandTab();
    }
    /// <summary>
    ///   Tab-Panel Wechsel
    /// </summary>
    private void tabZusatz_Click(string key)
    {
      zeigeZusatzTab(key);
    }
    private void dock_MenuOpen(string key, ref ContextMenu conMenu)
    {
      // Adds an options entry with tag "optionen" to the menu of the "formular" panel;
      // dock_MenuClick handles that key.
      if (key == "formular")
      {
        var item = new MenuItem();
        item.Tag = "optionen";
        item.Header = "Zahlungs-Optionen wählen";
        conMenu.Items.Add(item);
      }
    }
    private void dock_MenuClick(string ItemKey, string MenuKey)
    {
      if (ItemKey == "tabelle")
      {
        if (MenuKey == "tabanpassen")
          grdBestand.ZeigeOptions();
        else if (MenuKey == "tabsuche")
          grdBestand.Search();
      }
      else if (MenuKey == "optionen")
      {
        // When the options dialog returns true, Aktualisiere applies the active account again.
        if (MibelixOption.ShowOptions("Zahlung"))
          Aktualisiere();
      }
    }
    /// <summary>
    ///   Header Zusatztabelle Iconclick
    /// </summary>
    private void HeaderZusatz_IconClick(string key)
    {
      // Builds the menu and opens it right away on the icon click.
      MibelixContextMenu menu = new MibelixContextMenu(ZusatzMenuPopupClick);
      menu.AddMenu("Tabelle anpassen", "anpassen");
      menu.AddMenu("Tabelle durchsuchen", "suchen");
      headerZusatz.ContextMenu = menu.GetContextMenu;
      headerZusatz.ContextMenu.IsOpen = true;
    }
    /// <summary>
    /// Aufruf click aus dem Context-Menu der Header
    /// </summary>
    private void ZusatzMenuPopupClick(string key)
    {
      if (key == "anpassen")
        grdZusatz.ZeigeOptions();
      else if (key == "suchen")
        grdZusatz.Search();
    }
    /// <summary>
    ///   Doppelklick auf Zusatztabelle
    ///   Empf: Anzeigen
    ///   last/zahl: Anzeigen
    /// </summary>
    private void ZahlZusatzClick(MibelixDataGrid grdZusatz, MibelixZahlform MibelixZahlFormular1, int ID)
    {
      RecordSet rs = new RecordSet();
      string ksimpact = "";
      // The stored side tab decides what is copied: last and zahl load a sent order and may switch
      // accounts; ums copies recipient, amount and purpose of a turnover; favs and empf load a
      // recipient plus data from its last payment.
      switch (MibelixOption.Setting.ZahlTabZusatz)
      {
        case "last":
        case "zahl":
          // The order's code lands in a local and is not kept; the order status is stored in
          // mAuftStatus.
          int kid = clsZahlung.ZahlZeigeAuftrag(grdZusatz.GetRowData(grdZusatz.Row), MibelixZahlFormular1, ref ksimpact, ref mAuftStatus);
          CheckAuftragKonto(kid);
          break;
        case "ums":
          rs.Open("SELECT * FROM Umsätze WHERE ID = " + ID, User.Db);
          if (!rs.EOF)
          {
            MibelixZahlFormular1.EmpfID = 0;
            MibelixZahlFormular1.EmpfName = clsDb.DbSplitWert(rs.GetValue("Name"), 1);
            MibelixZahlFormular1.EmpfKontoNr = rs.GetValue("KontoNummer");
            MibelixZahlFormular1.EmpfBLZ = rs.GetValue("BLZ_Konto");
            MibelixZahlFormular1.Währung = rs.GetValue("Währung");
            MibelixZahlFormular1.Betrag = rs.GetValue("Betrag");
            MibelixZahlFormular1.Vwz = rs.GetValue("Vwz");
          }
          rs.Close();
          break;
        case "favs":
        case "empf":
          // Positive IDs are Empfänger rows; zero or negative IDs are own accounts given as
          // negated account IDs, e.g. -3 fills holder, IBAN and BIC of account 3.
          if (ID > 0)
          {
            rs = new RecordSet("SELECT * FROM Empfänger WHERE ID = " + Convert.ToString(ID), User.Db);
            if (!rs.EOF)
            {
              MibelixZahlFormular1.Clear(true);
              MibelixZahlFormular1.EmpfID = ID;
              MibelixZahlFormular1.EmpfName = clsDb.DbSplitWert(rs.GetValue("Name"), 1);
              MibelixZahlFormular1.EmpfKontoNr = rs.GetValue("KontoNummer");
              MibelixZahlFormular1.EmpfBLZ = rs.GetValue("Bankleitzahl");
              clsZahlung.ZahlformSetIBANorKonto(MibelixZahlFormular1, rs.GetValue("KontoNummer"), rs.GetValue("Bankleitzahl"));
              if (rs.GetValue("Währung") != "")
                MibelixZahlFormular1.Währung = rs.GetValue("Währung");
              MibelixZahlFormular1.MandatsRef = rs.GetValue("MandatsRef");
              if (rs.GetLong("Typ") == mibelixDBestandAuftrag.ausueber)
                MibelixZahlFormular1.DTAZV = rs.GetValue("Memo");
              // The last payment is looked up by the ID of the side grid's selected row, not by
              // the ID argument; when found, the amount is copied only with the BetragUebernehmen
              // flag and cleared otherwise.
              RecordSet rsLetz = new RecordSet("SELECT * FROM Zahlungen WHERE Typ = 0 AND EmpfID = " + grdZusatz.GetRowData(grdZusatz.Row), User.Db);
              rsLetz.MoveFirst();
              if (!rsLetz.EOF)
              {
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.BetragUebernehmen))
                  MibelixZahlFormular1.Betrag = rsLetz.GetValue("Betrag");
                else
                  MibelixZahlFormular1.Betrag = "";
                MibelixZahlFormular1.Vwz = rsLetz.GetValue("Vwz");
                MibelixZahlFormular1.TextSchl = rsLetz.GetValue("TextSchl");
                MibelixZahlFormular1.Kategorie = rsLetz.GetLong("Kategorie");
                MibelixZahlFormular1.EndToEndId = rsLetz.GetValue("EndToEndId");
                MibelixZahlFormular1.ZahlID = rsLetz.GetLong("ID");
                if (rs.GetLong("Typ") == mibelixDBestandAuftrag.ausueber)
                  MibelixZahlFormular1.DTAZV = rsLetz.GetValue("Zusatz");
              }
              rsLetz.Close();
              rsLetz = null;
            }
            rs.Close();
          }
          else
          {
            KontoDaten kemptyPlaceholder;
            kemptyPlaceholder = User.Konten.ItemByID(-ID);
            if (kemptyPlaceholder != null)
            {
              MibelixZahlFormular1.EmpfID = 0;
              MibelixZahlFormular1.EmpfName = kemptyPlaceholder.Inhaber;
              MibelixZahlFormular1.EmpfKontoNr = kemptyPlaceholder.IBAN;
              MibelixZahlFormular1.EmpfBLZ = kemptyPlaceholder.BIC;
            }
          }
          break;
      }
      grdZusatz.Focus();
    }
    /// <summary>
    /// Auftrag evtl. zum Konto des Auftrags wechseln
    /// </summary>
    /// <param name="KontoID"></param>
    private void CheckAuftragKonto(int KontoID)
    {
      // Asks only when the order's account exists and differs from the active one; Yes switches
      // the form and the main window's account list, No keeps the active account.
      if (KontoID > 0)
      {
        if ((KontoID != User.AktivKontoId && User.Konten.Exists(KontoID)))
        {
          if (MibelixOption.MsgBox("Dieser Auftrag wurde mit einem anderen Konto ausgeführt." + Environment.NewLine + "Möchten Sie den Auftrag vom damaligen Konto ausführen - dadurch wird das aktuell gewählte Konto gewechselt?",
                            "Konto wechseln", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
          {
            ZahlSetzeKonto(KontoID, true);
            Global.MainWin.ktoListe.KontoID = KontoID;
          }
        }
      }
    }
    #endregion
    private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
    {
      // Saves the left column width for Loaded, which only restores values above 150 and below the
      // page width minus 10.
      MibelixOption.Setting.ZahlSplitPos = ((int)colLeft.ActualWidth).ToString();
    }
  }
}
