/*
 * Provides one WPF input control whose behaviour is switched by a mode value: plain text,
 * multi-line Vwz text with placeholder and text-block menus, amounts with a pop-up calculator, key
 * selection, and bank code, account, IBAN, BIC, reference, category and note input. Typed
 * characters are filtered in txtBox_PreviewTextInput and txtBox_PreviewKeyDown according to the
 * mode. SetModus and UserControl_SizeChanged adjust wrapping, visible adornments, font size and
 * width. When an autocomplete mode is set, a key press arms a flag that lets the next TextChanged
 * search the database through FindAndOpenRS and DoAutoComplete, fill the pop-up list and complete
 * the text inline; choosing an entry by Enter or mouse goes through SelectEntry and raises
 * EntrySelected. Text blocks are kept as one tab-separated string in a Daten row, which the Vwz
 * context menu handlers read, extend and shorten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using System.Text.RegularExpressions;
using Mibelix.Banco.Option;
using Mibelix.Banco.DockControls;
using static Mibelix.Banco.Grids.Global;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// MibelixText wird als einzeiliges Textfenster verwendet bzw. für folgende
    /// Modi auch mehrzeilig (Textbearbeitungsfenster)
    /// Normal: Textfenster, das für alle möglichen Einsatzzwecke verwendet
    ///         werden kann.
    /// Vwz: Verwendungszweck mit Platzhaltern und Textbausteinen, die Zeilenzahl
    ///      wird über Lines festgelegt.
    /// Betrag: Zahlen- und Kommaeingabe. Unterstützung für Rechnung mit Rechner.
    ///         Zahlenformatierung.
    /// TextSchl: Auswahl von Textschlüsseln für Buchungsvorgänge.
    /// IBAN-Felder: mehrere Eingabefelder durch kleine horizontale Linien abgegrenzt.
    ///              Modus bestimmt die Anzahl.
    /// Referenz: keine Leerzeichen
    /// Konto: Nur Zahlen zugelassen
    /// Blz: Nur Zahlen zugelassen
    /// Bic: Nur Buchstaben und Zahlen
    /// Iban: Nur Buchstaben und Zahlen
    /// Kategorie: Kategorieeingabe, Kategorien werden aus der Datenbank abgefragt
    ///            und in einem Popup zur Auswahl angeboten. Das _-Zeichen ist innerhalb
    ///            einer Kategorie erlaubt.
    /// Notiz: '#'-Zeichen zur eigenschaftscharakterisierung von Vorgängen sind erlaubt
    /// </summary>
    public partial class MibelixText : UserControl
    {
        /// <summary>
        /// Raised when an entry is chosen or looked up. A handler can set FocusHandled to true,
        /// which on Enter stops PreKeyDown from being raised afterwards.
        /// </summary>
        public delegate void EntrySelectedEventHandler(object sender, Entry e, ref bool FocusHandled);
        /// <summary>
        /// Raised only from the Enter branch of txtBox_PreviewKeyDown, after any autocomplete
        /// selection has been taken.
        /// </summary>
        public delegate void PreKeyDownEventHandler(object sender, System.Windows.Input.KeyEventArgs e);
        /// <summary>
        /// Carries the discount value passed on from the calculator's own SkontoAbzug event.
        /// </summary>
        public delegate void SkontoEventHandler(string skonto);
        /// <summary>
        /// Selects the input filter, layout and button behaviour; assigning Modus re-runs SetModus.
        /// </summary>
        public enum eModus
        {
            Normal,
            Vwz,
            Betrag,
            TextSchl,
            Blz,
            Bic,
            Referenz,
            Konto,
            Iban,
            Kategorie,
            Notiz,
        };

        /// <summary>
        /// Typ value of the single Daten row whose Daten column holds all text blocks as one
        /// tab-separated string; GetTextbausteine, NeuerTextbaustein_Click and
        /// mnuTextbaustein_Delete all query by it.
        /// </summary>
        private const int TextbausteinTyp = 19;

        private eModus mModus = eModus.Normal;
        /// <summary>
        /// Chooses which table FindAndOpenRS searches and which Entry field SelectEntry copies into
        /// the box; None disables the pop-up entirely.
        /// </summary>
        private eAutoCompleteModus mAutoComplete = eAutoCompleteModus.None;
        private bool mAutoSize = false;
        /// <summary>
        /// Category list created on the first category search and reused afterwards; it is handed
        /// to each Entry built from category rows.
        /// </summary>
        private MibelixKategorien mKats = null;
        /// <summary>
        /// Number of text lines, read by SetModus for MaxLines, by the Enter handling to limit line
        /// breaks and by UserControl_SizeChanged to pick the font divisor.
        /// </summary>
        private int mLines = 1;
        /// <summary>
        /// Re-entry guard for txtBox_TextChanged: while true the handler skips its body. The
        /// handler itself and the Delete key set it, and the handler clears it at the end of each
        /// call.
        /// </summary>
        private bool mNoChangeEvent = false;
        private bool mbLastschrift = false;
        /// <summary>
        /// Set on each key press and cleared for Backspace in autocomplete modes;
        /// txtBox_TextChanged runs DoAutoComplete only while it is set and then clears it, so one
        /// search follows one key press.
        /// </summary>
        private bool mbDoAutoComp = false;
        /// <summary>
        /// Text blocks loaded by GetTextbausteine; each index is passed as Nr to its menu entry,
        /// and mnuTextbaustein_Delete uses that index to leave one out.
        /// </summary>
        private string[] mTextbausteine = null;
        private Mibelix.Banco.Db.Connection mDataSource;

        public event System.EventHandler ButtonClick;
        public event System.Windows.Controls.TextChangedEventHandler TextChanged;
        public event EntrySelectedEventHandler EntrySelected;
        public event PreKeyDownEventHandler PreKeyDown;
        public event SkontoEventHandler SkontoAbzug;

        public MibelixText()
        {
            InitializeComponent();
            if (mModus == eModus.Betrag && txtBox.MaxLength == 0) MaxLength = 16;
        }

        /// <summary>
        /// Mode for the database-backed suggestion list; Kategorie mode sets it to Kat in SetModus.
        /// </summary>
        public eAutoCompleteModus AutoComplete
        {
            get
            {
                return mAutoComplete;
            }
            set
            {
                mAutoComplete = value;
            }
        }

        /// <summary>
        /// When true, UserControl_SizeChanged sets the control width from MaxLength and the
        /// computed font size.
        /// </summary>
        public bool AutoSize
        {
            get
            {
                return mAutoSize;
            }
            set
            {
                mAutoSize = value;
            }
        }

        public string ButtonToolTip
        {
            get
            {
                if (imgButton.ToolTip != null)
                    return imgButton.ToolTip.ToString();
                else
                    return "";
            }

            set
            {
                imgButton.ToolTip = value;
            }
        }

        public System.Windows.Controls.CharacterCasing CharacterCasing
        {
            get
            {
                return txtBox.CharacterCasing;
            }
            set
            {
                txtBox.CharacterCasing = value;
            }
        }

        /// <summary>
        /// Connection used by every query in this control; the bank-code lookup in
        /// txtBox_TextChanged is skipped while it is null.
        /// </summary>
        public Mibelix.Banco.Db.Connection DataSource
        {
            get
            {
                return mDataSource;
            }
            set
            {
                mDataSource = value;
            }
        }

        public new System.Windows.Media.Brush Foreground
        {
            get
            {
                return txtBox.Foreground;
            }
            set
            {
                txtBox.Foreground = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return txtBox.IsReadOnly;
            }
            set
            {
                txtBox.IsReadOnly = value;
            }
        }

        /// <summary>
        /// Switches the stroke colour of the underline, the vertical line and the first two IBAN
        /// separators between light coral when true and orange when false.
        /// </summary>
        public bool Lastschrift
        {
            get { return mbLastschrift; }
            set
            {
                mbLastschrift = value;

                if (value)
                {
                    lnHor.Stroke = Brushes.LightCoral;
                    lnVer.Stroke = Brushes.LightCoral;
                    lnIBAN_1.Stroke = Brushes.LightCoral;
                    lnIBAN_2.Stroke = Brushes.LightCoral;

                }
                else
                {
                    lnHor.Stroke = Brushes.Orange;
                    lnVer.Stroke = Brushes.Orange;
                    lnIBAN_1.Stroke = Brushes.Orange;
                    lnIBAN_2.Stroke = Brushes.Orange;
                }
            }
        }


        /// <summary>
        /// Calls SetModus, as the Modus setter does, so line count and mode can be assigned in
        /// either order and the last call sees both values.
        /// </summary>
        public int Lines
        {
            get { return mLines; }
            set
            {
                mLines = value;
                SetModus();
            }
        }

        /// <summary>
        /// Besides limiting input, this value drives the AutoSize width in UserControl_SizeChanged.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return txtBox.MaxLength;
            }

            set
            {
                txtBox.MaxLength = value;
            }
        }

        /// <summary>
        /// Each assignment re-applies the layout for the new mode through SetModus.
        /// </summary>
        public eModus Modus
        {
            get
            {
                return mModus;
            }
            set
            {
                mModus = value;
                SetModus();
            }
        }

        /// <summary>
        /// When true, Betrag mode lets OemMinus or Subtract put one minus sign in front of the
        /// amount.
        /// </summary>
        public bool Offline { get; set; }

        public bool RechnerIsOpen
        {
            get
            {
                return popRechner.IsOpen;
            }
        }

        /// <summary>
        /// Die ZV-Sequenzierung wird anhand des im Textfeld angezeigten Textes
        /// bestimmt. Möglich sind FRST, RCUR, FNAL bzw. bei jeder anderen Angabe
        /// OOFF
        /// </summary>
        public string Sequenz
        {
            // A four-character text is returned unchanged, the three German labels map to their
            // codes, and everything else, including 'Einmalig' and an empty box, yields OOFF.
            get
            {
                if (txtBox.Text.Length == 4)
                    return txtBox.Text;
                else if (txtBox.Text == "Erstmalig")
                    return "FRST";
                else if (txtBox.Text == "Wiederkehrend")
                    return "RCUR";
                else if (txtBox.Text == "Letztmalig")
                    return "FNAL";
                else
                    return "OOFF";
            }

            // Round trip example: setting FRST shows 'Erstmalig', which the getter maps back to
            // FRST; any other code shows 'Einmalig', which is eight characters long and reads back
            // as OOFF.
            set
            {
                if (value == "FRST")
                    txtBox.Text = "Erstmalig";
                else if (value == "RCUR")
                    txtBox.Text = "Wiederkehrend";
                else if (value == "FNAL")
                    txtBox.Text = "Letztmalig";
                else
                    txtBox.Text = "Einmalig";
            }
        }

        /// <summary>
        /// Column 1 of grdMain holds the button image; its width is set to 22 or 0 together with
        /// the image visibility.
        /// </summary>
        public bool ShowButton
        {
            get
            {
                return imgButton.Visibility == Visibility.Visible;
            }

            set
            {
                if (value)
                {
                    imgButton.Visibility = Visibility.Visible;
                    grdMain.ColumnDefinitions[1].Width = new GridLength(22);                    
                }
                else
                {
                    imgButton.Visibility = Visibility.Collapsed;
                    grdMain.ColumnDefinitions[1].Width = new GridLength(0);
                }
            }
        }

        public int SelectionLength
        {
            get
            {
                return txtBox.SelectionLength;
            }
            set
            {
                txtBox.SelectionLength = value;
            }
        }

        public int SelectionStart
        {
            get
            {
                return txtBox.SelectionStart;
            }
            set
            {
                txtBox.SelectionStart = value;
            }
        }

        /// <summary>
        /// Passed straight through to the calculator element; this control keeps no value of its
        /// own.
        /// </summary>
        public string Skonto
        {
            get
            {
                return Rechner.Skonto;
            }
            set
            {
                Rechner.Skonto = value;
            }
        }

        public string SubTitel
        {
            get
            {
                return lblSubtitel.Content.ToString();
            }
            set
            {
                lblSubtitel.Content = value;
            }
        }

        public string Text
        {
            get 
            {
                return txtBox.Text;
            }
            set
            {
                txtBox.Text = value;
            }
        }

        public System.Windows.Controls.ContextMenu TextBoxContextMenu
        {
            get
            {
                return txtBox.ContextMenu;
            }
            set
            {
                txtBox.ContextMenu = value;
            }
        }

        public string Titel
        {
            get
            {
                return lblTitel.Content.ToString();
            }
            set
            {
                lblTitel.Content = value;
            }
        }

        public System.Windows.Media.Brush TitelForeground
        {
            get
            {
                return lblTitel.Foreground;
            }
            set
            {
                lblTitel.Foreground = value;
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the title's layout space; UserControl_SizeChanged
        /// also reads this flag and uses a larger font divisor when the title is hidden.
        /// </summary>
        public bool TitelVisible
        {
            get
            {
                return spTitel.Visibility == Visibility.Visible;
            }
            set
            {
                if (value == true)
                    spTitel.Visibility = Visibility.Visible;
                else
                    spTitel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Focus errors are shown in a message box instead of reaching the caller.
        /// </summary>
        public void SetFocus()
        {
            try
            {
                txtBox.Focus();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SetFocus");
            }
        }

        /// <summary>
        /// Ändert die Größe und Eigenschaften des Feldes abhängig vom
        /// eingestellten Modus
        /// </summary>
        private void SetModus()
        {
            if (mModus == eModus.Normal || mLines == 1 ||
              mModus == eModus.Betrag || mModus == eModus.TextSchl ||
              mModus == eModus.Kategorie)
            {
                txtBox.TextWrapping = TextWrapping.NoWrap;
                txtBox.AcceptsReturn = false;
            }
            else if (mModus == eModus.Vwz)
            {
                txtBox.TextWrapping = TextWrapping.Wrap;
                txtBox.VerticalAlignment = VerticalAlignment.Stretch;
                txtBox.MaxLines = mLines;
                lblTitel.Content = "Verwendungszweck";
                txtBox.AcceptsReturn = true;
                imgButton.Visibility = Visibility.Collapsed;
                imgVwz.Visibility = Visibility.Visible;
            }

            // Betrag swaps the generic button for the calculator image; Image_MouseUp then opens
            // the calculator in this mode.
            if (mModus == eModus.Betrag)
            {
                imgButton.Visibility = Visibility.Collapsed;
                imgRechner.Visibility = Visibility.Visible;
            }

            // Kategorie mode switches to category autocomplete, replacing an AutoComplete value
            // assigned before Modus.
            if (mModus == eModus.Kategorie)
            {
                AutoComplete = eAutoCompleteModus.Kat;
            }

            // The separator lines mark digit groups: Blz shows one, Konto two and Iban three;
            // every other mode hides all three. Their x positions come from the font size in
            // UserControl_SizeChanged.
            if (mModus == eModus.Blz) 
            {
                lnIBAN_1.Visibility = Visibility.Visible;
                lnIBAN_2.Visibility = Visibility.Hidden;
                lnIBAN_3.Visibility = Visibility.Hidden;
            }
            else if (mModus == eModus.Konto) 
            {
                lnIBAN_1.Visibility = Visibility.Visible;
                lnIBAN_2.Visibility = Visibility.Visible;
                lnIBAN_3.Visibility = Visibility.Hidden;
            }
            else if (mModus == eModus.Iban) 
            {
                lnIBAN_1.Visibility = Visibility.Visible;
                lnIBAN_2.Visibility = Visibility.Visible;
                lnIBAN_3.Visibility = Visibility.Visible;
            }
            else 
            {
                lnIBAN_1.Visibility = Visibility.Hidden;
                lnIBAN_2.Visibility = Visibility.Hidden;
                lnIBAN_3.Visibility = Visibility.Hidden;
            }
        }


        /// <summary>
        /// Opens rs with the rows whose search column starts with SuchText, choosing table and
        /// column by mAutoComplete; each branch builds a LIKE prefix pattern from the text followed
        /// by %.
        /// </summary>
        private void FindAndOpenRS(RecordSet rs, string SuchText)
        {
            if (mAutoComplete == eAutoCompleteModus.BLZ)
            {
                rs.Open("SELECT * FROM banken8 WHERE BLZ Like '" + SuchText + "%'", mDataSource);
            }
            else if (mAutoComplete == eAutoCompleteModus.Name || mAutoComplete == eAutoCompleteModus.Umbuch)
            {
                //Namen können auch in Groß- und Kleinschreibung eingegeben werden,
                //daher diesen Fall noch zusätzlich suchen
                string s = "";
                // Example: a search for 'Mü' also tries 'MÜ%', and one for 'MÜ' also tries 'mü%';
                // the whole string is case-converted, not only its last letter.
                if (SuchText.EndsWith("ä") || SuchText.EndsWith("ö") ||
                    SuchText.EndsWith("ü"))
                    s = " OR Name Like '" + SuchText.ToUpper() + "%'";
                else if (SuchText.EndsWith("Ä") || SuchText.EndsWith("Ö") ||
                    SuchText.EndsWith("Ü"))
                    s = " OR Name Like '" + SuchText.ToLower() + "%'";
                rs.OpenSearch("SELECT * FROM Empfänger", "Name Like '" + SuchText + "%'" + s, mDataSource);
            }
            else if (mAutoComplete == eAutoCompleteModus.Kat)
            {
                // Underscore is the single-character wildcard of LIKE. Prefixing it with a
                // backslash and declaring ESCAPE makes it match only a literal underscore, so
                // 'Kfz_Ver' becomes the pattern 'Kfz\_Ver%'.
                if (SuchText.Contains("_"))
                {
                    string s = SuchText.Replace("_", "\\_");
                    rs.Open("SELECT * FROM Kategorien WHERE Kategorie Like '" + s +
                        "%' ESCAPE '\\'", mDataSource);
                }
                else
                {
                    rs.Open("SELECT * FROM Kategorien WHERE Kategorie Like '" + SuchText +
                        "%' ESCAPE '\\'", mDataSource);
                }
            }
            else if (mAutoComplete == eAutoCompleteModus.Umbuch)
            {
                rs.OpenSearch("SELECT * FROM Konten", "Name Like '" + SuchText + "%' OR KontoName Like '" +
                    SuchText + "%'", mDataSource);
            }
            else if (mAutoComplete == eAutoCompleteModus.UmbOff)
            {
                rs.OpenSearch("SELECT * FROM Konten", "KontoName Like '" + SuchText + "%'", mDataSource);
            }
        }

        private bool KeyIsNumeric(System.Windows.Input.Key k)
        {
            // 34 is 0, 43 is 9
            // 74 ist Numpad0, 83 ist Numpad9
            if ((k >= Key.D0 && k <= Key.D9) || (k >= Key.NumPad0 && k <= Key.NumPad9))
                return true;
            else
                return false;
        }

        private bool KeyIsLetter(System.Windows.Input.Key k)
        {
            // A entspricht 44, Z entspricht 69
            if (k >= Key.A && k <= Key.Z)
                return true;
            else
            {
                // folgende Keys sind ö, ä, ü
                if (k == Key.Oem7 || k == Key.Oem1 || k == Key.Oem3 || k == Key.Oem4)
                    return true;
                else
                    return false;
            }
        }

        private bool KeyIsSepaValid(System.Windows.Input.Key k)
        {
            // folgende Zeichen sind für SEPA-Dateien erlaubt: / is Divide, Space ist Space: Oem2 ist Angled Bracket
            if (k == Key.Divide || k == Key.Space || k == Key.Oem2 || k == Key.OemPlus ||
                k == Key.OemMinus || k == Key.Oem6)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Runs from txtBox_TextChanged after a key press. It takes the typed prefix, searches,
        /// fills lstPopup with at most 19 entries, completes the first match inline with the added
        /// part selected, and opens or closes popUp. Errors are shown in a message box.
        /// </summary>
        private void DoAutoComplete()
        {
            try
            {
                if (mAutoComplete != eAutoCompleteModus.None)
                {
                    //Vorherigen Text bis zur Selection ermitteln
                    int pos = txtBox.SelectionStart;
                    int len = txtBox.SelectionLength;
                    string s = "";
                    // With no selection the whole text is the prefix; with a selection only the
                    // text before it counts, so a suggested tail that is still selected is not
                    // searched for. Example: 'Meier' with 'er' selected from position 3 searches
                    // 'Mei'.
                    if (len == 0)
                        s = txtBox.Text;
                    else
                    {
                        //Der entsprechende Text bis zur aktuellen Selektion
                        s = txtBox.Text.Substring(0, pos);
                    }

                    if (s.Length > 0)
                    {
                        //Damit die Suche auf jeden Fall funktioniert
                        if (s.Contains("'"))
                        {
                            s = s.Replace("'", "");
                        }
                        txtSearch.Text = s;
                        //RecordSet zu den Empfängern/Kategorien auslesen

                        //RecordSet zu den Empfängern aus den vergangenen
                        //Zahlungen auslesen
                        RecordSet rs2 = null;
                        RecordSet rs = new RecordSet();
                        MibelixKonten konten = null;

                        //Sucheintrag laden
                        FindAndOpenRS(rs, s);

                        if (mAutoComplete == eAutoCompleteModus.Name)
                        {
                            // When exactly one payee matches, the list shows that payee's earlier
                            // payments of Typ 0 instead of payees; with no such payments rs2 is
                            // dropped and the single payee row is listed.
                            if (rs.RecordCount == 1)
                            {
                                //bei genau einem Empfänger dessen bisherige Zahlungen anzeigen
                                int empfId = rs.GetLong("ID");
                                rs2 = new RecordSet("SELECT * FROM Zahlungen WHERE EmpfId = " + empfId +
                                    " AND Typ = 0", mDataSource);
                                if (rs2.EOF)
                                {
                                    rs2.Close();
                                    rs2 = null;
                                }
                            }
                        }
                        else if (mAutoComplete == eAutoCompleteModus.Kat)
                        {
                            // The category list is built on the first category search and reused
                            // by every later one in this control.
                            if (mKats == null)
                                mKats = new MibelixKategorien(mDataSource);
                        }
                        else if (mAutoComplete == eAutoCompleteModus.UmbOff)
                        {
                            // Offline transfer mode builds its entries with the offline accounts,
                            // created anew on each search.
                            konten = new MibelixKonten(mDataSource, mibelixKontoTyp.Offline);
                        }
 
                        //mindestens ein Satz gefunden?
                        if (rs.RecordCount > 0)
                        {
                            List<Entry> entries = new List<Entry>();

                            //max 19 Einträge anzeigen
                            for (int i = 0; i < 19; i++)
                            {
                                Entry entry;
                                if (rs2 == null)
                                {
                                    if (konten != null)
                                        entry = new Entry(mAutoComplete, rs, konten);
                                    else
                                        entry = new Entry(mAutoComplete, rs, mKats);
                                    entries.Add(entry);

                                    rs.MoveNext();
                                    if (rs.EOF)
                                        break;
                                }
                                else
                                {
                                    entry = new Entry(mAutoComplete, rs, rs2);
                                    entries.Add(entry);

                                    rs2.MoveNext();
                                    if (rs2.EOF)
                                        break;
                                }
                            }
                            lstPopup.ItemsSource = entries;
                            lstPopup.SelectedIndex = 0;
                            lstPopup.Visibility = Visibility.Visible;

                            // Inline completion keeps the typed prefix, appends the rest of the
                            // first entry and selects up to 99 characters from the end of the
                            // prefix, so the next key overwrites the suggestion. Example: prefix
                            // 'Mei' and first entry 'Meier' give 'Meier' with 'er' selected. A
                            // first entry not longer than the prefix leaves the text untouched.
                            if (entries[0].MainText.Length > s.Length)
                            {
                                txtBox.Text = s + entries[0].MainText.Substring(s.Length);
                                txtBox.SelectionStart = s.Length;
                                txtBox.SelectionLength = 99;
                            }

                            // For categories, the first match with a positive KatId is announced
                            // at once through EntrySelected with an Entry carrying only that id,
                            // before the user confirms; the FocusHandled result of this call is
                            // ignored.
                            if (mAutoComplete ==  eAutoCompleteModus.Kat)
                            {
                                if (entries[0].KatId > 0)
                                {
                                    Entry e = new Entry();
                                    e.KatId = entries[0].KatId;

                                    bool FocHandled = false;
                                    if (EntrySelected != null)
                                    {
                                        EntrySelected(this, e, ref FocHandled);
                                    }
                                }
                            }

                            popUp.IsOpen = true;
                        }
                        else
                        {
                            // With no matches the pop-up closes and the list is emptied, so
                            // SelectEntry finds no selected item afterwards.
                            popUp.IsOpen = false;
                            lstPopup.ItemsSource = null;
                        }
                    }
                    else
                    {
                        // An empty prefix, for example after all text is deleted, only closes the
                        // pop-up and keeps the old list.
                        popUp.IsOpen = false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "DoAutoComplete");
            }
        }

        /// <summary>
        /// Copies the field that fits the autocomplete mode from the selected entry into the box,
        /// raises EntrySelected with it and closes the pop-up. With nothing selected it does
        /// nothing, so FocusHandled stays false for the caller.
        /// </summary>
        private void SelectEntry(ref bool FocusHandled)
        {
            //ausgewählten Eintrag holen
            Entry item = lstPopup.SelectedItem as Entry;
            if (item != null)
            {
                // Kategorie shows the entry's Name, as Name and Umbuch do; UmbOff has no branch
                // here and keeps the typed text, while EntrySelected is still raised.
                if (mAutoComplete == eAutoCompleteModus.Name || mAutoComplete == eAutoCompleteModus.Umbuch)
                    txtBox.Text = item.Name;
                else if (mAutoComplete == eAutoCompleteModus.BLZ)
                    txtBox.Text = item.BLZ;
                else if (mAutoComplete == eAutoCompleteModus.BIC)
                    txtBox.Text = item.BIC;
                else if (mAutoComplete == eAutoCompleteModus.Kat)
                    txtBox.Text = item.Name;

                if (EntrySelected != null)
                    EntrySelected(this, item, ref FocusHandled);

                popUp.IsOpen = false;
            }
        }

        /// <summary>
        /// The string comparison places each single digit between '0' and '9'. A comma is also
        /// accepted, so in Betrag mode it reaches the decimal-place rule in
        /// txtBox_PreviewTextInput.
        /// </summary>
        private bool IsNumeric(string s)
        {
            //Werte von 0 bis 9
            if (string.Compare(s, "0") >= 0 && string.Compare(s, "9") <= 0)
                return true;
            else if (s == ",")
                return true;
            else return false;
        }

        private bool IsLetter(string s)
        {
            // Only ASCII letters match; umlauts and ß fall through to IsSepaValid in
            // txtBox_PreviewTextInput.
            return Regex.IsMatch(s, "^[a-zA-Z]+$");
        }

        //Sonderzeichen: / ? + - . ( ) : & * $ % sowie Umlaute und ß
        private bool IsSepaValid(string s)
        {
            // The pattern is not anchored, so the result is true when any character of the input
            // is in the set; for a single typed character that is the character itself.
            return Regex.IsMatch(s, @"[/?+\-\.():&*$%äÄöÖüÜß]");
        }

        //gültige Zeichen /?:().+-
        private bool IsReferenzValid(string s)
        {
            // A subset of the IsSepaValid set without &, *, $, % and umlauts; Referenz mode
            // refuses each non-letter, non-digit character outside it.
            return Regex.IsMatch(s, @"[/?+\-\.():]");
        }

        /// <summary>
        /// Post-processes each text change: strips apostrophes, runs a pending autocomplete,
        /// updates the Vwz character counter, forwards the event and, for a complete bank code,
        /// looks up the bank.
        /// </summary>
        private void txtBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (mNoChangeEvent == false)
                {
                    // Raised before any text is changed below, so the TextChanged that such a
                    // change raises finds the flag set and returns without repeating this work.
                    mNoChangeEvent = true;

                    //Verhindern, dass versehentlich ein '-Zeichen eingefügt wurde,
                    //wenn man in der Datenbank nach Zeichen im Textfeld sucht,
                    //kann zu Problemen führen
                    if (txtBox.Text.Contains("'"))
                    {
                        txtBox.Text = txtBox.Text.Replace("'", "");
                    }

                    // Autocomplete runs only when a key press armed mbDoAutoComp, and the flag is
                    // cleared after the search so that one key press leads to one search.
                    if (mbDoAutoComp)
                    {
                        DoAutoComplete();
                        mbDoAutoComp = false;
                    }

                    if (mModus == eModus.Vwz)
                    {
                        // Counter against a 140-character limit, shown from the second character
                        // on; 40 characters give 'noch 100 von 140 Zeichen'. The text itself is
                        // not shortened here.
                        int len = txtBox.Text.Length;
                        if (len > 1)
                            lblTitel.Content = "Verwendungszweck - noch " + (140 - len).ToString() + " von 140 Zeichen";
                        else
                            lblTitel.Content = "Verwendungszweck";
                    }

                    // The control's own TextChanged is raised with the inner text box as sender.
                    if (TextChanged != null)
                        TextChanged(sender, e);

                    //AutoComplete möglich. Falls die BLZ eingegeben wurde, Funktion
                    //wie bei Name
                    if (mAutoComplete == eAutoCompleteModus.BLZ && txtBox.Text.Length == 8)
                    {
                        if (EntrySelected != null && mDataSource != null)
                        {
                            RecordSet rs = new RecordSet("SELECT * FROM banken8 WHERE BLZ = '" +
                                txtBox.Text + "'", mDataSource);
                            if (!rs.EOF)
                            {
                                Entry e1 = new Entry();
                                e1.BLZ = txtBox.Text;
                                e1.Name = rs.GetValue("Bezeichnung");
                                e1.Ort = rs.GetValue("Ort");
                                e1.BIC = rs.GetValue("BIC");
                                bool FocussetHandled = false;
                                EntrySelected(this, e1, ref FocussetHandled);
                            }
                        }
                    }
                }

                // Cleared at the end of each call, including one that skipped the body, so the
                // suppression set by the Delete key lasts for a single text change.
                mNoChangeEvent = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "MibelixText_TextChanged");
            }
        }

        /// <summary>
        /// Derives a base font size fs from the control height, clamps it to 8 to 24, and from it
        /// scales the title, the line brush, the separator lines and, with AutoSize, the width.
        /// Heights of 14 or less are ignored.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.NewSize.Height > 14)
            {
                double fs;
                if (mModus == eModus.Vwz)
                {
                    // In Vwz mode the divisor grows with the line count so that several lines fit:
                    // height 68 with 2 lines gives fs = 68 / 3.4 = 20 and a text box 48 high; with
                    // 1 line fs is half the height.
                    if (mLines == 1)
                    {
                        fs = e.NewSize.Height / 2;
                        txtBox.Height = double.NaN;
                        txtBox.VerticalAlignment = VerticalAlignment.Stretch;
                    }
                    else if (mLines == 2)
                    {
                        fs = e.NewSize.Height / (mLines * 1.7);
                        txtBox.Height = e.NewSize.Height - fs;
                        txtBox.VerticalAlignment = VerticalAlignment.Top;
                    }
                    else if (mLines == 3)
                    {
                        fs = e.NewSize.Height / (mLines * 1.6);
                        txtBox.Height = e.NewSize.Height - fs;
                        txtBox.VerticalAlignment = VerticalAlignment.Top;
                    }
                    else
                    {
                        fs = e.NewSize.Height / (mLines * 1.5);
                        txtBox.Height = e.NewSize.Height - fs;
                        txtBox.VerticalAlignment = VerticalAlignment.Top;
                    }
                }
                else
                {
                    // Without a visible title the text gets more of the height: 40 pixels give fs
                    // 28.6 before the cap of 24, against 20 with the title shown.
                    if (TitelVisible)
                        fs = e.NewSize.Height / 2.0;
                    else
                        fs = e.NewSize.Height / 1.4;
                }

                if (fs < 8) fs = 8;
                if (fs > 24)
                {
                    fs = 24;
                }

                // Title and subtitle use fs / 1.8, so fs 18 gives them a size of 10.
                lblTitel.FontSize = fs / 1.8;
                lblSubtitel.FontSize = lblTitel.FontSize;
                txtBox.FontSize = fs;
                txtBox.FontStretch = FontStretches.SemiExpanded;
                lineBrush.Viewport = new System.Windows.Rect(4, 3, fs * 0.558, fs * 1.2);
                // Separators sit 2.2 fs apart, starting 5 pixels in; at the 0.55 fs per character
                // used for AutoSize below, that is four characters per group. Example fs 20: x =
                // 49, 93 and 137.
                lnIBAN_1.X1 = 5 + fs * 2.2; lnIBAN_1.X2 = 5 + fs * 2.2;
                lnIBAN_2.X1 = 5 + fs * 4.4; lnIBAN_2.X2 = 5 + fs * 4.4;
                lnIBAN_3.X1 = 5 + fs * 6.6; lnIBAN_3.X2 = 5 + fs * 6.6;

                //mAutoSize ist true, falls verlangt ist, dass die Breite des MibelixText auf die
                //Breite des Textinhalts angepasst wird. Dann aber wird der Text über die
                //MaxLength-Eigenschaft des Textfeldes begrenzt gehalten
                if (mAutoSize)
                {
                    // Width estimate of 12 pixels plus MaxLength characters at 0.55 fs each, plus
                    // the button width when shown. Example: MaxLength 10 and fs 20 without button
                    // give 12 + 110 = 122.
                    if (ShowButton)
                        txtBox.Width = 12 + txtBox.MaxLength * fs * 0.55 + imgButton.Width;
                    else
                        txtBox.Width = 12 + txtBox.MaxLength * fs * 0.55;
                    this.Width = txtBox.Width;
                }

                if (!TitelVisible)
                {
                    // Without a title the box takes the control's Height; when no Height is set
                    // that value is NaN, which leaves the box to size itself.
                    txtBox.Height = this.Height;
                }
            }
        }

        /// <summary>
        /// The button action depends on the mode: calculator for Betrag, placeholder menu for Vwz,
        /// key menu for TextSchl, otherwise the ButtonClick event. A read-only text box routes
        /// clicks here too.
        /// </summary>
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            //Wenn die Maus über dem Button losgelassen wird, soll das Event angestoßen
            //werden
            if (mModus == eModus.Betrag)
            {
                popRechner.IsOpen = !popRechner.IsOpen;
                // Each toggle points the calculator at this control, so its result goes back into
                // this box.
                Rechner.txtBox = this;

                //An das Close-Event muss der MibelixText gebunden werden
                if (popRechner.IsOpen)
                {
                    // Removing before adding keeps one subscription per handler, however often the
                    // calculator is opened.
                    Rechner.Close -= new MibelixRechner.DelegateClose(Rechner_Close);
                    Rechner.Close += new MibelixRechner.DelegateClose(Rechner_Close);
                    Rechner.SkontoAbzug -= new MibelixRechner.SkontoEventHandler(Rechner_SkontoAbzug);
                    Rechner.SkontoAbzug += new MibelixRechner.SkontoEventHandler(Rechner_SkontoAbzug);
                }
            }
            else if (mModus == eModus.Vwz)
            {
                ShowVwzContextMenu();
            }
            else if (mModus == eModus.TextSchl)
            {
                ShowTextSchlContextMenu();
            }
            else
            {
                if (ButtonClick != null)
                    ButtonClick(this, e);
            }
        }

        /// <summary>
        /// Relays the calculator's discount to subscribers of this control's SkontoAbzug.
        /// </summary>
        void Rechner_SkontoAbzug(string skonto)
        {
            if (SkontoAbzug != null)
                SkontoAbzug(skonto);
        }

        /// <summary>
        /// Closes the calculator pop-up when the calculator raises Close.
        /// </summary>
        void Rechner_Close()
        {
            popRechner.IsOpen = false;
        }

        /// <summary>
        /// Arms autocomplete, applies the Betrag key rules, then handles navigation keys: Down
        /// moves into the list, Enter confirms, Backspace and Delete suppress completion, and Tab
        /// closes the list.
        /// </summary>
        private void txtBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Nach jeder Tasteneingabe wird AutoComplete ausgeführt,
            //außer bei Backspace
            mbDoAutoComp = true;

            if (mModus == eModus.Betrag)
            {
                //Der Anker soll im Textfeld bleiben
                if (e.Key == System.Windows.Input.Key.Tab || e.Key == System.Windows.Input.Key.Delete ||
                        e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right ||
                        e.Key == Key.Back)
                {
                    //do nothing
                }
                else if (e.Key == System.Windows.Input.Key.OemComma || e.Key == System.Windows.Input.Key.Decimal)
                {
                    //Nur ein Komma erlaubt
                    if (txtBox.Text.Contains(","))
                        e.Handled = true;
                }
                else if (e.Key == System.Windows.Input.Key.OemPeriod)
                {
                    // The period key becomes a decimal comma at the caret unless a comma exists.
                    // Example: '12' with the caret at the end becomes '12,' with the caret after
                    // the comma. The key itself is always swallowed.
                    if (!txtBox.Text.Contains(","))
                    {
                        //Das '.'-Zeichen muss nach dem Komma sein, deshalb gleich voranstellen
                        int cIndex = txtBox.SelectionStart;

                        if (cIndex == 0)
                            txtBox.Text = "," + txtBox.Text;
                        else if (cIndex == txtBox.Text.Length)
                            txtBox.Text = txtBox.Text + ",";
                        else
                            txtBox.Text = txtBox.Text.Substring(0, cIndex) + "," + txtBox.Text.Substring(cIndex);

                        txtBox.SelectionStart = cIndex + 1;
                    }

                    e.Handled = true;
                }
                //im Offline-Modus dürfen auch negative Zahlen eingegeben werden
                else if ((Offline) && (e.Key == System.Windows.Input.Key.OemMinus || e.Key == System.Windows.Input.Key.Subtract)) 
                {
                    //Nur ein Minus erlaubt
                    if (!txtBox.Text.Contains("-"))
                    {
                        // Only one sign is allowed, and it is always put at the front of the
                        // amount, whatever the caret position.
                        txtBox.Text = "-" + txtBox.Text;
                        txtBox.SelectionStart = txtBox.SelectionStart + 1;
                    }
                    e.Handled = true;
                }
                else if (e.Key == System.Windows.Input.Key.OemPlus || e.Key == System.Windows.Input.Key.Add ||
                    e.Key == System.Windows.Input.Key.OemMinus || e.Key == System.Windows.Input.Key.Subtract ||
                    e.Key == System.Windows.Input.Key.Multiply || e.Key == System.Windows.Input.Key.Divide ||
                    e.Key == System.Windows.Input.Key.Return)
                {
                    // Arithmetic keys and Enter hand the key to the calculator and open it while
                    // focus stays in the box. Enter is only marked handled here, so the Enter
                    // branch below still runs.
                    Rechner.txtBox = this;
                    Rechner.KeyPressed(e.Key);
                    popRechner.IsOpen = true;
                    Rechner.Close -= new MibelixRechner.DelegateClose(Rechner_Close);
                    Rechner.Close += new MibelixRechner.DelegateClose(Rechner_Close);
                    e.Handled = true;
                    txtBox.Focus();
                }
            }

            //Pfeil nach unten wechselt in die geöffnete AutoComplete-Liste
            if (e.Key == Key.Down)
            {
                // Moves keyboard focus into the open list so the arrow keys walk the entries;
                // lstPopup_PreviewKeyDown then handles Enter there.
                if (popUp.IsOpen)
                {
                    lstPopup.Focus();
                }
            }
            else if (e.Key == Key.Return)
            {
                //Zeilenumbruch nicht zulässig
                //AutoComplete wird abgeschlossen und die Selektion gelöscht
                bool FocusHandled = false;
                if (mAutoComplete != eAutoCompleteModus.None)
                {
                    SelectEntry(ref FocusHandled);
                }
                else if (txtBox.LineCount > mLines - 1) e.Handled = true;

                // PreKeyDown is raised unless an EntrySelected handler set FocusHandled.
                if (!FocusHandled)
                    if (PreKeyDown != null)
                        PreKeyDown(this, e);

                return;
            }
            else if (e.Key == Key.Back)
            {
                // Without this, the TextChanged after Backspace would complete again and put back
                // the tail the user just removed.
                if (mAutoComplete != eAutoCompleteModus.None)
                    mbDoAutoComp = false;
            }
            else if (e.Key == Key.Delete)
            {
                // Delete suppresses the whole next TextChanged, including autocomplete, the
                // counter and the forwarded event; txtBox_TextChanged clears the flag again.
                if (mAutoComplete != eAutoCompleteModus.None)
                    mNoChangeEvent = true;
            }
            //Tab schließt die AutoComplete-Liste
            else if (e.Key == Key.Tab)
            {
                // StaysOpen false also lets later outside clicks close the pop-up.
                popUp.StaysOpen = false;
                popUp.IsOpen = false;
            }
        }

        private void lstPopup_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click on a list entry takes it as Enter would; the FocusHandled result is not used
            // here.
            bool FocusHandled = false;
            SelectEntry(ref FocusHandled);
        }

        private void lstPopup_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                bool FocusHandled = false;
                SelectEntry(ref FocusHandled);
                // Enter in the list also hides the list element; DoAutoComplete makes it visible
                // again on the next match.
                lstPopup.Visibility = Visibility.Hidden;
            }
        }

        private void txtBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // When a Betrag box loses focus, non-blank text is parsed and written back through
            // MibelixProcs; this is skipped while the calculator is open, and blank text stays as
            // it is.
            if (mModus == MibelixText.eModus.Betrag && !popRechner.IsOpen)
            {
                if (!string.IsNullOrWhiteSpace(txtBox.Text))
                {
                    double d = MibelixProcs.BetragWert(txtBox.Text);
                    txtBox.Text = MibelixProcs.FormatBetragOut(d);
                }
            }
        }

        private void lstPopup_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the control's own ContextMenu on each call with dated placeholder entries and
        /// the stored text blocks, then opens it at the text box. Any error, including a missing
        /// ContextMenu, ends in the empty catch.
        /// </summary>
        private void ShowVwzContextMenu()
        {
            try
            {
                //Kontextmenü mit Platzhaltern und Textbausteinen füllen
                ContextMenu cm = this.ContextMenu;

                int mm = System.DateTime.Today.Month;
                int jj = System.DateTime.Today.Year;
                System.Globalization.DateTimeFormatInfo myDTFI = System.Globalization.DateTimeFormatInfo.CurrentInfo;
                System.Globalization.Calendar myC = myDTFI.Calendar;
                // The week number follows the current culture's calendar week rule and first day
                // of week.
                int myWeek = myC.GetWeekOfYear(System.DateTime.Today, myDTFI.CalendarWeekRule, myDTFI.FirstDayOfWeek);
                int iQuart, iMonat1, nQuart, iHalb;
                string sMonat = mm.ToString();
                string sJahr = jj.ToString();

                // December rolls over to January of the next year: month 12 gives 1 for @M+1@, and
                // jj1 is one year higher for @M+1/JJ@ and @MONAT+1 JJJJ@.
                iMonat1 = mm + 1;
                int jj1 = jj;
                if (iMonat1 > 12)
                {
                    iMonat1 = 1;
                    jj1++;
                }

                // Integer division maps months to quarters and halves: month 5 gives (5+2)/3 = 2
                // and (5+5)/6 = 1; month 7 gives quarter 3 and half 2. The next quarter wraps from
                // 4 to 1.
                iQuart = (mm + 2) / 3;
                nQuart = iQuart + 1;
                if (nQuart > 4)
                    nQuart = 1;

                iHalb = (mm + 5) / 6;

                cm.Items.Clear();
                MenuItem gitem = new MenuItem();
                gitem.Header = "Platzhalter einfügen";
                gitem.FontWeight = FontWeights.Bold;
                cm.Items.Add(gitem);

                // Each header begins with the token between two @ signs; mnuVwz_Click cuts that
                // token out of the header, so the token must stay first.
                AddMenuItemPlatz(gitem, "@DATUMLAN@ = Datum lang (" + System.DateTime.Today.ToString("dd. MMMM yyyy") + ")");
                AddMenuItemPlatz(gitem, "@DATUMK@ = Datum kurz (" + System.DateTime.Today.ToShortDateString() + ")");

                //Separator
                gitem.Items.Add(new Separator());

                AddMenuItemPlatz(gitem, "@JJ@ = Aktuelles Jahr lang (" + sJahr + ")");
                // The short year is the last two digits of the four-digit year string.
                AddMenuItemPlatz(gitem, "@J@ = Aktuelles Jahr kurz (" + sJahr.Substring(2, 2) + ")");

                //Separator
                gitem.Items.Add(new Separator());

                // Month names come from de-DE whatever the current culture is, while the date
                // strings above use the current culture.
                AddMenuItemPlatz(gitem, "@MONATLA@ = Monat lang (" + new System.Globalization.CultureInfo("de-DE").DateTimeFormat.MonthNames[mm - 1] + ")");
                AddMenuItemPlatz(gitem, "@M@ = Monat kurz (" + sMonat + ")");
                AddMenuItemPlatz(gitem, "@M/J@ = Monat/Jahr kurz (" + sMonat + "/" + sJahr.Substring(2, 2) + ")");

                //Separator
                gitem.Items.Add(new Separator());

                AddMenuItemPlatz(gitem, "@MONAT+1@ = nächster Monat lang (" + new System.Globalization.CultureInfo("de-DE").DateTimeFormat.MonthNames[iMonat1 - 1] + ")");
                AddMenuItemPlatz(gitem, "@M+1@ = nächster Monat kurz (" + iMonat1.ToString() + ")");
                AddMenuItemPlatz(gitem, "@M+1/JJ@ = nächster Monat inkl. Jahr kurz (" + iMonat1.ToString() + "/" + jj1.ToString().Substring(2, 2) + ")");
                AddMenuItemPlatz(gitem, "@MONAT+1 JJJJ@ = nächster Monat inkl. Jahr lang (" + new System.Globalization.CultureInfo("de-DE").DateTimeFormat.MonthNames[iMonat1 - 1] + " " + jj1.ToString() + ")");

                //Separator
                gitem.Items.Add(new Separator());

                AddMenuItemPlatz(gitem, "@W@ = Kalenderwoche (" + myWeek + ")");

                //Separator
                gitem.Items.Add(new Separator());

                AddMenuItemPlatz(gitem, "@Q@ = Quartal (" + iQuart.ToString() + ")");
                AddMenuItemPlatz(gitem, "@Q+1@ = nächstes Quartal (" + nQuart.ToString() + ")");
                AddMenuItemPlatz(gitem, "@H@ = Halbjahr (" + iHalb.ToString() + ")");

                //Separator
                cm.Items.Add(new Separator());

                gitem = new MenuItem();
                gitem.Header = "Textbaustein einfügen";
                gitem.FontWeight = FontWeights.Bold;
                cm.Items.Add(gitem);

                // Text blocks are reloaded from the database only when the option allows them; the
                // entries below come from mTextbausteine.
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.alffuncTextbausteine))
                {
                    GetTextbausteine();
                }

                if (mTextbausteine != null && mTextbausteine.Length > 0)
                {
                    //alle Textbausteine anzeigen
                    for (int i = 0; i < mTextbausteine.Length; i++)
                    {
                        // The index i becomes the entry's Nr, which mnuTextbaustein_Delete uses to
                        // leave that block out.
                        AddMenuItemText(gitem, i, mTextbausteine[i]);
                    }

                    //Separator
                    gitem.Items.Add(new Separator());
                }

                // dann noch Menüpunkt, mit dem aktueller Verwendungszweck
                //als Textbaustein gespeichert werden kann
                MenuItem mivz = new MenuItem();
                // The save entry is always offered; NeuerTextbaustein_Click checks the option
                // again before writing.
                mivz.Header = "Aktuellen Verwendungszweck als Textbaustein definieren";
                mivz.FontWeight = FontWeights.Normal;
                gitem.Items.Add(mivz);
                mivz.Click += new RoutedEventHandler(NeuerTextbaustein_Click);

                cm.PlacementTarget = txtBox;
                cm.IsOpen = true;
            }
            catch
            {
            }
        }

        private void NeuerTextbaustein_Click(object sender, RoutedEventArgs e)
        {
            // Appends the current text as a new block to the single Daten row, creating that row
            // first if none exists; texts of three characters or fewer are refused with a message.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.alffuncTextbausteine, true))
            {
                if (txtBox.Text.Length > 3)
                {
                    RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 
                        TextbausteinTyp, mDataSource);
                    if (rs.EOF)
                    {
                        RecordSet rsID = new RecordSet();
                        // The new row's ID is the largest ID in Daten plus one.
                        int id = rsID.GetMax("ID", "Daten", mDataSource) + 1;
                        rsID = null;

                        rs.AddNew();
                        rs.SetLong("ID", id);
                        rs.SetLong("Typ", TextbausteinTyp);
                    }

                    //der aktuelle Verwendungszweck wird hinten an die anderen
                    //Textbausteine getaggt
                    if (mTextbausteine != null && mTextbausteine.Length > 0)
                    {
                        // The stored value is rebuilt from the blocks loaded when the menu opened,
                        // plus the new text; blocks A and B with new text C give A, B and C joined
                        // by tabs.
                        string s = string.Join('\t'.ToString(), mTextbausteine);
                        s += '\t' + txtBox.Text;
                        rs.SetValue("Daten", s);
                    }
                    else
                    {
                        rs.SetValue("Daten", txtBox.Text);
                    }

                    rs.Update();
                    rs.Close();
                    rs = null;
                }
                else
                {
                    MessageBox.Show("Bitte geben Sie mindestens 4 Zeichen im Verwendungszweck ein, um diesen als Textbaustein zu definieren.",
                        "Textbaustein");
                }
            }
        }

        private void AddMenuItemPlatz(MenuItem top, string text)
        {
            MenuItem mi = new MenuItem();
            mi.Header = text;
            mi.FontWeight = FontWeights.Normal;
            top.Items.Add(mi);
            mi.Click += new RoutedEventHandler(mnuVwz_Click);
        }

        private void AddMenuItemText(MenuItem top, int nr, string text)
        {
            MibelixTextbaustein tb = new MibelixTextbaustein();
            tb.Text = text;
            tb.Nr = nr;
            top.Items.Add(tb);
            tb.Click += new MibelixTextbaustein.ClickDel(mnuTextbaustein_Click);
            tb.Delete += new MibelixTextbaustein.DeleteDel(mnuTextbaustein_Delete);
        }

        private void mnuTextbaustein_Delete(int nr, string text)
        {
            // Rewrites the stored string from mTextbausteine without the entry at index nr;
            // mTextbausteine itself keeps the old list until GetTextbausteine runs again.
            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 
                TextbausteinTyp, mDataSource);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mTextbausteine.Length; i++)
            {
                if (i != nr)
                {
                    // A tab is written only between kept blocks, so removing index 1 of A, B, C
                    // stores A and C separated by one tab.
                    if (sb.Length > 0)
                        sb.Append('\t');

                    sb.Append(mTextbausteine[i]);
                }
            }

            rs.SetValue("Daten", sb.ToString());
            rs.Update();
            rs.Close();
            rs = null;
        }

        /// <summary>
        /// Fills the control's ContextMenu with a header and fixed key entries, attaches one click
        /// handler to every MenuItem among them and opens the menu at the text box; errors end in
        /// the empty catch.
        /// </summary>
        private void ShowTextSchlContextMenu()
        {
            try
            {
                //Kontextmenü mit den Textschlüsseln füllen
                ContextMenu cm = this.ContextMenu;

                cm.Items.Clear();
                cm.Items.Add(new MibelixHeader()
                {
                    Title = "Textschlüssel wählen",
                    Page = MibelixOption.mibelixPages.paSuchen
                });
                cm.Items.Add(new MenuItem() {Header = "NONE (Gutschrift)"});
                cm.Items.Add(new MenuItem() { Header = "SALA (Lohn/Gehalt)" });
                cm.Items.Add(new MenuItem() { Header = "PENS (Rente)" });
                cm.Items.Add(new MenuItem() { Header = "CBFF (VL)" });
                cm.Items.Add(new MenuItem() { Header = "CBFR (Alters-VL)" });
                cm.Items.Add(new MenuItem() { Header = "CHAR (Spende)" });

                foreach (object o in cm.Items)
                {
                    if (o is MenuItem)
                        ((MenuItem)o).Click += new RoutedEventHandler(mnuTextSchl_Click);
                }

                cm.PlacementTarget = txtBox;
                cm.IsOpen = true;
            }
            catch
            {
            }
        }

        private void mnuTextSchl_Click(object sender, RoutedEventArgs e)
        {
            // Example: the header 'SALA (Lohn/Gehalt)' puts 'SALA' into the box.
            MenuItem mi = sender as MenuItem;

            //Alle Menüeinträge besitzen einen vierstelligen Textschlüssel zu Beginn des Headers
            txtBox.Text = mi.Header.ToString().Substring(0, 4);
        }

        private void mnuTextbaustein_Click(string text)
        {
            // A chosen text block replaces the selection, or is inserted at the caret when nothing
            // is selected.
            if (txtBox.SelectionLength > 0)
            {
                txtBox.SelectedText = text;
            }
            else
            {
                txtBox.Text = txtBox.Text.Insert(txtBox.CaretIndex, text);
            }
        }

        private void mnuVwz_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            string s = mi.Header.ToString();

            // The token ends at the first '@' after position 0: for '@M+1/JJ@ = ...' the index is
            // 7 and '@M+1/JJ@' is inserted. A header with its second '@' at position 1 or without
            // one inserts nothing.
            int i = s.IndexOf('@', 1);
            if (i > 1)
            {
                string s2 = s.Substring(0, i + 1);

                if (txtBox.SelectionLength > 0)
                {
                    txtBox.SelectedText = s2;
                }
                else
                {
                    txtBox.Text = txtBox.Text.Insert(txtBox.CaretIndex, s2);
                }
            }
        }

        private void txtBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed string goes through a fixed order of checks, and the first matching class
            // decides: digits and comma, ASCII letters, Referenz mode, the Betrag period, SEPA
            // special characters, then the Notiz and Kategorie extras.
            if (IsNumeric(e.Text))
            {
                if (mModus == eModus.Betrag)
                {
                    //Vorkommastellen immer unbegrenzt, allerdings maximal 2 Nachkommasstellen
                    if (txtBox.Text.Contains(","))
                    {
                        // Two decimals already present block another digit typed after the comma
                        // with no selection; digits before the comma stay allowed. Example:
                        // '12,34' has the comma at 2 and 2 < 3, so a digit at the end is refused;
                        // '12,3' gives 2 < 2 false and accepts it.
                        int i = txtBox.Text.IndexOf(',');
                        if (i < txtBox.Text.Length - 2)
                        {
                            if (txtBox.SelectionStart > i && txtBox.SelectionLength == 0)
                            {
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
                else if (mModus == eModus.Konto || mModus == eModus.Blz || mModus == eModus.Iban ||
                    mModus == eModus.Bic)
                {
                    // The comma is refused in code and account modes, while digits pass.
                    if (e.Text == ",")
                        e.Handled = true;
                }
            }
            else if (IsLetter(e.Text))
            {
                //bei den folgenden Modi nur Zahlen ohne Trennzeichen zulässig
                if (mModus == eModus.Betrag || mModus == eModus.Blz)
                    e.Handled = true;
                else if (mModus == eModus.Konto)
                    e.Handled = true;
            }
            else if (mModus == eModus.Referenz)
            {
                //Einzelne Sonderzeichen sind zulässig
                if (!IsReferenzValid(e.Text))
                {
                    e.Handled = true;
                }
            }
            else if (mModus == eModus.Betrag && e.Text == ".")
            {
                // Same period-to-comma conversion as in txtBox_PreviewKeyDown, for a '.' that
                // arrives as text input.
                if (!txtBox.Text.Contains(","))
                {
                    //Das '.'-Zeichen muss nach dem Komma sein, deshalb gleich voranstellen
                    int cIndex = txtBox.SelectionStart;

                    if (cIndex == 0)
                        txtBox.Text = "," + txtBox.Text;
                    else if (cIndex == txtBox.Text.Length)
                        txtBox.Text = txtBox.Text + ",";
                    else
                        txtBox.Text = txtBox.Text.Substring(0, cIndex) + "," + txtBox.Text.Substring(cIndex);

                    txtBox.SelectionStart = cIndex + 1;
                }

                e.Handled = true;
            }
            else if (IsSepaValid(e.Text))
            {
                //bei den folgenden Modi keine Sonderzeichen
                if (mModus == eModus.Betrag || mModus == eModus.Blz || mModus == eModus.Bic || mModus == eModus.Konto ||
                    mModus == eModus.Iban)
                    e.Handled = true;
            }
            else if (mModus == eModus.Notiz)
            {
                // Notiz additionally allows '#' and Kategorie allows '_'; any other character
                // reaching the final else is refused in every mode.
                if (e.Text != "#")
                    e.Handled = true;
            }
            else if (mModus == eModus.Kategorie)
            {
                if (e.Text != "_")
                    e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void txtBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        { }

        private void txtBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A read-only box behaves like its button, so a click on the text opens the calculator
            // or a menu, or raises ButtonClick.
            if (txtBox.IsReadOnly)
            {
                Image_MouseUp(sender, e);
            }
        }

        private void txtBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (txtBox.IsReadOnly)
            {
                Image_MouseUp(sender, e);
            }
        }

        private void GetTextbausteine()
        {
            // Reads the single Daten row of type TextbausteinTyp and splits its value at tabs; a
            // missing row, or a value of five characters or fewer, leaves mTextbausteine null.
            mTextbausteine = null;

            RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + 
                TextbausteinTyp, mDataSource);
            rs.MoveFirst();
            if (!rs.EOF)
            {
                //Aus der Datenbank holen und den Inhalt filtern
                string s = rs.GetValue("Daten");
                if (s.Length > 5)
                {
                    mTextbausteine = s.Split('\t');
                }
            }

            rs.Close();
            rs = null;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the calculator's Rechnungen object from this control and drops it when the
            // control is unloaded.
            if (Rechner != null && Rechner.Rechnungen != null)
            {
                Rechner.Rechnungen.txtBox = null;
                Rechner.Rechnungen = null;
            }
        }
    }
}
