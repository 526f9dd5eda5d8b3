/*
 * Records a securities buy or sell for the active depot account. It does this either as an online
 * order queued through HBCI jobs or as an offline booking that changes the local Depot holdings
 * table directly. Init fills the account and option combos, restores the per-account settings
 * stored in the Daten table and, in edit mode, loads an existing job or DepotOrder row into the
 * form. Selecting an account in cboKonto makes it the active account and refills the exchange,
 * holding and settlement-account lists. OK validates with Plausi, turns the form into an order
 * with FillMT502Data, then either submits it or writes it and adjusts the holdings, books a
 * counter entry and saves the settings. Modus, depParams, mIsDirty and mLoaded are shared by all
 * these handlers and decide which branch each one takes.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Mibelix.Banco.Exe;

namespace Mibelix.Banco.Exe.Pages
{
    public partial class pageDepotKauf : MibelixPageBase
    {
        /// <summary>
        /// Buy or sell direction. It decides which identifier controls are read (text boxes for a
        /// buy, holding combos for a sell), which labels show, and how the holdings rows are
        /// changed when an offline order is saved.
        /// </summary>
        public enum mibelixKaufVerkauf
        {
            mibelixDepotKauf = 0,
            mibelixDepotVerkauf = 1
        }

        /// <summary>
        /// Exchange codes from the bank parameters. They are kept in the same order as the
        /// cboBoerse entries that follow its leading empty entry, because FillMT502Data looks them
        /// up with cboBoerse.SelectedIndex - 1.
        /// </summary>
        private string[] mboerse;
        /// <summary>
        /// True when the account selected in cboKonto carries the depot flag. It enables the
        /// "zusatz" toolbar popup for online queries.
        /// </summary>
        private bool _KontoOnline = true;
        /// <summary>
        /// Current online/offline mode, set by the two radio Click handlers. ShowControls reads it
        /// to choose between the validity/limit fields and the single booking date.
        /// </summary>
        private bool _OrderOnline = true;
        /// <summary>
        /// Highest HKWPO version in the bank parameters. FillGueltigkeitCombo sets it and
        /// FillSonderCombo reads it, so the validity combo must be filled first; OK also passes it
        /// to GenerateMT502.
        /// </summary>
        private int mHKWPOSegVersion = 0;
        /// <summary>
        /// These three flags are set in FillBoerseCombo from whether the bank parameters allow the
        /// matching business transactions.
        /// </summary>
        private bool mHKWPRErlaubt = false;
        private bool mHKWPKErlaubt = false;
        private bool mHKWSDErlaubt = false;
        /// <summary>
        /// Whether the DepotOrder row being edited was a buy. AktualisiereDepot compares it with
        /// the current Modus to detect an order that was switched from buy to sell or from sell to
        /// buy.
        /// </summary>
        private bool mEditKauf = false;
        /// <summary>
        /// Message that OK shows when the holdings update fails; WasBuyNowSell fills it when it
        /// refuses a change.
        /// </summary>
        private string _Error = "";
        /// <summary>
        /// Set by keys accepted in the WKN and ISIN boxes and by any change of the name box. It
        /// gates the confirmation when switching to sell, the copy of the maximum quantity into
        /// txtMenge, and whether the quantity and price boxes accept keys at all.
        /// </summary>
        private bool mIsDirty = false;
        /// <summary>
        /// Becomes true only at the end of a successful Init. Until then the holding-combo handlers
        /// and SetText skip their work when a DepotOrder is being loaded.
        /// </summary>
        private bool mLoaded = false;
        /// <summary>
        /// Requires both the function permission and an active account; FillToolBar uses it to
        /// enable the toolbar buttons.
        /// </summary>
        private bool mbErlaubt = false;

        /// <summary>
        /// Depot overview page that OK refreshes after a new offline order has been saved.
        /// </summary>
        private pageDepot mPage = null; 
        /// <summary>
        /// Replaced by the constructor argument when one is given. It carries the start values
        /// (WKN, ISIN, Bez, StartMenge, StartPreis, StartSaldo), the edit flag and the ids of the
        /// edited job or order. FillMT502Data and FillDataFromHistorie also write back into it, so
        /// later steps compare against those values.
        /// </summary>
        private DepotParams depParams = new DepotParams();
        /// <summary>
        /// Order book page passed only to the third constructor; ShowFenster refreshes it before
        /// returning when it does not navigate elsewhere.
        /// </summary>
        private pageDepotOrderBuch _pg = null;
        private mibelixKaufVerkauf _modus = mibelixKaufVerkauf.mibelixDepotKauf;

        /// <summary>
        /// Uses the default DepotParams, so Init starts in buy mode with no prefilled security.
        /// </summary>
        public pageDepotKauf()
        {
            InitializeComponent();
            Init();

        }
        /// <summary>
        /// Modus is set before Init because Init checks the buy or sell radio button from it; Init
        /// can still reset it to buy unless depParams.FromAufstellung is set.
        /// </summary>
        public pageDepotKauf(mibelixKaufVerkauf mod, DepotParams cParams)
        {
            InitializeComponent();
            Modus = mod;
            depParams = cParams;
            Init();
        }
        
        /// <summary>
        /// Same as the two-argument form, plus the order book page that ShowFenster refreshes when
        /// saving does not lead to another page.
        /// </summary>
        public pageDepotKauf(mibelixKaufVerkauf mod, DepotParams cParams, pageDepotOrderBuch pg)
        {
            InitializeComponent();
            Modus = mod;
            depParams = cParams;
            _pg = pg;
            Init();
        }
        
        #region Funktionen aus Pageklasse

        /// <summary>
        /// Brings cboKonto in line with the globally active account. Assigning SelectedItem raises
        /// cboKonto_SelectionChanged, which refills all account-dependent lists; if the active
        /// account is not in the list, the selection stays as it is.
        /// </summary>
        public override void Aktualisiere()
        {
            KontoDaten k = cboKonto.SelectedItem as KontoDaten;
            int ID = k.KontoID;
            if (ID != User.AktivKontoId)
            {
                foreach (KontoDaten konto in cboKonto.Items)
                {
                    if (konto.KontoID == User.AktivKontoId)
                    {
                        cboKonto.SelectedItem = konto;
                        break;
                    }
                }
            }
        }
        public override void Drucken()
        {
            DruckOptionen dr = clsDruck.WähleDruckBereich(DruckModus.mibelixDepotKauf);
        }

        /// <summary>
        /// Always allows leaving the page; unsaved input is not checked here.
        /// </summary>
        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
            // Matches the bottom toolbar to the page background after a colour change.
            tbUnten.Background = this.Background;
            ControlSettings.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.clsWindowBackground);
        }

        public void SetPage(pageDepot pg)
        {
            mPage = pg;
        }

        /// <summary>
        /// Switches depParams into edit mode so that exactly one of AuftragID and OrderID is
        /// nonzero. FillOrderData uses that to choose the table it reads from, and OK and
        /// SaveGegenbuchung use it to decide between update and insert.
        /// </summary>
        public void EditOrder(int ID,bool bFromAuftraege)
        {
            depParams.EditModus = true;
            // True means ID belongs to the Aufträge job table; false means it is a DepotOrder row.
            if (bFromAuftraege)
            {
                depParams.AuftragID = ID;
                depParams.OrderID = 0;
            }
            else
            {
                depParams.OrderID = ID;
                depParams.AuftragID = 0;
            }
        }

        /// <summary>
        /// Reacts to an account switch made elsewhere in the application. Order entry is possible
        /// only for depot or Sledo account types, and the online radio button only for accounts
        /// with the depot flag.
        /// </summary>
        public override void KontoChanged()
        {
            // Bitmask test: true if either flag is present in the account type.
            bool haveKonto = ((User.AktivKonto.KontoTyp & (Procs.mibelixKontoTyp.mibelixDepot | Procs.mibelixKontoTyp.mibelixSledo)) != 0);
            tbUnten.Button("ok").IsEnabled = haveKonto;
            tbUnten.Button("leeren").IsEnabled = haveKonto;
            tbUnten.Button("zusatz").IsEnabled = haveKonto;
            rbOnline.IsEnabled = (User.AktivKonto.KontoTyp & Procs.mibelixKontoTyp.mibelixDepot) != 0;
            // Only the radio state changes here; setting IsChecked does not raise rbOffline_Click,
            // so _OrderOnline and the layout are left as they are.
            if (!rbOnline.IsEnabled) rbOffline.IsChecked = true;
            if (haveKonto) Aktualisiere();   // a depot clicked in the account list is selected in cboKonto
        }

        #endregion
     
        /// <summary>
        /// Plain stored value with no side effects. The controls follow a change only through
        /// rbKauf_Click, rbVerkauf_Click or ShowControls.
        /// </summary>
        public mibelixKaufVerkauf Modus
        {
            get
            {
                return _modus;
            }
            set
            {
                _modus = value;
            }
        }

        #region --- Events ----------------------------------------------------

        private void MenuClick(string Key, string Changed)
        {
            if (Key == "header" && Changed == "tabelle")
            {
            }
            else if (Key == "daten" && Changed == "tabelle")
            {
                return;
            }
            else if (Key == "details" && Changed == "tabelle")
            {

            }
        }
        #endregion

        #region private functions

        /// <summary>
        /// Builds the page in a fixed order. The permission is computed before the toolbar, the
        /// account list before the option combos, the combos before the stored settings that select
        /// into them, and edit data last so it overrides the stored settings. When no usable
        /// account exists, the method stops after disabling the buttons and mLoaded stays false.
        /// </summary>
        private void Init()
        {
            mbErlaubt = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixDepotKaufVerkauf, true) && User.AktivKontoId > 0;
            depotkauf.MenuClick += MenuClick;
            depotkauf.Init(spDock, spHeader);
            // OK sets this shared flag to true only after an offline order row has been written
            // successfully.
            clsDepot.UpdateDepotbestand = false;

            // Initial radio state; SetStartFenster or FillDataFromHistorie may change it again
            // later in Init.
            if (Modus == mibelixKaufVerkauf.mibelixDepotKauf) rbKauf.IsChecked = true;
            else rbVerkauf.IsChecked = true;

            FillToolBar();
            // Lists only accounts whose type has the depot or Sledo flag.
            User.Konten.Anzeige(cboKonto, false, Procs.mibelixKontoTyp.mibelixDepot | Procs.mibelixKontoTyp.mibelixSledo);
            // Loading continues only when the list has at least one entry and its first entry has
            // a positive KontoID; otherwise all four toolbar buttons are disabled.
            bool bok = cboKonto.Items.Count > 0;
            if (bok)
            {
                KontoDaten k = cboKonto.Items[0] as KontoDaten;
                bok = k.KontoID > 0;
            }
            if (!bok)
            {
                tbUnten.Button("ok").IsEnabled = false;
                tbUnten.Button("cancel").IsEnabled = false;
                tbUnten.Button("leeren").IsEnabled = false;
                tbUnten.Button("zusatz").IsEnabled = false;
            }
            else
            {           
                // FillCombos runs before LoadInitialSettings because the stored settings are
                // indexes into these combos; inside it, FillGueltigkeitCombo runs before
                // FillSonderCombo because it sets mHKWPOSegVersion.
                FillCombos();
                FillAndSelectVerKonto();
                LoadInitialSettings();
                // Unless the page was opened from the depot overview, it always starts in buy
                // mode, whatever mode the constructor received.
                if (!depParams.FromAufstellung) Modus = mibelixKaufVerkauf.mibelixDepotKauf;
                SetStartFenster();
                // Both date pickers start at today; Plausi rejects a visible validity date that
                // lies before today.
                dtGuelt.DisplayDate = DateTime.Now;
                dtGuelt.SelectedDate = DateTime.Now;
                dtDatum.DisplayDate = DateTime.Now;
                dtDatum.SelectedDate = DateTime.Now;
                // Edit mode overrides the stored settings with the values of the job or DepotOrder
                // row.
                if (depParams.EditModus) FillOrderData();
                // The programmatic fills above raise txtBez_TextChanged, so the dirty flag is
                // cleared before mLoaded is set.
                mIsDirty = false;
                mLoaded = true;
            }
        }

        /// <summary>
        /// The keys given here are the ones tbUnten_Click switches on; "zusatz" is a popup whose
        /// menu is built in tbUnten_Popup.
        /// </summary>
        private void FillToolBar()
        {
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("A_bbrechen", "cancel");
            tbUnten.Add("_Leeren", "leeren", "leeren");
            tbUnten.AddPopup("_Mehr...", "zusatz");
            tbUnten.EnableButton("ok", mbErlaubt);
            tbUnten.EnableButton("cancel", mbErlaubt);
            tbUnten.EnableButton("leeren", mbErlaubt);
            tbUnten.EnableButton("zusatz", mbErlaubt);
        }
        /// <summary>
        /// Fills the settlement-account combo and selects the account last saved for this depot.
        /// Entry 0 is "kein Konto gewählt" with ID -1. FillMT502Data ignores it (it needs
        /// SelectedIndex &gt; 0) and SaveGegenbuchung skips booking for it (it needs ID &gt;= 1).
        /// </summary>
        private void FillAndSelectVerKonto()
        {
            if (User.AktivKontoId < 1) return;

            // With no bank on the active account, savings accounts are offered; otherwise only
            // giro accounts at the same bank. For example, BankID 3 lists every giro account whose
            // BankID is 3.
            int BankID = User.Konten.ItemByID(User.AktivKontoId).BankID;

            cboVerKonto.Items.Clear();
            cboVerKonto.Items.Add(new cboiItem("kein Konto gewählt", -1));
            if (BankID == 0) // KontoID ist noch nicht komplett
            {
                foreach (KontoDaten kData in User.Konten.Items)
                {
                    if (kData.KontoTyp == Procs.mibelixKontoTyp.mibelixSparen)
                    {
                        cboVerKonto.Items.Add(new cboiItem(kData.KontoName, kData.KontoID));
                    }
                }
            }
            else
            {
                foreach (KontoDaten kData in User.Konten.Items)
                {
                    if (kData.KontoTyp == Procs.mibelixKontoTyp.mibelixGiro && kData.BankID == BankID)
                    {
                        cboVerKonto.Items.Add(new cboiItem(kData.KontoName, kData.KontoID));
                    }
                }
            }            
            int KontoID = 0;
            // GegenKonto is the value SaveVerrechnungsKonto writes on every OK, so the last
            // settlement account used for this depot is preselected here.
            using (RecordSet recK = new RecordSet("select * from Konten where ID = " + User.AktivKontoId,User.Db))
            {
                recK.MoveFirst();
                if (!recK.EOF) KontoID = recK.GetLong("GegenKonto");
            }
            if (KontoID > 0)
            {
                foreach (cboiItem item in cboVerKonto.Items)
                {
                    if (item.ID == KontoID)
                    {
                        cboVerKonto.SelectedItem = item;
                        return;
                    }
                }
            }
            // With no stored or matching account, the "kein Konto gewählt" entry stays selected.
            if (cboVerKonto.Items.Count > 0) cboVerKonto.SelectedIndex = 0;
        }

        /// <summary>
        /// The positions of these entries carry meaning elsewhere. For cboMenge, 0 is empty, 1 is
        /// Stück (UNIT) and 2 is Nominal (FAMT); FillMT502Data, FillData, Plausi, SetNewDepotEntry
        /// and cboMenge_SelectionChanged all rely on this. For cboHandelsZusatz, 0 maps to AUCT and
        /// 1 to CONT. For cboGanz, 0 means whole units.
        /// </summary>
        private void FillCombos()
        {
           cboMenge.Items.Clear();
           cboMenge.Items.Add(new cboiItem(""));
           cboMenge.Items.Add(new cboiItem("Stück"));
           cboMenge.Items.Add(new cboiItem("Nominal"));
           cboMenge.SelectedIndex = 0;

           // Must follow the Modus check in Init, because the second entry is labelled Stop Buy or
           // Stop Loss depending on the direction.
           FillOrderzusatCombo();

           cboHandelsZusatz.Items.Clear();
           cboHandelsZusatz.Items.Add(new cboiItem("Zum Kassakurs"));
           cboHandelsZusatz.Items.Add(new cboiItem("Variabler Handel"));
           cboHandelsZusatz.SelectedIndex = 0;
           FillGueltigkeitCombo();
           FillSonderCombo();
           cboGanz.Items.Clear();
           cboGanz.Items.Add(new cboiItem("ganze Stück"));
           cboGanz.Items.Add(new cboiItem("Anteile"));
           cboGanz.SelectedIndex = 0; 
        }
        /// <summary>
        /// Reads every holding of the active account ordered by Nr and Typ. It fills five combos
        /// whose entries line up by index, so one index names the same holding in all of them. Each
        /// identifier entry carries the Depot row ID, which AktualisiereDepotBestand later reads
        /// from the selected ISIN entry.
        /// </summary>
        private void FillDepotCombos()
        {
            cboWKN.Items.Clear();
            cboBez.Items.Clear();
            cboISIN.Items.Clear();
            cboMaxMenge.Items.Clear();
            cboMengeWaehrung.Items.Clear();
            using (RecordSet rec = new RecordSet("Select * from Depot where KontoID = " + User.AktivKontoId.ToString() + " ORDER BY Nr, Typ",User.Db))
            {
                rec.MoveFirst();
                int lID = 0;
                while (!rec.EOF)
                {
                    lID = rec.GetLong("ID");
                    cboWKN.Items.Add(new cboiItem(rec.GetValue("WKN"), lID));
                    cboBez.Items.Add(new cboiItem(rec.GetValue("WPName"), lID));
                    cboISIN.Items.Add(new cboiItem(rec.GetValue("ISIN"), lID));

                    // Verkauf
                    if (depParams.OrderID != 0)
                    {
                        // When an existing DepotOrder is loaded, the maximum is summed from
                        // DepotOrder rows by GetMaxMenge, which adds its own entries with ID 0,
                        // instead of being taken from the holding row.
                        GetMaxMenge(rec.GetValue("WKN"), rec.GetValue("ISIN"),rec.GetValue("WPName"));
                    }
                    else
                    {
                        // For a holding quoted in percent the available amount is the nominal in
                        // Saldo with unit "%"; otherwise it is the unit count in Anzahl with the
                        // price currency.
                        if (rec.GetValue("KursWaehrung") == "%")
                        {
                            cboMaxMenge.Items.Add(new cboiItem(rec.GetValue("Saldo"), lID));
                            cboMengeWaehrung.Items.Add(new cboiItem("%"));
                        }
                        else
                        {
                            cboMaxMenge.Items.Add(new cboiItem(rec.GetValue("Anzahl"), lID));
                            cboMengeWaehrung.Items.Add(new cboiItem(rec.GetValue("KursWaehrung")));
                        }
                    }
                    rec.MoveNext();
                }
            }
            // Preselects the holding whose WKN text equals the start WKN; setting SelectedIndex
            // raises the selection handlers, which move the other aligned combos to the same
            // index.
            if (depParams.WKN != "")
            {
                int n = 0;
                for (n = 0; n < cboWKN.Items.Count; n++)
                {
                    if (cboWKN.Items[n].ToString() == depParams.WKN)
                    {
                        cboWKN.SelectedIndex = n;
                        cboISIN.SelectedIndex = n;
                        cboBez.SelectedIndex = n;
                        break;
                    }
                }
                if (n > cboWKN.Items.Count) cboWKN.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Entry 0 maps to LMTO and entry 1 to STOP in FillMT502Data. ShowControls calls this on
        /// every mode change, so the choice resets to entry 0 whenever the layout is reapplied.
        /// </summary>
        private void FillOrderzusatCombo()
        {
            cboOrderzusatz.Items.Clear();
            cboOrderzusatz.Items.Add(new cboiItem(""));
            cboOrderzusatz.Items.Add(new cboiItem(Modus == mibelixKaufVerkauf.mibelixDepotKauf ? "Stop Buy" : "Stop Loss"));
            cboOrderzusatz.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads the bank parameter data for the active account's BLZ and HBCI version from the
        /// application data folder. The limit types listed in HIWPOS are split at ':' and each code
        /// is shown as its display text; codes that map to an empty text are left out, and entry 0
        /// is always the empty choice.
        /// </summary>
        private void FillGueltigkeitCombo()
        {
            cboGueltigkeit.Items.Clear();
            cboGueltigkeit.Items.Add(new cboiItem(""));
            string[] items;
            MibelixBPD bpd = new MibelixBPD();
            bpd.Load(User.Konten.ItemByID(User.AktivKontoId).BLZ_Bank, 
                     User.Konten.ItemByID(User.AktivKontoId).HBCIVersion,
                     Global.PathAppData, false, false);
            // Stored for FillSonderCombo and GenerateMT502, so this method has to run before
            // either of them is used.
            mHKWPOSegVersion = bpd.GVs.MaxVersion("HKWPO");
            items = bpd.GetValue("HIWPOS", Elements.DepotAuftragsparameter, SubElements.Limittypen).Split(':');
            string a = "";
            foreach (string s in items)
            {
                a = clsDepot.GetGueltigkeitAsString(s);
                if (a != "") cboGueltigkeit.Items.Add(new cboiItem(a));
            }
            if (cboGueltigkeit.Items.Count > 0) cboGueltigkeit.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the special-conditions combo from the same bank parameters. With HKWPO version 1
        /// the list comes from the limit-type element, and only ALNO and NOHE are searched for in
        /// its first item; otherwise each code in the Sonderbedingungen element is mapped to its
        /// text. FillDataFromHistorie selects entries by fixed positions, so it depends on the
        /// order built here.
        /// </summary>
        private void FillSonderCombo()
        {
            cboSonder.Items.Clear();
            cboSonder.Items.Add(new cboiItem(""));
            string[] items;
            MibelixBPD bpd = new MibelixBPD();
            bpd.Load(User.Konten.ItemByID(User.AktivKontoId).BLZ_Bank,
                     User.Konten.ItemByID(User.AktivKontoId).HBCIVersion,
                     Global.PathAppData, false, false);
            if (mHKWPOSegVersion == 1)
                items = bpd.GetValue("HIWPOS", Elements.DepotAuftragsparameter, SubElements.Limittypen).Split(':');
            else
                items = bpd.GetValue("HIWPOS", Elements.DepotAuftragsparameter, SubElements.Sonderbedingungen).Split(':');
            if (mHKWPOSegVersion == 1 && items.Length != 0)
            {
                if (items[0].IndexOf("ALNO") > -1)
                    cboSonder.Items.Add(new cboiItem(clsDepot.GetSonderbedingungen("ALNO")));
                if (items[0].IndexOf("NOHE") > -1)
                    cboSonder.Items.Add(new cboiItem(clsDepot.GetSonderbedingungen("NOHE")));

            }
            else
            {
                string a = "";
                foreach (string s in items)
                {
                    a = clsDepot.GetSonderbedingungen(s);
                    if (a != "") cboSonder.Items.Add(new cboiItem(a));
                }
            }
            // Always starts at the empty entry, which FillMT502Data turns into an empty
            // special-condition code.
            cboSonder.SelectedIndex = 0;
        }

        /// <summary>
        /// Fills the exchange list and records which query jobs the bank allows. Any exception
        /// stops the fill silently and leaves the combo with whatever it already contains.
        /// </summary>
        private void FillBoerseCombo()
        {
            try
            {
                cboBoerse.Items.Clear();
                cboBoerse.Items.Add(new cboiItem(""));
                mboerse = new string[0];
                MibelixBPD bpd = new MibelixBPD();
                bpd.Load(User.Konten.ItemByID(User.AktivKontoId).BLZ_Bank, 
                         User.Konten.ItemByID(User.AktivKontoId).HBCIVersion,
                         Global.PathAppData, false, false);
                mHKWPKErlaubt = bpd.GVs.IsAllowed("HKWPK");
                mHKWPRErlaubt = bpd.GVs.IsAllowed("HKWPR");
                mHKWSDErlaubt = bpd.GVs.IsAllowed("HKWSD");
                string sBoerse = bpd.GetValue("HIWPOS", Elements.DepotAuftragsparameter, SubElements.Handelsplätze);
                if (!string.IsNullOrEmpty(sBoerse))
                    mboerse = sBoerse.Split(';');
                // When the bank lists no exchanges, clsDepot.SetBoerse supplies a list.
                if (mboerse.Length < 1) mboerse = clsDepot.SetBoerse();   // wg Änderung ab V3.7
                // A list holding one empty code becomes a single entry with code XETR, so
                // cboBoerse index 1 maps to mboerse[0] = "XETR" in FillMT502Data.
                if (mboerse[0] == "" && mboerse.Length == 1)
                {
                    cboBoerse.Items.Add(new cboiItem(clsDepot.GetBoerseBezeichnung("XETR"), -1));
                    mboerse[0] = "XETR";
                }
                else
                {
                    // cboBoerse already holds an empty first item, so the entries here sit one
                    // position after their mboerse index.
                    foreach (string s in mboerse)
                    {
                        cboBoerse.Items.Add(new cboiItem(clsDepot.GetBoerseBezeichnung(s)));
                    }
                }
                // Starts at the leading empty entry, which both online and offline paths of
                // FillMT502Data treat as FREE.
                if (cboBoerse.Items.Count > 0) cboBoerse.SelectedIndex = 0;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Bei Verkauf wird MaxMenge gefüllt
        /// </summary>
        /// <param name="wkn"></param>
        /// <param name="isin"></param>
        /// <param name="wpname"></param>
        private void GetMaxMenge(string wkn, string isin,string wpname)
        {
            // Filters DepotOrder rows by the first non-empty of WKN, ISIN or name, with single
            // quotes doubled for the SQL literal. The Menge of every matching row is added up; for
            // example, rows with 10 and 5 give 15. Unit and currency come from the last row read,
            // and with no rows the result is 0 with an empty currency.
            string sSql = "SELECT * FROM DepotOrder where [KontoID] = " + User.AktivKontoId.ToString();
            if (wkn != "")
                sSql = sSql + " and wkn = '" + (wkn ?? "").Replace("'", "''") + "'";
            else if (isin != "")
                sSql = sSql + " and isin = '" + (isin ?? "").Replace("'", "''") + "'";
            else
                sSql = sSql + " and wpname = '" + (wpname ?? "").Replace("'", "''") + "'";
            double dbl = 0.0;
            string sEinheit = "";
            string sWaehrung = "";
            using (RecordSet rec = new RecordSet(sSql, User.Db))
            {
                rec.MoveFirst();
                while (!rec.EOF)
                {
                    dbl = dbl + clsDepot.BetragWertDepot(rec.GetValue("Menge"));
                    sEinheit = rec.GetValue("Einheit");
                    sWaehrung = rec.GetValue("Waehrung");
                    rec.MoveNext();
                }
                // These entries carry ID 0 rather than a Depot row ID.
                cboMaxMenge.Items.Add(new cboiItem(dbl.ToString(), 0));
                if (sEinheit == "%") cboMengeWaehrung.Items.Add(new cboiItem("%"));
                else cboMengeWaehrung.Items.Add(new cboiItem(sWaehrung));
            }
        }

        /// <summary>
        /// Applies the layout for the current direction and mode. A buy shows free-text identifier
        /// fields (gText), while a sell shows the holding combos (gCbo) and the available quantity.
        /// Online shows the validity, limit and special-condition groups; offline shows one booking
        /// date labelled as purchase or sale date.
        /// </summary>
        private void ShowControls()
        {
            if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
            {
                gCbo.Visibility = Visibility.Collapsed;
                gText.Visibility = Visibility.Visible;
                rbBest.Content = "Billigst";
            }
            else
            {
                gCbo.Visibility = Visibility.Visible;
                gText.Visibility = Visibility.Collapsed;
                rbBest.Content = "Bestens";
            }
            // Refilled so the second entry reads Stop Buy or Stop Loss for the current direction;
            // this also resets its selection.
            FillOrderzusatCombo();
            if (_OrderOnline)
            {
                dtDatum.Visibility = Visibility.Collapsed;
                // The validity date starts hidden in both modes; cboGueltigkeit_SelectionChanged
                // shows it only for "gültig bis Ende".
                dtGuelt.Visibility = Visibility.Collapsed;
                cboGueltigkeit.Visibility = Visibility.Visible;
                gLimit.Visibility = Visibility.Visible;
                gSonder.Visibility = Visibility.Visible;
                gZusatz.Height = 150;
                lblGuelt.Content = "Gültigkeit";
            }
            else
            {
                // Keeps the radio button consistent when this is reached through _OrderOnline
                // alone.
                rbOffline.IsChecked = true;
                dtDatum.Visibility = Visibility.Visible;
                dtGuelt.Visibility = Visibility.Collapsed;
                cboGueltigkeit.Visibility = Visibility.Collapsed;
                gLimit.Visibility = Visibility.Collapsed;
                gSonder.Visibility = Visibility.Collapsed;
                gZusatz.Height = 60;
                lblGuelt.Content = (Modus == mibelixKaufVerkauf.mibelixDepotKauf ? "Kaufdatum" : "Verkaufsdatum");
            }
        }

        /// <summary>
        /// When opened from the depot overview with a WKN or ISIN, the identifiers are prefilled
        /// and the matching holding is selected, by WKN if present, otherwise by ISIN. The quantity
        /// type becomes Nominal for percent holdings and Stück otherwise. Start quantity and price
        /// are formatted with three decimals. Any other start simply selects buy.
        /// </summary>
        private void SetStartFenster()
        {
            if (depParams.FromAufstellung && (depParams.WKN != "" || depParams.ISIN != ""))
            {
               txtWKN.Text = depParams.WKN;
               txtISIN.Text = depParams.ISIN;
               txtBez.Text = depParams.Bez;
               if (depParams.WKN != "")
               {
                    foreach (cboiItem item in cboWKN.Items)
                    {
                        if (item.Text == depParams.WKN)
                        {
                           cboWKN.SelectedItem = item;
                           break;
                        }
                    }
               }
               else
               {
                    foreach (cboiItem item in cboISIN.Items)
                    {
                        if (item.Text == depParams.ISIN)
                        {
                            cboISIN.SelectedItem = item;
                            break;
                        }
                    }
               }
               cboMenge.SelectedIndex = (depParams.Waehrung == "%" ? 2 : 1);
               // mLoaded is still false during Init, so rbVerkauf_Click shows no confirmation
               // here; both handlers are called only to apply the layout for the mode.
               if (Modus == mibelixKaufVerkauf.mibelixDepotKauf) rbKauf_Click(null, null);
               else rbVerkauf_Click(null, null);
               txtMenge.Text = clsDepot.CBetrag2StrDepot(depParams.StartMenge ,3);
               txtKaufPreis.Text = clsDepot.CBetrag2StrDepot (depParams.StartPreis,3);
           }
           else
           {
                rbKauf.IsChecked = true;
                rbKauf_Click(null, null);
           }      
        }

        /// <summary>
        /// EditModus, Orderbuch befüllen
        /// </summary>
        private void FillOrderData()
        {
            // A job id takes precedence over an order id, and with neither set nothing is loaded.
            // For a job, the Memo column holds the order text parsed into a MibelixMT502 and
            // applied by FillData. For a DepotOrder row the columns are applied by
            // FillDataFromHistorie.
            string sSql = "";
            string sMemo = "";
            if (depParams.AuftragID != 0) sSql = "SELECT * FROM Aufträge where Id = " + depParams.AuftragID.ToString();
            else if (depParams.OrderID > 0) sSql = "SELECT * FROM DepotOrder where Id = " + depParams.OrderID.ToString();
            else return;
            using (RecordSet rec = new RecordSet(sSql, User.Db))
            {
                rec.MoveFirst();
                if (!rec.EOF)
                {
                    if (depParams.AuftragID != 0)
                    {
                        sMemo = rec.GetValue("Memo");
                        if (!String.IsNullOrEmpty(sMemo))
                        {
                            MibelixMT502 order = new MibelixMT502(sMemo);
                            if (order != null) FillData(rec.GetValue("Name"), order);
                            else MessageBox.Show ("Konnte Depotorder Daten nicht lesen", "FillOrderData");
                        }
                    }
                    else FillDataFromHistorie(rec);
                    // Selecting the row's account raises cboKonto_SelectionChanged, which sets
                    // online or offline from the account type and refills the exchange, holding
                    // and settlement lists.
                    int KontoID = rec.GetLong("KontoID");
                    foreach (Mibelix.Banco.Procs.KontoDaten k in cboKonto.Items)
                    {
                        if (k.KontoID == KontoID)
                        {
                            cboKonto.SelectedItem = k;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Datensatz mit HKWPO füllen
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="cMT502"></param>
        private void FillData(string sName, MibelixMT502 cMT502)
        {
            // Maps the order codes back onto the controls. FREE selects the empty exchange entry.
            // MAKT selects best price; any other limit type selects limit, with LMTO as entry 0
            // and anything else as entry 1. An empty AnzahlTyp gives index 0, UNIT gives index 1
            // and any other value gives Nominal. Any exception ends the fill and is shown as a
            // message.
            string sBoerse = "";
            int pos = 0;
            try
            {
                if (cMT502.Buy)
                {
                    rbKauf.IsChecked = true;
                    rbKauf_Click(null, null);
                }
                else
                {
                    rbVerkauf.IsChecked = true;
                    rbVerkauf_Click(null, null);
                }
                if (cMT502.Boerse == "FREE")
                {
                    cboBoerse.SelectedIndex = 0;
                }
                else
                {
                    sBoerse = clsDepot.GetBoerseBezeichnung(cMT502.Boerse);
                    SelectCboItem(sBoerse, cboBoerse);
                }
                if (cMT502.LimitArt == "MAKT")
                {
                    rbBest.IsChecked = true;
                    rbBest_Click(null, null);
                }
                else
                {
                    rbLimit.IsChecked = true;
                    rbLimit_Click(null, null);
                    cboOrderzusatz.SelectedIndex = (cMT502.LimitArt == "LMTO" ? 0 : 1);
                    txtLimit.Text = cMT502.LimitPreis.Wert;
                }
                txtMenge.Text = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(cMT502.Anzahl), 3);
                if (cMT502.AnzahlTyp == "") cboMenge.SelectedIndex = 0;
                else if (cMT502.AnzahlTyp == "UNIT") cboMenge.SelectedIndex = 1;
                else cboMenge.SelectedIndex = 2;
                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                {
                   txtWKN.Text = cMT502.WKN;
                   txtISIN.Text = cMT502.ISIN;
                   // The security name follows ": " in the job name; for example, "Order: Muster
                   // AG" gives "Muster AG". A name without a colon leaves txtBez unchanged.
                   pos = sName.IndexOf (":");
                   if (pos > -1) txtBez.Text = sName.Substring(pos +2);
                }
                else
                {
                    // In sell mode only the WKN combo is selected; its handler moves the ISIN,
                    // name and quantity combos to the same holding.
                    SelectCboItem(cMT502.WKN, cboWKN);
                }
                txtTelefon.Text = cMT502.Fon;
                string sGuelt = clsDepot.GetGueltigkeitAsString(cMT502.LimitGuelt);
                // The order's limit date is applied only when its validity code maps to "gültig
                // bis Ende".
                if (sGuelt == "gültig bis Ende") dtGuelt.SelectedDate = dtGuelt.DisplayDate = MibelixProcs.ConvHbci2Date(cMT502.LimitDatum);
                SelectCboItem(sGuelt, cboGueltigkeit);
                // AUCT maps back to entry 0 (Zum Kassakurs); any other value maps to entry 1.
                cboHandelsZusatz.SelectedIndex = (cMT502.KursArt == "AUCT" ? 0 : 1);
                if (cMT502.SonderBed == "") cboSonder.SelectedIndex = 0;
                else
                {
                    sBoerse = clsDepot.GetSonderbedingungen(cMT502.SonderBed);
                    SelectCboItem(sBoerse, cboSonder);
                }
                // A queued job is always an online order.
                rbOnline.IsChecked = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "FillData");
            }
        }

        /// <summary>
        /// Datensatz mit DEPOT HKWDU füllen
        /// </summary>
        /// <param name="rs"></param>
        private void FillDataFromHistorie(Mibelix.Banco.Db.RecordSet rs)
        {
            // Loads a stored DepotOrder row and records its direction in mEditKauf, so
            // AktualisiereDepot can later tell whether the user switched between buy and sell. The
            // quantity and price read here become the baseline that the edit calculations subtract
            // from. Any exception ends the fill and is shown as a message.
            try
            {   
                string sTyp = "";
                    if (rs.GetBool("Kauf"))
                    {
                        rbKauf.IsChecked = true;
                        rbKauf_Click(null, null);
                        Modus = mibelixKaufVerkauf.mibelixDepotKauf;
                        mEditKauf = true;
                    }
                    else
                    {
                        rbVerkauf.IsChecked = true;
                        rbVerkauf_Click(null, null);
                        Modus = mibelixKaufVerkauf.mibelixDepotVerkauf;
                        mEditKauf = false;
                    }
                    sTyp = clsDepot.GetBoerseBezeichnung(rs.GetValue("Boerse"));
                    if (sTyp == "FREE") cboBoerse.SelectedIndex = 0;
                    else SelectCboItem(sTyp, cboBoerse);
                    sTyp = rs.GetValue("LimitArt");
                    if (sTyp == "MAKT")
                    {
                        rbBest.IsChecked = true;
                        rbBest_Click(null, null);
                    }
                    else
                    {
                        rbLimit.IsChecked = true;
                        rbLimit_Click(null, null);
                        if (sTyp == "LMTO") cboOrderzusatz.SelectedIndex = 0;
                        else cboOrderzusatz.SelectedIndex = 1;
                        txtLimit.Text = rs.GetValue("LimitMenge");
                    }
                    // StartMenge, StartPreis and StartSaldo are the old order values that
                    // AktualisiereDepot and WasBuyNowSell compare the edited entries against.
                    depParams.StartMenge = clsDepot.BetragWertDepot(rs.GetValue("menge"));
                    txtMenge.Text = clsDepot.CBetrag2StrDepot(depParams.StartMenge, 3);
                    sTyp = rs.GetValue("einheit");
                    // Unit EUR maps to the empty quantity type, "Stk." to Stück, and anything else
                    // to Nominal.
                    if (sTyp == "EUR") cboMenge.SelectedIndex = 0;
                    else if (sTyp == "Stk.") cboMenge.SelectedIndex = 1;
                    else cboMenge.SelectedIndex = 2;
                    sTyp = rs.GetValue("Kaufpreis");
                    txtKaufPreis.Text = sTyp;
                    depParams.StartPreis = clsDepot.BetragWertDepot(sTyp);
                    // lblkSaldo was just recomputed by the text-change handlers, so when the
                    // quantity type is Stück it holds quantity × price with the currency; for
                    // example, 10 × 25 gives a StartSaldo of 250 once the currency text is
                    // removed.
                    depParams.StartSaldo = clsDepot.BetragWertDepot(lblkSaldo.Content.ToString().Replace(rs.GetValue("Waehrung"), ""));
                    if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                    {
                        txtWKN.Text = rs.GetValue("wkn");
                        depParams.WKN = txtWKN.Text;
                        txtISIN.Text = rs.GetValue("isin");
                        depParams.ISIN = txtISIN.Text;
                        txtBez.Text = rs.GetValue("wpName");
                        if (txtWKN.Text != "") SelectCboItem(txtWKN.Text, cboWKN);
                        else if (txtISIN.Text != "") SelectCboItem(txtISIN.Text, cboISIN);
                        else SelectCboItem(txtBez.Text, cboBez);
                    }
                    else
                    {
                        sTyp = rs.GetValue("wkn");
                        if (sTyp != "")
                        {
                            SelectCboItem(sTyp, cboWKN);
                            depParams.WKN = sTyp;
                            txtWKN.Text = sTyp;
                        }
                        else if (rs.GetValue("isin") != "")
                        {
                            sTyp = rs.GetValue("isin");
                            SelectCboItem(sTyp, cboISIN);
                            depParams.ISIN = sTyp;
                            txtISIN.Text = sTyp;
                        }
                        else
                        {
                            sTyp = rs.GetValue("wpname");
                            SelectCboItem(sTyp, cboBez);
                            depParams.Bez = sTyp;
                            txtBez.Text = sTyp;
                        }
                    }
                    // Stored whichever branch filled the name, so later comparisons in
                    // AktualisiereDepot see the loaded name.
                    depParams.Bez = txtBez.Text;
                    txtTelefon.Text = rs.GetValue("Fon");
                    sTyp = clsDepot.GetGueltigkeitAsString(rs.GetValue("gueltigkeit"));
                    // Only DisplayDate is set here, so the selected validity date stays at today.
                    if (sTyp == "gültig bis Ende") dtGuelt.DisplayDate = MibelixProcs.ConvHbci2Date(rs.GetValue("GueltDatum"));
                    sTyp = rs.GetValue("Zusatz");
                    cboHandelsZusatz.SelectedIndex = (sTyp == "AUCT" ? 0 : 1); 
                    sTyp = rs.GetValue("Sonder");
                    // Selects by fixed positions in cboSonder, which holds only when
                    // FillSonderCombo built the list in the matching order; any other code selects
                    // the empty entry.
                    switch (sTyp)
                    {
                        case "CARE":
                            cboSonder.SelectedIndex = 2;
                            break;
                        case "ICEB":
                            cboSonder.SelectedIndex = 3;
                            break;
                        case "XBST" :
                            cboSonder.SelectedIndex = 4;
                            break;
                    default:
                            cboSonder.SelectedIndex = 0;
                            break;
                    }
                    dtDatum.DisplayDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Datum"));
                    dtDatum.SelectedDate = MibelixProcs.ConvHbci2Date(rs.GetValue("Datum"));
                    // Any Flag other than 1 is treated as online; the Click handler is called to
                    // apply the layout, because setting IsChecked alone does not run it.
                    int Flag = rs.GetLong("Flag");
                    if (Flag == 1)  //offline
                    {
                        rbOffline.IsChecked = true;
                        rbOffline_Click(null, null);
                    }
                    else
                    {
                        rbOnline.IsChecked = true;
                        rbOnline_Click(null, null);
                    }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "FillDataFromHistorie");
            }
            
        }

        /// <summary>
        /// Selects the first entry whose Text equals sItem exactly; with no match the current
        /// selection is left unchanged.
        /// </summary>
        private void SelectCboItem(string sItem, MibelixComboBox cbo)
        {
            foreach (cboiItem item in cbo.Items)
            {
                if (item.Text == sItem)
                {
                    cbo.SelectedItem = item;
                    break;
                }
            }
        }

        
        /// <summary>
        /// Saves the form. Validation comes first, then the order object is built. An online order
        /// is handed to clsDepot.HKWPO. An offline order is written to the database, the holdings
        /// are updated and a queued job is removed when one was converted. The settlement account,
        /// counter booking and settings are then saved, and the page either navigates or clears
        /// itself for the next entry. Exceptions end the save with a message.
        /// </summary>
        private void OK()
        {
            if (!Plausi()) return;
            // Null when reading the controls threw; that case falls through to the "Konnte Auftrag
            // nicht erstellen" message.
            MibelixMT502 order = FillMT502Data();
            string sEntry  = ""; // für OnlineOrder
            bool bOrderAuftrag = false;
            bool bOrderDelete = false;
            
            try
            {   
                if (order != null)
                {
                    if (rbOnline.IsChecked.Value)
                    {
                        if (depParams.OrderID != 0)  //Ändern per Online nicht vorgesehen = löschen und neuer Auftrag
                        {
                            MessageBox.Show("Wertpapierorderänderung wird online nicht unterstützt", "Wertpapierorder ändern");
                            return;
                        }

                        // sEntry is filled only on this online path; later it decides whether the
                        // new-order navigation goes through clsGVs.HbAuftragNeu.
                        sEntry = order.GenerateMT502(mHKWPOSegVersion);
                        // The edit flag and job id are passed along with the order text and the
                        // order object.
                        if (clsDepot.HKWPO(sEntry, depParams.EditModus, depParams.AuftragID, order))
                        {
                            if (depParams.OrderID != 0)
                            {
                                User.Db.Execute("DELETE FROM DepotOrder WHERE ID=" + depParams.OrderID.ToString());
                                bOrderDelete = true;
                            }
                        }
                        clsAnzeige.ZeigeAnzahlAufträge();
                    }
                    else  // offline write to database
                    {
                        // Offline path: the order is written with the active account, its
                        // currency, the order id and the edit flag, and sEntry is still empty
                        // here.
                        MibelixDepot a = new MibelixDepot();
                        a.Order = order;
                        if (a.WriteOrderToDatabase(User.AktivKontoId, User.Konten.ItemByID (User.AktivKontoId).KontoWährung, depParams.OrderID, depParams.EditModus, sEntry, User.Db))
                        {
                            clsDepot.UpdateDepotbestand = true;
                            // Holdings are changed only after the order row was written. When the
                            // change fails, _Error is shown and the method returns before the
                            // settlement account, counter booking and settings are saved.
                            if (AktualisiereDepotBestand())
                            {
                                // A queued job saved offline is removed from the job table, and
                                // the flag makes ShowFenster open the order book.
                                if (depParams.AuftragID != 0)
                                {
                                    User.Db.Execute("DELETE FROM Aufträge WHERE ID = " + depParams.AuftragID.ToString());
                                    bOrderAuftrag = true;
                                }
                                // For a new order, the id of the row just written is taken, so
                                // SaveGegenbuchung stores it in AuftID and the counter booking can
                                // be found again when the order is edited.
                                if(depParams.OrderID == 0)
                                {
                                    depParams.OrderID = clsDb.FindLastID("DepotOrder");
                                }
                            }
                            else
                            {
                                MessageBox.Show(_Error, "Depotorder");
                                return;
                            }
                        }
                    }
                    // Runs on both the online and offline paths whenever an order object was
                    // built.
                    SaveVerrechnungsKonto();
                    SaveGegenbuchung();
                }
                else
                {
                    MessageBox.Show ("Konnte Auftrag nicht erstellen", "Wertpapierorder");
                }
                // Saved even when no order could be built.
                SaveInitialSettings();
                // Editing always leads to ShowFenster. A new online order leads to ShowFenster
                // only when HbAuftragNeu returns false. A new offline order refreshes the depot
                // page, clears the form and restores the stored settings for the next entry.
                if (depParams.EditModus)
                {
                    ShowFenster(bOrderAuftrag,bOrderDelete);
                }
                else if (sEntry != "")
                {
                    if (!clsGVs.HbAuftragNeu(true)) ShowFenster(bOrderAuftrag,bOrderDelete);
                }
                else
                {
                    if (mPage != null)
                    {
                        mPage.Aktualisiere();
                    }
                    FeldeLeeren();
                    LoadInitialSettings();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "Order Speichern");
            }
        }

        /// <summary>
        /// alle Container und deren Inhalte alle Texte auslesen
        /// </summary>
        /// <returns></returns>
        private MibelixMT502 FillMT502Data()
        {
            // Reads all controls into a new order object and also copies its identifiers into
            // depParams. Any exception is shown and turns the result into null, which OK reports.
            MibelixMT502 cMT502 = new MibelixMT502();
            try
            {
                cMT502.DepotKonto.BLZ = User.Konten.ItemByID(User.AktivKontoId).BLZ_Konto;
                cMT502.DepotKonto.Nummer = User.Konten.ItemByID(User.AktivKontoId).KontoNummer;
                // A settlement account is sent only online and only when a real entry past "kein
                // Konto gewählt" is selected; otherwise its fields are sent empty.
                if (rbOnline.IsChecked.Value && cboVerKonto.Items.Count > 0 && cboVerKonto.SelectedIndex > 0)
                {
                    cboiItem systemKonto = (cboiItem)cboVerKonto.SelectedItem;
                    int cKontoID = systemKonto.ID;
                    cMT502.Geldzahlung.BLZ = User.Konten.ItemByID(cKontoID).BLZ_Konto;
                    cMT502.Geldzahlung.Nummer = User.Konten.ItemByID(cKontoID).KontoNummer;
                    cMT502.Geldzahlung.Unterkonto = User.Konten.ItemByID(cKontoID).UnterKonto;
                }
                else
                {
                    cMT502.Geldzahlung.BLZ = "";
                    cMT502.Geldzahlung.Nummer = "";
                    cMT502.Geldzahlung.Unterkonto = "";
                }
                cMT502.Buy = rbKauf.IsChecked.Value;
                cMT502.IsAnzeige_Hist = false;
                cMT502.IsNeuEmm = false;
                // Offline, the exchange code is looked up from the shown name; the empty first
                // entry with no text becomes FREE.
                if (rbOffline.IsChecked.Value)
                {
                    if (cboBoerse.SelectedIndex == 0)
                    {
                        if (cboBoerse.Text != "")
                        {
                            cMT502.Boerse = clsDepot.GetBoerse(cboBoerse.Text);
                            cMT502.BoerseName = cboBoerse.Text;
                        }
                        else
                        {
                            cMT502.Boerse = "FREE";
                            cMT502.BoerseName = "" ;
                        }
                    }
                    else
                    {
                        cMT502.Boerse = clsDepot.GetBoerse(cboBoerse.Text);
                        cMT502.BoerseName = cboBoerse.Text;
                    }
                }
                else
                {
                    // Online, the exchange code is taken from mboerse one position before
                    // cboBoerse, whose first entry is empty. This index works only while both
                    // lists stay in the same order.
                    if (cboBoerse.SelectedIndex == 0)
                    {
                        cMT502.Boerse = "FREE";
                        cMT502.BoerseName = "";
                    }
                    else if(mboerse [cboBoerse.SelectedIndex - 1] != "OTCO")
                    {
                       cMT502.Boerse = mboerse[cboBoerse.SelectedIndex - 1];
                       cMT502.BoerseName = cboBoerse.Text;
                    }
                    else
                    {
                        cMT502.Boerse = "OTCO";
                        cMT502.BoerseName = "";
                    }
                }

                // Best price sends MAKT. A limit sends LMTO or STOP with the entered limit and the
                // account currency, according to the Orderzusatz entry.
                if (rbBest.IsChecked.Value)
                {
                    cMT502.LimitArt = "MAKT";
                }
                else
                {
                    switch (cboOrderzusatz.SelectedIndex)
                    {
                        case 0:
                            cMT502.LimitArt = "LMTO";
                            cMT502.LimitPreis.Wert = txtLimit.Text;
                            cMT502.LimitPreis.Datum = "LIMI";   // Limit
                            cMT502.LimitPreis.Waehrung = User.Konten.ItemByID(User.AktivKontoId).KontoWährung;
                            break;
                        case 1:
                            cMT502.LimitArt = "STOP";
                            cMT502.LimitPreis.Wert = txtLimit.Text;
                            cMT502.LimitPreis.Datum = "STOP";   // Stop
                            cMT502.LimitPreis.Waehrung = User.Konten.ItemByID(User.AktivKontoId).KontoWährung;
                            break;
                    }
                }

                // Index 0 sends the quantity without a price. Stück sends UNIT with the price.
                // Nominal sends FAMT and, when a price is given, the amount divided by the price;
                // for example, 1000 / 40 gives 25. The quotient is converted with the current
                // culture.
                switch (cboMenge.SelectedIndex)
                {
                    case 0:
                        cMT502.AnzahlTyp = "";
                        cMT502.Kaufpreis = "";
                        cMT502.Anzahl = txtMenge.Text;
                        break;
                    case 1:
                        cMT502.AnzahlTyp = "UNIT";
                        cMT502.Kaufpreis = txtKaufPreis.Text;
                        cMT502.Anzahl = txtMenge.Text;
                        break;
                    default:
                        cMT502.AnzahlTyp = "FAMT";
                        cMT502.Kaufpreis = txtKaufPreis.Text;
                        if (txtKaufPreis.Text != "")
                        {
                            if (cboGanz.SelectedIndex == 0)
                                cMT502.Anzahl = (clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text)).ToString();
                            else
                                cMT502.Anzahl = (clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text)).ToString();
                        }
                        else
                            cMT502.Anzahl = txtMenge.Text;
                        break;
                }

                // A buy takes the identifiers from the free-text boxes, a sell from the holding
                // combos.
                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                {
                    cMT502.WKN = txtWKN.Text;
                    cMT502.WPName = txtBez.Text;
                    cMT502.ISIN = txtISIN.Text;
                }
                else
                {
                    cMT502.WKN = cboWKN.Text;
                    cMT502.WPName = cboBez.Text;
                    cMT502.ISIN = cboISIN.Text;
                }

                // Stored so that FindWKN and AktualisiereDepot compare against the order just
                // built.
                depParams.WKN = cMT502.WKN;
                depParams.ISIN = cMT502.ISIN;
                depParams.Bez = cMT502.WPName;

                // Online, the validity code and date, the trading code (AUCT for entry 0,
                // otherwise CONT) and the special-condition code are sent. Offline, LimitDatum
                // carries the booking date as dd.MM.yyyy and SonderBed carries the marker
                // "Offline".
                if (rbOnline.IsChecked.Value)
                {
                    cMT502.Fon = txtTelefon.Text;
                    cMT502.LimitGuelt = clsDepot.GetGueltigkeitAsCode(cboGueltigkeit.Text);
                    // An empty date picker makes .Value throw, which the catch below turns into a
                    // message and a null result.
                    cMT502.LimitDatum = MibelixProcs.ConvDate2Hbci(dtGuelt.SelectedDate.Value);
                    if (cboHandelsZusatz.SelectedIndex == 0) cMT502.KursArt = "AUCT";
                    else cMT502.KursArt = "CONT";
                    cMT502.SonderBed = clsDepot.GetSonderbedingungenAsCode(cboSonder.Text);
                }
                else
                {
                    cMT502.LimitDatum = dtDatum.SelectedDate.Value.ToString ("dd.MM.yyyy");
                    cMT502.SonderBed = "Offline";
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "FillMT502Data");
                return null;
            }
           return cMT502;
        }

        /// <summary>
        /// Felder leeren
        /// </summary>
        private void FeldeLeeren()
        {
            // Clears the entry fields and ends edit mode with both ids reset, so the next OK
            // creates new records. In sell mode, the quantity and its type are kept.
            txtWKN.Text = "";
            txtBez.Text = "";
            txtISIN.Text = "";
            if (cboBoerse.Items.Count > 0) cboBoerse.SelectedIndex = 0;
            
            if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
            {
                txtMenge.Text = "";
                if (cboMenge.Items.Count > 0) cboMenge.SelectedIndex = 0;
            }
            txtKaufPreis.Text = "";
            txtLimit.Text = "";
            if (cboOrderzusatz.Items.Count > 0) cboOrderzusatz.SelectedIndex = 0;
            if (cboGueltigkeit.Items.Count > 0) cboGueltigkeit.SelectedIndex = 0;
            if (cboSonder.Items.Count > 0) cboSonder.SelectedIndex = 0;
            if (cboHandelsZusatz.Items.Count > 0) cboHandelsZusatz.SelectedIndex = 0; 
            dtGuelt.DisplayDate = DateTime.Now;
            txtTelefon.Text = "";
            depParams.EditModus = false;
            depParams.OrderID = 0;
            depParams.AuftragID = 0;
        }

        private void Abfrage_Stamm()
        {
            // Queues a master-data query (HKWSD) as a new job row with the next free ID. The WKN
            // is used when present and the ISIN otherwise, with Turnus recording which of the two
            // it is. The new job is then submitted when clsGVs.CheckNeueAuftraege allows it;
            // otherwise only the job count display is refreshed.
            if (!Plausi_Abfrage()) return;
            try
            {
                // Selecting ID 0 opens an empty set that is used only to add the new row.
                using (RecordSet rec = new RecordSet("select * from Aufträge where ID = 0", User.Db))
                {
                    rec.AddNew();
                    rec.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    rec.SetLong("Status", 5);
                    rec.SetLong("Typ", 0); //Online
                    rec.SetLong("KontoID", User.AktivKontoId);
                    if (txtWKN.Text.Trim() != "") // 'WKN wird verwendet
                    {
                        rec.SetValue("Memo", txtWKN.Text.Trim());
                        rec.SetLong("Turnus", 2);  // 2 = WKN
                    }
                    else
                    {
                        rec.SetValue("Memo", txtISIN.Text.Trim());
                        rec.SetLong("Turnus", 1);
                    }
                    rec.SetValue("Kennung", "HKWSD");
                    rec.SetValue("Datum", MibelixProcs.TodayHbci());
                    rec.SetValue("Zeit", MibelixProcs.NowHbci());
                    rec.Update();
                }
                if (clsGVs.CheckNeueAuftraege(false))
                {
                    clsGVs.HbAuftragNeu(true); 
                }
                else
                {
                    clsAnzeige.ZeigeAnzahlAufträge();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "Wertpapierstammdaten anfordern");
            }
        }

        /// <summary>
        /// Queues an information query (HKWPR) keyed by the security name rather than by WKN or
        /// ISIN, so only the name box is checked first.
        /// </summary>
        private void Abfrage()
        {
            string sBez = txtBez.Text.Trim();
            if (sBez.Length == 0)
            {
                MessageBox.Show("Bitte geben Sie die Bezeichnung des Wertpapiers ein", "Wertpapierinformationen abrufen", MessageBoxButton.OK);
                return;
            }

            try
            {
                using (RecordSet rec = new RecordSet("select * from Aufträge where ID = 0", User.Db))
                {
                    rec.AddNew();
                    rec.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    rec.SetLong("Status", 5);
                    rec.SetLong("Typ", 0); //Online
                    rec.SetLong("KontoID", User.AktivKontoId);
                    rec.SetValue("Memo", sBez);
                    rec.SetValue("Kennung", "HKWPR"); // HKWPR - WertpapierInformationenAbrufen
                    rec.SetValue("Datum", MibelixProcs.TodayHbci());
                    rec.SetValue("Zeit", MibelixProcs.NowHbci());
                    rec.Update();
                }
                if (clsGVs.CheckNeueAuftraege(false)) 
                {
                    clsGVs.HbAuftragNeu(true);
                }
                else
                {
                    clsAnzeige.ZeigeAnzahlAufträge();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "Wertpapierinformationen abrufenn");
            }
        }

        /// <summary>
        /// Queues a price query (HKWPK) in the same way as the master-data query, keyed by WKN or
        /// ISIN.
        /// </summary>
        private void Abfrage_Kurs()
        {
            if (!Plausi_Abfrage()) return;
            try
            {
                using (RecordSet rec = new RecordSet("select * from Aufträge where ID = 0", User.Db))
                {
                    rec.AddNew();
                    rec.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
                    rec.SetLong("Status", 5);
                    rec.SetLong("Typ", 0); //Online
                    rec.SetLong("KontoID", User.AktivKontoId);
                    if (txtWKN.Text.Trim() != "") // 'WKN wird verwendet
                    {
                        rec.SetValue("Memo", txtWKN.Text.Trim());
                        rec.SetLong("Turnus", 2);  // 2 = WKN
                    }
                    else
                    {
                        rec.SetValue("Memo", txtISIN.Text.Trim());
                        rec.SetLong("Turnus", 1);
                    }
                    rec.SetValue("Kennung", "HKWPK"); // HKWPK - WertpapierKurseAnfordern
                    rec.SetValue("Datum", MibelixProcs.TodayHbci());
                    rec.SetValue("Zeit", MibelixProcs.NowHbci());
                    rec.Update();
                }
                if (clsGVs.CheckNeueAuftraege(false)) clsGVs.HbAuftragNeu(true);
                else
                {
                    clsAnzeige.ZeigeAnzahlAufträge();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "Wertpapierkurse anfordern");
            }
        }

        /// <summary>
        /// After a job was converted, opens a new order book page. After a stored order was
        /// deleted, opens the job list. Otherwise refreshes the order book page given to the
        /// constructor and goes back.
        /// </summary>
        private void ShowFenster(bool entfernAuftrag, bool entfernOrder)
        {
            if(entfernAuftrag)
            {
                pageDepotOrderBuch pg = new pageDepotOrderBuch();
                Global.MainWin.NavigateToPage(pg);
            }
            else if(entfernOrder)
            {
                pageAuftraege pg = new pageAuftraege(false);
                Global.MainWin.NavigateToPage(pg);
            }
            else
            {
                _pg.Aktualisiere();
                clsPages.Zurueck();
            }

        }

        /// <summary>
        /// Runs the identifier checks first and stops if they fail. It then collects every
        /// remaining problem and shows them together in one box, one per line. A sell larger than
        /// the available quantity is refused; for example, 12 against a maximum of 10. Offline
        /// Stück entries need a price.
        /// </summary>
        private bool Plausi()
        {
            string wkn = txtWKN.Text.Trim();
            string isin = txtISIN.Text.Trim();
            List<string> msg = new List<string>();
            if (!Plausi_Abfrage()) return false;
            else
            {
                // This checks the selected date, which FillMT502Data sends as the validity date.
                if ((dtGuelt.Visibility == Visibility.Visible) & dtGuelt.SelectedDate < DateTime.Today)
                {
                    msg.Add("- die Gültigkeitsdatum liegt in der Vergangenheit");
                }
                if (clsDepot.BetragWertDepot(txtMenge.Text) == 0) msg.Add("- es wurde keine Menge eingegeben");
                else if (Modus == mibelixKaufVerkauf.mibelixDepotVerkauf)
                {
                    // Compares against the text of the selected cboMaxMenge entry, which follows
                    // the selected holding.
                    if (clsDepot.BetragWertDepot(txtMenge.Text) > clsDepot.BetragWertDepot(cboMaxMenge.Text))
                        msg.Add("- es stehen Ihnen nur " + cboMaxMenge.Text + " Aktien zur verfügung");
                }
                if (rbOffline.IsChecked.Value && txtKaufPreis.Text.Trim() == "" && cboMenge.SelectedIndex == 1)
                    msg.Add("- es wurde kein Kaufpreis eingetragen");
                if (msg.Count > 0)
                {
                    string sMsg = "";
                    foreach (string m in msg)
                    {
                        sMsg = sMsg + m + "\r\n";
                    }
                    MessageBox.Show(sMsg, "Fehler", MessageBoxButton.OK);
                    return false;
                }
                else return true;
            }
        }

        /// <summary>
        /// Requires a WKN or an ISIN. Only the length is tested here: a WKN must have exactly 6
        /// characters and an ISIN exactly 12. Both messages can appear together in one box.
        /// </summary>
        private bool Plausi_Abfrage()
        {
            string wkn = txtWKN.Text.Trim();
            string isin = txtISIN.Text.Trim();
            List<string> msg = new List<string>();
            if (wkn.Length == 0 && isin.Length == 0)
            {
                msg.Add("Bitte geben Sie die WKN und/oder ISIN des Wertpapiers ein");
            }
            else
            {
                if ((wkn.Length != 6) & (wkn != "")) msg.Add("Die WKN muss 6-stellig numerisch sein.");
                if ((isin.Length != 12) & (isin != "")) msg.Add("Der ISIN muss 12-stellig alphanumerisch sein.");
            }
            if (msg.Count > 0)
            {
                string sMsg = "";
                foreach (string m in msg)
                {
                    sMsg = sMsg + m + "\r\n";
                }
                MessageBox.Show(sMsg, "Fehler", MessageBoxButton.OK);
                return false;
            }
            else return true;
        }
       
        /// <summary>
        /// For a buy or any edit, the holding is found by identifier: an existing row is adjusted
        /// and a missing one is created, with creation always reported as success. A new sell
        /// updates the row whose Depot ID is carried by the selected ISIN entry. Exceptions are
        /// shown and return false, so OK stops.
        /// </summary>
        private bool AktualisiereDepotBestand()
        {  
            try
            {
                int ID = 0;
                if (Modus == mibelixKaufVerkauf.mibelixDepotKauf || depParams.EditModus)
                {
                    ID = FindWKN();
                    if (ID > 0) return (AktualisiereDepot(ID));
                    SetNewDepotEntry();
                    return true;
                }
                // The ID comes from the aligned holding list built by FillDepotCombos.
                cboiItem item = cboISIN.SelectedItem as cboiItem;
                AktualisiereDatenbank(item.ID);
                return true;
            }  
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "AktualisiereDepotBestand");
                return false;
            }
        }

        /// <summary>
        /// Scans the active account's holdings and returns the first matching Depot ID, or -1. In
        /// edit mode a row matches on WKN or ISIN equal to the start values, and 0 is returned when
        /// neither is set. For a new buy without start values, &amp;&amp; binds tighter than ||, so
        /// a row matches on the typed WKN when that box is not empty, or on the typed ISIN when
        /// that box is not empty.
        /// </summary>
        private int FindWKN()
        {
            using (RecordSet rec = new RecordSet("SELECT * FROM Depot where [KontoID] = " + User.AktivKontoId.ToString(), User.Db))
            {
                rec.MoveFirst();
                while (!rec.EOF)
                {
                    if (depParams.EditModus)
                    {
                        if (depParams.WKN == "" && depParams.ISIN == "") return 0; // Kein WKN,ISIN, Orderparameter nicht korrekt, immer neue ID
                        if (rec.GetValue("WKN") == depParams.WKN || rec.GetValue("ISIN") == depParams.ISIN)
                            return rec.GetLong("ID");
                    }
                    else  // Kauf, wenn WKN nicht da ist dann ISIN für ID Suche
                    {
                        if (depParams.WKN == "" && depParams.ISIN == "")
                        {
                            if ((rec.GetValue("WKN") == txtWKN.Text.Trim()) &&
                               (!string.IsNullOrEmpty(txtWKN.Text)) ||
                               (rec.GetValue("ISIN") == txtISIN.Text.Trim()) &&
                               (!string.IsNullOrEmpty(txtISIN.Text)))
                                return rec.GetLong("ID");
                        }
                        else
                        {
                            // With start values, both stored identifiers must equal them and the
                            // text boxes must still hold them unchanged.
                            if (rec.GetValue("WKN") == depParams.WKN &&
                               rec.GetValue("ISIN") == depParams.ISIN &&
                               depParams.WKN == txtWKN.Text &&
                               depParams.ISIN == txtISIN.Text) // WKN, ISIN sind identisch
                                return rec.GetLong("ID");
                        }     
                    }
                    rec.MoveNext();
                }
            }
            return -1;
        }

        /// <summary>
        /// Adjusts an existing holding row. In edit mode it replaces the old order's effect with
        /// the edited one. Outside edit mode it adds a new buy to the holding. Both paths finish by
        /// recalculating the depot account balance. Exceptions are shown and return false.
        /// </summary>
        private bool AktualisiereDepot(int ID)
        {
            double dNewMenge = 0.0;
            double dMenge = 0.0;
            double dPreis = 0.0;
            double dAnzahl = 0.0;
            double dKursPreis = 0.0;
            double dTemp = 0.0;
            double dsaldo = 0.0;
            try
            {
                if (depParams.EditModus)  // nur Kennung/Bez änderbar
                {
                    // Identifiers are rewritten when at least one of WKN, ISIN or name still
                    // equals its start value.
                    if (depParams.WKN == txtWKN.Text || depParams.ISIN == txtISIN.Text ||
                        depParams.Bez == txtBez.Text)
                    {
                        using (RecordSet rec = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                        {
                            if (!rec.EOF)
                            {
                                rec.SetValue("WKN", txtWKN.Text.Trim());
                                rec.SetValue("ISIN", txtISIN.Text.Trim());
                                rec.SetValue("wpName", txtBez.Text.Trim());
                                rec.Update();
                            }
                        }
                    }
                    // A buy edited into a sell goes to WasBuyNowSell, whose refusal is passed on.
                    // A sell edited into a buy goes to WasSellNowBuy. Only an order kept in the
                    // same direction with a changed quantity or price uses the calculation below.
                    if (mEditKauf && Modus == mibelixKaufVerkauf.mibelixDepotVerkauf)
                    {
                        if (!WasBuyNowSell(ID)) return false;
                    }
                    else if(!mEditKauf && Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                    {
                        WasSellNowBuy(ID);
                    }
                    else if (depParams.StartMenge.ToString() != txtMenge.Text || depParams.StartPreis.ToString() != txtKaufPreis.Text)
                    {
                        double dTemp2 = 0.0;
                        double dTemp3 = 0.0; 
                        double dDiff = 0.0;
                        // dDiff is the old quantity minus the new one; for example, 10 changed to
                        // 8 gives 2, and the holding's Anzahl falls by 2.
                        dDiff = depParams.StartMenge - clsDepot.BetragWertDepot(txtMenge.Text);
                        using (RecordSet rec = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                        {
                            rec.MoveFirst();
                            if (!rec.EOF)
                            {
                                dsaldo = depParams.StartSaldo - clsDepot.BetragWertDepot(lblkSaldo.Content.ToString().Replace(rec.GetValue("Waehrung"), ""));
                                // For a percent holding, Anzahl and Saldo both fall by dDiff, and
                                // the price is the new Saldo over the Anzahl read before the
                                // change. For example, Anzahl 100, Saldo 98 and dDiff 10 give
                                // Anzahl 90, Saldo 88 and kurspreis 88.
                                if (rec.GetValue("Waehrung") == "%")
                                {
                                    dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                                    rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl - dDiff, 3));
                                    dsaldo = clsDepot.BetragWertDepot(rec.GetValue("Saldo")) - dDiff;
                                    rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dsaldo, 3));
                                    rec.SetValue("kurspreis", clsDepot.CBetrag2StrDepot(dsaldo / dAnzahl * 100, 3));
                                }
                                else
                                {
                                    dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                                    // When the edited order was the whole holding, the new
                                    // purchase price is simply the entered price.
                                    if (clsDepot.BetragWertDepot(rec.GetValue("Anzahl")) - depParams.StartMenge == 0)
                                    {
                                        dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                                        dTemp3 = 0;
                                        dTemp2 = clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                    }
                                    else if (dDiff == 0)  // Änderung des Startpreises, Menge immer identisch
                                    {
                                        // Same quantity with a new price: dTemp3 is the average
                                        // cost of the rest once the old order is removed, and
                                        // dTemp2 is the new average. For example, Anzahl 30 at 20
                                        // with an old order of 10 at 14 gives (600 − 140) / 20 =
                                        // 23. At a new price of 17, (20 × 23 + 10 × 17) / 30 = 21.
                                        if (rec.GetValue("Kaufpreis") != "")
                                        {
                                            dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                                            dTemp3 = (dAnzahl * clsDepot.BetragWertDepot(rec.GetValue("Kaufpreis")) -
                                             depParams.StartMenge * depParams.StartPreis) / (dAnzahl - depParams.StartMenge);
                                            dTemp2 = ((dAnzahl - depParams.StartMenge) * dTemp3 + depParams.StartMenge * 
                                                  clsDepot.BetragWertDepot(txtKaufPreis.Text)) / dAnzahl;
                                        }
                                    }
                                    else
                                    {
                                        // Quantity changed as well: the order counts as StartMenge
                                        // − dDiff units at the new price over Anzahl − dDiff. For
                                        // example, with the figures above and a new quantity of 8,
                                        // (460 + 8 × 17) / 28 ≈ 21.286.
                                        if (rec.GetValue("Kaufpreis") != "")
                                        {
                                            dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                                            dTemp3 = (dAnzahl * clsDepot.BetragWertDepot(rec.GetValue("Kaufpreis")) -
                                                 depParams.StartMenge * depParams.StartPreis) / (dAnzahl - depParams.StartMenge);
                                            dTemp2 = ((dAnzahl - depParams.StartMenge) * dTemp3 + 
                                                    (depParams.StartMenge - dDiff) *
                                                    clsDepot.BetragWertDepot(txtKaufPreis.Text)) / (dAnzahl - dDiff);
                                        }
                                    }
                                    rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl - dDiff, 3));
                                    dTemp3 = clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                    // The purchase price is rewritten only when the holding
                                    // already stores one.
                                    if (rec.GetValue("Kaufpreis") != "") rec.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(dTemp2, 3));
                                    // Saldo is the new Anzahl times the entered price.
                                    rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot((dAnzahl - dDiff) * dTemp3, 3));
                                }
                                rec.Update();
                            }
                        }
                    }
                }
                else
                {
                    // A new buy added to an existing holding. The value bought is the amount
                    // itself for Nominal, otherwise quantity × price; in that branch dAnzahl holds
                    // the entered price. Anzahl grows by the quantity bought.
                    using (RecordSet rec = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                    {
                        rec.MoveFirst();
                        if (!rec.EOF)
                        {
                            dMenge = clsDepot.BetragWertDepot(txtMenge.Text);
                            dNewMenge = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                            dKursPreis = clsDepot.BetragWertDepot(rec.GetValue("kurspreis"));
                            dsaldo = clsDepot.BetragWertDepot(rec.GetValue("Saldo"));
                            if (cboMenge.SelectedIndex == 2) dPreis = dMenge;  // Zugekaufte Menge im Preis
                            else
                            {
                                dAnzahl = clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                dPreis = dMenge * dAnzahl;
                            }
                            rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dNewMenge + dMenge, 3));
                            if (rec.GetValue("Waehrung") == "%")
                            {
                                // Percent holding: Saldo grows by the amount, the price becomes
                                // Saldo over the new Anzahl × 100, and no purchase price is kept.
                                rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dPreis + dsaldo, 3));
                                rec.SetValue("kurspreis", clsDepot.CBetrag2StrDepot((dPreis + dsaldo) / (dNewMenge + dMenge) * 100, 3));
                                rec.SetValue("Kaufpreis", ""); // Kauf in %
                            }
                            else
                            {
                                // Unit holding: the entered price becomes the current price, and
                                // Saldo is that price times the stored Anzahl.
                                rec.SetValue("kurspreis", clsDepot.CBetrag2StrDepot(dAnzahl, 3));
                                rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dAnzahl * clsDepot.BetragWertDepot(rec.GetValue("Anzahl")), 3));
                                dTemp = clsDepot.BetragWertDepot(rec.GetValue("Kaufpreis"));  //vorher
                                // The purchase price becomes a weighted average, for example 10 at
                                // 20 plus 5 at 26 gives (200 + 130) / 15 = 22. It is left
                                // unchanged when no earlier purchase price is stored.
                                if (dTemp != 0) rec.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot((dTemp * dNewMenge + dAnzahl * dMenge) / (dNewMenge + dMenge), 3));
                            }
                            rec.Update();
                        }
                    }
                }
                // Called after every change to holdings on this path.
                clsDepot.AktualisiereDepotKontoSaldo(0);
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "AktualisiereDepot");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Handles a stored buy that was edited into a sell. The holding loses the original buy and
        /// gains an equal sale, so Anzahl falls by twice StartMenge; for example, 30 with
        /// StartMenge 10 gives 10. Saldo becomes the new Anzahl times the entered price. A refusal
        /// sets _Error and returns false without changing the row.
        /// </summary>
        private bool WasBuyNowSell(int ID)
        {
            double dAnzahl = 0.0;
            double dMenge = 0.0;
            double dsaldo = 0.0;
            double dPreis = 0.0;
            double dsaldoDelta = 0.0;
            try
            {
                dMenge = depParams.StartMenge - clsDepot.BetragWertDepot(txtMenge.Text);
                using (RecordSet rec = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                {
                    rec.MoveFirst();
                    if (!rec.EOF)
                    {
                        dsaldo = depParams.StartSaldo - clsDepot.BetragWertDepot(lblkSaldo.Content.ToString().Replace(rec.GetValue("Waehrung"), ""));
                        if (rec.GetValue("Waehrung") == "%")
                        {
                            dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl")) - dMenge;
                            rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl, 3));
                            dsaldo = clsDepot.BetragWertDepot(rec.GetValue("Saldo")) - dMenge;
                            rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dsaldo, 3));
                            rec.SetValue("kurspreis", clsDepot.CBetrag2StrDepot(dsaldo / dAnzahl * 100, 3));
                        }
                        else
                        {
                            if (rec.GetValue("Kaufpreis") != "")
                            {
                                dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                                if (dAnzahl == depParams.StartMenge)  // 0 Saldo wäre entstanden
                                {
                                    _Error = "Diese Vorgang kann nicht ausgeführt werden";
                                    return false;
                                }
                                // For example, Anzahl 15 with StartMenge 10 gives 15 − 20 < 0, so
                                // the change is refused.
                                if (dAnzahl - depParams.StartMenge * 2 < 0)  // 0 Saldo mit altem KP wäre entstanden
                                {
                                    _Error = "Diese Vorgang kann nicht ausgeführt werden";
                                    return false;
                                }
                                dPreis = dAnzahl * clsDepot.BetragWertDepot(rec.GetValue("Kaufpreis")) - 
                                            depParams.StartMenge * depParams.StartPreis
                                                / (dAnzahl - depParams.StartMenge);
                                if (dMenge == 0) dsaldoDelta = ((dAnzahl - depParams.StartMenge)*dPreis + 
                                    depParams.StartMenge * clsDepot.BetragWertDepot(txtKaufPreis.Text)) / dAnzahl;
                                else dsaldoDelta = ((dAnzahl - depParams.StartMenge) * dPreis +
                                    (depParams.StartMenge - dMenge) * clsDepot.BetragWertDepot(txtKaufPreis.Text)) / (dAnzahl - dMenge);
                            }
                            // Also applies when no purchase price is stored, in which case the
                            // Kaufpreis column stays empty.
                            dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl")) - depParams.StartMenge * 2;
                            rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl, 3));
                            rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dAnzahl * clsDepot.BetragWertDepot(txtKaufPreis.Text), 3));
                            if (rec.GetValue("Kaufpreis") != "") rec.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(dPreis, 3));
                        }
                        rec.Update();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "WasBuyNowSell");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Handles a stored sell that was edited into a buy. The sold quantity is added back and
        /// the new buy is added, so Anzahl grows by StartMenge plus the new quantity; for example,
        /// 20 + 5 + 5 = 30. Unit holdings without a stored purchase price are left unchanged, and
        /// the method still returns true.
        /// </summary>
        private bool WasSellNowBuy(int ID)
        {
            double dAnzahl = 0.0;
            double dMenge = 0.0;
            double dsaldo = 0.0;
            double dPreis = 0.0;
            double dsaldoDelta = 0.0;
            try
            {
                dMenge = depParams.StartMenge + clsDepot.BetragWertDepot(txtMenge.Text);
                using (RecordSet rec = new RecordSet("Select * from Depot where ID = " + ID.ToString(), User.Db))
                {
                    rec.MoveFirst();
                    if (!rec.EOF)
                    {
                        if (rec.GetValue("Waehrung") == "%")
                        {
                            dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl")) + dMenge;
                            rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl, 3));
                            dsaldo = clsDepot.BetragWertDepot(rec.GetValue("Saldo")) + dMenge;
                            rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dsaldo, 3));
                            rec.SetValue("kurspreis", clsDepot.CBetrag2StrDepot(dsaldo / dAnzahl * 100, 3));
                        }
                        else
                        {
                            dPreis = clsDepot.BetragWertDepot(rec.GetValue("Kaufpreis")); // alter Kaufpreis
                            if (dPreis != 0)  // beim ersten mal beim Kauf hat sich am Kaufpreis auch nichts geändert
                            {
                                dAnzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                                // Weighted purchase price of the restored units and the new buy;
                                // for example, 25 units at 10 plus 5 at 16 give (250 + 80) / 30 =
                                // 11.
                                dsaldoDelta = ((dAnzahl + depParams.StartMenge) * dPreis +
                                                clsDepot.BetragWertDepot(txtMenge.Text) * 
                                                clsDepot.BetragWertDepot(txtKaufPreis.Text)) /
                                                (dAnzahl + depParams.StartMenge +
                                                 clsDepot.BetragWertDepot(txtMenge.Text));
                                // Saldo values the restored units at the stored current price and
                                // the new units at the entered price.
                                dsaldo = (dAnzahl + depParams.StartMenge) *
                                                clsDepot.BetragWertDepot(rec.GetValue("kurspreis")) +
                                                clsDepot.BetragWertDepot(txtMenge.Text) * 
                                                clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl + dMenge, 3));
                                rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dsaldo, 3));
                                rec.SetValue("Kaufpreis", clsDepot.CBetrag2StrDepot(dsaldoDelta, 3));
                                rec.Update();
                            }
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "WasSellNowBuy");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a holding row with the next free ID for a buy that matched no existing holding.
        /// Errors are shown but not returned, so AktualisiereDepotBestand still reports success.
        /// </summary>
        private void SetNewDepotEntry()
        {
            double dAnzahl = 0.0;
            double dBetrag = 0.0;
            try
            {
                using (RecordSet rec = new RecordSet("Select * from Depot where ID = 0", User.Db))
                {
                    rec.AddNew();
                    rec.SetLong("ID", clsDb.FindLastID("Depot") + 1);
                    rec.SetLong("Typ", 0);
                    rec.SetLong("Nr", 1);
                    rec.SetLong("KontoID", User.AktivKontoId);
                    // Nominal with a price: Anzahl is the amount divided by the price, for example
                    // 1000 / 40 = 25. With whole units, Saldo is price × Anzahl; with fractions,
                    // it is the amount as typed.
                    if (cboMenge.SelectedIndex == 2)
                    {
                        if (txtKaufPreis.Text != "")
                        {
                            if (cboGanz.SelectedIndex == 0)
                            {
                                dAnzahl = clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl, 3));
                                dBetrag = clsDepot.BetragWertDepot(txtKaufPreis.Text) * dAnzahl;
                                rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dBetrag, 3));
                            }
                            else
                            {
                                dAnzahl = clsDepot.BetragWertDepot(txtMenge.Text) / clsDepot.BetragWertDepot(txtKaufPreis.Text);
                                rec.SetValue("Anzahl", clsDepot.CBetrag2StrDepot(dAnzahl, 3));
                                rec.SetValue("Saldo", txtMenge.Text);
                                dBetrag = clsDepot.BetragWertDepot(txtMenge.Text);
                            }
                            rec.SetValue("Waehrung", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);
                            rec.SetValue("kurspreis", txtKaufPreis.Text);
                            rec.SetValue("Kaufpreis", txtKaufPreis.Text);
                        }
                        else
                        {
                            // Nominal without a price becomes a percent holding: Anzahl and Saldo
                            // both hold the amount, the price is 100 and no purchase price is
                            // stored.
                            rec.SetValue("Anzahl", txtMenge.Text);
                            rec.SetValue("Saldo", txtMenge.Text);
                            dBetrag = clsDepot.BetragWertDepot(txtMenge.Text);
                            rec.SetValue("Waehrung", "%");
                            rec.SetValue("kurspreis", "100,00");
                            rec.SetValue("Kaufpreis", "");
                        }

                    }
                    else
                    {
                        // Stück or the empty type: Saldo is quantity × price in the account
                        // currency.
                        rec.SetValue("Anzahl", clsDepot.BetragWertDepot(txtMenge.Text).ToString());
                        dBetrag = clsDepot.BetragWertDepot(txtMenge.Text) * clsDepot.BetragWertDepot(txtKaufPreis.Text);
                        rec.SetValue("Saldo", clsDepot.CBetrag2StrDepot(dBetrag, 3));
                        rec.SetValue("Waehrung", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);
                        rec.SetValue("kurspreis", txtKaufPreis.Text);
                        rec.SetValue("Kaufpreis", txtKaufPreis.Text);
                    }
                    rec.SetValue("wkn", txtWKN.Text);
                    rec.SetValue("isin", txtISIN.Text);
                    rec.SetValue("wpName", txtBez.Text);
                    // Copies the Waehrung set above. FillDepotCombos and AktualisiereDatenbank
                    // test KursWaehrung for "%" to recognise percent holdings.
                    rec.SetValue("KursWaehrung", rec.GetValue("Waehrung"));
                    rec.SetValue("KursZeit", MibelixProcs.NowHbci());
                    rec.SetValue("KursBoerse", clsDepot.GetBoerse(cboBoerse.Text));  //Boerse speichern
                    rec.SetValue("WPArt", "");
                    // Offline orders use the chosen booking date for purchase and price date;
                    // online orders use today.
                    if (rbOffline.IsChecked.Value)
                    {
                        rec.SetValue("Kaufdatum", MibelixProcs.ConvDate2Hbci(dtDatum.SelectedDate.Value));
                        rec.SetValue("KursDatum", MibelixProcs.ConvDate2Hbci(dtDatum.SelectedDate.Value));
                    }
                    else
                    {
                        rec.SetValue("Kaufdatum", MibelixProcs.TodayHbci());
                        rec.SetValue("KursDatum", MibelixProcs.TodayHbci());
                    }
                    rec.SetLong("Code", 0);
                    rec.SetValue("Qualifier", "");
                    rec.SetValue("xchgWaehrung1", User.Konten.ItemByID(User.AktivKontoId).KontoWährung );
                    rec.SetValue("xchgWaehrung2", User.Konten.ItemByID(User.AktivKontoId).KontoWährung);  // in der Regel gleich KursWaehrung
                    // Both currencies are the account currency, so the exchange rate is 1.
                    rec.SetValue("xchgKurs", "1");
                    rec.Update();
                }
                clsDepot.AktualisiereDepotKontoSaldo(0);
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "SetNewDepotEntry");
            }
        }

        /// <summary>
        /// Applies a sale to a holding row. When the remaining nominal or quantity (dBetrag) is not
        /// positive, the row is deleted. An empty result set returns without changing anything.
        /// </summary>
        private void AktualisiereDatenbank(int ID)
        {
            // For a percent holding the remaining nominal is the available amount minus the amount
            // sold; for example, 1000 − 400 leaves 600. Otherwise the remaining units are Anzahl
            // minus the quantity; for example, 50 − 20 leaves 30, valued at the price.
            try
            {
                double menge = 0.0;
                double dBetrag = 0.0;
                double dMenge = 0.0;
                double dsaldo = 0.0;
                double dKursPreis = 0.0;
                double anzahl = 0.0;
                using (RecordSet rec = new RecordSet("select * from Depot where ID = " + ID, User.Db))
                {
                    rec.MoveFirst();
                    if (rec.EOF) return;
                    // Percent holdings are recognised by KursWaehrung, as set by SetNewDepotEntry.
                    if (rec.GetValue("KursWaehrung") == "%")
                    {
                        dMenge = clsDepot.BetragWertDepot(cboMaxMenge.Text) - 
                            clsDepot.BetragWertDepot(txtMenge.Text);  
                        dsaldo = clsDepot.BetragWertDepot(rec.GetValue("Saldo"));
                        dBetrag = dMenge;
                        dKursPreis = clsDepot.BetragWertDepot(rec.GetValue("kurspreis"));
                        dMenge = dBetrag * 100 / dKursPreis;
                    }
                    else  //Wertpapier Kauf auf Stk. oder Nominal, Summe in Saldo
                    {
                        menge = clsDepot.BetragWertDepot(txtMenge.Text);
                        dsaldo = clsDepot.BetragWertDepot(rec.GetValue("Saldo"));
                        anzahl = clsDepot.BetragWertDepot(rec.GetValue("Anzahl"));
                        dBetrag = anzahl - menge;
                    }
                    // When the remaining nominal or quantity is zero or negative, the whole
                    // holding has been sold and the row is removed.
                    if (dBetrag > 0)  // Depot wird nicht gelöscht
                    {
                        if (rec.GetValue("KursWaehrung") == "%")
                        {
                            rec.SetValue("Anzahl", (clsDepot.BetragWertDepot(
                            rec.GetValue("Anzahl")) - clsDepot.BetragWertDepot(txtMenge.Text)).ToString());
                            rec.SetValue("Saldo", dBetrag.ToString());
                            rec.SetValue("kurspreis", (dBetrag /
                                     clsDepot.BetragWertDepot(rec.GetValue("Anzahl")) * 100).ToString());
                        }
                        else
                        {
                               rec.SetValue("Anzahl", (anzahl - menge).ToString());
                               // The remaining units are revalued at the price entered for this
                               // sale, or at the stored price when none was entered.
                               if (txtKaufPreis.Text.Trim() != "") rec.SetValue("kurspreis", txtKaufPreis.Text);
                               dBetrag = clsDepot.BetragWertDepot(rec.GetValue("kurspreis")) * (anzahl - menge);
                               rec.SetValue("Saldo", dBetrag.ToString());
                        }
                        rec.Update();
                    }
                    else rec.Delete(true);   // wg Löschung des Eintrages
                    // Runs after both the update and the delete.
                    clsDepot.AktualisiereDepotKontoSaldo(0);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "AktualisiereDatenbank");
            }
        }
       
        /// <summary>
        /// Stores the chosen settlement account as the depot's Gegenkonto; the "kein Konto gewählt"
        /// entry stores -1. FillAndSelectVerKonto reads it back the next time the page loads.
        /// </summary>
        private void SaveVerrechnungsKonto()
        {
            KontoDaten kDaten = cboKonto.SelectedItem as KontoDaten ;
            cboiItem item = cboVerKonto.SelectedItem as cboiItem;
            int ID = kDaten.KontoID;
            int GegenKontoID = item.ID;
            User.Db.Execute("UPDATE Konten SET Gegenkonto = " + GegenKontoID.ToString() + " WHERE ID = " + ID.ToString());
        }

        /// <summary>
        /// Books the cash side of the order on the settlement account and recalculates that
        /// account's balances from the booking date. For a buy the amount is negative, for example
        /// 10 × 25 gives −250; for a sale it is positive. The purpose text names the direction and
        /// any WKN, ISIN and name. Errors are shown and not passed on.
        /// </summary>
        private void SaveGegenbuchung()
        {
            int iVKontoID = 0;
            string Vwz = "";
            string Betrag = "";
            string sDatum = "";
            string sSql  = "SELECT* FROM Umsätze WHERE ID = 0"; // Neuanlage

            try
            {
                cboiItem item = cboVerKonto.SelectedItem as cboiItem;
                // Nothing is booked when no settlement account is chosen.
                if (item == null) return;
                iVKontoID = item.ID;
                if (iVKontoID < 1) return;
                // The booking, value and evaluation dates all come from dtDatum; an empty picker
                // throws, and the catch reports it.
                sDatum = MibelixProcs.ConvDate2Hbci(dtDatum.SelectedDate.Value);
                // When editing a stored order, its earlier booking is found by AuftID. If none
                // exists, edit mode is switched off so a new row is added, which also makes OK
                // take the non-edit navigation afterwards.
                if (depParams.EditModus && depParams.OrderID != 0)
                {
                    using (RecordSet rec = new RecordSet("SELECT* FROM Umsätze WHERE KontoID = " + 
                                iVKontoID + " and AuftID = " + depParams.OrderID, User.Db))
                    {
                        rec.MoveFirst();
                        if (!rec.EOF) sSql = 
                                "SELECT* FROM Umsätze WHERE KontoID = " + iVKontoID + " and AuftID = " + depParams.OrderID;
                        else depParams.EditModus = false;  //Neuanlage
                    }
                }
                using (RecordSet rec = new RecordSet(sSql, User.Db))
                {
                    if (depParams.EditModus)
                    {
                        rec.MoveFirst();
                    }
                    else
                    {
                        rec.AddNew();
                        rec.SetLong("ID", (long)clsDb.FindLastID("Umsätze") + 1);
                    }
                    rec.SetLong("KontoID", iVKontoID);
                    if (Modus == mibelixKaufVerkauf.mibelixDepotKauf)
                    {
                        Vwz = "Wertpapierekauf";
                        Betrag = "-" + MibelixProcs.Betrag2String(clsDepot.BetragWertDepot(txtMenge.Text) *
                                                 clsDepot.BetragWertDepot(txtKaufPreis.Text));
                    }
                    else
                    {
                        Vwz = "Wertpapiereverkauf";
                        Betrag = MibelixProcs.Betrag2String(clsDepot.BetragWertDepot(txtMenge.Text) *
                                                clsDepot.BetragWertDepot(txtKaufPreis.Text));
                    }
                    if (txtWKN.Text != "") Vwz = Vwz + ", WKN: " + txtWKN.Text;
                    if (txtISIN.Text != "") Vwz = Vwz +  ", ISIN: " + txtISIN.Text;
                    if (txtBez.Text != "") Vwz = Vwz + ", Name: " + txtBez.Text;
                    rec.SetValue("Vwz", "Gegenbuchung: " + Vwz);
                    rec.SetValue("Buchungsdatum", sDatum);
                    rec.SetValue("WertstellungsDatum", sDatum);
                    rec.SetValue("AuswDatum", sDatum);
                    rec.SetValue("Betrag", Betrag);
                    rec.SetValue("BuchungsID", clsDb.GetNextBuchungsID(iVKontoID, sDatum));
                    rec.SetValue("Name", "");
                    rec.SetValue("Buchungstext", "");
                    rec.SetValue("Währung", User.Konten.ItemByID(iVKontoID).KontoWährung);
                    rec.SetValue("BLZ_Konto", "");
                    rec.SetValue("KontoNummer", "");
                    rec.SetLong("AuftID", depParams.OrderID);
                    rec.Update();
                }
                // Balances are recalculated from the booking date onward.
                MibelixProcs.UmsBerechneSaldoAb(iVKontoID, User.Db, sDatum);
                if (depParams.EditModus) MessageBox.Show("Die Gegenbuchung wurde geändert", "Depot");
                else MessageBox.Show("Die Gegenbuchung wurde angelegt", "Depot");
            }
            catch (Exception e)
            {
                MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "WasBuyNowSell");
            }
        }

        /// <summary>
        /// Keeps one Daten row per account, found by OrderDatenExist, with the account id stored in
        /// BankID. It holds eight tab-separated fields: exchange, quantity type, validity, validity
        /// date, special condition, trading, phone and mode. The date is stored only for validity
        /// entry 4. A null element joins as empty, for example "0\t1\t2\t\t0\t0\t\t0".
        /// </summary>
        private void SaveInitialSettings()
        {
            string[] vals = new string[8];
            string sSql = "";
            int lID = OrderDatenExist();
            if (lID > 0) sSql = "select * from Daten where ID = " + lID.ToString();
            else sSql = "select * from Daten where ID = 0";
            using (RecordSet rec = new RecordSet(sSql, User.Db))
            {
                if (lID < 1)
                {
                    rec.AddNew();
                    rec.SetLong("ID", clsDb.FindLastID("Daten") + 1);
                }
                vals[0] = cboBoerse.SelectedIndex.ToString();
                vals[1] = cboMenge.SelectedIndex.ToString();
                vals[2] = cboGueltigkeit.SelectedIndex.ToString();
                if (cboGueltigkeit.SelectedIndex == 4) vals[3] = dtGuelt.DisplayDate.ToString("dd.MM.yyyy");
                vals[4] = cboSonder.SelectedIndex.ToString();
                vals[5] = cboHandelsZusatz.SelectedIndex.ToString();
                vals[6] = txtTelefon.Text;
                if (rbOnline.IsChecked.Value) vals[7] = "0";
                else vals[7] = "1";
                rec.SetValue("titel", "");
                rec.SetLong("Typ", 18);
                rec.SetValue("Daten", String.Join("\t", vals));
                rec.SetLong("BankID", User.AktivKontoId);
                rec.Update();
            }
        }
        /// <summary>
        /// Restores the fields written by SaveInitialSettings as indexes into lists just rebuilt
        /// from the current bank parameters. Any parse error or out-of-range index stops the
        /// restore silently, leaving the remaining fields as they were. The price box and the value
        /// label are cleared afterwards.
        /// </summary>
        private void LoadInitialSettings()
        {
            string[] vals = new string[8];
            try
            {
                using (RecordSet rec = new RecordSet("select * from Daten where BankID = " + User.AktivKontoId.ToString() + 
                                                    " and Typ = " + 18, User.Db))
                {
                    rec.MoveFirst();
                    if (!rec.EOF)
                    {
                        vals = rec.GetValue("daten").Split('\t');
                        cboBoerse.SelectedIndex = (int)Convert.ToInt16(vals[0]);
                        cboMenge.SelectedIndex = (int)Convert.ToInt16(vals[1]);
                        cboGueltigkeit.SelectedIndex = (int)Convert.ToInt16(vals[2]);
                        // Parsed with the current culture from the dd.MM.yyyy text that
                        // SaveInitialSettings stored.
                        if (cboGueltigkeit.SelectedIndex == 4) dtGuelt.DisplayDate = DateTime.Parse(vals[3]);
                        cboSonder.SelectedIndex = (int)Convert.ToInt16(vals[4]);
                        cboHandelsZusatz.SelectedIndex = (int)Convert.ToInt16(vals[5]);
                        txtTelefon.Text = vals[6];
                        // The saved mode is set as FillOrderData sets it; an Offline that the account forces stays.
                        if (vals[7] == "0" && rbOnline.IsEnabled)
                        {
                            rbOnline.IsChecked = true;
                            rbOnline_Click(null, null);
                        }
                        else
                        {
                            rbOffline.IsChecked = true;
                            rbOffline_Click(null, null);
                        }
                        txtKaufPreis.Text = "";
                        lblkSaldo.Content = "";
                    }
                }
                
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the ID of the first Daten row with the same BankID and Typ filter that
        /// LoadInitialSettings uses, or 0.
        /// </summary>
        private int OrderDatenExist()
        {
            using (RecordSet rec = new RecordSet("Select * from Daten where BankID = " + User.AktivKontoId.ToString() +
                     " and Typ = " + 18, User.Db))
 
            {
                rec.MoveFirst();
                if (!rec.EOF) return rec.GetLong("ID");
            }
            return 0;
        }

        #endregion

        #region Eventhandler
        /// <summary>
        /// The menu keys are the ones PopupClick switches on.
        /// </summary>
        private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            MibelixContextMenu m = new MibelixContextMenu(clickEvent);
            m.AddMenu("Wertpapierstammdaten anfordern", "Abruf_Stamm");
            m.AddMenu("Wertpapierinformationen abrufen", "Abruf");
            m.AddMenu("Wertpapierkurse anfordern", "KursAbruf");
            tbUnten.SetContextMenu (m.GetContextMenu);
        }

        private void PopupClick(string key)
        {
            switch (key)
            {
                case "Abruf_Stamm":
                    Abfrage_Stamm();
                    break;
                case "Abruf":
                    Abfrage();
                    break;
                case "KursAbruf":
                    Abfrage_Kurs();
                    break;
            }
        }
        
        /// <summary>
        /// "zusatz" needs no action here because its menu is built by tbUnten_Popup.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    OK();
                    break;
                case "leeren":
                    FeldeLeeren();
                    break;
                case "cancel":
                    clsPages.Zurueck();
                    break;
                case "zusatz":
                    break;
            }
        }

        /// <summary>
        /// Switching to buy asks no confirmation; it only sets the mode and reapplies the layout.
        /// </summary>
        private void rbKauf_Click(object sender, RoutedEventArgs e)
        {
            Modus = mibelixKaufVerkauf.mibelixDepotKauf;
            rbKauf.FontWeight = FontWeights.Bold;
            rbVerkauf.FontWeight = FontWeights.Normal;
            ShowControls();
        }

        /// <summary>
        /// Confirmation is asked only when input changed after loading. Cancelling re-checks buy
        /// and returns, leaving Modus and the layout unchanged; going ahead clears the dirty flag.
        /// </summary>
        private void rbVerkauf_Click(object sender, RoutedEventArgs e)
        {
            if(mIsDirty && mLoaded)
            {
                if(MessageBox.Show("Sie haben Daten geändert.Diese Änderungen gehen verloren, wenn Sie jetzt zu 'Verkauf' wechseln.Fortsetzen ? " ,
                    "Ändern",MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                   rbKauf.IsChecked = true;
                   return;
                }
            }
            mIsDirty = false;
            Modus = mibelixKaufVerkauf.mibelixDepotVerkauf;
            rbKauf.FontWeight = FontWeights.Normal;
            rbVerkauf.FontWeight = FontWeights.Bold;
            ShowControls();
        }

        /// <summary>
        /// Setting _OrderOnline before ShowControls makes the layout show the validity and limit
        /// groups.
        /// </summary>
        private void rbOnline_Click(object sender, RoutedEventArgs e)
        {
            rbOnline.FontWeight = FontWeights.Bold;
            rbOffline.FontWeight = FontWeights.Normal;
            _OrderOnline = true;
            ShowControls();
        }

        /// <summary>
        /// Setting _OrderOnline before ShowControls makes the layout show the booking date and hide
        /// the limit groups.
        /// </summary>
        private void rbOffline_Click(object sender, RoutedEventArgs e)
        {
            rbOnline.FontWeight = FontWeights.Normal;
            rbOffline.FontWeight = FontWeights.Bold;
            _OrderOnline = false;
            ShowControls();
        }

        /// <summary>
        /// Makes the chosen depot the active account and rebuilds everything that depends on the
        /// account; entries with ids below 1 are ignored.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            KontoDaten kItem = cboKonto.SelectedItem as KontoDaten;
            if (kItem != null)
            {
                if (kItem.KontoID < 1) return;
                // The depot shown becomes the active account, and the account list follows (as pageDepot.Init).
                User.SetzeAktivesKonto(cboKonto);
                Global.MainWin.ktoListe.KontoID = kItem.KontoID;
                _KontoOnline = (kItem.KontoTyp & Procs.mibelixKontoTyp.mibelixDepot) != 0;     // online depot (4), also with giro (5)
                // Depot accounts whose bank does not allow HKWPO show a label instead of the mode
                // radio buttons.
                if (_KontoOnline && !clsGVs.HbGVErlaubt("HKWPO", false,0))
                {
                    rbOnline.Visibility = Visibility.Collapsed;
                    rbOffline.Visibility = Visibility.Collapsed;
                    lblOnline.Visibility = Visibility.Visible;
                }
                else
                {
                    rbOnline.Visibility = Visibility.Visible;
                    rbOffline.Visibility = Visibility.Visible;
                    lblOnline.Visibility = Visibility.Collapsed;
                }
                // Depots kept by hand and banks without HKWPO are forced to offline mode.
                if (((int)kItem.KontoTyp & (int)Procs.mibelixKontoTyp.mibelixSledo) == (int)Procs.mibelixKontoTyp.mibelixSledo || !clsGVs.HbGVErlaubt("HKWPO", false,0))
                {
                    rbOnline.IsEnabled = false;
                    rbOffline.IsChecked = true;
                    rbOffline_Click(null, null);
                }
                else
                {
                    cboVerKonto.IsEnabled = true;
                    rbOnline.IsEnabled = true;
                    rbOnline.IsChecked = true;
                    rbOnline_Click(null, null);
                }
                ShowControls();
                // Depot lists are filled after the mode is set.
                FillBoerseCombo();
                // Called after FillBoerseCombo; it is the step that fills the holding lists for
                // the new account.
                FillDepotCombos();
                FillAndSelectVerKonto(); 
                mIsDirty = false;
                // Online queries are offered only for accounts with the depot flag.
                tbUnten.Button("zusatz").IsEnabled = _KontoOnline;
                lblkPreis.Content = "Kurspreis (" + User.Konten.ItemByID(kItem.KontoID).KontoWährung + ")";
            }
        }

        /// <summary>
        /// Best price hides the limit value and its order type.
        /// </summary>
        private void rbBest_Click(object sender, RoutedEventArgs e)
        {
            txtLimit.Visibility = Visibility.Collapsed;
            lblLimit.Visibility = Visibility.Collapsed;
            cboOrderzusatz.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A limit order shows the limit value and the choice between LMTO and STOP.
        /// </summary>
        private void rbLimit_Click(object sender, RoutedEventArgs e)
        {
            txtLimit.Visibility = Visibility.Visible;
            lblLimit.Visibility = Visibility.Visible;
            cboOrderzusatz.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Keeps the aligned holding combos on the same index. While Init loads an existing
        /// DepotOrder, it stops after that. Offline with changed input, the whole available
        /// quantity is copied into txtMenge. SetText then copies the identifiers into the text
        /// boxes.
        /// </summary>
        private void cboWKN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboISIN.SelectedIndex = cboWKN.SelectedIndex;
            cboBez.SelectedIndex = cboWKN.SelectedIndex;  
            cboMaxMenge.SelectedIndex = cboBez.SelectedIndex;
            if(!mLoaded && depParams.OrderID > 0)
            {
                return;
            }
            if (rbOffline.IsChecked.Value && mIsDirty)
            {
                cboMengeWaehrung.SelectedIndex = cboBez.SelectedIndex;
                txtMenge.Text = cboMaxMenge.Text;
            }
            SetText();
        }

        /// <summary>
        /// Unlike the WKN and name handlers, this one copies the available quantity whenever the
        /// mode is offline and no edit is in progress, without checking the dirty flag.
        /// </summary>
        private void cboISIN_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboWKN.SelectedIndex = cboISIN.SelectedIndex;
            cboBez.SelectedIndex = cboISIN.SelectedIndex;
            cboMaxMenge.SelectedIndex = cboBez.SelectedIndex;
            if (!mLoaded && depParams.OrderID > 0)
            {
                return;
            }
            if (!depParams.EditModus && rbOffline.IsChecked.Value)
            {
                cboMengeWaehrung.SelectedIndex = cboISIN.SelectedIndex;
                txtMenge.Text = cboMaxMenge.Text;
            }
            SetText();
        }

        /// <summary>
        /// Same steps as the WKN handler, starting from the name combo.
        /// </summary>
        private void cboBez_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cboWKN.SelectedIndex = cboBez.SelectedIndex;
            cboISIN.SelectedIndex = cboBez.SelectedIndex;
            cboMaxMenge.SelectedIndex = cboBez.SelectedIndex;
            if (!mLoaded && depParams.OrderID > 0)
            {
                return;
            }
            if (rbOffline.IsChecked.Value && mIsDirty)
            {
                cboMengeWaehrung.SelectedIndex = cboBez.SelectedIndex;
                txtMenge.Text = cboMaxMenge.Text;
            }
            SetText();
        }

        /// <summary>
        /// Chooses Nominal for "%" holdings and Stück otherwise, then copies the three identifiers
        /// into the text boxes that FindWKN, SaveGegenbuchung and Plausi read.
        /// </summary>
        private void SetText()
        {
            if ((!mLoaded && depParams.OrderID > 0) || cboWKN.SelectedItem == null) return;   // none selected after the lists are refilled
            if (cboMengeWaehrung.Text == "%") cboMenge.SelectedIndex = 2;
            else cboMenge.SelectedIndex = 1;
            txtWKN.Text = cboWKN.SelectedItem.ToString();
            txtISIN.Text = cboISIN.SelectedItem.ToString();
            txtBez.Text = cboBez.SelectedItem.ToString();
        }
         
        /// <summary>
        /// Recomputes the value preview, because whole units and fractions are calculated
        /// differently.
        /// </summary>
        private void cboGanz_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txtKaufPreis_TextChanged(null, null);
        }

        /// <summary>
        /// Updates the preview in lblkSaldo. Stück shows quantity × price with the currency, for
        /// example 10 × 25 gives 250 plus the currency. Nominal shows the number of units the
        /// amount buys, for example 1000 / 40 gives 25. If either box is empty, or the quantity
        /// type is the empty entry, the preview is cleared.
        /// </summary>
        private void txtKaufPreis_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtMenge.Text != "" && txtKaufPreis.Text != "" && cboMenge.SelectedIndex == 1)
            {
                lblkSaldo.Content = clsDepot.CBetrag2StrDepot (clsDepot.BetragWertDepot (txtMenge.Text) *
                                    clsDepot.BetragWertDepot(txtKaufPreis.Text),3) + " " +
                                    User.Konten.ItemByID(User.AktivKontoId).KontoWährung;
            }
            else if (txtMenge.Text != "" && txtKaufPreis.Text != "" && cboMenge.SelectedIndex == 2)
            {
                // Both branches divide quantity by price, but the first uses
                // MibelixProcs.BetragWert and the second clsDepot.BetragWertDepot.
                if (cboGanz.SelectedIndex == 0)
                    lblkSaldo.Content = clsDepot.CBetrag2StrDepot(
                        MibelixProcs.BetragWert (txtMenge.Text) /
                        MibelixProcs.BetragWert(txtKaufPreis.Text),3);
                else lblkSaldo.Content = clsDepot.CBetrag2StrDepot(
                    clsDepot.BetragWertDepot(txtMenge.Text) /
                    clsDepot.BetragWertDepot(txtKaufPreis.Text),3);
            }
            else lblkSaldo.Content = "";
        }

        /// <summary>
        /// Only "gültig bis Ende" needs a date; the combo narrows to make room for the picker.
        /// </summary>
        private void cboGueltigkeit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboGueltigkeit.Text  == "gültig bis Ende")
            {
                dtGuelt.Visibility = Visibility.Visible;
                cboGueltigkeit.Width = 250;
            }
            else
            {
                cboGueltigkeit.Width = 390;
                dtGuelt.Visibility = Visibility.Collapsed; 
            }
        }

        /// <summary>
        /// Offline only: the empty quantity type disables the price fields, and Nominal also shows
        /// the whole-units/fractions choice. Online, that choice is always collapsed.
        /// </summary>
        private void cboMenge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rbOffline.IsChecked.Value)
            {
                if (cboMenge.SelectedIndex != 0)
                {
                    txtKaufPreis.IsEnabled = true;
                    lblkPreis.IsEnabled = true;
                    lblkSaldo.IsEnabled = true;
                    if (cboMenge.SelectedIndex == 2)
                    {
                        cboGanz.Visibility = Visibility.Visible;
                        txtKaufPreis_TextChanged(null, null);
                    }
                    else cboGanz.Visibility = Visibility.Hidden;
                    txtKaufPreis_TextChanged(null, null);
                }
                else
                {
                    txtKaufPreis.IsEnabled = false;
                    lblkPreis.IsEnabled = false;
                    lblkSaldo.IsEnabled = false;
                    cboGanz.Visibility = Visibility.Hidden;
                }
            }
            else cboGanz.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// end is the text length without the selected part a keystroke would replace.
        /// CheckIsHandled decides from it, the limit and the key whether the key is blocked. An
        /// accepted key marks the input as changed; a blocked one clears the flag.
        /// </summary>
        private void txtWKN_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int end = txtWKN.Text.Length - txtWKN.SelectedText.Length;
            e.Handled = clsDepot.CheckIsHandled(end, 5, e.Key);
            mIsDirty = !e.Handled;
        }

        /// <summary>
        /// Same rule as the WKN box, with 11 as the limit passed to CheckIsHandled.
        /// </summary>
        private void txtISIN_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int end = txtISIN.Text.Length - txtISIN.SelectedText.Length;
            e.Handled = clsDepot.CheckIsHandled(end, 11, e.Key);
            mIsDirty = !e.Handled;
        }

        private void txtBez_TextChanged(object sender, TextChangedEventArgs e)
        {
            mIsDirty = true;
        }

        /// <summary>
        /// Keys reach the price box only while the dirty flag is set. Init, an account change and a
        /// switch to sell all clear it, so input in WKN, ISIN or name has to come first.
        /// </summary>
        private void txtKaufPreis_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = !mIsDirty;
        }

        /// <summary>
        /// Same rule as the price box: keys are accepted only while the dirty flag is set.
        /// </summary>
        private void txtMenge_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = !mIsDirty;
        }

        private void txtMenge_TextChanged(object sender, TextChangedEventArgs e)
        {
            txtKaufPreis_TextChanged(null, null);
        }

        /// <summary>
        /// Reformats the quantity with three decimals when the box loses focus.
        /// </summary>
        private void txtMenge_LostFocus(object sender, RoutedEventArgs e)
        {
            txtMenge.Text = clsDepot.CBetrag2StrDepot(clsDepot.BetragWertDepot(txtMenge.Text),3);
        }
        #endregion
    }

}
