/*
 * Implements a WPF window for viewing and editing one bank account and, for online accounts, its
 * bank access record. The constructor decides which pages the `wiz` wizard control shows. The
 * Loaded handler fills those pages from the Konten and BankDaten rows. The forward button checks
 * the input and writes it back through `SaveDetails`, which continues into `SaveBank` when the
 * bank row has to change too. All five page objects share one `clsZugangsDaten` instance that
 * carries the ids, account type and security mode between them. The pages are closed and released
 * by `CloseAll`, both when the window is closed by a button and when it is unloaded.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// show detailed information for a bank account
    /// </summary>
    public partial class frmKontoEdit : MibelixFormBase
    {

        /// <summary>
        /// Set by the constructors; it selects the offline page layout and the offline validation
        /// and save rules in `SaveDetails`.
        /// </summary>
        public bool OfflineKto;
        /// <summary>
        /// When true, the window only shows the access and PIN pages and saving goes straight to
        /// `SaveBank`.
        /// </summary>
        public bool ShowZugang;
        /// <summary>
        /// `ShowAbfrage` and `ShowPinTan` choose the page shown first after loading; `SortChanged`
        /// reports whether the save changed the sort number.
        /// </summary>
        public bool ShowAbfrage, ShowPinTan = false, SortChanged;
        /// <summary>
        /// Shared state object handed to every page, so changes a page makes to it are seen by this
        /// form and by the other pages.
        /// </summary>
        public clsZugangsDaten Zugang = new clsZugangsDaten();
        /// <summary>
        /// `OldNr` holds the account's "Nr" value as loaded, and `NewNr` holds the value written on
        /// save; comparing the two sets `SortChanged`.
        /// </summary>
        public int OldNr, NewNr;
        private long mTab;
        private string msTANVerfErl;
        private bool mbMediumEdit, mbLoaded;
        /// <summary>
        /// The page objects are created in `pInitForm` whether or not they are added to the wizard,
        /// so `SaveDetails` can read all of them in every layout.
        /// </summary>
        private KontoEditKontoDaten tabKonto;
        private KontoEditZugang tabZugang;
        private KontoEditPin tabPin;
        private KontoEditLimits tabLimits;
        private KontoEditAbfrage tabAbfrage;

        /// <summary>
        /// Opens the form for account data: `KontoDaten` is true, so saving validates and writes
        /// the Konten row first.
        /// </summary>
        public frmKontoEdit(mibelixKontoTyp ktoTyp, int KontoId, int BankId, bool showAbfrage, bool sscKonto, bool offlineKonto)
        {
            ShowZugang = false;
            Zugang.KontoDaten = true;
            OfflineKto = offlineKonto;
            Zugang.SscKonto = sscKonto;
            ShowAbfrage = showAbfrage;
            // The `sscKonto` argument already takes effect here, because `pInitForm` uses it to
            // decide whether the access page is added; the Loaded handler later recomputes it from
            // the record.
            pInitForm(ktoTyp, KontoId, BankId);
        }

        /// <summary>
        /// Opens the form either for access data only (`showZugang` true, so `KontoDaten` is false)
        /// or for account data; this overload never starts on the Abruf page.
        /// </summary>
        public frmKontoEdit(bool showZugang, bool offlineKonto, mibelixKontoTyp ktoTyp, bool sscKonto, int KontoId, int BankId)
        {
            ShowZugang = showZugang;
            OfflineKto = offlineKonto;
            Zugang.KontoDaten = !showZugang;
            Zugang.SscKonto = sscKonto;
            ShowAbfrage = false;
            pInitForm(ktoTyp, KontoId, BankId);
        }

        /// <summary>
        /// Builds the wizard pages for one of three layouts: access only (Zugänge, PIN), offline
        /// (Konto-Daten, Limits), or online (Konto-Daten, optional Zugänge and PIN, Limits, Abruf).
        /// </summary>
        private void pInitForm(mibelixKontoTyp ktoTyp, int KontoId, int BankId)
        {
            InitializeComponent();
            // Caps the window at 700 when the work area is taller than 600; for example, a 560
            // high work area gives a 560 high window.
            if (SystemParameters.WorkArea.Height > 600) this.Height = 700;
            else this.Height = SystemParameters.WorkArea.Height;
            Zugang.KontoTyp = ktoTyp;
            Zugang.BankID = BankId;
            Zugang.KontoID = KontoId;
            // add wizard pages
            tabKonto = new KontoEditKontoDaten(Zugang);
            tabPin = new KontoEditPin(Zugang);
            // The access page gets a reference to the PIN page; `CloseAll` clears this link before
            // closing it.
            tabZugang = new KontoEditZugang(Zugang, tabPin);
            tabLimits = new KontoEditLimits();
            tabAbfrage = new KontoEditAbfrage(Zugang);
            if (ShowZugang)
            {
                wiz.AddPage("Zugänge / Medien", tabZugang);
                wiz.AddPage("PIN", tabPin);
            }
            else if (OfflineKto)
            {
                /// Tabs für Offline-Konto
                wiz.AddPage("Konto-Daten", tabKonto);
                wiz.AddPage("Limits", tabLimits);
            }
            else
            {
                /// Tabs für Online-Konto
                wiz.AddPage("Konto-Daten", tabKonto);
                // PayPal accounts get neither access nor PIN pages, so their online layout is
                // Konto-Daten, Limits, Abruf.
                if (ktoTyp != mibelixKontoTyp.Paypal)
                {
                    // The access page is only added for non-SSC accounts that already have a bank
                    // record (BankID above zero).
                    if (!Zugang.SscKonto && Zugang.BankID > 0) wiz.AddPage("Zugänge / Medien", tabZugang);
                    wiz.AddPage("PIN", tabPin);
                }
                wiz.AddPage("Limits", tabLimits);
                wiz.AddPage("Abruf", tabAbfrage);
            }
        }

        #region events

        /// <summary>
        /// Closing without saving still releases every page through `CloseAll` before the window
        /// closes.
        /// </summary>
        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            wiz.CloseAllPages();
            CloseAll();
            Close();
        }

        /// <summary>
        /// The window closes only when `SaveDetails` returns true; on false the validation message
        /// has already been shown and the focus moved to the offending field.
        /// </summary>
        private void wiz_BtnForwardClicked(object sender, EventArgs e)
        {
            if (SaveDetails())
            {
                wiz.CloseAllPages();
                CloseAll();
                Close();
            }
        }
        #endregion


        /// <summary>
        /// close all tab pages and set references to null
        /// </summary>
        private void CloseAll()
        {
            // Each page is checked for null, so a second call, such as the one from the Unloaded
            // handler after a button close, does nothing.
            if (tabAbfrage != null)
            {
                // Shared `Zugang` and page-to-page references are cleared before `Close`, so the
                // pages no longer hold on to objects of this form.
                tabAbfrage.Zugang = null;
                tabAbfrage.Close();
                tabAbfrage = null;
            }
            if (tabKonto != null)
            {
                tabKonto.Close();
                tabKonto = null;
            }
            if (tabLimits != null)
            {
                tabLimits.Close();
                tabLimits = null;
            }
            if (tabPin != null)
            {
                tabPin.Close();
                tabPin = null;
            }
            if (tabZugang != null)
            {
                tabZugang.TabPin = null;
                tabZugang.Close();
                tabZugang = null;
            }
        }

        /// <summary>
        /// update Konto and Medium records with data from input fields
        /// </summary>
        /// <returns>true if saved successfully</returns>
        private bool SaveDetails()
        {
            // Stays empty for account types without a case in the switch below; it is only written
            // for the offline, OfflineWP and PayPal cases.
            string sKtoProduktbez = "";
            mibelixKontoTyp ktoTyp;

            // Ändern des Konto-Typs von Offline- in Online-Konto erlauben

            if (Zugang.KontoDaten)
            {
                var komboItem = tabKonto.cboKontoTyp.SelectedItem as ComboBoxItem;
                // The account type comes from the Tag of the selected combo item, not from
                // `Zugang.KontoTyp`, so a type change made on the page is what gets saved.
                ktoTyp = (mibelixKontoTyp)komboItem.Tag;

                // An offline account whose newly chosen type is not one of GiroWP, Offline,
                // OfflineWP, Kreditkarte or Rechnung is treated as a switch to online, and the
                // user has to confirm it.
                if (OfflineKto &&
                        !(ktoTyp == mibelixKontoTyp.GiroWP | ktoTyp == mibelixKontoTyp.Offline |
                        ktoTyp == mibelixKontoTyp.OfflineWP | ktoTyp == mibelixKontoTyp.Kreditkarte |
                        ktoTyp == mibelixKontoTyp.Rechnung))
                {
                    if (MibelixOption.MsgBox("Möchten Sie dieses Offline-Konto in ein Online-Konto ändern und ein Institut zuordnen?",
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Lets the user pick an institute into the shared `Zugang`; answering No
                        // aborts the save without writing anything.
                        clsForms.InstitutWaehlen(Zugang);
                    }
                    else return false;
                }

                if (OfflineKto)
                {
                    // Rejects the entry only when both fields are shorter than two characters; for
                    // example, number "1" with name "Cash" passes.
                    if (tabKonto.txtKontoNummer.Text.Length < 2 && tabKonto.txtKontoName.Text.Length < 2)
                    {
                        MibelixOption.MsgBox("Bitte geben Sie eine Kontonummer oder einen Kontonamen ein!");
                        tabKonto.txtKontoNummer.Focus();
                        return false;
                    }
                }
                else if (Zugang.KontoTyp == mibelixKontoTyp.Paypal)
                {
                    if (tabKonto.txtKontoName.Text.Length < 2)
                    {
                        MibelixOption.MsgBox("Bitte geben Sie einen Kontonamen ein!");
                        tabKonto.txtKontoName.Focus();
                        return false;
                    }
                }
                else
                {
                    // Online, non-PayPal accounts need a bank code of at least five characters.
                    if (tabKonto.txtKontoBlz.Text.Length < 5)
                    {
                        MibelixOption.MsgBox("Bitte geben Sie eine korrekte Bankleitzahl ein!");
                        tabKonto.txtKontoBlz.Focus();
                        return false;
                    }
                }


                // Index 0 of the type combo counts as "no selection" and is rejected.
                if (tabKonto.cboKontoTyp.SelectedIndex == 0)
                {
                    MibelixOption.MsgBox("Bitte wählen Sie einen Kontotyp!");
                    tabKonto.cboKontoTyp.Focus();
                    return false;
                }
                // IBAN and BIC are only checked for spaces when their boxes are visible; hidden
                // boxes are still written below with whatever text they hold.
                if (tabKonto.txtIban.Visibility == Visibility.Visible)
                {
                    if (tabKonto.txtIban.Text.Contains(" "))
                    {
                        MibelixOption.MsgBox("Bitte geben Sie eine gültige IBAN (ohne Leerzeichen) ein!");
                        tabKonto.txtIban.Focus();
                        return false;
                    }
                }
                if (tabKonto.txtBic.Visibility == Visibility.Visible)
                {
                    if (tabKonto.txtBic.Text.Contains(" "))
                    {
                        MibelixOption.MsgBox("Bitte geben Sie eine gültige BIC (ohne Leerzeichen) ein!");
                        tabKonto.txtBic.Focus();
                        return false;
                    }
                }
                if (ktoTyp == mibelixKontoTyp.Bauspar)
                {
                    // Building-society accounts are refused unless the account in `User.Konten`
                    // allows the transaction code checked here.
                    if (!User.Konten.ItemByID(Zugang.KontoID).GVErlaubt("DKBUM"))
                    {
                        MibelixOption.MsgBox("Für dieses Konto wird kein Abruf von Bauspar-Umsätzen unterstützt!");
                        return false;
                    }
                }
                // Loads the account row by id; if no row matches, the save stops with a message.
                var rsData = new RecordSet("SELECT * FROM Konten WHERE ID = " + Zugang.KontoID.ToString(), User.Db);
                if (rsData.EOF)
                {
                    MessageBox.Show("Konto nicht gefunden: " + Zugang.KontoID.ToString());
                    return false;
                }

                rsData.SetValue("KontoNummer", tabKonto.txtKontoNummer.Text);
                // For PayPal the bank-code box is stored in the "Medien" column instead of
                // "BLZ_Konto".
                if (Zugang.KontoTyp == mibelixKontoTyp.Paypal)
                    rsData.SetValue("Medien", tabKonto.txtKontoBlz.Text);
                else
                {
                    rsData.SetValue("BLZ_Konto", tabKonto.txtKontoBlz.Text);

                    if (!OfflineKto)
                    {
                        // The BankID from `Zugang`, which may have been changed by the institute
                        // selection above, is only written for online accounts and only when this
                        // function is allowed.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KontoEdit_UnterkontoAendern, false))
                        {
                            rsData.SetLong("BankID", Zugang.BankID);
                        }
                    }
                }
                rsData.SetValue("KontoName", tabKonto.txtKontoName.Text);
                // Two holder names are stored in one "Name" column separated by a tab; a blank
                // second name stores just the first.
                if (String.IsNullOrWhiteSpace(tabKonto.txtKontoInhaber2.Text))
                {
                    rsData.SetValue("Name", tabKonto.txtKontoInhaber1.Text);
                }
                else
                {
                    rsData.SetValue("Name", tabKonto.txtKontoInhaber1.Text + "\t" + tabKonto.txtKontoInhaber2.Text);
                }
                rsData.SetValue("KundenID", tabKonto.txtKundenId.Text);
                rsData.SetValue("KontoWährung", tabKonto.txtWährung.Text);
                rsData.SetValue("UnterKonto", tabKonto.txtUnterkonto.Text);
                rsData.SetValue("Notiz", tabKonto.txtNotiz.Text);
                rsData.SetValue("IBAN", tabKonto.txtIban.Text);
                rsData.SetValue("BIC", tabKonto.txtBic.Text);

                rsData.SetLong("KontoTyp", (int)ktoTyp);
                switch (ktoTyp)
                {
                    case mibelixKontoTyp.Giro:
                        sKtoProduktbez = "Online-Konto";
                        break;
                    case mibelixKontoTyp.Offline:
                        sKtoProduktbez = "Offline-Konto";
                        break;
                    case mibelixKontoTyp.Wertpapierdepot:
                        sKtoProduktbez = "Wertpapierdepot";
                        break;
                    case mibelixKontoTyp.OfflineWP:
                        sKtoProduktbez = "Offline-Wertpapierdepot";
                        break;
                    case mibelixKontoTyp.Paypal:
                        sKtoProduktbez = "PayPal-Konto";
                        break;
                    case mibelixKontoTyp.Rechnung:
                        sKtoProduktbez = "Rechnungs-Konto";
                        break;
                    case mibelixKontoTyp.Bauspar:
                        sKtoProduktbez = "Bauspar-Konto";
                        break;
                    default:
                        if (ktoTyp == mibelixKontoTyp.GiroWP)
                        {
                            sKtoProduktbez = "Online- und Depot-Konto";
                        }
                        break;
                }
                // SSC accounts keep the branch text in "Medien" and their PIN in the Konten row; a
                // failure reading the PIN page is ignored and the rest is still saved.
                if (Zugang.SscKonto)
                {
                    rsData.SetValue("Medien", tabKonto.txtFiliale.Text);
                    try
                    {
                        rsData.SetValue("PIN", tabPin.pwdPin.Password);
                    }
                    catch (Exception) { }
                }
                // The product name is written for any account edited as offline, and for the types
                // Offline, OfflineWP and PayPal.
                if (OfflineKto || ktoTyp == mibelixKontoTyp.Offline | ktoTyp == mibelixKontoTyp.OfflineWP
                                    | ktoTyp == mibelixKontoTyp.Paypal)
                    rsData.SetValue("Kontoproduktbezeichnung", sKtoProduktbez);
                // The last sort entry maps to -1 and every other entry to its index plus one; with
                // five entries, index 4 gives -1 and index 0 gives 1.
                if (tabKonto.cboSort.SelectedIndex == tabKonto.cboSort.Items.Count - 1)
                    NewNr = -1;
                else
                    NewNr = tabKonto.cboSort.SelectedIndex + 1;
                if (NewNr != OldNr)
                {
                    SortChanged = true;
                }
                rsData.SetLong("Nr", NewNr);
                rsData.SetValue("Icon", tabKonto.cboIcon.Text);
                rsData.SetValue("KontoMin", tabLimits.txtMin.Text);
                rsData.SetValue("KontoMax", tabLimits.txtMax.Text);
                rsData.SetValue("AnlageGrenze", "");

                // Packs the Abruf check boxes into a bit set: transactions 1, balance 2, standing
                // orders 4, scheduled orders 8, portfolio 16, statements 32. For example,
                // transactions, balance and statements give 1+2+32 = 35.
                int iSetting = 0;
                if (tabAbfrage.chkUmsAbfrage.IsChecked.Value) iSetting++;
                if (tabAbfrage.chkSdoAbfrage.IsChecked.Value) iSetting += 2;
                if (tabAbfrage.chkDauAbfrage.IsChecked.Value) iSetting += 4;
                if (tabAbfrage.chkTerAbfrage.IsChecked.Value) iSetting += 8;
                if (tabAbfrage.chkDepAbfrage.IsChecked.Value) iSetting += 16;
                if (tabAbfrage.chkAuszug.IsChecked.Value) iSetting += 32;
                rsData.SetLong("Abruf", iSetting);

                iSetting = 0;
                // The turnus value is parsed from the text of the selected entry: in week mode
                // (index 1) from the part before the first '.', stored as a negative number, and
                // otherwise from the part before the first space.
                string s = tabAbfrage.cboAuszugTurnus.SelectedItem.ToString();
                if (tabAbfrage.cboAuszugArt.SelectedIndex == 1)
                {
                    // Wochen
                    iSetting = -MibelixProcs.StringToInt(MibelixProcs.Left(s, s.IndexOf('.')));
                }
                else
                {
                    iSetting = MibelixProcs.StringToInt(MibelixProcs.Left(s, s.IndexOf(' ')));
                }
                rsData.SetLong("AuszugTurnus", iSetting);
                // The next statement date comes from the Abruf page's own property, not from a
                // control read here.
                rsData.SetValue("AuszugNext", tabAbfrage.DatumAuszugNext);

                int flag = 0;
                // Bit 8 is set when the last-check box is unchecked, and bit 2048 when EBICS
                // signing is checked.
                if (!tabAbfrage.chkLastCheck.IsChecked.Value) flag |= 8;
                if (tabKonto.chkEbicsSignatur.IsChecked.Value) flag |= 2048;
                // 16775159 is 0xFFFFFF minus 2056 (8+2048), so only the two bits set above are
                // replaced and all other bits of the stored flags stay as they were.
                int i2 = rsData.GetLong("Flags") & 16775159; // behalte die Flags, die hier nicht verwendet werden
                rsData.SetLong("Flags", flag | i2);

                // The Konten row is written before `SaveBank` validates the access data, so a
                // false return from `SaveBank` leaves the account changes stored and the window
                // open.
                rsData.Update();

                // Only online, non-SSC, non-PayPal accounts have a bank row to update; for the
                // rest, saving the account is the whole save.
                if (!OfflineKto && !Zugang.SscKonto && (ktoTyp != mibelixKontoTyp.Paypal))
                    return SaveBank();
                else
                    return true;
            }
            else
                return SaveBank();
        }

        /// <summary>
        /// update Bank and Medium record with data from input fields
        /// </summary>
        /// <returns>true if saved successfully</returns>
        private bool SaveBank()
        {
            int i1 = 0, i = 0, j = 0;
            bool bChange = false;
            string sHbciVers;
            // Loads the bank row for `Zugang.BankID`; the values are read from and written to this
            // row without checking for an empty result.
            RecordSet rsBank = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Zugang.BankID.ToString(), User.Db);

            // Trims the text boxes themselves, so the trimmed values are both shown on the page
            // and used for the checks and writes below.
            tabZugang.txtBlz.Text = tabZugang.txtBlz.Text.Trim();
            tabZugang.txtBenutzer.Text = tabZugang.txtBenutzer.Text.Trim();
            tabZugang.txtKundenId.Text = tabZugang.txtKundenId.Text.Trim();
            tabZugang.txtUrl.Text = tabZugang.txtUrl.Text.Trim();
            // The EBICS branch needs only user id, bank code and customer id of at least two
            // characters each, writes its fields and returns; port, HBCI version and TAN settings
            // are not touched.
            if (Zugang.Modus == HbSecModus.Ebics)
            {
                if (tabZugang.txtBenutzer.Text.Length < 2 | tabZugang.txtBlz.Text.Length < 2 | tabZugang.txtKundenId.Text.Length < 2)
                {
                    MibelixOption.MsgBox("Bitte geben Sie gültige Zugangs-Daten ein!");
                    wiz.ShowPage(2);
                    tabZugang.txtBenutzer.Focus();
                    return false;
                }
                rsBank.SetValue("Bankleitzahl", tabZugang.txtBlz.Text);
                rsBank.SetValue("BankName", tabZugang.txtBankName.Text);
                rsBank.SetValue("Benutzerkennung", tabZugang.txtBenutzer.Text);
                rsBank.SetValue("Kommunikationsadresse", tabZugang.txtUrl.Text);
                rsBank.SetValue("KundenID", tabZugang.txtKundenId.Text);
                rsBank.SetValue("MediumName", tabZugang.txtMediumName.Text);
                // The security file path is stored relative, and only when the medium is a file
                // and the path box is visible.
                if (Zugang.Medium == HbMedium.File & tabZugang.txtDatei.IsVisible)
                    rsBank.SetValue("SicherheitsDatei", MibelixOption.GetRelativePath(tabZugang.txtDatei.Text));
                rsBank.SetValue("PIN", tabPin.pwdPin.Password);
                // The Camt check box is stored inverted: bit 16 is cleared when it is checked and
                // set when it is not; all other bits are kept.
                j = rsBank.GetLong("Flags");
                // XML über HKKAZ abfragen?
                if (tabAbfrage.chkCamt.IsChecked.Value)
                { // ja --> delete 16. bit
                    j = j & ~16;
                }
                else
                { // nein --> set 16. bit
                    j |= 16;
                }
                rsBank.SetLong("Flags", j);

                rsBank.Update();
                return true;
            }
            else
            {
                // Outside EBICS the access bank code must be exactly eight characters, and the
                // user id at least two.
                if (tabZugang.txtBlz.Text.Length != 8)
                {
                    MibelixOption.MsgBox("Bitte geben Sie eine gültige Bankleitzahl für den Zugang ein!");
                    wiz.ShowPage(2);
                    tabZugang.txtBlz.Focus();
                    return false;
                }
                else if (tabZugang.txtBenutzer.Text.Length < 2)
                {
                    MibelixOption.MsgBox("Bitte geben Sie eine gültige Benutzerkennung ein!");
                    wiz.ShowPage(2);
                    tabZugang.txtBenutzer.Focus();
                    return false;
                }

                // A blank customer id is filled with the user id; a customer id of one or two
                // characters is rejected.
                if (tabZugang.txtKundenId.Text.Length < 3)
                {
                    if (tabZugang.txtKundenId.Text == "")
                        tabZugang.txtKundenId.Text = tabZugang.txtBenutzer.Text;
                    else
                    {
                        MibelixOption.MsgBox("Bitte geben Sie eine gültige Kunden-ID ein!");
                        wiz.ShowPage(2);
                        tabZugang.txtKundenId.Focus();
                        return false;
                    }
                }
                if (tabZugang.txtUrl.Text.StartsWith("http://")) tabZugang.txtUrl.Text = tabZugang.txtUrl.Text.Substring(7);
                if (tabZugang.txtUrl.Text.StartsWith("https://")) tabZugang.txtUrl.Text = tabZugang.txtUrl.Text.Substring(8);
                if (tabZugang.txtUrl.Text.Contains(" ") || tabZugang.txtUrl.Text.Contains("\"") || tabZugang.txtUrl.Text.Length < 7)
                {
                    MibelixOption.MsgBox("Bitte geben Sie eine korrekte URL / IP-Adresse ein!");
                    wiz.ShowPage(2);
                    tabZugang.txtUrl.Focus();
                    return false;
                }
                else if (tabZugang.txtPort.Text.Length < 2)
                {
                    MibelixOption.MsgBox("Bitte geben Sie einen gültigen Port ein!");
                    wiz.ShowPage(2);
                    tabZugang.txtPort.Focus();
                    return false;
                }
                tabZugang.txtDatei.Text = tabZugang.txtDatei.Text.Trim();
                // Only file media outside PIN/TAN need a security file path of at least five
                // characters.
                if (Zugang.Medium == HbMedium.File && Zugang.Modus != HbSecModus.HBCIPinTan)
                {
                    if (tabZugang.txtDatei.Text.Length < 5)
                    {
                        MibelixOption.MsgBox("Bitte geben Sie einen gültigen Pfad für die Sicherheitsdatei ein!");
                        wiz.ShowPage("Zugänge / Medien");
                        tabZugang.txtDatei.Focus();
                        return false;
                    }
                }

                /// TAN-Verfahren prüfen
                if (Zugang.Modus == HbSecModus.HBCIPinTan)
                {
                    // For PIN/TAN, the access page checks the TAN method itself; on failure this
                    // form only switches to page index 3.
                    if (!tabZugang.CheckTANVerf())
                    {
                        wiz.ShowPage(3);
                        return false;
                    }
                }

                rsBank.SetValue("Bankleitzahl", tabZugang.txtBlz.Text);
                rsBank.SetValue("BankName", tabZugang.txtBankName.Text);
                rsBank.SetValue("Benutzerkennung", tabZugang.txtBenutzer.Text);
                rsBank.SetValue("Kommunikationsadresse", tabZugang.txtUrl.Text);
                rsBank.SetLong("Port", MibelixProcs.StringToInt(tabZugang.txtPort.Text));
                rsBank.SetValue("KundenID", tabZugang.txtKundenId.Text);
                if (Zugang.Modus != HbSecModus.Ebics)
                {
                    // Turns the HBCI text into a number by removing the dots, so "3.0" gives 300
                    // and "2.2" gives 220. Values outside 201 to 400 keep the stored version,
                    // which also leaves `i1` equal to `i`.
                    i1 = rsBank.GetLong("HBCIVersion");
                    sHbciVers = tabZugang.cboHbci.Text.Replace(".", "");
                    i = MibelixProcs.StringToInt(sHbciVers);
                    if (i < 201 | i > 400) i = i1;
                    rsBank.SetLong("HBCIVersion", i);
                }
                rsBank.SetValue("MediumName", tabZugang.txtMediumName.Text);

                // Mode and key length are taken from the `...Neu` fields of `Zugang`, which hold
                // the values chosen on the page, not the loaded ones.
                rsBank.SetLong("SicherheitsModus", (int)Zugang.ModusNeu);
                rsBank.SetLong("KeyLen", Zugang.KeyLenNeu);
                if (Zugang.Modus != HbSecModus.HBCIPinTan)
                {
                    if (Zugang.Medium == HbMedium.File)
                    {
                        // File paths are stored relative, while chip-card entries are stored as
                        // typed; PIN/TAN writes neither.
                        rsBank.SetValue("SicherheitsDatei", MibelixOption.GetRelativePath(tabZugang.txtDatei.Text));
                    }
                    else if (Zugang.Medium == HbMedium.Chipcard)
                    {
                        rsBank.SetValue("SicherheitsDatei", tabZugang.txtDatei.Text);
                    }
                }
                // 16777155 is 0xFFFFFF minus 60 (4+8+16+32), so those four bits are cleared first,
                // and 8, 16 and 32 are then set again from the check boxes below.
                j = rsBank.GetLong("Flags") & 16777155;
                // Konten autom. einrichten?
                if (!tabZugang.chkKontenAuto.IsChecked.Value)
                {
                    j |= 8;
                }
                // XML über HKKAZ abfragen?
                if (!tabAbfrage.chkCamt.IsChecked.Value)
                {
                    j |= 16;
                }
                // optic chip tan usb
                if (tabZugang.chkOpticChipTanUSB.IsChecked.Value)
                {
                    j |= 32;
                }
                rsBank.SetLong("Flags", j);
                
                rsBank.SetValue("PIN", tabPin.pwdPin.Password);
                if (Zugang.Modus == HbSecModus.HBCIPinTan)
                {
                    if (tabZugang.cboTANVerf.SelectedIndex > -1)
                    {
                        string sTAN;
                        // Only the first three characters of the chosen TAN method text are
                        // stored; shorter text is stored whole.
                        sTAN = tabZugang.cboTANVerf.Text.Length < 3 ? tabZugang.cboTANVerf.Text : tabZugang.cboTANVerf.Text.Substring(0, 3);
                        rsBank.SetValue("TANVerfahren", sTAN);

                        rsBank.SetValue("TANMediumBez", tabZugang.txtTANMediumBez.Text);
                    }
                }

                rsBank.Update();
                rsBank.Close();

                // When the stored HBCI version changed, the user is offered a refresh of the bank
                // parameters for this bank id after the row is saved.
                if (i1 != i)
                {
                    if (MibelixOption.MsgBox("Die HBCI-Version wurde geändert. Deshalb sollten nun die Bankparameter aktualisiert werden.",
                                "HBCI-Version", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        clsHbciAdmin.HbciAdmin("Param", Zugang.BankID, false);
                }
                // Resets the access page's change marker once the row has been saved.
                tabZugang.TANChanged = false;
                if (bChange)
                {
                    if (MibelixOption.MsgBox("Die Benutzerkennung wurde geändert. Die Benutzerkennung muss auch auf der Chipkarte geändert werden, sonst ist der Zugriff nicht mehr möglich!\n" +
                                    "Möchten Sie jetzt die Chipkarten-Verwaltung starten?",
                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        clsHbciAdmin.StartChipVerwaltung();
                }
                return true;
            }
        }

        /// <summary>
        /// Shows the stored limits on the Limits page; an empty value stays empty, and any other
        /// value is formatted as an amount by `FormatBetragOut`.
        /// </summary>
        private void ZeigeKontoLimit(RecordSet rsKonto)
        {
            string s;
            s = rsKonto.GetValue("KontoMin");
            if (s == "")
                tabLimits.txtMin.Text = s;
            else
                tabLimits.txtMin.Text = MibelixProcs.FormatBetragOut(s);
            s = rsKonto.GetValue("KontoMax");
            if (s == "")
                tabLimits.txtMax.Text = s;
            else
                tabLimits.txtMax.Text = MibelixProcs.FormatBetragOut(s);
        }

        /// <summary>
        /// Prepares the PIN page: it sets the button caption for file or chip-card media, loads the
        /// PIN from the Konten row for SSC accounts and from the bank row otherwise, and for
        /// PIN/TAN hides the button and lets the access page show the TAN methods.
        /// </summary>
        private void zeigePinTan(RecordSet rsKonto, RecordSet rsBank)
        {
            string sType;
            if (Zugang.Modus == HbSecModus.HBCIPinTan) sType = "PIN und TANs ";
            else
            {
                sType = "PIN ";
                if (Zugang.Medium == HbMedium.File) tabPin.cmdPin.Content = "PIN der Sicherheitsdatei ändern";
                else tabPin.cmdPin.Content = "PIN der Chipkarte ändern";
            }

            // The PIN box is cleared first, so nothing from an earlier value stays if the row read
            // gives nothing.
            tabPin.pwdPin.Password = "";
            if (Zugang.SscKonto)
            {
                tabPin.pwdPin.Password = rsKonto.GetValue("PIN");
            }
            else
            {
                tabPin.pwdPin.Password = rsBank.GetValue("PIN");
            }
            if (Zugang.Modus == HbSecModus.HBCIPinTan)
            {
                tabPin.cmdPin.Visibility = Visibility.Hidden;
                tabZugang.zeigeTANVerfahren(rsBank);
            }
            else
            {
                if (Zugang.SscKonto) tabPin.cmdPin.Visibility = Visibility.Hidden;
                else tabPin.cmdPin.Visibility = Visibility.Visible;
            }
        }

        private void InitSUI()
        {
        }
        #region overrides

        /// <summary>
        /// read data for BankDaten (if BankID > 0) and Konten and init windows
        /// </summary>
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            // `mbLoaded` is false while the pages are being filled and becomes true at the very
            // end.
            mbLoaded = false;
            tabZugang.BankChanged = false;
            /// Konto- und Bank-Daten einlesen
            RecordSet rsBank = new RecordSet();
            RecordSet rsKonto = new RecordSet();
            if (Zugang.BankID > 0)
            {
                // A missing bank row only shows a message; loading goes on with the empty record
                // set.
                if (!clsDb.SucheBankByID(Zugang.BankID, rsBank))
                {
                    MibelixOption.MsgBox("Bank mit ID = " + Zugang.BankID.ToString() + " nicht gefunden", "KontoEdit_Load");
                }
            }
            if (Zugang.KontoID > 0)
            {
                clsDb.SucheKontoByID(Zugang.KontoID, rsKonto);
                // Keeps the loaded sort number so that `SaveDetails` can tell whether it changed.
                OldNr = rsKonto.GetLong("Nr");
                SortChanged = false;
            }
            /// SSC-Konto
            Zugang.SscKonto = false;
            if (Zugang.KontoDaten)
            {
                if (rsKonto.GetLong("OnlineKonto") == 99)
                {
                    Zugang.SscKonto = true;
                    Zugang.Modus = HbSecModus.SSCSec;
                }
            }
            else
            {
                // In access-only mode the page's delete-medium control is hidden.
                tabZugang.delMedium.Visibility = Visibility.Collapsed;
            }
            // For PIN/TAN and HBCI chip modes, the page's medium-init and key controls are hidden.
            if (Zugang.Modus == HbSecModus.HBCIPinTan |
                Zugang.Modus == HbSecModus.HBCIChip)
            {
                tabZugang.iniMedium.Visibility = Visibility.Collapsed;
                tabZugang.blockkeys.Visibility = Visibility.Collapsed;
                tabZugang.bankkeys.Visibility = Visibility.Collapsed;
            }
            /// Tab Abruf
            tabAbfrage.ZeigeKontoAbruf(rsKonto, rsBank, Zugang.Modus, Zugang.KontoTyp);

            // Access data is only loaded for non-SSC accounts with a bank id, which matches when
            // `pInitForm` adds the access page.
            if (!Zugang.SscKonto && Zugang.BankID > 0)
            {
                if (ShowZugang)
                {
                    this.Title = "Zugangsdaten ändern";
                    tabZugang.headerMedienListe.Title = "Sicherheitsmedium";
                    tabZugang.headerMediumDaten.Title = "Daten des Sicherheitsmediums";
                }
                // Media are filled from the account row before the bank's access data is shown.
                tabZugang.FillMedien(rsKonto);
                tabZugang.ZeigeZugang(Zugang.BankID, rsBank);
            }

            /// Tab Konto-Daten
            tabKonto.ZeigeDetailsKonto(rsKonto, rsBank, Zugang.KontoTyp, Zugang.SscKonto, OfflineKto);

            /// Tab PIN
            tabPin.zeigePin();
            /// 
            /// Tabs Limit
            /// 
            ZeigeKontoLimit(rsKonto);

            // `ShowPinTan` opens page index 3, while `ShowAbfrage` opens the Abruf page by its
            // title.
            if (ShowPinTan)
                wiz.ShowPage(3);
            else if (ShowAbfrage)
                wiz.ShowPage("Abruf");

            mbLoaded = true;
        }

        /// <summary>
        /// Releases the pages even when the window is closed without using the wizard buttons.
        /// </summary>
        private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
        {
            CloseAll();
        }

        #endregion
    }
}
