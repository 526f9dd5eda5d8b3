/*
 * Dialog for creating or editing one entry in the Regeln table: a set of conditions on transaction
 * fields, stored as a '~'-joined string, plus a target whose meaning depends on the rule type
 * (category, offline account, VWZ line, colour or split template). The constructors only record
 * the mode in fields. Init, run from the parameterless constructor or the Loaded handler, then
 * either parses a stored rule into the condition rows of spRegeln or prefills them from a
 * transaction. The target is picked through cmdRegel's menus, the split-template dialog or the
 * category overlay with its type-ahead, each of which sets mKatID and txtRegel. OK runs Speichern,
 * which checks the rows with Plausi, rebuilds the string with GeneriereString, writes the row and,
 * if requested, applies the rule at once through RegelAnwenden.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Input;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.Windows.Controls;
using Mibelix.Banco.Grids;
using System.Collections.Generic;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.Parser;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmRegelEdit.xaml
    /// </summary>
    public partial class frmRegelEdit : Window
    {
        /// <summary>
        /// Rule type as used by SetInfoText, ZeigeZuordnung and Plausi: 0 category, 1 counter
        /// booking on an offline account, 2 VWZ line, 3 colour mark, 4 split-booking template.
        /// Speichern writes it to the Typ column only when a new rule is inserted.
        /// </summary>
        private int mTyp = 0;
        private int mID = 0;
        private bool mEdit = false;
        private bool mAuto = false;
        private bool mFromKat = false;
        /// <summary>
        /// True in split-template mode (type 4); Init then prefills the condition rows through
        /// ShowSplitRegel instead of ShowUmsatz.
        /// </summary>
        private bool mbSplitVorlage = false;
        /// <summary>
        /// Number of extra condition rows currently present; lblNewRegel is hidden once it reaches
        /// 3 and shown again by RegelDelete.
        /// </summary>
        private int manzZusatzRegeln = 0;
        /// <summary>
        /// Running number given to each extra row as LfdNr; it only grows, so RegelDelete can still
        /// find a row by it after other rows were removed.
        /// </summary>
        private int mregelLfdNr = 0;
        /// <summary>
        /// Account and BuchungsID of the split template; Speichern writes both into the Daten
        /// column as account, tab, BuchungsID, and Init splits them apart again when editing.
        /// </summary>
        private int mSplitKonto = 0;
        /// <summary>
        /// Serialized conditions: segments joined by '~', each made of a place letter, a condition
        /// character, '*' and the text (Betrag has no condition character). Built by
        /// GeneriereString, parsed by ZeigeRegel.
        /// </summary>
        private string mRegelString = "";
        private string mBuchungsID = "";
        private RecordSet mRS = null;
        private int mStand = 0;
        /// <summary>
        /// Target of the rule, read as a category ID for type 0, an account ID for type 1, a VWZ
        /// line number for type 2 and a colour reference for type 3; saved as KatID. Menu_Click,
        /// grdKat_GridClicked and ShowUmsatz set it.
        /// </summary>
        private int mKatID = 0;
        private int mKontoID = 0;
        /// <summary>
        /// Index that ZeigeRegel gives to the next extra row; it starts at 7 because rows 0 to 6
        /// are the fixed base rows.
        /// </summary>
        private int mLastBed = 0;
        /// <summary>
        /// Prefix the user has actually typed into txtKat; the rest of the shown text is the
        /// auto-completed, selected part.
        /// </summary>
        private string sKategorie = "";
        /// <summary>
        /// Category ID last found by the type-ahead search; Return in txtKat or in the window picks
        /// it.
        /// </summary>
        private int _KatID = 0;
        private bool _RefreshUmsaetze = false;
        /// <summary>
        /// txtKat_KeyUp returns at once while this is false and sets it back to true on each of its
        /// return paths.
        /// </summary>
        private bool bAcceptKat = true;   // wg. EventHandler für Kategorien

        /// <summary>
        /// Unlike the other constructors this one calls Init itself, with all mode fields at their
        /// defaults: type 0, new rule, no transaction.
        /// </summary>
        public frmRegelEdit()
        {
            InitializeComponent();

            Init();
        }

        /// <summary>
        /// Direkte Eingabe der Regel für einen bestimmten Umsatz
        /// </summary>
        public frmRegelEdit(int Typ, int UmsatzID)
        {
            InitializeComponent();
            mTyp = Typ;
            mID = UmsatzID;
            // Type 4 switches Init to split-template mode, where ShowSplitRegel reads the
            // transaction by this ID.
            mbSplitVorlage = (mTyp == 4 ? true : false);

            Owner = Global.MainWin;
        }
        /// <summary>
        /// Direkte Eingabe der Splitbuchungsvorlage für ein bestimmtes Konto
        /// </summary>
        public frmRegelEdit(int KontoID, string BuchungsID, string Betrag)
        {
            InitializeComponent();
            // Always a split template; mID stays 0, so ShowSplitRegel looks the transaction up by
            // KontoID and BuchungsID instead of by ID.
            mTyp = 4;
            mbSplitVorlage = true;
            mSplitKonto = KontoID;
            mKontoID = KontoID;
            mBuchungsID = BuchungsID;
        }
        /// <summary>
        /// Änderung oder Neueingabe der Regeln
        /// </summary>
        public frmRegelEdit(int Typ, int KontoID, RecordSet rs, bool edit, bool FromKat)
        {
            InitializeComponent();
            mRS = rs;
            mTyp = Typ;
            // With a record, ID and KontoID come from it and the KontoID argument is ignored;
            // without one, as for a new rule, the argument preselects the account.
            if (mRS != null)
            {
                mID = mRS.GetLong("ID");
                mKontoID = rs.GetLong("KontoID");
            }
            else
                mKontoID = KontoID;
            mEdit = edit;
            mFromKat = FromKat;
            mKatID = 0;
        }
        public frmRegelEdit(int Typ, RecordSet rs, bool edit, int KatID)
        {
            InitializeComponent();
            mRS = rs;
            mTyp = Typ;
            if (mRS != null)
            {
                mID = mRS.GetLong("ID");
                mKontoID = rs.GetLong("KontoID");
            }
            mEdit = edit;
            // Opened from a category: mFromKat is forced on and KatID fixes the target, so Init
            // hides the overlay and locks txtRegel, and cmdRegel is disabled so the target cannot
            // be changed.
            mFromKat = true;
            mKatID = KatID;
            cmdRegel.IsEnabled = false;
        }
        /// <summary>
        /// Status nach dem Ausführen der Regel (Stand, bei Erfolg immer 2)
        /// </summary>
        public int Stand { get { return mStand; } set { mStand = value; } }
        /// <summary>
        /// Status der Excec-Funktion Umsätze abrufen (aktualisieren)
        /// </summary>
        public bool RefreshUmsaetze { get { return _RefreshUmsaetze; } }
        /// <summary>
        /// Regel wird direkt aus der Umsatzanzeige aufgerufen, soll nur für dieses Umsatz gelten.
        /// Der Dialog bietet eine Checkbox für die Regelanwendung, die in den Einstellungen gespeichert wird.
        /// </summary>
        public bool AutoRegel { set { mAuto = value; } }

        /// <summary>
        /// The other constructors only set fields, so this handler is where Init applies them once
        /// the window's controls exist.
        /// </summary>
        private void MibelixFormBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Init();
        }

        private void Init()
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.Background);
            tbUnten.Background = this.Background;
            tbUnten.Add("_Speichern", "ok");
            tbUnten.Add("_Abbrechen", "cancel");

            // SetInfoText runs before the edit branch reads Typ from the record, so the labels
            // follow the type given to the constructor.
            SetInfoText();
            chkRegelShow.Visibility = mAuto ? Visibility.Visible : Visibility.Collapsed;
            chkRegelShow.IsChecked = MibelixOption.Flag.UmsRegelAssAuto;
            chkAnwenden.IsChecked = Option.MibelixOption.Flag.UmsRegelAnwenden;
            int nIndex;
            // int.TryParse leaves nIndex at 0 when the setting is empty or not a number, so the
            // first entry is selected, which RegelAnwenden treats as all transactions.
            int.TryParse(Option.MibelixOption.Setting.UmsRegelAnwAuf, out nIndex);
            cboAnwenden.SelectedIndex = nIndex;
            grdKat.Init(User.Kategorien, MibelixGridBase.eKategorieModus.Auswahl, true);    // mit Ausblenden    
            User.Konten.Anzeige(cboKonto, true);
            // Preselect the account whose KontoID matches; if none matches, the selection made by
            // Anzeige stays.
            if (mKontoID > 0)
            {
                foreach (KontoDaten k in cboKonto.Items)
                {
                    if (k.KontoID == mKontoID)
                    {
                        cboKonto.SelectedItem = k;
                        break;
                    }
                }
            }

            // Edit mode needs mRS: the stored rule, target, account and type replace whatever the
            // constructor set, and mAuto is cleared so the window is shortened at the end of Init.
            if (mEdit)
            {
                mAuto = false;
                this.Title = "Regel bearbeiten";
                mRegelString = mRS.GetValue("Regel");
                mKatID = mRS.GetLong("KatID");
                mKontoID = mRS.GetLong("KontoID");
                mTyp = mRS.GetLong("Typ");
                if (!string.IsNullOrEmpty(mRS.GetValue("Daten")))     // hierbei kann es sich um den Umsatzstatus oder KontoID|BuchungsId einer Splitbuchungsvorlage handeln!
                {
                    string sDaten = mRS.GetValue("Daten");
                    // Split on the tab that Speichern writes between account and BuchungsID; e.g.
                    // "12\tX" gives mSplitKonto 12 and mBuchungsID "X".
                    string[] sData = sDaten.Split('\t');
                    // A non-numeric first part leaves mSplitKonto at 0, and without a tab
                    // mBuchungsID becomes empty; Plausi then rejects a type 4 rule until a
                    // template is chosen.
                    int.TryParse(sData[0], out mSplitKonto);
                    mBuchungsID = (sData.Length > 1 ? sData[1] : "");

                }
                // The condition rows are filled from the rule string first; ZeigeZuordnung(false)
                // then only shows the target's name, and for type 0 it opens the category overlay,
                // which is collapsed again right after.
                ZeigeRegel();
                ZeigeZuordnung(false);
                spKat.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (mbSplitVorlage)
                {
                    ShowSplitRegel();
                }
                else
                {
                    if (mFromKat)
                    {
                        ZeigeZuordnung(false);
                        this.Title = "Neue Regel erstellen";
                        spKat.Visibility = Visibility.Collapsed;
                        // The target came from the constructor's KatID, so the text box is locked.
                        txtRegel.IsEnabled = false;
                    }
                    else
                    {
                        // Coming from a transaction, its fields prefill the condition rows and its
                        // category becomes the target.
                        if (mID > 0)
                            ShowUmsatz();

                        this.Title = "Neue Regel erstellen";
                    }
                }
            }

            if (!mAuto)                  // Bei vorhandener Regel, gibt es kein Auto!
                this.Height -= 25;

        }

        private void SetInfoText()
        {
            // Sets label and explanation for the rule type; of the five types only type 0 shows
            // cboAnwenden, because RegelAnwenden reads that combo only for category rules. Any
            // other value leaves the designer's texts.
            switch (mTyp)
            {
                case 0: // Kategorie
                    lblRegel.Content = "Kategorie";
                    lblInfo.Text = "Alle hier gewählten Bedingungen müssen erfüllt sein, damit die gewünschte Kategorie bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";

                  
                    cboAnwenden.Visibility = Visibility.Visible;
                    break;
                case 2: //VWZ
                    lblRegel.Content = "VWZ-Zeile";
                    lblInfo.Text = "Alle hier gewählten Bedingungen müssen erfüllt sein, damit der gewünschte VWZ-Empfänger bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";

                    
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
                case 4: //Splitbuchung
                    lblRegel.Content = "Splitbuchung";
                    lblInfo.Text = "Alle hier gewählten Bedingungen müssen erfüllt sein, damit ein neuer Umsatz in Zukunft automatisch wie gewünscht gesplittet wird.";

                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
                case 1: // Gegenbuchungen durchführen
                    lblRegel.Content = "Gegenbuchung auf";
                    lblInfo.Text = "Alle hier gewählten Bedingungen müssen erfüllt sein, die gewünschte Gegenbuchung bei einem neuen Umsatz in Zukunft automatisch erstellt wird.";
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
                case 3: // Farbmarkierung setzen
                    lblRegel.Content = "Farbe";
                    lblInfo.Text = "Alle hier gewählten Bedingungen müssen erfüllt sein, damit die gewünschte Farbmarkierung bei einem neuen Umsatz in Zukunft automatisch gewählt wird.";
               
                    cboAnwenden.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void ZeigeRegel()
        {
            // Each '~'-separated segment is one condition. Example "E=*MIETE": place E (Name),
            // condition '=', text MIETE. For "A*12,50" (Betrag, written without a condition
            // character) the second character is '*', which matches no case below, so only the
            // text is set.
            string[] sRule = mRegelString.Split(new char[] { '~' });
            string sOrt = "";
            string sBedingung = "";
            string sText = "";
            int nStart = 0;
            int nIndex = 0;

            mLastBed = 7;  // Die Basiszeilen = 7 (Index = 0)
            foreach (string s in sRule)
            {
                nStart = s.IndexOf("*");
                sOrt = s.Substring(0, 1);
                // Skips segments without '*' or with nothing after it: "E=*" has length 3 and '*'
                // at index 2, and 3 < 4.
                if (s.Length < nStart + 2 || nStart < 0)
                    continue;

                sBedingung = s.Substring(1, 1);
                sText = s.Substring(nStart + 1);
                // GetBedIndex returns the base row for the place, or a new index from 7 upward
                // when that base row is already used by an earlier segment.
                nIndex = GetBedIndex(sOrt);
                if (nIndex > 6)
                    lblNewRegel_PreviewMouseLeftButtonDown(null, null);   // Zusatzbedingung hinzufügen, wenn nIndex kein Basissatz-Index
                // Indexing relies on extra rows being appended in the same order mLastBed counts
                // them: the first extra row is child 7, the next child 8.
                MibelixRegelEdit re = spRegeln.Children[nIndex] as MibelixRegelEdit;  // Zeile am Index erzeugen - Zusatz oder Basis
                if (nIndex > 6)
                {
                    switch (sOrt)  //Ergänzung bzw. Änderung der Regel ($01, $02.. sind schon vordefiniert), durch Anpassung der ComboBox auf eine bestimmte Zeile (VWZ, Name, Art, Buchungstext)
                    {
                        case "T":  // Art
                            re.SelectedRegel = 0;
                            break;
                        case "E":  // Name
                            re.SelectedRegel = 1;
                            break;
                        case "V":  //VWZ
                            re.SelectedRegel = 2;
                            break;
                    }
                }
                // Setting the text and checking the row marks it as used, which GetBedIndex tests
                // for the next segment of the same place.
                re.Text = sText;
                re.Checked = true;
                // Maps the stored character to the combo index: '=' to 0, 'N', 'E' and '<' to 1,
                // '>' to 2. GeneriereString writes '=' for index 0 and 'N' for any other.
                switch (sBedingung)
                {
                    case "="://gleich
                        re.SelectedBedingung = 0;
                        break;
                    case "N":// nicht
                        re.SelectedBedingung = 1;
                        break;
                    case "E":    //enthält
                    case "<":   // enthlten
                        re.SelectedBedingung = 1;
                        break;
                    case ">":    //beginnt mit
                        re.SelectedBedingung = 2;
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a place letter to a row index in spRegeln. Name, VWZ and Art have base rows 0, 1
        /// and 5; if that row is already checked, the next extra index is returned and mLastBed
        /// advances. Example "E=*A~E=*B": the first E gets 0, the second gets 7 and mLastBed
        /// becomes 8. B, K, C and A map to rows 2, 3, 4 and 6; any other letter falls back to row
        /// 0.
        /// </summary>
        private int GetBedIndex(string Ort)
        {
            int nReturn = 0;
            switch (Ort)
            {
                case "E": // Name
                    MibelixRegelEdit re = spRegeln.Children[0] as MibelixRegelEdit;
                    return (re.Checked ? mLastBed++ : 0);

                case "V":  //VWZ
                    re = spRegeln.Children[1] as MibelixRegelEdit;
                    return (re.Checked ? mLastBed++ : 1);

                case "B":  // Kontonummer/IBAN
                    return 2;

                case "K":  // BLZ/BIC
                    return 3;

                case "C":  // Buchungstext
                    return 4;
                case "T":  // Art
                    re = spRegeln.Children[5] as MibelixRegelEdit;
                    return (re.Checked ? mLastBed++ : 5);

                case "A":  // Betrag
                    return 6;


            }
            return nReturn;
        }

        /// <summary>
        ///  Zeile "Zuordnen" auf den entsprechenden Typ einstellen
        /// </summary>
        private void ZeigeZuordnung(bool bFill = true)
        {
            // bFill false only shows the current target's name; true also builds the menu entries.
            // The menu is assigned to cmdRegel at the end, so a call with bFill false leaves an
            // empty menu there.
            bool bOffline = false;
            ContextMenu cxm = new ContextMenu();
            System.Windows.Controls.MenuItem item;

            switch (mTyp)
            {
                case 0: // Kategorie
                    // Type 0 picks from the category overlay spKat instead of a menu, so the
                    // overlay is made visible here.
                    if (User.Kategorien.ItemById(mKatID) != null)
                        txtRegel.Text = User.Kategorien.ItemById(mKatID).Name;
                    spKat.Visibility = Visibility.Visible;
                    break;
                case 1: // Gegenkonto
                    // Only offline accounts are offered as counter-booking targets; bOffline
                    // records whether any exists.
                    foreach (KontoDaten k in User.Konten.Items)
                    {
                        if (k.KontoTyp == mibelixKontoTyp.Offline)
                        {
                            if (bFill)
                            {
                                item = AddMenu(k.KontoName, k.KontoID.ToString(), true);
                                cxm.Items.Add(item);
                            }
                            bOffline = true;
                        }
                    }
                    // Without offline accounts the method returns before the menu is assigned, so
                    // cmdRegel keeps its previous menu.
                    if ((!bOffline) && (bFill))
                    {
                        MessageBox.Show("Gegenbuchungen sind nicht möglich, da keine Offline-Konten vorhanden sind.", "Regel-Assistent");
                        return;
                    }
                    // For type 1 mKatID holds an account ID.
                    if (User.Konten.ItemByID(mKatID) != null)
                        txtRegel.Text = User.Konten.ItemByID(mKatID).KontoName;
                    break;
                case 2:  //VWZ
                    if (bFill)
                    {
                        for (int i = 1; i < 15; i++)
                        {
                            item = AddMenu("Verwendungszweck-Zeile " + i, i.ToString(), true);
                            cxm.Items.Add(item);
                        }

                    }
                    if (mKatID != 0)
                        txtRegel.Text = "Verwendungszweck-Zeile " + mKatID.ToString();

                    break;
                case 3:
                    if (bFill)
                        AddColorItems(cxm);

                    if (mKatID != 0)
                    {
                        // Looks up the colour of group 1 by its reference, the same group
                        // AddColorItems lists.
                        clsFarbe f = MibelixOption.Farben.Typ(1).FarbeByRef(mKatID);
                        if (f != null) txtRegel.Text = f.Name;
                    }

                    break;
                case 4: // Splitbuchung
                    // Shows the date part of the template: characters 6–7, 4–5 and 0–3 of
                    // BuchungsID joined by dots, so "abcdefgh" reads "vom gh.ef.abcd".
                    if (mBuchungsID != "")
                        txtRegel.Text = "vom " + mBuchungsID.Substring(6, 2) + "." + mBuchungsID.Substring(4, 2) + "." + mBuchungsID.Substring(0, 4);
                    break;
            }
            // The menu opens below the button when cmdRegel_Click sets IsOpen.
            cmdRegel.ContextMenu = cxm;
            cmdRegel.ContextMenu.PlacementTarget = cmdRegel;
            cmdRegel.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
        }
        /// <summary>
        /// Menu entry whose Tag carries the key that Menu_Click evaluates; used for accounts, VWZ
        /// lines and the colour settings entry.
        /// </summary>
        public System.Windows.Controls.MenuItem AddMenu(string Text, string Key, bool Enabled)
        {
            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            item.Header = Text;
            item.Tag = Key;
            item.IsEnabled = Enabled;
            item.Click += new System.Windows.RoutedEventHandler(this.Menu_Click);
            return item;
        }
        /// <summary>
        /// Variant for colour entries: the background is painted from the colour value and the
        /// entry is always enabled.
        /// </summary>
        public System.Windows.Controls.MenuItem AddMenu(string Text, string Key, int color)
        {
            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            item.Header = Text;
            item.Tag = Key;

            item.Background = MibelixProcs.ColorToBrush(color);

            item.Click += new System.Windows.RoutedEventHandler(this.Menu_Click);
            return item;
        }

        private void AddColorItems(ContextMenu cxm)
        {
            MenuItem item;
            // With permission to adjust colour markers, every colour of group 1 is listed with its
            // reference as key, followed by an entry that opens the colour settings.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.FarbmarkerAnpassen))
            {
                for (int i = 0; i < MibelixOption.Farben.Typ(1).Count; i++)
                {
                    clsFarbe f = MibelixOption.Farben.Typ(1).Farbe(i);

                    item = AddMenu(f.Name, f.Ref.ToString(), f.Color);
                    cxm.Items.Add(item);
                }

                item = AddMenu("Farben anpassen", "farben", true);
                cxm.Items.Add(item);

            }
            else
            {
                // Fallback colour entries when colour editing is not allowed. Their Tags are the
                // colour references 4, 5 and 6 that the transaction grid also sets as marks.
                item = AddMenu("rote Markierung", "4", 3158271);
                cxm.Items.Add(item);
                item = AddMenu("grüne Markierung", "5", 2413604);
                cxm.Items.Add(item);
                item = AddMenu("gelbe Markierung", "6", 4253182);
                cxm.Items.Add(item);
            }

        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem i = sender as MenuItem;
            if (i != null)
            {
                // Key "farben" opens the colour settings; the menu is not rebuilt here, so changed
                // colours appear the next time it is built. Any other key is a number (account ID,
                // VWZ line or colour reference) that becomes the target; int.TryParse sets mKatID
                // to 0 if it is not.
                string sKey = i.Tag.ToString();
                if (sKey == "farben")
                {
                    clsForms.ShowFarbenWindow();
                }
                else
                {
                    int.TryParse(sKey, out mKatID);
                    txtRegel.Text = i.Header.ToString();
                }
            }
        }

        /// <summary>
        /// Die Regel wurde von der Splitbuchung aus aufgerufen
        /// </summary>
        private void ShowSplitRegel()
        {

            // With a transaction ID the row is read by ID; otherwise by account and BuchungsID,
            // passed as the parameters @p0 and @p1.
            using (RecordSet rs = (mID > 0 ? new RecordSet("select * from Umsätze where ID = " + mID.ToString(), User.Db)
                                           : new RecordSet("select * from Umsätze where KontoID = @p0 and BuchungsID = @p1", User.Db, mSplitKonto, mBuchungsID)))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    // The account of the transaction overrides the one from the constructor and
                    // becomes the template account.
                    mKontoID = rs.GetLong("KontoID");
                    mSplitKonto = mKontoID;
                    foreach (KontoDaten k in cboKonto.Items)
                    {
                        if (k.KontoID == mKontoID)
                        {
                            cboKonto.SelectedItem = k;
                            break;
                        }
                    }

                    mBuchungsID = rs.GetValue("BuchungsID");
                    txtRegel.Text = "vom " + mBuchungsID.Substring(6, 2) + "." + mBuchungsID.Substring(4, 2) + "." + mBuchungsID.Substring(0, 4);

                    // Fills the base rows by their title; Name and VWZ keep all their parts with
                    // tabs turned into spaces, and texts are uppercased. Rows are not checked, so
                    // the user still chooses which conditions apply.
                    foreach (MibelixRegelEdit re in spRegeln.Children)
                    {
                        switch (re.Titel)
                        {
                            case "Name":
                                re.Text = rs.GetValue("Name").Replace('\t', ' ').ToUpper();
                                break;
                            case "Verwendungszweck":
                                re.Text = rs.GetValue("Vwz").Replace('\t', ' ').ToUpper();
                                break;
                            case "Konto/IBAN":
                                re.Text = rs.GetValue("KontoNummer").ToUpper();
                                break;
                            case "Betrag":
                                re.Text = MibelixProcs.FormatBetragOut(rs.GetValue("Betrag"));
                                break;
                            case "BLZ/BIC":
                                re.Text = rs.GetValue("BLZ_Konto").ToUpper();
                                break;
                            case "Buchungstext":
                                re.Text = rs.GetValue("Buchungstext").ToUpper();
                                break;
                        }
                        // Assigns the row's Regel to itself, which runs the property setter again
                        // after Text has changed.
                        re.Regel = re.Regel;
                    }

                }
            }

        }

        private void ZeigeSplitbuchungen()
        {
            // Lets the user pick another template; on OK its account and BuchungsID replace the
            // current ones and the date is shown as in ZeigeZuordnung.
            frmRegelSplit f = new frmRegelSplit(mKontoID, mBuchungsID, this);
            f.ShowDialog();
            if (f.DialogResult.Value)
            {
                mSplitKonto = f.KontoID;
                mBuchungsID = f.BuchungsID;
                txtRegel.Text = "vom " + mBuchungsID.Substring(6, 2) + "." + mBuchungsID.Substring(4, 2) + "." + mBuchungsID.Substring(0, 4);
            }

        }

        /// <summary>
        /// Regelmodus aus dem Umsatz heraus
        /// </summary>
        private void ShowUmsatz()
        {

            using (RecordSet rs = new RecordSet("select * from Umsätze where ID = " + mID.ToString(), User.Db))
            {
                rs.MoveFirst();
                if (!rs.EOF)
                {
                    // Unlike ShowSplitRegel, Name and VWZ take only what clsDb.DbSplitWert returns
                    // for part 1 of the stored value.
                    foreach (MibelixRegelEdit re in spRegeln.Children)
                    {
                        switch (re.Titel)
                        {
                            case "Name":
                                re.Text = clsDb.DbSplitWert(rs.GetValue("Name").ToUpper(), 1);
                                break;
                            case "Verwendungszweck":
                                re.Text = clsDb.DbSplitWert(rs.GetValue("Vwz").ToUpper(), 1);
                                break;
                            case "Konto/IBAN":
                                re.Text = rs.GetValue("KontoNummer").ToUpper();
                                break;
                            case "Betrag":
                                re.Text = MibelixProcs.FormatBetragOut(rs.GetValue("Betrag"));
                                break;
                            case "BLZ/BIC":
                                re.Text = rs.GetValue("BLZ_Konto").ToUpper();
                                break;
                            case "Buchungstext":
                                re.Text = rs.GetValue("Buchungstext").ToUpper();
                                break;
                        }
                        re.Regel = re.Regel;
                    }
                    // The transaction's category becomes the preset target only when it is above
                    // 0.
                    int nKategorie = rs.GetLong("Kategorie");
                    if (nKategorie > 0)
                    {
                        mKatID = nKategorie;
                        if (User.Kategorien.ItemById(nKategorie) != null)
                            txtRegel.Text = User.Kategorien.ItemById(nKategorie).Name;
                    }
                    // The transaction's account is preselected in cboKonto.
                    int nKontoID = rs.GetLong("KontoID");
                    foreach (KontoDaten k in cboKonto.Items)
                    {
                        if (k.KontoID == nKontoID)
                        {
                            cboKonto.SelectedItem = k;
                            break;
                        }
                    }
                }
            }
        }
        #region TOOLBAR
        /// <summary>
        /// OK saves and, only when Speichern succeeds, stores the checkbox and combo choices as
        /// options; setting DialogResult to true closes the modal dialog. Cancel closes it without
        /// a result.
        /// </summary>
        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok": // mouseok
                    if (Speichern(true))
                    {
                        MibelixOption.SetFlag(MibelixOption.mibelixFlags.UmsRegelAssAuto,chkRegelShow.IsChecked.Value);
                        MibelixOption.SetFlag(MibelixOption.mibelixFlags.UmsRegelAnwenden,chkAnwenden.IsChecked.Value);
                        MibelixOption.SetSetting(MibelixOption.mibelixSettings.UmsRegelAnwAuf, cboAnwenden.SelectedIndex.ToString());
                        this.DialogResult = true;
                    }
                    break;
                case "cancel":
                    this.Close();
                    break;
            }
        }
        #endregion
        private bool Speichern(bool bUnload)
        {
            if (!Plausi())
                return false;

            RecordSet rs = new RecordSet();
            int nID = 0;
            // mRegelString must be rebuilt from the rows before it is written below.
            GeneriereString();
            if (mEdit)             // Update
            {
                // Update: the row is reselected by the ID of the record given to the constructor;
                // Typ and Nr keep their stored values.
                nID = mRS.GetLong("ID");
                rs = new RecordSet("SELECT * FROM Regeln where ID = " + nID.ToString(), User.Db);
            }
            else
            {
                rs = new RecordSet("SELECT * FROM Regeln ", User.Db);
                rs.AddNew();

                // The new ID is the highest existing ID plus 1 and Nr the highest Nr plus 1; e.g.
                // IDs up to 41 give ID 42.
                nID = clsDb.FindLastID("Regeln") + 1;
                rs.SetLong("ID", nID);
                rs.SetLong("Nr", rs.GetMax("Nr","Regeln",User.Db) + 1);
                rs.SetLong("Typ", mTyp);
            }
            KontoDaten k = cboKonto.SelectedItem as KontoDaten;
            // A negative KontoID from the combo is stored as 0.
            rs.SetLong("KontoID", (k.KontoID < 0 ? 0 : k.KontoID));
            rs.SetValue("Regel", mRegelString);
            // Daten is written for every type; a rule without a template stores e.g. "0\t"
            // (account 0, empty BuchungsID).
            rs.SetValue("Daten", mSplitKonto.ToString() + "\t" + mBuchungsID);
            rs.SetLong("KatID", mKatID);
            rs.Update();
            if (chkAnwenden.IsChecked.Value)
            {
                // RegelAnwenden catches its own exceptions, so the reset of the wait cursor below
                // is reached.
                Mouse.OverrideCursor = Cursors.Wait;
                RegelAnwenden(nID);
                Mouse.OverrideCursor = null;
            }
            return true;
        }
        /// <summary>
        /// wurde irgendeine Bedingung gechecket, wenn ja prüfen, ob diese gefüllt ist.
        /// </summary>
        private bool Plausi()
        {
            // Collects every problem and shows them in one box, one per line; returns true only
            // when the list stays empty.
            List<string> sMessage = new List<string>();
            int banzBedingung = 0;
            foreach (MibelixRegelEdit re in spRegeln.Children)    // Prüfen, ob mindestens einen Bedingung vorliegt
            {
                if (re.Checked)
                {
                    // The loop stops at the first checked row, so the count is only ever 0 or 1.
                    banzBedingung += 1;
                    break;
                }
            }
            if (banzBedingung == 0)
            {
                sMessage.Add("Bitte fügen Sie zumindest eine Bedingung hinzu.");
            }
            else
            {
                // A target is required for types 0 to 2; type 4 instead needs both template parts,
                // which Init, ShowSplitRegel or ZeigeSplitbuchungen fill.
                if ((mKatID == 0) && (!(mTyp == 4)))
                {
                    if (mTyp == 0)
                        sMessage.Add("Bitte wählen Sie eine Kategorie.");
                    else if (mTyp == 1)
                        sMessage.Add("Bitte wählen Sie ein Konto.");
                    else if (mTyp == 2)
                        sMessage.Add("Bitte wählen Sie eine VWZ-Zeile.");
                }
                else if (mTyp == 4)
                {
                    if ((mBuchungsID == "") || (mSplitKonto == 0))
                    {
                        sMessage.Add("Bitte wählen Sie eine Splitbuchungvorlage aus.");
                    }
                }

                foreach (MibelixRegelEdit re in spRegeln.Children)
                {
                    // Every row is checked, unchecked ones too; whether an unchecked row can fail
                    // depends on MibelixRegelEdit.
                    if (!re.Plausi)
                    {
                        sMessage.Add(re.PlausiText);
                    }
                }
            }
            if (sMessage.Count > 0)
            {
                string outMessage = "";
                foreach (string s in sMessage)
                {
                    outMessage += s + "\r\n";
                }
                MessageBox.Show(outMessage, "Fehler", MessageBoxButton.OK);
                return false;
            }
            else
                return true;

        }
        /// <summary>
        /// Regelstring erstellen nach:  
        /// Ort = E=Name, V=VWZ, B = Kontonummer, K = BLZ_Konto, C = Buchungstext, T = Art, A = Betrag
        /// Bedingung = = / N
        /// Inhalt  = *xyz
        /// </summary>
        private void GeneriereString()
        {
            string sBedingung = "";
            string sOrt = "";

            // Example: a checked Name row (place E, combo 0, text " MIETE ") and a checked Betrag
            // row give "E=*MIETE~A*" followed by the amount from MibelixProcs.FormatBetragOut;
            // unchecked rows are skipped.
            mRegelString = "";
            foreach (MibelixRegelEdit re in spRegeln.Children)
            {
                if (re.Checked)
                {
                    // Combo index 0 gives '=', every other index 'N'.
                    sBedingung = (re.Regel.cbo == 0 ? "=" : "N");
                    sOrt = re.Regel.RegelKurz;
                    if (re.Titel == "Betrag")    // unterschiedlich, da Zeichen ersetzt werden muss, gilt auch für Excel-Export, Import
                    {
                        mRegelString += sOrt;
                        mRegelString += "*" + MibelixProcs.FormatBetragOut(re.Regel.Text) + "~";
                    }
                    else
                    {
                        mRegelString += sOrt + sBedingung;
                        mRegelString += "*" + re.Regel.Text.Trim() + "~";
                    }
                }
            }
            // With no checked row the string stays empty.
            if (mRegelString.Length > 0)
                mRegelString = mRegelString.Substring(0, mRegelString.Length - 1);   // das letzte '~' muss weg!
        }
        /// <summary>
        /// Regel anwenden, kommt die Regel gerade erst zustande (regelID > 0), wird geprüft ob sie alle Umsätze
        /// anwenden soll, oder nur für Umsätze aus dem spezifischen Konto (!bAlleUmsaetze).
        /// </summary>
        private void RegelAnwenden(int regelID)
        {
            try
            {
                // bAlleUmsaetze defaults to true; only category rules narrow it, where cboAnwenden
                // index 0 means all transactions and any other index only those of the selected
                // account.
                bool bAlleUmsaetze = true;
                int[] nID = new int[] { regelID };

                if (mTyp == 0)
                    bAlleUmsaetze = (cboAnwenden.SelectedIndex == 0);
                KontoDaten k = cboKonto.SelectedItem as KontoDaten;
                int nKontoID = (k.KontoID < 0 ? 0 : k.KontoID);
                // The rule just saved is reloaded from Regeln and applied through MibelixRegeln;
                // the returned count tells the caller through RefreshUmsaetze whether its
                // transaction list needs refreshing.
                using (RecordSet rs = new RecordSet("SELECT * FROM Regeln where ID = " + regelID, User.Db))
                {
                    MibelixRegeln r = new MibelixRegeln(rs, false);
                    int anz = r.UmsRegelnAnwenden(nID, nKontoID, bAlleUmsaetze);
                    _RefreshUmsaetze = (anz > 0);
                    string sLog;


                    // The protocol is stored in Daten with Typ 200 only when the posting option is
                    // on and txtLog was made visible with Ctrl+P; the ID is again the highest ID
                    // plus 1.
                    if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.UmsRegelVerbuchen) && (txtLog.Visibility == Visibility.Visible))
                    {
                        // Log ablegen
                        using (RecordSet rsl = new RecordSet("Select * from Daten where Typ = 200", User.Db))
                        {
                            rsl.AddNew();
                            int nLastID = clsDb.FindLastID("Daten") + 1;
                            rsl.SetLong("ID", nLastID);
                            rsl.SetLong("Typ", 200);
                            rsl.SetValue("Daten", r.Log);
                            rsl.SetValue("Titel", "Regeln zuweisen");
                            rsl.SetValue("Datum", MibelixProcs.TodayHbci());
                            rsl.SetValue("Zeit", MibelixProcs.NowHbci());
                            rsl.Update();
                        }

                    }
                    // The application log gets type, rule string, Logger.Log and the count whether
                    // or not the option is on.
                    sLog = "\r\nRegel anwenden: Typ = " + mTyp.ToString() + ", Regel = " + mRegelString + "\r\n";
                    sLog = (sLog + Logger.Log + "\r\nDie Regel wurde auf " + anz.ToString() + " Umsätze angewandt.\r\n");
                    Log.Add(sLog);

                    MessageBox.Show("Die Regel wurde auf " + anz.ToString() + " Umsätze angewandt.", "Regel anwenden");
                }
            }
            catch (Exception ex)
            {
                // Errors are only shown; the rule row was already written by Speichern and is
                // kept.
                MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Regel anwenden", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Type 4 opens the template picker, type 0 the category overlay via ZeigeZuordnung; types
        /// 1 to 3 rebuild the menu and open it only when it has entries.
        /// </summary>
        private void cmdRegel_Click(object sender, RoutedEventArgs e)
        {
            switch (mTyp)
            {
                case 4:
                    ZeigeSplitbuchungen();
                    break;
                case 0:
                    ZeigeZuordnung(true);
                    break;
                case 1:
                case 2:
                case 3:
                    ZeigeZuordnung(true);
                    if (cmdRegel.ContextMenu != null)
                    {
                        if (cmdRegel.ContextMenu.Items.Count > 0)
                            cmdRegel.ContextMenu.IsOpen = true;
                    }
                    break;
            }
        }

        private void grdKat_GridClicked(int Row, int ID)
        {
            // ID must belong to an existing category, otherwise nothing is chosen and the
            // overlay stays open.
            if (User.Kategorien.ItemById(ID) == null)
                return;
            mKatID = ID;
            spKat.Visibility = Visibility.Collapsed;
            txtRegel.Text = User.Kategorien.ItemById(mKatID).Name;
        }

        private void lblErlauten_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows the explanation dialog for the current rule type.
            frmExplain f = new frmExplain(mTyp);
            f.ShowDialog();
        }

        /// <summary>
        /// Also called by ZeigeRegel with null arguments to create a row for a stored extra
        /// condition. Each new row gets the next LfdNr, can choose its field through its combo and
        /// reports its deletion to RegelDelete; the window grows by 27 units per row.
        /// </summary>
        private void lblNewRegel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Controls.MibelixRegel r = new Controls.MibelixRegel();
            manzZusatzRegeln += 1;
            mregelLfdNr += 1;
            r.LfdNr = mregelLfdNr;
            r.IsZusatz = true;

            MibelixRegelEdit re = new MibelixRegelEdit();
            re.Regel = r;
            re.ShowRegelCombo = true;
            re.RegelDelete += new MibelixRegelEdit.RegelDeleteEventHandler(RegelDelete);
            spRegeln.Children.Add(re);
            this.Height += 27d;
            // Counts 1 and 2 keep the link visible; the third extra row hides it.
            if (manzZusatzRegeln < 3)
            {
                lblNewRegel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                lblNewRegel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Removes the extra row whose LfdNr matches, shrinks the window by the same 27 units and
        /// shows the link again, since the count is now below 3.
        /// </summary>
        private void RegelDelete(int Row)
        {
            manzZusatzRegeln -= 1;
            foreach (MibelixRegelEdit re in this.spRegeln.Children)
            {
                if (re.Regel.LfdNr == Row)
                {
                    spRegeln.Children.Remove(re);
                    break;
                }
            }
            lblNewRegel.Visibility = Visibility.Visible;
            this.Height -= 27;
        }

        /// <summary>
        /// Both toolbar handlers rebuild the target menu for the current type.
        /// </summary>
        private void tbRegel_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
        {
            ZeigeZuordnung(true);
        }

        private void tbRegel_PopupClick(string key)
        {
        }

        private void tbRegel_Click(string key)
        {
            ZeigeZuordnung(true);
        }

        /// <summary>
        /// Exitus - Regeln werden sofort beendet, nicht abgefragt
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape first closes the category overlay if it is open and only otherwise closes the
            // window.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                if (spKat.Visibility == Visibility.Visible)
                    spKat.Visibility = Visibility.Collapsed;
                else
                    this.Close();
            }
            else
            {
                // Ctrl+P shows the log box, which also makes RegelAnwenden store its protocol;
                // Ctrl+A closes the window.
                if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(Key.RightCtrl))
                {
                    if (e.Key == Key.P)
                    {
                        txtLog.Visibility = Visibility.Visible;
                        this.Height += 30;
                    }
                    else if (e.Key == Key.A)
                    {
                        e.Handled = true;
                        this.Close();
                    }
                }
                // Return saves when the overlay is closed, otherwise it picks the category the
                // type-ahead last found in _KatID.
                if (e.Key == Key.Return)
                {
                    if (spKat.Visibility == Visibility.Collapsed)
                        tbUnten_Click("ok");
                    else
                        grdKat_GridClicked(grdKat.Row, _KatID);   // Markierung im Grid
                }
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only in auto mode is the option written, and it is true only while the checkbox is
            // both visible and ticked.
            if (mAuto)
                MibelixOption.Flag.UmsRegelAssAuto = (chkRegelShow.Visibility == Visibility.Visible&& chkRegelShow.IsChecked.Value);

        }


        /// <summary>
        /// Type-ahead for the category overlay: sKategorie holds the typed prefix,
        /// grdKat.SelectKategorie looks for a category matching it, and the found name is shown
        /// with the untyped rest selected, so the next key overwrites that rest. Example: prefix
        /// "LE" and found name "Lebensmittel" give SelectionStart 2 and SelectionLength 10.
        /// </summary>
        private void txtKat_KeyUp(object sender, KeyEventArgs e)
        {
            if (!bAcceptKat)
                return;

            // Cleared while the handler runs; each return below sets it back.
            bAcceptKat = false;
            if (e.Key == Key.Escape)
            {
                spKat.Visibility = Visibility.Collapsed;

                bAcceptKat = true;
                return;
            }

            if (string.IsNullOrEmpty(txtKat.Text))
            {
                sKategorie = "";
                bAcceptKat = true;
                return;
            }
            if (e.Key == Key.Return)
            {
                grdKat_GridClicked(0, _KatID);
                bAcceptKat = true;
                return;
            }

            bool Direction = false;
            // Backspace and Delete drop the last prefix character and search again.
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                e.Handled = false;
                bAcceptKat = true;
                if (string.IsNullOrEmpty(txtKat.Text))
                    return;

                Direction = true;
                if (sKategorie.Length > 0)
                    sKategorie = sKategorie.Substring(0, sKategorie.Length - 1);
            }
            else if (e.Key == Key.Tab || e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                bAcceptKat = true;
                return;
            }
            else if (e.Key == Key.End)
            {
                sKategorie = txtKat.Text;
                bAcceptKat = true;
                return;
            }
            else if (e.Key == Key.Right)
            {
                // Right arrow takes one more character of the shown name into the prefix.
                if (sKategorie.Length < txtKat.Text.Length)
                    sKategorie = txtKat.Text.Substring(0, sKategorie.Length + 1);
                else
                    sKategorie = txtKat.Text;
                Direction = true;

            }
            else if (e.Key == Key.Left)
            {
                // Left arrow drops one prefix character; at an empty prefix nothing is searched.
                if (sKategorie.Length > 0)
                    sKategorie = txtKat.Text.Substring(0, sKategorie.Length - 1);
                else
                {
                    sKategorie = "";
                    bAcceptKat = true;
                    return;
                }
                Direction = true;
            }
            // For ordinary keys: with no selection the whole text becomes the prefix. With a
            // selection, the text is taken when the prefix is exactly one character shorter;
            // otherwise the key's character is appended, its enum name when that is one letter
            // (e.g. Key.A), else the result of GetKey.
            if (!Direction)
            {
                if (txtKat.SelectionLength == 0)
                {
                    sKategorie = txtKat.Text;
                }
                else
                {
                    if (sKategorie.Length == txtKat.Text.Length - 1)
                        sKategorie = txtKat.Text;
                    else
                    {
                        if (e.Key.ToString().Length == 1)
                            sKategorie += e.Key;
                        else
                            sKategorie += this.GetKey(e.Key);
                    }
                }
            }
            string cKat = "";
            // Matching uses the uppercased prefix; on a hit _KatID receives the found ID.
            if (grdKat.SelectKategorie(sKategorie.ToUpper(), ref cKat, ref _KatID))
            {
                txtKat.Text = cKat;
                txtKat.SelectionStart = sKategorie.Length;
                txtKat.SelectionLength = (txtKat.Text.Length - sKategorie.Length);
                txtKat.SelectedText = txtKat.Text.Substring(sKategorie.Length);
            }
            bAcceptKat = true;
        }
        /// <summary>
        /// Turns a key into the character it types: NumPad5 gives "5" via Substring(6), D5 gives
        /// "5" via Substring(1), modifiers give an empty string, and keys not listed return their
        /// enum name, e.g. "Oem1".
        /// </summary>
        public string GetKey(Key key)
        {
            switch (key)
            {
                case Key.NumPad0:
                case Key.NumPad1:
                case Key.NumPad2:
                case Key.NumPad3:
                case Key.NumPad4:
                case Key.NumPad5:
                case Key.NumPad6:
                case Key.NumPad7:
                case Key.NumPad8:
                case Key.NumPad9:
                    return key.ToString().Substring(6);
                case Key.D0:
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D6:
                case Key.D7:
                case Key.D8:
                case Key.D9:
                    return key.ToString().Substring(1);
                case Key.Subtract:
                case Key.OemMinus:
                    return "-";
                case Key.Add:
                case Key.OemPlus:
                    return "+";
                case Key.Multiply:
                    return "*";
                case Key.OemPeriod:
                    return ".";
                case Key.Decimal:
                case Key.OemComma:
                    return ",";
                case Key.Divide:
                    return "/";
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.System:
                    return "";

                case Key.Space:
                    return " ";
            }
            return key.ToString();
        }
    }
}
