/*
 * Collects, checks and stores one payment in a WPF user control. The control handles transfers,
 * standing and scheduled orders, direct debits, rebookings, foreign transfers, offline bookings
 * and split bookings. The host must call Init with a database connection, categories, accounts and
 * images before use. Changing Modus or setting Typ runs Refresh, which shows or hides rows,
 * buttons and captions and sets the mbTurnusVisible and mbLastschrift flags that CheckInhalt reads
 * later. The send, save, split, clear and category actions reach the host through the ButtonClick
 * event. Payee lookups read the Empfänger and Zahlungen tables, and SaveEmpf writes to both.
 * Between unload and the next load, field values are parked in the static clsOffeneZahlung, while
 * foreign instruction keys live in the shared Global.AuslandWeisung array.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Sepa;
using static Mibelix.Banco.Grids.Global;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Interaction logic for MibelixZahlform.xaml
    /// </summary>
    public partial class MibelixZahlform : UserControl
    {
        #region Properties und Enums
        /// <summary>
        /// Form modes. The numbers matter: CheckInhalt requires an ordering account for values 0
        /// through 7, and Refresh resets the currency to EUR for values up to Umbuch. The aliases
        /// below share a value with their base member, so for example sepa is Ausland and all is
        /// Sammel, and no comparison can tell them apart.
        /// </summary>
        public enum MibelixZahlModus
        {
            Ueberw = 0,
            Dauer = 1,
            Termin = 2,
            Last = 3,
            Umbuch = 4,
            Echtzeit = 5,
            Ausland = 7,
            Offline = 10,
            Split = 20,
            Wiederk = 30,
            EmpfZahl = 50,
            Sammel = 55,     // Zahlung per Sammler senden
            SAMassen = 60,   // Massenzahlung erstellen
            Rechnung = 70,
            Freischalt = 99,
            // Namen der Aufrufer für dieselben Modi
            Ueberweisung = Ueberw, ueberweisung = Ueberw, ZAHLUNG_ERFASSEN = Ueberw, neu = Ueberw,
            IPZ = Echtzeit,
            DAuftrag = Dauer, dauer = Dauer, Terminueberweisung = Dauer,
            TUeberweisung = Termin, termin = Termin, Termingeldanlage = Termin,
            Lastschrift = Last, last = Last,
            Umbuchung = Umbuch, umbuchen = Umbuch, UMBUCHUNG_ERFASSEN = Umbuch,
            AuslandsUeberweisung = Ausland, Auslandsueberw = Ausland, sepa = Ausland,
            buchung = Offline, lladen = Offline,
            ManuelleTermingeldanlage = Wiederk,
            all = Sammel,
            Rech = Rechnung
        }

        /// <summary>
        /// Payment kind within a mode. Last is the generic debit. LastBasis, LastCor1 and
        /// LastFirmen are the debit variants that the Modus setter keeps and that
        /// zeigeLastschriftArt shows. Aliases share values, so SEPA equals LastBasis and Expense
        /// equals Last.
        /// </summary>
        public enum MibelixZahlTyp
        {
            Gut = 0,
            Last = 1,
            Umb = 2,
            LastBasis = 3,
            LastCor1 = 4,
            LastFirmen = 5,
            // Namen der Aufrufer für dieselben Typen
            Ueb = Gut, Gutschrift = Gut, Einzahlung = Gut, Income = Gut,
            Lastschrift = Last, Abbuchung = Last, Auszahlung = Last, Expense = Last,
            Umbuchung = Umb,
            SEPA = LastBasis, sepalastschrift = LastBasis,
            SEPAKopf = LastCor1, HKDSC = LastCor1,
            SEPAB2B = LastFirmen, sepabankeinzug = LastFirmen
        }

        /// <summary>
        /// Main connection handed over by Init. Every Empfänger, Zahlungen and Konten query here
        /// runs on it, so no lookup or save works before Init.
        /// </summary>
        private Connection mDbConn;
        /// <summary>
        /// Second connection, opened by OpenBLZDb on the bank code file. It feeds the IBAN and BIC
        /// autocomplete and the bank list behind the BIC button.
        /// </summary>
        private Connection mBLZConn;
        /// <summary>
        /// Record set bound to whichever grid was filled last, the account grid or the bank grid.
        /// Each ShowKonten or BIC-button call replaces it.
        /// </summary>
        private Db.RecordSet mRsGrid = null;
        /// <summary>
        /// Current mode. Set it through the Modus property so that Refresh and FillTurnus run.
        /// FillEmpfById assigns the field directly and then calls only Refresh.
        /// </summary>
        private MibelixZahlModus mModus;
        /// <summary>
        /// Current payment kind. The Modus setter may overwrite it: Gut for transfer, standing and
        /// scheduled orders, and LastBasis for debits that have no variant yet. mnuLastArt_Click
        /// changes it without calling Refresh.
        /// </summary>
        private MibelixZahlTyp mTyp;
        /// <summary>
        /// Set by Refresh while the interval and date row is shown. The date checks in CheckInhalt
        /// and the Manuell property only take effect while it is true.
        /// </summary>
        private bool mbTurnusVisible = false;
        /// <summary>
        /// Set by Refresh for debit layouts. CheckInhalt then runs CheckLastschrift instead of the
        /// foreign-transfer checks.
        /// </summary>
        private bool mbLastschrift = false;
        /// <summary>
        /// Page hosting the form. Refresh reads it only in Offline and Freischalt mode: on the
        /// offline page the amount box gets Offline, which lets the Betrag setter keep a minus
        /// sign.
        /// </summary>
        private Mibelix.Banco.Option.MibelixOption.mibelixPages mPage;
        /// <summary>
        /// True after the user edits the amount or the purpose. The Betrag and Vwz setters clear it
        /// again after they write the box, so filling the form from code does not count as a user
        /// change.
        /// </summary>
        private bool mUserChanged = false;
        private int mKategorie;
        /// <summary>
        /// ID of the payee in the Empfänger table. 0 means none known, and SaveEmpf then searches
        /// by IBAN or name and may insert a new row.
        /// </summary>
        private int mEmpfID = 0;
        /// <summary>
        /// ID of the Zahlungen row loaded with the payee. SaveEmpf prefers it over the payee ID
        /// when it picks the template row to update, and stores the saved row's ID back here.
        /// </summary>
        private int mZahlID = 0;
        /// <summary>
        /// Ordering account. 0 means none chosen, which CheckInhalt rejects for mode values 0
        /// through 7.
        /// </summary>
        private int mKontoId;
        /// <summary>
        /// Target account of an offline rebooking, set from the autocomplete, the account grid or
        /// FillOfflineUmbKonto.
        /// </summary>
        private int mUmbID = 0;
        private MibelixKategorien mKats;
        private MibelixKonten mKonten;
        /// <summary>
        /// Payee bank name and place. They come from autocomplete entries, the bank code selection
        /// or the stored payee, and SaveEmpf writes them to the Empfänger row.
        /// </summary>
        private string mEmpfBankName = "";
        private string mEmpfBankOrt = "";
        /// <summary>
        /// Set by CheckAutoEPay from the first entry of the E.Pay IBAN list.
        /// </summary>
        private string mAutoEPayIban = "";
        /// <summary>
        /// Creditor ID behind the GlaeubigerId property. CheckLastschrift fills it per account when
        /// it is blank.
        /// </summary>
        private string mGlaeubigerID = "";
        /// <summary>
        /// Read from an option in Init. When false, Refresh switches the name autocomplete off in
        /// every mode.
        /// </summary>
        private bool mbAutoComplete = true;
        private bool mAuslandAUPErlaubt = false;

        /// <summary>
        /// Signature of ButtonClick. The ID is the category ID for "KatChanged" and 0 for every
        /// other key. This control always passes an empty reserve string.
        /// </summary>
        public delegate void ButtonClickEventHandler(string Key, int ID, string Reserve);
        public event ButtonClickEventHandler ButtonClick;
        #endregion

        /// <summary>
        /// Both date pickers start at the current date and time, so UserControl_Loaded resets them
        /// only if the execution date has been cleared in between. The discount hook is attached
        /// here so that a discount picked in the amount box reaches the purpose text.
        /// </summary>
        public MibelixZahlform()
        {
            InitializeComponent();
            dtpAusfDatum.SelectedDate = DateTime.Now;
            dtpDatumBis.SelectedDate = DateTime.Now;
            txtBetrag.SkontoAbzug += txtBetrag_SkontoAbzug;
        }

        /// <summary>
        /// Forwards the discount percentage from the amount box to pVwzZeigeSkonto, which appends a
        /// discount note to the purpose.
        /// </summary>
        private void txtBetrag_SkontoAbzug(string skonto)
        {
            pVwzZeigeSkonto(skonto);
        }

        /// <summary>
        /// Marks the exception as handled so that the dispatcher keeps running, then shows the full
        /// exception text including the stack trace.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            string sMessage = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(sMessage, "WPF Zahlform", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Handles a pick from the name autocomplete, with three cases. Offline rebooking takes
        /// only the target account's name, IBAN, BIC and ID. Foreign mode reloads the whole payee
        /// from the database through FillEmpfById. Every other mode copies the stored template from
        /// the entry and reports through FocusHandled that focus is already on the amount.
        /// </summary>
        private void txtName_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            try
            {
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    // The picked entry is an account, not a payee, so its ID goes into mUmbID and
                    // mEmpfID stays as it was.
                    txtName.Text = e.Name;
                    txtIBAN.Text = e.IBAN;
                    txtBIC.Text = e.BIC;
                    mUmbID = e.ID;
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    // Only the IDs are used here, because the foreign data (addresses, order
                    // string) comes from the Empfänger and Zahlungen rows, not from the entry.
                    FillEmpfById(e.ID, e.ZahlId);
                }
                else
                {
                    // Written straight into the amount box, so the Betrag setter's normalization
                    // does not apply. The box's own TextChanged filter still strips characters
                    // that are not allowed.
                    txtBetrag.Text = e.Betrag;
                    txtIBAN.Text = e.IBAN;
                    txtBIC.Text = e.BIC;
                    Vwz = e.Vwz;
                    txtNotiz.Text = e.Notiz;
                    txtReferenz.Text = e.Ref;
                    txtTextSchl.Text = e.TextSchl;
                    // Goes through the property, which splits the tab-separated reference, mandate
                    // date and sequence into their three fields.
                    MandatsRef = e.MandRef;
                    mEmpfID = e.ID;
                    mZahlID = e.ZahlId;
                    mKategorie = e.KatId;
                    // Requires the categories from Init. With mKats still null this call throws,
                    // and the catch below shows the exception.
                    txtKategorie.Text = mKats.NameByID(mKategorie);
                    txtBetrag.Skonto = e.Skonto;
                    mEmpfBankName = e.BankName;
                    mEmpfBankOrt = e.Ort;
                    txtBetrag.SetFocus();
                    FocusHandled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Name_EntrySelected");
            }
        }

        #region Properties
        /// <summary>
        /// Execution date as a string converted with MibelixProcs.ConvDate2Hbci, or empty when no
        /// date is picked. The setter converts such a string back with ConvHbci2Date.
        /// </summary>
        public string AusfDatum
        {
            get
            {
                if (!dtpAusfDatum.SelectedDate.HasValue)
                    return "";
                else
                    return MibelixProcs.ConvDate2Hbci(dtpAusfDatum.SelectedDate.Value);
            }
            set { dtpAusfDatum.SelectedDate = MibelixProcs.ConvHbci2Date(value); }
        }

        public bool AuslandAUPErlaubt
        {
            get { return mAuslandAUPErlaubt; }
            set
            {
                value = false;      // Funktion noch nicht vollständig vorhanden
                mAuslandAUPErlaubt = value;
                if (value && mModus == MibelixZahlModus.Ausland)
                {
                    grdAuslandAUP.Visibility = Visibility.Visible;
                }
                else
                {
                    grdAuslandAUP.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// True only while the AUP area is visible and its box is checked. The DTAZV property uses
        /// this value both when building and when parsing, to choose between HKAUP XML and the
        /// DTAZV record.
        /// </summary>
        public bool AuslandAUP
        {
            get { return grdAuslandAUP.Visibility == Visibility.Visible && (chkAuslandAUP.IsChecked.Value); }
            set { chkAuslandAUP.IsChecked = value; }
        }

        /// <summary>
        /// Returns a normalized amount, not the raw text: the box is parsed with BetragWert and
        /// formatted again with Betrag2String. An empty or blank box gives an empty string.
        /// </summary>
        public string Betrag
        {
            get
            {
                if (String.IsNullOrWhiteSpace(txtBetrag.Text))
                {
                    return "";
                }
                else
                {
                    double Betrag = MibelixProcs.BetragWert(txtBetrag.Text);
                    return MibelixProcs.Betrag2String(Betrag);
                }
            }
            set
            {
                // A blank value empties the box and skips the normalization below.
                if (String.IsNullOrWhiteSpace(value))
                {
                    txtBetrag.Text = "";
                }
                else
                {
                    // Incoming amounts keep only digits and separators, and in the offline form also the minus
                    // sign. A point with no comma is taken as the decimal sign: "12.50" becomes "12,50".
                    var s = Regex.Replace(value, txtBetrag.Offline ? @"[^0-9.,\-]" : @"[^0-9.,]", string.Empty);
                    // Only a point with no comma is rewritten. "1.234,56" contains both, so it
                    // reaches FormatBetragOut unchanged.
                    if (s.Contains('.') && !s.Contains(','))
                    {
                        s = s.Replace('.', ',');
                    }
                    txtBetrag.Text = MibelixProcs.FormatBetragOut(s);
                }
                // Reset after the Text assignment, because that assignment raises
                // txtBetrag_TextChanged, which sets the flag to true.
                mUserChanged = false;
            }
        }

        /// <summary>
        /// Prüft, ob im Zwischenspeicher E.Pay-Kontodaten stehen und fragt ggf. nach deren Übernahme
        /// </summary>
        /// <returns>True, wenn die E.Pay-Funktion gestartet wurde, sonst False</returns>
        public bool CheckAutoEPay()
        {
            // Nothing happens unless the E.Pay option flag is set and ScanAutoEPay finds data. A
            // No answer also returns false.
            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.flgOptAllowEPay))
            {
                MibelixEPay EPay = new MibelixEPay();
                if (EPay.ScanAutoEPay())
                {
                    MessageBoxResult r = MibelixOption.MsgBox("In der Zwischenablage wurden Kontodaten gefunden. Möchten Sie jetzt die E.Pay-Funktion starten, um diese Daten ins Zahlungsformular zu übernehmen?", "E.Pay: Kontodaten gefunden", MessageBoxButton.YesNo, MibelixOption.mibelixFlags.flgOptAllowEPay);
                    if (r == MessageBoxResult.Yes)
                    {
                        ShowEPay(EPay);
                        // Kept from the first item of the dialog's IBAN list once the dialog has
                        // closed.
                        mAutoEPayIban = EPay.cboIBAN.Items[0].ToString();
                        EPay = null;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the foreign order text from the form, in Ausland mode only. Any other mode, and
        /// any exception while building, gives an empty string. Amount, currency, IBAN, BIC and
        /// purpose come from the main fields, the ordering account from mKonten by mKontoId, and
        /// the addresses from the ausland sub-control.
        /// </summary>
        public string DTAZV
        {
            get
            {
                try
                {
                    if (mModus == MibelixZahlModus.Ausland)
                    {
                        MibelixDTAZVDaten d = new MibelixDTAZVDaten();
                        d.Betrag.Wert = this.Betrag;
                        d.Betrag.Waehrung = this.Währung;
                        d.GegenKonto.IBAN = this.EmpfKontoNr;
                        d.GegenKonto.BIC = this.EmpfBLZ;
                        // Vwz already joins the purpose lines with tabs, so the whole purpose goes
                        // in as a single entry.
                        d.VWZ.Add(this.Vwz);
                        if (mKonten != null)
                        {
                            // With no accounts or an unknown mKontoId, the ordering account and
                            // the ordering party's name stay unset in the order.
                            var KontoDaten = mKonten.ItemByID(mKontoId);
                            if (KontoDaten != null)
                            {
                                d.Konto.IBAN = KontoDaten.IBAN;
                                d.Konto.BIC = KontoDaten.BIC;
                                d.Konto.BLZ = KontoDaten.BLZ_Konto;
                                d.Konto.Nummer = KontoDaten.KontoNummer;
                                d.Konto.Waehrung = KontoDaten.KontoWährung;
                                // Tabs are removed from the account holder's name before it goes
                                // into the order.
                                d.Auftraggeber.Name = KontoDaten.Inhaber.Replace("\t", "");
                            }
                        }

                        // SelectedDate.Value throws when no execution date is picked. The catch
                        // below then makes the whole result an empty string.
                        d.AusfDatum = dtpAusfDatum.SelectedDate.Value;
                        d.Empfaenger.Name = this.txtName.Text;
                        d.Empfaenger.Strasse = this.ausland.txtAusEmpfStr.Text;
                        d.Empfaenger.Ort = this.ausland.txtAusEmpfOrt.Text;
                        d.Empfaenger.Land = this.ausland.txtAusEmpfLand.Text;

                        d.GegenBank.Name = this.ausland.txtAusBankNam.Text;
                        d.GegenBank.Strasse = this.ausland.txtAusBankStr.Text;
                        d.GegenBank.Ort = this.ausland.txtAusBankOrt.Text;
                        d.GegenBank.Land = this.ausland.txtAusBankLand.Text;

                        d.Auftraggeber.Strasse = this.ausland.txtAusAuftStr.Text;
                        d.Auftraggeber.Ort = this.ausland.txtAusAuftOrt.Text;
                        // The ordering party's country is always written as "DE", whatever account
                        // is used.
                        d.Auftraggeber.Land = "DE";

                        // Only the first two characters of the fee text go into the order, and the
                        // setter finds the menu entry again by this prefix. A text of one
                        // character or less gives an empty code.
                        if (this.ausland.txtAusEntgelt.Text.Length > 1)
                            d.Entgelt = this.ausland.txtAusEntgelt.Text.Substring(0, 2);
                        else
                            d.Entgelt = "";
                        // Same two-character rule for the payment type.
                        if (this.ausland.txtAusZahlungsart.Text.Length > 1)
                            d.Zahlungsart = this.ausland.txtAusZahlungsart.Text.Substring(0, 2);
                        else
                            d.Zahlungsart = "";
                        // The instruction keys are read from indexes 1 to 4 of the static
                        // Global.AuslandWeisung array. The setter and Clear write the same array,
                        // so it holds whatever was loaded or cleared last.
                        d.ZahlungsartCls.Weisungsschluessel1 = Global.AuslandWeisung[1];
                        d.ZahlungsartCls.Weisungsschluessel2 = Global.AuslandWeisung[2];
                        d.ZahlungsartCls.Weisungsschluessel3 = Global.AuslandWeisung[3];
                        d.ZahlungsartCls.Weisungsschluessel4 = Global.AuslandWeisung[4];
                        d.ZahlungsartCls.Zusatz = Global.AuslandZusatz;
                        // HKAUP XML when AUP is active, otherwise the DTAZV text. The setter must
                        // see the same AuslandAUP value to parse what this produced.
                        if (AuslandAUP)
                        {
                            MibelixHKAUP HKAUP = new MibelixHKAUP(d);
                            return HKAUP.GenerateXML();
                        }
                        else
                        {
                            MibelixDTAZV dtazv = new MibelixDTAZV(d);
                            return dtazv.DTAZV;
                        }
                    }
                    return "";
                }
                catch
                {
                    return "";
                }
            }
            // Reverse of the getter: fills the form from a stored order string. An empty value
            // changes nothing. A parse exception is swallowed, which leaves any fields already
            // filled before the failure as they are.
            set
            {
                try
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        MibelixDTAZVDaten d1;
                        if (AuslandAUP)
                        {
                            MibelixHKAUP HKAUP = new MibelixHKAUP(value);
                            d1 = HKAUP.Auftrag;
                        }
                        else
                        {
                            MibelixDTAZV DTAZV = new MibelixDTAZV(value, false);
                            d1 = DTAZV.Data;
                        }
                        // Nothing is filled when the parser yields no data.
                        if (d1 != null)
                        {
                            // Amount and purpose go through their setters, so the amount is
                            // normalized and mUserChanged is cleared.
                            Betrag = d1.Betrag.Wert;
                            Währung = d1.Betrag.Waehrung;
                            EmpfKontoNr = d1.GegenKonto.IBAN;
                            EmpfBLZ = d1.GegenKonto.BIC;
                            // Purpose lines come back tab-joined and trimmed, and the Vwz setter
                            // decides whether the tabs become spaces or line breaks.
                            Vwz = d1.VWZ.GetAll('\t').Trim();
                            // An execution date in the past is replaced by today, so reloading an
                            // old order never preselects a past date.
                            if (d1.AusfDatum < DateTime.Today)
                            {
                                dtpAusfDatum.SelectedDate = DateTime.Today;
                            }
                            else
                            {
                                dtpAusfDatum.SelectedDate = d1.AusfDatum;
                            }
                            ausland.txtAusBankNam.Text = d1.GegenBank.Name;
                            ausland.txtAusBankStr.Text = d1.GegenBank.Strasse;
                            ausland.txtAusBankOrt.Text = d1.GegenBank.Ort;
                            ausland.txtAusBankLand.Text = d1.GegenBank.Land;
                            ausland.txtAusEmpfStr.Text = d1.Empfaenger.Strasse;
                            ausland.txtAusEmpfOrt.Text = d1.Empfaenger.Ort;
                            ausland.txtAusEmpfLand.Text = d1.Empfaenger.Land;
                            ausland.txtAusAuftStr.Text = d1.Auftraggeber.Strasse;
                            ausland.txtAusAuftOrt.Text = d1.Auftraggeber.Ort;
                            // Selects the first menu entry whose header starts with the stored fee
                            // code. With no match the box keeps its previous text.
                            foreach (MenuItem m in ausland.txtAusEntgelt.ContextMenu.Items)
                            {
                                if (m.Header.ToString().StartsWith(d1.Entgelt))
                                {
                                    ausland.txtAusEntgelt.Text = m.Header.ToString();
                                    break;
                                }
                            }
                            // Same prefix match for the payment type.
                            foreach (MenuItem m in ausland.txtAusZahlungsart.ContextMenu.Items)
                            {
                                if (m.Header.ToString().StartsWith(d1.Zahlungsart))
                                {
                                    ausland.txtAusZahlungsart.Text = m.Header.ToString();
                                    break;
                                }
                            }
                            // Writes the parsed instruction keys into the shared Global array,
                            // where the getter reads them back.
                            Global.AuslandWeisung[1] = d1.ZahlungsartCls.Weisungsschluessel1;
                            Global.AuslandWeisung[2] = d1.ZahlungsartCls.Weisungsschluessel2;
                            Global.AuslandWeisung[3] = d1.ZahlungsartCls.Weisungsschluessel3;
                            Global.AuslandWeisung[4] = d1.ZahlungsartCls.Weisungsschluessel4;
                            Global.AuslandZusatz = d1.ZahlungsartCls.Zusatz.Trim();
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Reads and writes the BIC box directly. CheckIban may replace its value with the BIC
        /// derived from a German IBAN.
        /// </summary>
        public string EmpfBLZ
        {
            get { return txtBIC.Text; }
            set { txtBIC.Text = value; }
        }

        public int EmpfID
        {
            get { return mEmpfID; }
            set { mEmpfID = value; }
        }

        /// <summary>
        /// Text of the IBAN box. CheckIban, CheckInhalt and SaveEmpf treat it as an IBAN, for
        /// example by testing the "DE" prefix.
        /// </summary>
        public string EmpfKontoNr
        {
            get { return txtIBAN.Text; }
            set { txtIBAN.Text = value; }
        }

        /// <summary>Vorgaben aus dem XAML (Kaufseite): Empfänger-BIC/BLZ, -Name, -IBAN/Konto.</summary>
        public string GesetzBlz { get { return EmpfBLZ; } set { EmpfBLZ = value; } }
        public string GesetzName { get { return EmpfName; } set { EmpfName = value; } }
        public string GesetzKontoNr { get { return EmpfKontoNr; } set { EmpfKontoNr = value; } }

        /// <summary>Höchstlänge des Verwendungszwecks.</summary>
        public int VerwendungMaxLen { get { return txtVwz.MaxLength; } set { txtVwz.MaxLength = value; } }

        /// <summary>Im XAML der Kaufseite gesetzt; das Formular wertet beide nicht aus.</summary>
        public int Zahlungsart { get; set; }
        public int EckPunkt { get; set; }

        public string EmpfName
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        /// <summary>
        /// Last execution date as a converted string. It is given only while the end-date picker is
        /// checked and holds a date, otherwise the result is empty.
        /// </summary>
        public string EndDatum
        {
            get
            {
                if (dtpDatumBis.IsChecked)
                {
                    if (dtpDatumBis.SelectedDate == null)
                        return "";
                    else
                        return MibelixProcs.ConvDate2Hbci(dtpDatumBis.SelectedDate.Value);
                }
                else
                {
                    return "";
                }
            }
            // Only an 8-character value sets and checks the end date. Any other length, including
            // empty, unchecks the picker and leaves its stored date alone.
            set
            {
                if (value.Length == 8)
                {
                    dtpDatumBis.SelectedDate = MibelixProcs.ConvHbci2Date(value);
                    dtpDatumBis.IsChecked = true;
                }
                else
                    dtpDatumBis.IsChecked = false;
            }
        }

        public string EndToEndId
        {
            get { return txtReferenz.Text; }
            set { txtReferenz.Text = value; }
        }

        /// <summary>
        /// Stores any value, but the label shows it only when SepaCheck accepts it as a creditor
        /// ID; otherwise the label shows a placeholder text. CheckLastschrift tests the stored
        /// value, not the label.
        /// </summary>
        public string GlaeubigerId
        {
            get { return mGlaeubigerID; }
            set
            {
                mGlaeubigerID = value;
                if (SepaCheck.CheckGlaubigerID(value))
                    tbGID.Text = value;
                else
                    tbGID.Text = "noch keine ID gewählt";
            }
        }

        /// <summary>
        /// Setting false shows the gridGVNotAllowed overlay, and setting true hides it.
        /// </summary>
        public bool GVErlaubt
        {
            get { return true; }
            set
            {
                if (value)
                {
                    gridGVNotAllowed.Visibility = Visibility.Hidden;
                }
                else
                {
                    gridGVNotAllowed.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Also shows the category's name, but only once Init has supplied mKats. Before that only
        /// the ID is stored.
        /// </summary>
        public int Kategorie
        {
            get { return mKategorie; }
            set
            {
                mKategorie = value;
                if (mKats != null)
                    txtKategorie.Text = mKats.NameByID(mKategorie);
            }
        }

        /// <summary>
        /// Setting the account has three effects. In offline rebooking it picks the first other
        /// offline account as target. In foreign mode it copies the account's street and place into
        /// the ordering party fields. It shows the gridBuchNotAllowed overlay unless the user holds
        /// the release right for this account. The field is assigned first, because
        /// FillOfflineUmbKonto excludes the new mKontoId from the targets.
        /// </summary>
        public int KontoId
        {
            get { return mKontoId; }
            set
            {
                mKontoId = value;
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    // mKonten is dereferenced in both of these modes, so Init must have run before
                    // the account is set.
                    if (mKonten.Items.Count > 0)
                        FillOfflineUmbKonto(0);
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    if (mKonten.Items.Count > 0)
                        FillAuslandAuftraggeber(value);
                }
                // The rights check runs in every mode, after the mode-specific filling.
                if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.rgtGVFreigeben, mKontoId))
                {
                    gridBuchNotAllowed.Visibility = Visibility.Hidden;
                }
                else
                {
                    gridBuchNotAllowed.Visibility = Visibility.Visible;
                    gridGVNotAllowed.Background = this.Background;
                }
            }
        }

        /// <summary>
        /// Packs the reference, the mandate date and the sequence into one tab-separated string,
        /// for example "R1\t&lt;date&gt;\tSEQ". With no mandate date the middle part is empty. The
        /// result is never empty, since it always holds two tabs.
        /// </summary>
        public string MandatsRef
        {
            get
            {
                string sDat = "";
                if (dtpMandat.SelectedDate.HasValue)
                {
                    sDat = MibelixProcs.ConvDate2Hbci(dtpMandat.SelectedDate.Value);
                }
                return txtMandatsRef.Text + "\t" + sDat + "\t" + txtSequenz.Sequenz;
            }
            set
            {
                // Splits on tabs. Part one is the reference. Part two is the mandate date, and
                // today when that part is absent. Part three is the sequence, which stays
                // unchanged when absent. So "R1" alone sets the reference and today's date. An
                // empty or null value changes nothing.
                if (!string.IsNullOrEmpty(value))
                {
                    var s = value.Split('\t');
                    txtMandatsRef.Text = s[0];
                    DateTime d = DateTime.Today;
                    if (s.Length > 1)
                    {
                        d = MibelixProcs.ConvHbci2Date(s[1]);
                    }
                    dtpMandat.SelectedDate = d;
                    if (s.Length > 2)
                    {
                        txtSequenz.Sequenz = s[2];
                    }
                }
            }
        }

        /// <summary>
        /// True only while the interval row is visible and the second entry of cboManuell
        /// ("manuell") is selected. CheckDatum skips all its date warnings in that case.
        /// </summary>
        public bool Manuell
        {
            get { return (mbTurnusVisible && cboManuell.SelectedIndex > 0); }
            set
            {
                if (value)
                    cboManuell.SelectedIndex = 1;
                else
                    cboManuell.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Assigning the current value does nothing. A real change first picks a matching Typ: Gut
        /// for transfer, standing and scheduled orders, and LastBasis for debits unless a debit
        /// variant is already set. Foreign mode also refills the ordering party's address. Refresh
        /// then rebuilds the layout, and FillTurnus rebuilds the interval list and selects its
        /// first entry.
        /// </summary>
        public MibelixZahlModus Modus
        {
            get { return mModus; }
            set
            {
                if (mModus != value)
                {
                    mModus = value;
                    if (mModus == MibelixZahlModus.Ueberw || mModus == MibelixZahlModus.Dauer || mModus == MibelixZahlModus.Termin)
                    {
                        mTyp = MibelixZahlTyp.Gut;
                    }
                    else if (mModus == MibelixZahlModus.Last)
                    {
                        if (mTyp != MibelixZahlTyp.LastBasis && mTyp != MibelixZahlTyp.LastCor1 && mTyp != MibelixZahlTyp.LastFirmen)
                            mTyp = MibelixZahlTyp.LastBasis;
                    }
                    else if (mModus == MibelixZahlModus.Ausland)
                    {
                        FillAuslandAuftraggeber(mKontoId);
                    }
                    Refresh();
                    FillTurnus();
                }
            }
        }

        public string Notiz
        {
            get { return txtNotiz.Text; }
            set { txtNotiz.Text = value; }
        }

        /// <summary>
        /// Set this before Modus or Typ, because Refresh reads it only while it runs.
        /// </summary>
        public Option.MibelixOption.mibelixPages Page
        {
            get { return mPage; }
            set { mPage = value; }
        }

        /// <summary>
        /// Puts focus on the name box, the first field of the form.
        /// </summary>
        public void SetFocus()
        {
            txtName.SetFocus();
        }

        /// <summary>
        /// Reads and writes the box's Text, whereas MandatsRef and CheckLastschrift use its Sequenz
        /// property.
        /// </summary>
        public string Sequenz
        {
            get { return txtSequenz.Text; }
            set { txtSequenz.Text = value; }
        }

        /// <summary>
        /// The text key is returned only when it is exactly four characters long and not "NONE".
        /// Anything else, such as a three-character entry, is returned as empty.
        /// </summary>
        public string TextSchl
        {
            get
            {
                if (txtTextSchl.Text.Length != 4 || txtTextSchl.Text == "NONE")
                    return "";
                else
                    return txtTextSchl.Text;
            }
            set { txtTextSchl.Text = value; }
        }

        /// <summary>
        /// Interval of the selected entry. Positive values count months and negative values count
        /// weeks, as built by FillTurnus. No selection gives 0, the same value as a one-off
        /// payment.
        /// </summary>
        public int Turnus
        {
            get
            {
                clsTurnus t = cboTurnus.SelectedItem as clsTurnus;
                if (t != null)
                    return t.Turnus;
                else
                    return 0;
            }
            // Selects the first entry with the given interval. When none matches, for example 6
            // while Termin mode lists only the one-off entry, the selection stays as it was.
            set
            {
                foreach (object o in cboTurnus.Items)
                {
                    clsTurnus UeTurn = (o as clsTurnus);
                    if (UeTurn.Turnus == value)
                    {
                        cboTurnus.SelectedItem = o;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Modus, every assignment runs Refresh, even for the same value. In offline mode,
        /// switching to Umb also fills the first other offline account as rebooking target.
        /// </summary>
        public MibelixZahlTyp Typ
        {
            get { return mTyp; }
            set
            {
                mTyp = value;
                Refresh();
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    FillOfflineUmbKonto(0);
                }
            }
        }

        public int UmbID
        {
            get { return mUmbID; }
            set { mUmbID = value; }
        }

        public bool UserChanged
        {
            get { return mUserChanged; }
        }

        /// <summary>
        /// Joins the box's lines with tabs. CRLF pairs are replaced first and trimmed, then any
        /// lone CR or LF, so "A\r\nB\nC" becomes "A\tB\tC" and trailing line breaks are dropped.
        /// </summary>
        public string Vwz
        {
            get
            {
                string s1 = txtVwz.Text.Replace("\r\n", "\t").Trim();
                if (s1.Contains('\r'))
                {
                    s1 = s1.Replace('\r', '\t');
                }
                if (s1.Contains('\n'))
                {
                    s1 = s1.Replace('\n', '\t');
                }
                return s1;
            }
            // Turns tabs back into separators. A one-line box always gets spaces. A box with no
            // more lines than there are tabs also gets spaces, because the parts would not fit one
            // per line. Otherwise each tab starts a new line. So "A\tB\tC" (2 tabs) shows as "A B
            // C" in a 2-line box but as three lines in a 3-line box.
            set
            {
                if (txtVwz.Lines == 1)
                    txtVwz.Text = value.Replace('\t', ' ');
                else if (txtVwz.Lines <= MibelixProcs.CountChar(value, '\t'))
                    txtVwz.Text = value.Replace('\t', ' ');
                else
                    txtVwz.Text = value.Replace('\t', '\n');
                // Cleared after the write, which has just raised txtVwz_TextChanged and set the
                // flag.
                mUserChanged = false;
            }
        }

        /// <summary>
        /// Only foreign mode reports the currency box. Every other mode reports "EUR", whatever the
        /// box holds.
        /// </summary>
        public string Währung
        {
            get
            {
                if (mModus == MibelixZahlModus.Ausland)
                {
                    return txtWährung.Text;
                }
                else
                    return "EUR";
            }
            set { txtWährung.Text = value; }
        }
        public int ZahlID
        {
            get { return mZahlID; }
            set { mZahlID = value; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Empties the main fields, the foreign address fields and the shared instruction keys, and
        /// resets payee, payment and category IDs. It also clears clsOffeneZahlung so that the next
        /// load restores nothing stale. Dates, mandate date, currency, ordering account, rebooking
        /// target, creditor ID and mode are kept.
        /// </summary>
        public void Clear(bool DoSetFocus = true)
        {
            try
            {
                txtBetrag.Text = "";
                txtBIC.Text = "";
                txtIBAN.Text = "";
                txtKategorie.Text = "";
                txtMandatsRef.Text = "";
                txtName.Text = "";
                txtNotiz.Text = "";
                txtReferenz.Text = "";
                txtSequenz.Text = "";
                txtTextSchl.Text = "";
                txtVwz.Text = "";
                mKategorie = 0;
                lblBankName.Content = "";

                ausland.txtAusAuftOrt.Text = "";
                ausland.txtAusAuftStr.Text = "";
                ausland.txtAusBankLand.Text = "";
                ausland.txtAusBankNam.Text = "";
                ausland.txtAusBankOrt.Text = "";
                ausland.txtAusBankStr.Text = "";
                ausland.txtAusEmpfLand.Text = "";
                ausland.txtAusEmpfOrt.Text = "";
                ausland.txtAusEmpfStr.Text = "";
                Global.AuslandWeisung[1] = "";
                Global.AuslandWeisung[2] = "";
                Global.AuslandWeisung[3] = "";
                Global.AuslandWeisung[4] = "";
                Global.AuslandZusatz = "";

                // Focus moves back to the first field only when the caller asks for it.
                if (DoSetFocus)
                {
                    txtName.SetFocus();
                }
                mEmpfID = 0;
                mZahlID = 0;

                // SaveByUnload is set again right after clearing, so the next unload still parks
                // the form's (now empty) values.
                mUserChanged = false;
                clsOffeneZahlung.Clear();
                clsOffeneZahlung.SaveByUnload = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
            }
        }

        /// <summary>
        /// Must run once before use. It opens the bank code database, builds the interval list and
        /// the online/manuell choice, wires the main connection into the autocomplete boxes, stores
        /// categories and accounts, loads toolbar images by name and applies the layout for the
        /// current mode. Any exception is shown and reported as false.
        /// </summary>
        public bool Init(Connection conn, MibelixKategorien kategorien, MibelixKonten konten, MibelixImages images)
        {
            try
            {
                // Starts with an empty creditor ID, so the label shows its placeholder text until
                // an ID is chosen.
                GlaeubigerId = "";
                OpenBLZDb();
                FillTurnus();
                // Index 0 is "online" and index 1 is "manuell". Manuell and FillTurnus rely on
                // this order.
                cboManuell.Items.Clear();
                cboManuell.Items.Add("online");
                cboManuell.Items.Add("manuell");
                cboManuell.SelectedIndex = 0;
                // Stored after OpenBLZDb and FillTurnus, which do not use the main connection.
                mDbConn = conn;
                txtName.DataSource = conn;
                txtVwz.DataSource = conn;
                txtKategorie.DataSource = conn;
                txtKategorie.AutoComplete = eAutoCompleteModus.Kat;
                mKats = kategorien;
                mKonten = konten;
                mbAutoComplete = MibelixOption.GetFlag(Mibelix.Banco.Option.MibelixOption.mibelixFlags.flgOptEmpfauto);
                imgClear.Source = images.ToolbarByName("leeren").Image;
                imgEPay.Source = images.ToolbarByName("epay").Image;
                imgGid.Source = images.ToolbarByName("glaeubiger_id").Image;
                imgSave.Source = images.ToolbarByName("speichern").Image;
                imgSend.Source = images.ToolbarByName("senden").Image;
                imgSplit.Source = images.ToolbarByName("speichern").Image;
                imgSplitNeu.Source = images.ToolbarByName("new").Image;

                // Refresh reads mbAutoComplete and mPage, so it runs after the fields above are
                // set.
                Refresh();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowEmpfaenger");
                return false;
            }
        }

        /// <summary>
        /// Stores the shown payee in Empfänger and, depending on the options, a payment template in
        /// Zahlungen. It returns false without saving for offline rebooking, for Umbuch mode, and
        /// outside offline mode when both name and IBAN are blank. Exceptions are shown and also
        /// give false.
        /// </summary>
        public bool SaveEmpf()
        {
            try
            {
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                    return false;
                if (mModus != MibelixZahlModus.Offline)
                {
                    if (string.IsNullOrWhiteSpace(EmpfName) && string.IsNullOrWhiteSpace(EmpfKontoNr))
                    {
                        MessageBox.Show("Empfänger leer", "Zahlform_SaveEmpfänger");
                        return false;
                    }
                    if (mModus == MibelixZahlModus.Umbuch)
                        return false;
                }

                // bZahlungen keeps amount and currency, and bTextSert keeps purpose, category,
                // text key and reference; the stored fields are blanked when a flag is off.
                // bZahlNeu makes every save add a new template row.
                bool bZahlungen = MibelixOption.GetFlag(Mibelix.Banco.Option.MibelixOption.mibelixFlags.flgOptZahlungen);
                bool bTextSert = MibelixOption.GetFlag(Mibelix.Banco.Option.MibelixOption.mibelixFlags.flgOptTextSert);
                bool bZahlNeu = MibelixOption.GetFlag(Mibelix.Banco.Option.MibelixOption.mibelixFlags.flgOptZahlNeu);
                bool bNeu = false;
                Db.RecordSet rs = new Db.RecordSet();
                string sEmpfKto = EmpfKontoNr;
                string sEmpfBlz = EmpfBLZ;
                // Without a known payee ID it first looks for an existing payee, by IBAN or by
                // name when the IBAN is blank. Only if none is found is a new row started.
                if (mEmpfID == 0)
                {
                    if (SucheEmpfaenger(EmpfName, sEmpfKto, rs))
                    {
                        // The first matching row supplies the ID and is updated below.
                        mEmpfID = rs.GetLong("ID");
                    }
                    else
                    {
                        bNeu = true;
                        // Opens the table filtered on ID 0 to get a record set on Empfänger for
                        // AddNew.
                        rs.Open("SELECT * FROM Empfänger WHERE ID = 0", mDbConn);
                        Db.RecordSet MibelixRS = new Db.RecordSet();
                        // New IDs are the current maximum plus one, so with 41 as the highest ID
                        // the new payee gets 42.
                        mEmpfID = MibelixRS.GetMax("ID", "Empfänger", mDbConn) + 1;
                        MibelixRS = null;
                        rs.AddNew();
                        rs.SetLong("ID", mEmpfID);
                        rs.SetValue("KontoNummer", sEmpfKto);
                        rs.SetValue("Bankleitzahl", sEmpfBlz);
                        rs.SetLong("BankLand", 280);
                    }
                }
                else
                {
                    // For a known payee whose stored IBAN or BIC differs from the form, Yes
                    // changes this payee's account and No adds a new payee with the new account.
                    // When both match, the row is updated in place.
                    rs.Open("SELECT * FROM Empfänger WHERE ID = " + mEmpfID.ToString(), mDbConn);
                    if (rs.GetValue("KontoNummer") != sEmpfKto || rs.GetValue("Bankleitzahl") != sEmpfBlz)
                    {
                        if (MessageBox.Show("Möchten Sie den aktuellen Empfänger ändern?", "Empfänger ändern", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            rs.AddNew();
                            Db.RecordSet MibelixRS = new Db.RecordSet();
                            mEmpfID = MibelixRS.GetMax("ID", "Empfänger", mDbConn) + 1;
                            MibelixRS = null;
                            rs.SetLong("ID", mEmpfID);
                            rs.SetLong("BankLand", 280);
                        }
                        rs.SetValue("KontoNummer", sEmpfKto);
                        rs.SetValue("Bankleitzahl", sEmpfBlz);
                    }
                }

                // Written on new and existing rows alike. Typ is 2 here and is changed to 10 below
                // for foreign payees.
                rs.SetLong("Typ", 2);
                rs.SetValue("BankName", mEmpfBankName);
                rs.SetValue("BankOrt", mEmpfBankOrt);
                rs.SetValue("Name", EmpfName);
                rs.SetValue("Datum", MibelixProcs.TodayHbci());
                // Anzahl counts the saves of this payee.
                rs.SetLong("Anzahl", rs.GetLong("Anzahl") + 1);
                if (bZahlungen)
                    rs.SetValue("Betrag", MibelixProcs.FormatBetrag(Betrag));
                else
                    rs.SetValue("Betrag", "");
                if (bTextSert)
                    rs.SetValue("VWZ", Vwz);
                else
                    rs.SetValue("VWZ", "");
                // Debit payees keep the tab-separated mandate data. Foreign payees keep the full
                // order string in Memo, which FillEmpfById parses again when the payee is loaded.
                if (mModus == MibelixZahlModus.Last || mTyp == MibelixZahlTyp.Last || mTyp == MibelixZahlTyp.LastBasis || mTyp == MibelixZahlTyp.LastCor1 || mTyp == MibelixZahlTyp.LastFirmen)
                {
                    rs.SetValue("MandatsRef", MandatsRef);
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    rs.SetLong("Typ", 10);
                    rs.SetValue("Memo", DTAZV);
                }
                rs.Update();
                rs.Close();
                rs = null;

                // Template step. The | binds tighter than &&, so it runs outside Wiederk mode
                // whenever at least one of the two keep flags is set.
                if (mModus != MibelixZahlModus.Wiederk && bZahlungen | bTextSert)
                {
                    bool blAdd = true;
                    Db.RecordSet rs1 = new Db.RecordSet();

                    // A new template row is added for a new payee or when bZahlNeu is set.
                    // Otherwise the row is looked up by mZahlID, or by payee ID, among Typ 0 rows
                    // only.
                    if (bNeu | bZahlNeu)
                    {
                        rs = new Db.RecordSet();
                        int ID = rs.GetMax("ID", "Zahlungen", mDbConn) + 1;
                        rs = null;
                        rs1.Open("SELECT * FROM Zahlungen WHERE ID = 0", mDbConn);
                        rs1.AddNew();
                        rs1.SetLong("ID", ID);
                        rs1.SetLong("Typ", 0);
                        rs1.SetLong("EmpfID", mEmpfID);
                    }
                    else
                    {
                        if (mZahlID != 0)
                            rs1.Open("Select * from Zahlungen where Typ = 0 AND ID = " + mZahlID.ToString(), mDbConn);
                        else
                            rs1.Open("Select * from Zahlungen where Typ = 0 AND EmpfID = " + mEmpfID.ToString(), mDbConn);
                        // With no matching row a new one is added, and with exactly one row that
                        // row is updated. With more than one matching row nothing is written
                        // (blAdd false), so several templates of one payee stay as they are.
                        if (rs1.State() == 1)
                        {
                            if (rs1.EOF)
                            {
                                rs = new Db.RecordSet();
                                int ID = rs.GetMax("ID", "Zahlungen", mDbConn) + 1;
                                rs = null;
                                rs1.AddNew();
                                rs1.SetLong("ID", ID);
                                rs1.SetLong("Typ", 0);
                                rs1.SetLong("EmpfID", mEmpfID);
                            }
                            else
                            {
                                int iCount = rs1.RecordCount;
                                if (iCount > 1)
                                {
                                    blAdd = false;
                                }
                                else
                                {
                                    rs1.MoveFirst();
                                }
                            }
                        }
                    }

                    if (blAdd)
                    {
                        if (bZahlungen)
                        {
                            rs1.SetValue("Währung", Währung);
                            rs1.SetValue("Betrag", MibelixProcs.FormatBetrag(Betrag));
                        }
                        else
                        {
                            rs1.SetValue("Währung", "");
                            rs1.SetValue("Betrag", "");
                        }
                        if (bTextSert)
                        {
                            rs1.SetValue("Vwz", Vwz);
                            rs1.SetLong("Kategorie", Kategorie);
                            rs1.SetValue("TextSchl", TextSchl);
                            rs1.SetValue("EndToEndId", EndToEndId);
                        }
                        else
                        {
                            rs1.SetValue("Vwz", "");
                            rs1.SetLong("Kategorie", 0);
                            rs1.SetValue("TextSchl", "");
                            rs1.SetValue("EndToEndId", "");
                        }
                        rs1.SetValue("Notiz", Notiz);
                        rs1.SetValue("Datum", MibelixProcs.TodayHbci());
                        if (mModus == MibelixZahlModus.Ausland)
                        {
                            // Foreign templates also keep the order string in Zusatz, which
                            // FillEmpfById parses after the memo.
                            rs1.SetValue("Zusatz", DTAZV);
                        }
                        rs1.Update();
                        // Keeps the saved row's ID, so a later save without bZahlNeu finds the
                        // same row by ID.
                        mZahlID = rs1.GetLong("ID");
                    }
                    rs1.Close();
                    rs1 = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "SaveEmpf");
                return false;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Binds an account list to the account grid. Online lists non-offline accounts other than
        /// ktyp_Framo, ktyp_wertpapier, ktyp_Dauerauftrag and ktyp_Termin, plus offline accounts
        /// that have an account number or IBAN. Umbuch mode lists accounts other than offline,
        /// ktyp_wertpapier, ktyp_Dauerauftrag and ktyp_Termin. Any other call lists offline
        /// accounts only. All three queries require Nr &gt; 0.
        /// </summary>
        private void ShowKonten(bool online = false)
        {
            try
            {
                if (online)
                {
                    string s;
                    // The two queries differ only in the empty-text test. The non-SQLite branch
                    // wraps KontoNummer and IBAN in CONVERT(VARCHAR, ...) before comparing them
                    // with ''.
                    if (mDbConn.IsSQLite())
                    {
                        s = "SELECT * FROM Konten WHERE Nr > 0 AND ((KontoTyp <> " + (int)mibelixKontoTyp.ktyp_offline +
                                " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Framo + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_wertpapier
                                + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Dauerauftrag + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Termin +
                                ") OR (KontoTyp = " + (int)mibelixKontoTyp.ktyp_offline + " AND (Kontonummer <> '' OR IBAN <> ''))) ORDER BY Nr";
                    }
                    else
                    {
                        s = "SELECT * FROM Konten WHERE Nr > 0 AND ((KontoTyp <> " + (int)mibelixKontoTyp.ktyp_offline +
                            " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Framo + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_wertpapier
                            + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Dauerauftrag + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Termin +
                            ") OR (KontoTyp = " + (int)mibelixKontoTyp.ktyp_offline + " AND (CONVERT(VARCHAR, KontoNummer)  <> '' OR CONVERT(VARCHAR, IBAN) <> ''))) ORDER BY Nr";
                    }
                    mRsGrid = new Db.RecordSet(s, mDbConn);
                }
                else if (mModus == MibelixZahlModus.Umbuch)
                {
                    mRsGrid = new Db.RecordSet("SELECT * FROM Konten WHERE Nr > 0 AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_offline +
                             " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_wertpapier
                             + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Dauerauftrag + " AND KontoTyp <> " + (int)mibelixKontoTyp.ktyp_Termin +
                             " ORDER BY Nr", mDbConn);
                }
                else
                {
                    mRsGrid = new Db.RecordSet("SELECT * FROM Konten WHERE Nr > 0 AND KontoTyp = " + (int)mibelixKontoTyp.ktyp_offline, mDbConn);
                }
                // An empty result only produces a warning for the rebooking lists. In online mode
                // the grid is shown even when empty.
                if (mRsGrid.RecordCount == 0 && !online)
                {
                    MessageBox.Show("Es sind keine Konten für eine Umbuchung vorhanden.", MsgTitel);
                }
                else
                {
                    grdKonten.ItemsSource = mRsGrid.DataSource().DefaultView;
                    gridKonten.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ShowKonten");
            }
        }

        /// <summary>
        /// Runs the checks in a fixed order and stops at the first failure, usually focusing the
        /// field at fault. The order is version rights, account, name, purpose, IBAN and BIC,
        /// account-specific questions, amount, then dates, debit data or foreign data. Side effect:
        /// a non-zero amount is rewritten in display format.
        /// </summary>
        private bool CheckInhalt()
        {
            try
            {
                if (!CheckVersion())
                    return false;
                // Mode values 0 through 7 (transfer up to foreign) need an ordering account.
                // Offline, Split and the higher modes do not.
                if (((int)mModus >= 0 && (int)mModus <= 7) && mKontoId == 0)
                {
                    MessageBox.Show("Bitte wählen Sie ein Konto für die Ausführung.", MsgTitel);
                    return false;
                }
                // A name is required except in Offline, Split and EmpfZahl. The purpose check
                // below exempts only Offline and Split.
                if (mModus != MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split && mModus != MibelixZahlModus.EmpfZahl)
                {
                    if (txtName.Text.Length == 0)
                    {
                        if (mModus == MibelixZahlModus.Last || mTyp == MibelixZahlTyp.Last)
                            MessageBox.Show("Bitte geben Sie einen gültigen Namen des Zahlungspflichtigen ein.", MsgTitel);
                        else
                            MessageBox.Show("Bitte geben Sie einen gültigen Empfänger-Namen ein.", MsgTitel);
                        txtName.SetFocus();
                        return false;
                    }
                }
                if (mModus != MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split)
                {
                    if (txtVwz.Text.Length == 0)
                    {
                        MessageBox.Show("Bitte geben Sie einen Verwendungszweck ein.", MsgTitel);
                        txtVwz.SetFocus();
                        return false;
                    }
                }
                if (mModus != MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split && mModus != MibelixZahlModus.EmpfZahl)
                {
                    if (!CheckIban())
                        return false;
                    // Runs only when an account and an IBAN are present. A payee IBAN equal to the
                    // ordering account's IBAN asks first. Only when they differ does Umbuch
                    // compare characters 4 to 11 of two German IBANs: "DE12123456780000000001"
                    // gives "12345678", and a differing value asks whether to rebook anyway. The
                    // length checks keep Substring in range.
                    if (mKontoId != 0 && !String.IsNullOrWhiteSpace(EmpfKontoNr))
                    {
                        KontoDaten kdp = mKonten.ItemByID(mKontoId);
                        if (kdp != null)
                        {
                            if (kdp.IBAN == EmpfKontoNr)
                            {
                                string sTitel;
                                if (mModus == MibelixZahlModus.Last || mTyp == MibelixZahlTyp.Last)
                                    sTitel = "Die Lastschrift erfolgt für";
                                else
                                    sTitel = "Die Überweisung erfolgt auf";
                                if (MibelixOption.MsgBox(sTitel + " ein Konto mit der gleichen IBAN wie das Auftragskonto. Möchten Sie die Zahlung trotzdem erstellen?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return false;
                                }
                            }
                            else if (mModus == MibelixZahlModus.Umbuch)
                            {
                                if (kdp.IBAN.Length > 12 && EmpfKontoNr.Length > 12 && EmpfKontoNr.StartsWith("DE"))
                                {
                                    if (kdp.IBAN.Substring(4, 8) != EmpfKontoNr.Substring(4, 8))
                                    {
                                        if (MibelixOption.MsgBox("Umbuchungen sind nur innerhalb eines Instituts möglich. Möchten Sie die Umbuchung trotzdem erstellen?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // A non-German IBAN only produces a notice when the version lacks the
                    // foreign-payment function. The check still passes.
                    if (!EmpfKontoNr.StartsWith("DE"))
                    {
                        if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.flgAllowAuslandsZahlung))
                        {
                            MibelixOption.MsgBox("Bitte beachten Sie, dass Sie mit Ihrer Version keine Zahlungen ins Ausland durchführen können. Der Auftrag wird angelegt, aber kann nicht versendet werden.");
                        }
                    }
                }

                // An amount of 0 is rejected in every mode except EmpfZahl. A non-zero amount is
                // written back formatted by FormatBetragOut.
                double Betrag = MibelixProcs.BetragWert(txtBetrag.Text);
                if (Betrag == 0 && mModus != MibelixZahlModus.EmpfZahl)
                {
                    MessageBox.Show("Bitte geben Sie einen gültigen Betrag ein.", MsgTitel);
                    txtBetrag.SetFocus();
                    return false;
                }
                else if (Betrag != 0)
                    txtBetrag.Text = MibelixProcs.FormatBetragOut(Betrag);

                // Date checks run only while the interval row is visible. Then Refresh's debit
                // flag selects the debit checks, and otherwise Ausland mode gets the foreign
                // checks.
                if (mbTurnusVisible)
                {
                    if (!CheckDatum())
                        return false;
                }
                if (mbLastschrift)
                {
                    if (!CheckLastschrift())
                        return false;
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    if (!CheckAusland())
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
                return false;
            }
        }

        /// <summary>
        /// Stops standing and scheduled orders, and offline bookings, when the version's function
        /// flags do not allow them. All other modes pass.
        /// </summary>
        private bool CheckVersion()
        {
            if (mModus == MibelixZahlModus.Dauer || mModus == MibelixZahlModus.Termin)
            {
                if (!MibelixOption.IsAllowed(Mibelix.Banco.Option.MibelixOption.mibelixFunctions.flgAllowDauerauftrag))
                {
                    MibelixOption.MsgBox("Daueraufträge und Terminüberweisungen sind in der Basis-Version nicht möglich. Sie benötigen hierfür eine höhere Version.");
                    return false;
                }
            }
            if (mModus == MibelixZahlModus.Offline)
            {
                if (!MibelixOption.IsAllowed(Mibelix.Banco.Option.MibelixOption.mibelixFunctions.flgAllowOffline))
                {
                    MibelixOption.MsgBox("Offline-Konten sind in der Basis-Version nicht möglich. Sie benötigen hierfür eine höhere Version.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires a three-character currency, the ordering party's street and place, and the
        /// payee's country, place and street. The payee bank's full address is required only when
        /// the BIC box does not hold a valid BIC. Each failure opens the foreign popup on the field
        /// at fault.
        /// </summary>
        private bool CheckAusland()
        {
            try
            {
                if (txtWährung.Text.Length != 3)
                {
                    MessageBox.Show("Bitte geben Sie eine gültige Währung ein.", MsgTitel);
                    txtWährung.SetFocus();
                    return false;
                }
                if (String.IsNullOrWhiteSpace(ausland.txtAusAuftStr.Text))
                {
                    MessageBox.Show("Bitte geben Sie eine Auftraggeber-Straße ein.", MsgTitel);
                    popAusland.IsOpen = true;
                    ausland.txtAusAuftStr.SetFocus();
                    return false;
                }
                if (String.IsNullOrWhiteSpace(ausland.txtAusAuftOrt.Text))
                {
                    MessageBox.Show("Bitte geben Sie einen Auftraggeber-Ort ein.", MsgTitel);
                    popAusland.IsOpen = true;
                    ausland.txtAusAuftOrt.SetFocus();
                    return false;
                }
                if (String.IsNullOrWhiteSpace(ausland.txtAusEmpfLand.Text) || String.IsNullOrWhiteSpace(ausland.txtAusEmpfOrt.Text)
                    || String.IsNullOrWhiteSpace(ausland.txtAusEmpfStr.Text))
                {
                    MessageBox.Show("Bitte geben Sie alle Empfänger-Daten ein.", MsgTitel);
                    popAusland.IsOpen = true;
                    ausland.txtAusEmpfStr.SetFocus();
                    return false;
                }
                if (!SepaCheck.IsBIC(EmpfBLZ))
                {
                    if (String.IsNullOrWhiteSpace(ausland.txtAusBankLand.Text) || String.IsNullOrWhiteSpace(ausland.txtAusBankOrt.Text)
                        || String.IsNullOrWhiteSpace(ausland.txtAusBankStr.Text) || String.IsNullOrWhiteSpace(ausland.txtAusBankNam.Text))
                    {
                        MessageBox.Show("Bitte geben Sie alle Daten des Empfänger-Kreditinstituts oder eine gültige BIC ein.", MsgTitel);
                        popAusland.IsOpen = true;
                        ausland.txtAusBankNam.SetFocus();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
                return false;
            }
        }

        /// <summary>
        /// Outside Wiederk and Sammel a creditor ID is needed. A blank one is looked up for the
        /// account through clsGlaeubigerID, and if that gives nothing valid the choice dialog
        /// opens; cancelling it stops the check. These modes also need a four-character sequence.
        /// Every mode needs a mandate reference, and a future mandate date asks for confirmation.
        /// </summary>
        private bool CheckLastschrift()
        {
            try
            {
                if (mModus != MibelixZahlModus.Wiederk && mModus != MibelixZahlModus.Sammel)
                {
                    // An ID that is already set is not checked again here.
                    if (string.IsNullOrWhiteSpace(GlaeubigerId))
                    {
                        clsGlaeubigerID GID = new clsGlaeubigerID();
                        GID.Load(mDbConn);
                        GlaeubigerId = GID.GetIDByKonto(mKontoId);
                        if (String.IsNullOrWhiteSpace(GlaeubigerId) || !SepaCheck.CheckGlaubigerID(GlaeubigerId))
                        {
                            frmGID FormGID = new frmGID(mDbConn, GlaeubigerId);
                            FormGID.ShowDialog();
                            if (FormGID.Result)
                            {
                                GlaeubigerId = FormGID.GlaeubigerID;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    if (txtSequenz.Sequenz.Length != 4)
                    {
                        MessageBox.Show("Bitte wählen Sie eine gültige Sequenz.", MsgTitel);
                        txtSequenz.SetFocus();
                        return false;
                    }
                }
                if (String.IsNullOrWhiteSpace(txtMandatsRef.Text))
                {
                    MessageBox.Show("Bitte geben Sie eine gültige Mandatsreferenz ein.", MsgTitel);
                    txtMandatsRef.SetFocus();
                    return false;
                }
                // With no mandate date picked, .Value throws and the catch below shows the
                // exception and returns false.
                if (dtpMandat.SelectedDate.Value > DateTime.Today)
                {
                    if (MessageBox.Show("Das Ausstellungsdatum des Mandats liegt in der Zukunft. Dies wird in der Regel vom Institut abgelehnt. Möchen Sie das Datum trotzdem übernehmen?",
                        MsgTitel, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        txtSequenz.SetFocus();
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
                return false;
            }
        }

        /// <summary>
        /// Validates the execution date and, for recurring orders, the end date. Only Manuell and
        /// Wiederk skip the warnings. Each mode has its own rule: offline warns far ahead, Rechnung
        /// and Ausland warn in the past, and the rest warn before tomorrow and check the day of
        /// month.
        /// </summary>
        private bool CheckDatum()
        {
            // If focus is in a date picker's text box it is moved away first, so that a typed date
            // is parsed into SelectedDate before it is read below.
            var fe = Keyboard.FocusedElement;
            if (fe is System.Windows.Controls.Primitives.DatePickerTextBox)
            {
                txtName.SetFocus();
            }
            if (dtpAusfDatum.SelectedDate == null)
            {
                MessageBox.Show("Bitte wählen Sie ein Ausführungsdatum.", MsgTitel);
                dtpAusfDatum.SetFocus();
                return false;
            }
            if (Manuell || mModus == MibelixZahlModus.Wiederk) 
            {
                // ist kein Problem
            }
            else
            {
                if (mModus == MibelixZahlModus.Offline)
                {
                    // Offline bookings ask only when the date is later than nine days from today's
                    // midnight.
                    if (dtpAusfDatum.SelectedDate > DateTime.Today.AddDays(9))
                    {
                        if (MessageBox.Show("Das Datum liegt mehr als 10 Tage in der Zukunft.\nMöchten Sie das Datum trotzdem übernehmen?", MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                }
                else if (mModus == MibelixZahlModus.Rechnung)
                {
                    // Invoices and foreign orders ask only for a past date.
                    if (dtpAusfDatum.SelectedDate < DateTime.Today)
                    {
                        if (MessageBox.Show("Das Datum liegt in der Vergangenheit.\nMöchten Sie das Datum trotzdem übernehmen?", MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    if (dtpAusfDatum.SelectedDate < DateTime.Today)
                    {
                        if (MessageBox.Show("Das Ausführungsdatum darf nicht in der Vergangenheit liegen.\nMöchten Sie das Datum trotzdem übernehmen?", MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                }
                else
                {
                    // The other modes ask for any date before tomorrow, including today.
                    if (dtpAusfDatum.SelectedDate < DateTime.Today.AddDays(1))
                    {
                        if (MessageBox.Show("Für die Online-Ausführung wird in den meisten Fällen mindestens ein Tag Vorlaufzeit benötigt.\nMöchten Sie das Datum trotzdem übernehmen?", MsgTitel, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            dtpAusfDatum.SetFocus();
                            return false;
                        }
                    }
                    // For monthly intervals (Turnus > 0; weekly ones are negative) with an end
                    // date, both dates must share the day of the month. A start on the 15th and an
                    // end on the 15th pass, while an end on the 14th is refused without a choice.
                    if (Turnus > 0 && dtpDatumBis.IsChecked && dtpDatumBis.SelectedDate != null && dtpAusfDatum.SelectedDate != null )
                    {
                        if (dtpDatumBis.SelectedDate.Value.Day != dtpAusfDatum.SelectedDate.Value.Day)
                        {
                            MessageBox.Show("Sie haben ein letztmaliges Datum gewählt, das kein Ausführungsdatum ist.\nBitte wählen Sie ein korrektes Ausführungsdatum (mit gleichem Tag wie das erstmalige Datum).",
                                "Letzmaliges Datum");
                            dtpDatumBis.SetFocus();
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Opens rs on payees matching the IBAN, stored in the Kontonummer column, or on an exact
        /// name when no IBAN is given. Single quotes are doubled so the value stays inside the SQL
        /// string literal. Returns whether any row matched, and leaves rs open for the caller to
        /// read the ID.
        /// </summary>
        private bool SucheEmpfaenger(string Name, string IBAN, Db.RecordSet rs)
        {
            if (!String.IsNullOrWhiteSpace(IBAN))
            {
                rs.Open("SELECT * FROM Empfänger WHERE Kontonummer = '" + IBAN.Replace("'", "''") + "'", mDbConn);
                return !rs.EOF;
            }
            else
            {
                rs.Open("SELECT * FROM Empfänger WHERE Name = '" + (Name ?? "").Replace("'", "''") + "'", mDbConn);
                return !rs.EOF;
            }
        }

        /// <summary>
        /// Foreign mode with a text that is not an IBAN skips every check. Otherwise IBANs under 10
        /// characters fail. German IBANs need at least 22 characters and go through CheckIBANBIC,
        /// which may also derive the bank's BIC into BLZ1. Other IBANs are checked on their own,
        /// and then the entered BIC separately.
        /// </summary>
        private bool CheckIban()
        {
            string KontoNr1 = EmpfKontoNr;
            string BLZ1 = EmpfBLZ;
            if (mModus != MibelixZahlModus.Ausland || SepaCheck.IsIBAN(KontoNr1))
            {
                if (KontoNr1.Length < 10)
                {
                    MessageBox.Show("Die IBAN ist zu kurz. Bitte geben Sie eine gültige IBAN ein.");
                    txtIBAN.SetFocus();
                    return false;
                }
                if (KontoNr1.StartsWith("DE"))
                {
                    if (KontoNr1.Length < 22)
                    {
                        MessageBox.Show("Die IBAN ist zu kurz. Bitte geben Sie eine gültige IBAN ein.");
                        txtIBAN.SetFocus();
                        return false;
                    }
                    if (!SepaCheck.CheckIBANBIC(KontoNr1, ref BLZ1))
                    {
                        if (MessageBox.Show("Die IBAN ist ungültig.\n" + SepaCheck.ErrorText + "\nMöchten Sie diese IBAN trotzdem verwenden?",
                            "IBAN ungültig", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            txtIBAN.SetFocus();
                            return false;
                        }
                    }
                    // The derived and entered BICs are compared only when the derived one is
                    // longer than 7 characters and a BIC was entered. An 8-character BIC and its
                    // 11-character form ending in XXX count as equal, so "ABCDDEFF" matches
                    // "ABCDDEFFXXX". Otherwise Yes replaces the entered BIC, No keeps it and
                    // Cancel stops.
                    if (!String.IsNullOrWhiteSpace(BLZ1) && BLZ1.Length > 7 && EmpfBLZ != "")
                    {
                        if (BLZ1 != EmpfBLZ)
                        {
                            if (BLZ1.Length == 11 && EmpfBLZ.Length == 8 && BLZ1.EndsWith("XXX") && EmpfBLZ == BLZ1.Substring(0, 8))
                            {
                                //Passt schon, da die X optional sind
                            }
                            else if (BLZ1.Length == 8 && EmpfBLZ.Length == 11 && EmpfBLZ.EndsWith("XXX") && BLZ1 == EmpfBLZ.Substring(0, 8))
                            {
                                //Passt schon, da die X optional sind
                            }
                            else
                            {
                                MessageBoxResult ret = MessageBox.Show("Sie verwenden die BIC " + EmpfBLZ + ".\nKorrekt wäre die BIC " + BLZ1 + ".\nSoll die BIC geändert werden?",
                                    "BIC ungültig", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                                if (ret == MessageBoxResult.Cancel)
                                {
                                    txtBIC.SetFocus();
                                    return false;
                                }
                                if (ret == MessageBoxResult.Yes)
                                {
                                    EmpfBLZ = BLZ1;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (!SepaCheck.CheckIBANBIC(KontoNr1, ref BLZ1))
                    {
                        if (MessageBox.Show("Die IBAN ist ungültig.\n" + SepaCheck.ErrorText + "\nMöchten Sie diese IBAN trotzdem verwenden?",
                            "IBAN ungültig", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            txtIBAN.SetFocus();
                            return false;
                        }
                    }
                    // BLZ1 is reused for the entered BIC. CheckBIC receives it by reference, but
                    // the BIC box is not updated from it.
                    BLZ1 = EmpfBLZ;
                    if (!String.IsNullOrEmpty(BLZ1))
                    {
                        if (!SepaCheck.CheckBIC(ref BLZ1, KontoNr1))
                        {
                            if (MessageBox.Show("Die BIC ist ungültig.\n" + SepaCheck.ErrorText + "\nMöchten Sie diese BIC trotzdem verwenden?",
                                "BIC ungültig", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                txtBIC.SetFocus();
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Füllt die Zahlform mit den Daten des anzuzeigenden Empfängers
        /// </summary>
        private void FillEmpfById(int empfId, int zahlId)
        {
            try
            {
                // Becomes true only when the payee holds a stored order. It decides below how the
                // template's note and Zusatz are read.
                bool blAusland = false;
                Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Empfänger WHERE ID = " + empfId.ToString(), mDbConn);
                if (rs.RecordCount >= 1)
                {
                    int x = rs.GetLong("Typ");
                    if (x == 10 || x == 3)
                    {                    // ausländische Überweisung: Typ 10 im neuen, Typ 3 im alten System
                        ausland.txtAusEmpfStr.Text = "";
                        ausland.txtAusEmpfOrt.Text = "";
                        // The street and place are cleared first, so that the fallbacks below
                        // apply when the order leaves them empty.
                        string sMemo = rs.GetValue("Memo");
                        // The memo is parsed through the DTAZV setter before any mode switch,
                        // using whatever AUP state is in effect. Only a non-empty memo switches
                        // the form to foreign mode. That switch assigns mModus directly and calls
                        // Refresh, without FillTurnus or the Modus setter's Typ handling.
                        DTAZV = sMemo;
                        if (!String.IsNullOrWhiteSpace(sMemo))
                        {
                            blAusland = true;
                            if (mModus != MibelixZahlModus.Ausland)
                            {
                                mModus = MibelixZahlModus.Ausland;
                                Refresh();
                            }
                        }
                        // Address and bank fields the order left empty fall back to the payee
                        // row's columns.
                        if (ausland.txtAusEmpfStr.Text == "")
                            ausland.txtAusEmpfStr.Text = rs.GetValue("Strasse");
                        if (ausland.txtAusEmpfOrt.Text == "")
                            ausland.txtAusEmpfOrt.Text = rs.GetValue("Ort");
                        if (ausland.txtAusBankNam.Text == "")
                            ausland.txtAusBankNam.Text = rs.GetValue("BankName");
                        if (ausland.txtAusBankOrt.Text == "")
                            ausland.txtAusBankOrt.Text = rs.GetValue("BankOrt");
                    }
                    txtName.Text = rs.GetValue("Name");
                    txtIBAN.Text = rs.GetValue("Kontonummer");
                    txtBIC.Text = rs.GetValue("Bankleitzahl");
                    // A blank bank name in the row keeps the bank name already known to the form.
                    string s = rs.GetValue("BankName");
                    if (!String.IsNullOrWhiteSpace(s))
                    {
                        mEmpfBankName = s;
                    }
                    mEmpfBankOrt = rs.GetValue("BankOrt");
                    string skontoTemp = rs.GetValue("Skonto");
                    txtBetrag.Skonto = skontoTemp;
                    // The mandate is loaded only in Last mode, not for debits entered under other
                    // modes.
                    if (mModus == MibelixZahlModus.Last)
                    {
                        MandatsRef = rs.GetValue("MandatsRef");
                    }
                    mEmpfID = empfId;
                    rs.Close();
                    rs = null;

                    Db.RecordSet rs1 = null;
                    // The payment template is loaded only for a positive zahlId. Its amount goes
                    // straight into the box, bypassing the Betrag setter.
                    if (zahlId > 0)
                    {
                        rs1 = new Db.RecordSet("SELECT * FROM Zahlungen WHERE ID = " + zahlId.ToString(), mDbConn);
                    }
                    if (rs1 != null && !rs1.EOF)
                    {
                        txtBetrag.Text = rs1.GetValue("Betrag");
                        Vwz = rs1.GetValue("Vwz");
                        txtTextSchl.Text = rs1.GetValue("TextSchl");
                        txtReferenz.Text = rs1.GetValue("EndToEndId");
                        mKategorie = rs1.GetLong("Kategorie");
                        txtKategorie.Text = mKats.NameByID(mKategorie);
                        if (blAusland)
                        {
                            // For foreign payees, Zusatz holds the order again and is parsed over
                            // the memo values. A Notiz with tabs is read as extra fields when it
                            // has more than five parts: payee country, bank name (appended), bank
                            // street, bank country, payment type and fee. A Notiz with tabs and
                            // five or fewer parts is ignored.
                            DTAZV = rs1.GetValue("Zusatz");
                            string sNotiz = rs1.GetValue("Notiz");
                            txtWährung.Text = rs1.GetValue("Währung");
                            if (sNotiz.Contains('\t'))
                            {
                                var stmp = sNotiz.Split('\t');
                                if (stmp.Length > 5)
                                {
                                    ausland.txtAusEmpfLand.Text = stmp[0];
                                    ausland.txtAusBankNam.Text += stmp[1];
                                    ausland.txtAusBankStr.Text = stmp[2];
                                    ausland.txtAusBankLand.Text = stmp[3];
                                    ausland.txtAusZahlungsart.Text = stmp[4];
                                    ausland.txtAusEntgelt.Text = stmp[5];
                                }
                            }
                            else
                            {
                                txtNotiz.Text = sNotiz;
                            }
                        }
                        else
                        {
                            txtNotiz.Text = rs1.GetValue("Notiz");
                        }
                        rs1.Close();
                        rs1 = null;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "FillEmpfById");
            }
        }

        /// <summary>
        /// Keeps the main grid's aspect ratio between 1.5:1 and 3:1. At 300 x 250 the width is
        /// under 375, so the grid becomes 300 x 200. At 900 x 250 the width exceeds 750, so it
        /// becomes 750 x 250. Sizes in between are used as they are.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                if (e.NewSize.Width < e.NewSize.Height * 1.5)   // z.B. 300 x 250
                {
                    grdMain.Width = e.NewSize.Width;
                    grdMain.Height = e.NewSize.Width / 1.5;
                }
                else if (e.NewSize.Width > e.NewSize.Height * 3)  // 600 x 250
                {
                    grdMain.Width = e.NewSize.Height * 3;
                    grdMain.Height = e.NewSize.Height;
                }
                else
                {
                    grdMain.Width = e.NewSize.Width;
                    grdMain.Height = e.NewSize.Height;
                }
                ResizeControls();
            }
            catch (Exception ex)
            {
                MessageBox.Show("UserControl_SizeChanged: " + ex.ToString(), "WPF-Zahlform");
            }
        }
        /// <summary>
        /// Lupen-Button wird geklickt
        /// </summary>
        private void txtName_ButtonClick(object sender, EventArgs e)
        {
            // In the two rebooking cases the search button toggles the account grid.
            // ShowKonten(false) lists Umbuch targets in Umbuch mode and offline accounts in
            // offline mode. Any other mode opens the payee list and loads the chosen payee and
            // payment.
            if (mModus == MibelixZahlModus.Umbuch || (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb))
            {
                if (gridKonten.Visibility == Visibility.Hidden)
                {
                    ShowKonten(false);
                }
                else
                    gridKonten.Visibility = Visibility.Hidden;
            }
            else
            {
                frmEmpfListe EmpfListe = new frmEmpfListe(mDbConn, mKats, mKonten, true, 0);
                EmpfListe.ShowDialog();
                if (EmpfListe.Result)
                {
                    FillEmpfById(EmpfListe.EmpfId, EmpfListe.ZahlId);
                }
            }
        }

        private void txtName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// The form is cleared before the host hears "clear".
        /// </summary>
        private void cmdClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clear();
                if (ButtonClick != null)
                    ButtonClick("clear", 0, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Clear");
            }
        }

        /// <summary>
        /// Both validation and confirmation must pass before the host is told to send. The form
        /// then clears, except in Split mode, where the entries stay in place.
        /// </summary>
        private void cmdSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckInhalt())
                    if (AskIfOk(true))
                    {
                        if (ButtonClick != null)
                            ButtonClick("send", 0, "");
                        if (mModus != MibelixZahlModus.Split)
                            Clear();
                    }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Send");
            }
        }

        /// <summary>
        /// Like sending, but the form is cleared in every mode after the host hears "save".
        /// </summary>
        private void cmdSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckInhalt())
                {
                    if (AskIfOk(false))
                    {
                        if (ButtonClick != null)
                            ButtonClick("save", 0, "");
                        Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Save");
            }
        }

        /// <summary>
        /// Decides whether a confirmation dialog comes before sending or saving, and whether the
        /// payee is saved. Rechnung, Sammel and Wiederk never ask. Split, SAMassen and EmpfZahl
        /// neither ask nor save. When a dialog opens, its Result is returned and its SaveThisEmpf
        /// choice decides the save. Without a dialog the result is true and the payee is saved only
        /// when the automatic-save flag is on.
        /// </summary>
        private bool AskIfOk(bool bSend)
        {
            try
            {
                if (mModus == MibelixZahlModus.Rechnung || mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.Wiederk)
                {
                    if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.flgOptRueckEmpfauto))
                        SaveEmpf();
                    return true;
                }
                if (mModus == MibelixZahlModus.Split || mModus == MibelixZahlModus.SAMassen || mModus == MibelixZahlModus.EmpfZahl)
                {
                    return true;
                }
                // In offline mode without the new-booking flag, nothing is asked and control falls
                // through to the automatic save at the end.
                if (mModus == MibelixZahlModus.Offline)
                {
                    if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.flgOptNeubuchung))
                    {
                        // A missing account is only reported. The dialog is still opened with
                        // whatever ItemByID returned.
                        if (mKonten.ItemByID(mKontoId) == null)
                            MessageBox.Show(" KontoId = " + KontoId.ToString(), "AskIfOk");
                        frmZahlungOffNeu f = new frmZahlungOffNeu(mKonten.ItemByID(mKontoId), this);
                        f.ShowDialog();
                        if (f.Result && f.SaveThisEmpf)
                            SaveEmpf();
                        return f.Result;
                    }
                }
                else
                {
                    if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.flgOptNeukonfig))
                    {
                        if (mKonten.ItemByID(mKontoId) == null)
                            MessageBox.Show(" KontoId = " + KontoId.ToString(), "AskIfOk");
                        frmZahlungNeu f = new frmZahlungNeu(mKonten.ItemByID(mKontoId), this, bSend);
                        f.ShowDialog();
                        if (f.Result && f.SaveThisEmpf)
                            SaveEmpf();
                        return f.Result;
                    }
                    else if (bSend)
                    {
                        // Without the new-config flag, only sending can ask: when the account is
                        // not HHD and the send-confirmation flag is on.
                        if (mKonten.ItemByID(mKontoId).SecModus != HbSecModus.HHD)     // bei HHD kommt die Prüfung nachher bei der Freigabe
                        {
                            if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.flgOptZahlungSenden))
                            {
                                frmZahlungNeu f = new frmZahlungNeu(mKonten.ItemByID(mKontoId), this, bSend);
                                f.ShowDialog();
                                if (f.Result && f.SaveThisEmpf)
                                {
                                    SaveEmpf();
                                }
                                return f.Result;
                            }
                        }
                    }
                }
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.flgOptRueckEmpfauto))
                    SaveEmpf();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "AskIfOk");
                return false;
            }
        }

        /// <summary>
        /// Picks 1 to 4 purpose lines from the control's height, with thresholds 100 lower in
        /// SAMassen mode because that mode hides most rows. For example, a height of 220 gives 3
        /// lines in SAMassen but 1 elsewhere. The purpose row's star height grows with the line
        /// count, and the Vwz setter and pVwzZeigeSkonto use the resulting Lines value.
        /// </summary>
        private void ResizeControls()
        {
            try
            {
                if (mModus == MibelixZahlModus.SAMassen)
                {
                    if (this.ActualHeight < 150)
                    {
                        RowVwz.Height = new GridLength(1, GridUnitType.Star);
                        txtVwz.Lines = 1;
                    }
                    else if (this.ActualHeight < 200)
                    {
                        RowVwz.Height = new GridLength(1.7, GridUnitType.Star);
                        txtVwz.Lines = 2;
                    }
                    else if (this.ActualHeight < 250)
                    {
                        RowVwz.Height = new GridLength(2.4, GridUnitType.Star);
                        txtVwz.Lines = 3;
                    }
                    else
                    {
                        RowVwz.Height = new GridLength(3, GridUnitType.Star);
                        txtVwz.Lines = 4;
                    }
                }
                else
                {
                    if (this.ActualHeight < 250)
                    {
                        RowVwz.Height = new GridLength(1, GridUnitType.Star);
                        txtVwz.Lines = 1;
                    }
                    else if (this.ActualHeight < 300)
                    {
                        RowVwz.Height = new GridLength(1.7, GridUnitType.Star);
                        txtVwz.Lines = 2;
                    }
                    else if (this.ActualHeight < 350)
                    {
                        RowVwz.Height = new GridLength(2.4, GridUnitType.Star);
                        txtVwz.Lines = 3;
                    }
                    else
                    {
                        RowVwz.Height = new GridLength(3, GridUnitType.Star);
                        txtVwz.Lines = 4;
                    }
                }
                // The foreign-transfer hint shrinks on narrow controls: 8 below 550 wide, 10 below
                // 650, 12 otherwise.
                if (this.ActualWidth < 550)
                {
                    tbAuslandHinweis.FontSize = 8;
                }
                else if (this.ActualWidth < 650)
                {
                    tbAuslandHinweis.FontSize = 10;
                }
                else
                {
                    tbAuslandHinweis.FontSize = 12;
                }
                ResizeTurnus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "WPF-Zahlform_ResizeControls");
            }
        }

        /// <summary>
        /// Rebuilds the interval list for the mode. Dauer has no one-off entry. Termin has only the
        /// one-off entry. Last has only the one-off entry while "online" (index 0) is selected and
        /// gets the recurring entries once "manuell" is chosen. Positive values are months and
        /// negative values are weeks. The selection always returns to the first entry, so a chosen
        /// interval is lost.
        /// </summary>
        private void FillTurnus()
        {
            cboTurnus.Items.Clear();
            if (mModus != MibelixZahlModus.Dauer)
            {
                cboTurnus.Items.Add(new clsTurnus() { Text = "einmalig", Turnus = 0 });
            }
            if (mModus != MibelixZahlModus.Termin && (mModus != MibelixZahlModus.Last || cboManuell.SelectedIndex != 0))
            {
                cboTurnus.Items.Add(new clsTurnus() { Text = "jeden Monat", Turnus = 1 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jeden 2. Monat", Turnus = 2 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jeden 3. Monat", Turnus = 3 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jeden 4. Monat", Turnus = 4 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jedes Halbjahr", Turnus = 6 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jedes Jahr", Turnus = 12 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jede Woche", Turnus = -1 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jede 2. Woche", Turnus = -2 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jede 3. Woche", Turnus = -3 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jede 4. Woche", Turnus = -4 });
                cboTurnus.Items.Add(new clsTurnus() { Text = "jede 5. Woche", Turnus = -5 });
            }
            cboTurnus.SelectedIndex = 0;
        }

        /// <summary>
        /// Derives the date pickers' font size from the IBAN row height: half the height, kept
        /// between 8 and 22, then divided by 1.5 when above 9. A 30-pixel row gives 15 and then 10.
        /// A row of 14 pixels or less stays at 8.
        /// </summary>
        private void ResizeTurnus()
        {
            double hDatum = RowIBAN.ActualHeight;
            double fsDatum = 8;
            if (hDatum > 14)
            {
                fsDatum = hDatum / 2;
            }
            if (fsDatum < 8)
                fsDatum = 8;
            if (fsDatum > 22)
                fsDatum = 22;
            if (fsDatum > 9)
                fsDatum /= 1.5;
            dtpAusfDatum.FontSize = fsDatum;
            dtpDatumBis.FontSize = fsDatum;
        }

        /// <summary>
        /// Opens blz.ai8 in the settings folder as a second connection for IBAN and BIC lookups and
        /// hooks the two selection events. A failure is only shown, and the lookups then have no
        /// data source.
        /// </summary>
        private void OpenBLZDb()
        {
            try
            {
                string datenpfad = MibelixOption.GetSetting(MibelixOption.mibelixSettings.sePfadEinstellungen) + "blz.ai8";
                mBLZConn = new Connection(datenpfad);
                txtIBAN.DataSourceBLZ = mBLZConn;
                txtIBAN.BLZSelected += txtIBAN_BLZSelected;
                txtIBAN.IBANSelected += txtIBAN_IBANSelected;
                txtBIC.AutoComplete = eAutoCompleteModus.BIC;
                txtBIC.DataSource = mBLZConn;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BLZ-Datenbank öffnen");
            }
        }

        /// <summary>
        /// Choosing an IBAN suggestion fills only the BIC.
        /// </summary>
        private void txtIBAN_IBANSelected(object sender, Entry e)
        {
            txtBIC.Text = e.BIC;
        }

        /// <summary>
        /// Choosing a bank code fills the BIC and the bank label and keeps bank name and place for
        /// SaveEmpf.
        /// </summary>
        private void txtIBAN_BLZSelected(object sender, Entry e)
        {
            txtBIC.Text = e.BIC;
            lblBankName.Content = e.Name + " " + e.Ort;
            mEmpfBankName = e.Name;
            mEmpfBankOrt = e.Ort;
        }

        /// <summary>
        /// Applies the layout for the current mode and type, and sets mbTurnusVisible and
        /// mbLastschrift. The steps are: interval row, reset of shared controls to defaults, one of
        /// three layouts (SAMassen, debit, everything else), debit colouring, send and save
        /// buttons, manual column, foreign hints and currency, name autocomplete, and the
        /// Freischalt and Wiederk/Sammel overrides at the end.
        /// </summary>
        private void Refresh()
        {
            bool bTyp = false;
            SetColors();
            // These modes have no interval or date row, so CheckInhalt skips the date checks for
            // them.
            if (mModus == MibelixZahlModus.Ueberw || mModus == MibelixZahlModus.Echtzeit || mModus == MibelixZahlModus.Split || mModus == MibelixZahlModus.EmpfZahl
                || mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.SAMassen || mModus == MibelixZahlModus.Umbuch
                || mModus == MibelixZahlModus.Freischalt)
            {
                rowTurnus.Height = new GridLength(0);
                mbTurnusVisible = false;
                grdTurnus.Visibility = Visibility.Collapsed;
            }
            else
            {
                mbTurnusVisible = true;
                cboTurnus.Visibility = Visibility.Visible;
                rowTurnus.Height = new GridLength(1.1, GridUnitType.Star);
                grdTurnus.Visibility = Visibility.Visible;
                if (cboTurnus.Items.Count == 0)
                    FillTurnus();
                if (mModus == MibelixZahlModus.Termin)
                {
                    colTurnus.Width = new GridLength(0);
                }
                else
                    colTurnus.Width = new GridLength(1, GridUnitType.Star);
                // Offline rebookings are one-off only, so the interval list is locked to its first
                // entry.
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    cboTurnus.IsEnabled = false;
                    cboTurnus.SelectedIndex = 0;
                }
                else
                {
                    cboTurnus.IsEnabled = true;
                }
            }
            // Defaults reset on every call. The branches below then show only what their mode
            // needs.
            cmdSplitNeu.Visibility = Visibility.Collapsed;
            cmdSplit.Visibility = Visibility.Collapsed;
            tbSave.Text = "Speichern";
            grdRef.Visibility = Visibility.Visible;
            expAusland.Visibility = Visibility.Collapsed;
            txtWährung.Visibility = Visibility.Collapsed;
            txtBetrag.Offline = false;
            // SAMassen hides name, IBAN, reference, note, debit row and buttons. mbLastschrift
            // follows the type, and bTyp colours the form to match.
            if (mModus == MibelixZahlModus.SAMassen)
            {
                RowName.Height = new GridLength(0);
                RowIBAN.Height = new GridLength(0);
                RowRef.Height = new GridLength(0);
                RowNotiz.Height = new GridLength(0);
                RowLas.Height = new GridLength(0);
                ColButtons.Width = new GridLength(0);
                mbLastschrift = (mTyp == MibelixZahlTyp.Last);
                bTyp = mbLastschrift;
            }
            else if (mModus == MibelixZahlModus.Last || (mTyp == MibelixZahlTyp.Last && mModus != MibelixZahlModus.Offline && mModus != MibelixZahlModus.Split))
            {
                mbLastschrift = true;
                bTyp = true;
                RowLas.Height = new GridLength(1, GridUnitType.Star);
                grdLas.Visibility = Visibility.Visible;
                if (mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.Wiederk)
                {
                    cmdGID.Visibility = Visibility.Collapsed;
                }
                else
                {
                    cmdGID.Visibility = Visibility.Visible;
                }
                RowName.Height = new GridLength(1, GridUnitType.Star);
                txtName.Titel = "Name des Zahlungspflichtigen";
                txtTextSchl.Visibility = Visibility.Collapsed;
                txtLastArt.Visibility = Visibility.Visible;
                txtSequenz.Visibility = Visibility.Visible;
                dtpMandat.Visibility = Visibility.Visible;
                zeigeLastschriftArt();
            }
            else
            {
                mbLastschrift = false;
                cmdGID.Visibility = Visibility.Collapsed;
                RowName.Height = new GridLength(1, GridUnitType.Star);
                RowIBAN.Height = new GridLength(1, GridUnitType.Star);
                RowRef.Height = new GridLength(1, GridUnitType.Star);
                RowLas.Height = new GridLength(0);
                grdLas.Visibility = Visibility.Collapsed;
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    txtName.Titel = "Umbuchung auf Konto (Konto-Name)";
                }
                else if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Gut)
                {
                    txtName.Titel = "Einzahler-Name";
                }
                else
                {
                    txtName.Titel = "Empfänger-Name";
                }
                txtTextSchl.Visibility = Visibility.Visible;
                txtLastArt.Visibility = Visibility.Collapsed;
                ColButtons.Width = new GridLength(110);
                // Offline and Split debits get the debit colouring without the debit row.
                if ((mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Last) ||
                    (mModus == MibelixZahlModus.Split && mTyp == MibelixZahlTyp.Last))
                {
                    bTyp = true;
                }
                // Offline and Freischalt hide the reference row. The amount box allows a minus
                // sign only on the offline page.
                if (mModus == MibelixZahlModus.Offline || mModus == MibelixZahlModus.Freischalt)
                {
                    RowRef.Height = new GridLength(0);
                    if (mPage == Option.MibelixOption.mibelixPages.pgeOffline)
                    {
                        txtBetrag.Offline = true;
                    }
                    else
                    {
                        txtBetrag.Offline = false;
                    }
                }
                else if (mModus == MibelixZahlModus.Split)
                {
                    RowIBAN.Height = new GridLength(0);
                    RowRef.Height = new GridLength(0);
                    cmdSplitNeu.Visibility = Visibility.Visible;
                    tbSave.Text = "Ändern";
                }
                else if (mModus == MibelixZahlModus.EmpfZahl)
                {
                    RowIBAN.Height = new GridLength(0);
                    RowName.Height = new GridLength(0);
                }
                else if (mModus == MibelixZahlModus.Ausland)
                {
                    grdRef.Visibility = Visibility.Collapsed;
                    expAusland.Visibility = Visibility.Visible;
                    txtWährung.Visibility = Visibility.Visible;
                    cboTurnus.Visibility = Visibility.Hidden;
                    ausland.Refresh();
                }
            }
            SetLastschrift(bTyp);
            // The send button is hidden where the host only stores data. Offline mode shows the
            // split button instead, and its save button reads "Buchen".
            if (mModus == MibelixZahlModus.EmpfZahl || mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.Wiederk || mModus == MibelixZahlModus.Rechnung
                || mModus == MibelixZahlModus.Split)
            {
                cmdSend.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (mModus == MibelixZahlModus.Offline)
                {
                    cmdSend.Visibility = Visibility.Collapsed;
                    cmdSplit.Visibility = Visibility.Visible;
                    tbSave.Text = "Buchen";
                }
                else
                {
                    cmdSend.Visibility = Visibility.Visible;
                }
            }
            // The online/manuell column is hidden where that choice has no meaning for the mode.
            if (mModus == MibelixZahlModus.Rechnung || mModus == MibelixZahlModus.Wiederk || mModus == MibelixZahlModus.Ausland || mModus == MibelixZahlModus.Offline)
            {
                colManuell.Width = new GridLength(0);
            }
            else
            {
                colManuell.Width = new GridLength(1, GridUnitType.Star);
            }
            if (mModus == MibelixZahlModus.Ausland)
            {
                txtIBAN.NurAusland = true;
                txtBetrag.Titel = "Betrag";
                spAuslandHinweis.Visibility = Visibility.Visible;
                spEchtzeitHinweis.Visibility = Visibility.Collapsed;
                RowTop.Height = new GridLength(25);
                txtName.MaxLength = 70;
                if (mAuslandAUPErlaubt)
                {
                    grdAuslandAUP.Visibility = Visibility.Visible;
                }
                else
                {
                    grdAuslandAUP.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                txtIBAN.NurAusland = false;
                txtName.MaxLength = 140;
                spAuslandHinweis.Visibility = Visibility.Collapsed;
                grdAuslandAUP.Visibility = Visibility.Hidden;
                // Modes up to Umbuch reset the currency to EUR. The amount caption names any other
                // currency still in the box, for example "Betrag in USD" in offline mode.
                if (mModus <= MibelixZahlModus.Umbuch)
                    txtWährung.Text = "EUR";                // Fremdwährung zurücksetzen
                if (!String.IsNullOrWhiteSpace(txtWährung.Text) && txtWährung.Text != "EUR")
                    txtBetrag.Titel = "Betrag in " + txtWährung.Text;
                else
                    txtBetrag.Titel = "Betrag in Euro";
                if (mModus == MibelixZahlModus.Echtzeit)
                {
                    spEchtzeitHinweis.Visibility = Visibility.Visible;
                    RowTop.Height = new GridLength(25);
                }
                else
                {
                    RowTop.Height = new GridLength(5);
                    spEchtzeitHinweis.Visibility = Visibility.Collapsed;
                }
            }
            // The autocomplete source follows the mode: offline rebooking searches offline
            // accounts, Umbuch searches rebooking accounts, and everything else searches payee
            // names.
            if (mbAutoComplete)
            {
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    txtName.AutoComplete = eAutoCompleteModus.UmbOff;
                }
                else if (mModus == MibelixZahlModus.Umbuch)
                {
                    txtName.AutoComplete = eAutoCompleteModus.Umbuch;
                }
                else
                {
                    txtName.AutoComplete = eAutoCompleteModus.Name;
                }
            }
            else
                txtName.AutoComplete = eAutoCompleteModus.None;

            // Freischalt shows the payment read-only: no buttons, no note row and the main inputs
            // disabled.
            if (mModus == MibelixZahlModus.Freischalt)
            {
                ColButtons.Width = new GridLength(0);
                RowNotiz.Height = new GridLength(0);
                txtName.IsEnabled = false;
                txtIBAN.IsEnabled = false;
                txtBIC.IsEnabled = false;
                txtBetrag.IsEnabled = false;
                txtVwz.IsEnabled = false;
            }
            // Wiederk and Sammel hide the debit type and sequence boxes again after the debit
            // layout has shown them.
            if (mModus == MibelixZahlModus.Wiederk || mModus == MibelixZahlModus.Sammel)
            {
                txtLastArt.Visibility = Visibility.Hidden;
                txtSequenz.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Gives every toolbar caption the icon colour from the colour settings.
        /// </summary>
        private void SetColors()
        {
            var brush = MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.clrIcon);
            tbSend.Foreground = brush;
            tbSave.Foreground = brush;
            tbSplit.Foreground = brush;
            tbGID.Foreground = brush;
            tbLast.Foreground = brush;
            tbEpay.Foreground = brush;
            tbClear.Foreground = brush;
        }

        /// <summary>
        /// Passes the debit flag to every input box and chooses one of two fixed background colours
        /// for the form.
        /// </summary>
        private void SetLastschrift(bool bLastschrift)
        {
            txtBetrag.Lastschrift = bLastschrift;
            txtBIC.Lastschrift = bLastschrift;
            txtIBAN.Lastschrift = bLastschrift;
            txtKategorie.Lastschrift = bLastschrift;
            txtName.Lastschrift = bLastschrift;
            txtNotiz.Lastschrift = bLastschrift;
            txtReferenz.Lastschrift = bLastschrift;
            txtTextSchl.Lastschrift = bLastschrift;
            txtVwz.Lastschrift = bLastschrift;
            if (bLastschrift)
                canBack.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 196, 196));
            else
                canBack.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 229, 193));
        }

        private void cmdEPay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MibelixEPay EPay = new MibelixEPay();
                ShowEPay(EPay);
                EPay = null;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_EPay");
            }
        }

        /// <summary>
        /// Copies only the non-blank fields from the E.Pay dialog, and only when the E.Pay function
        /// is allowed. The amount is trimmed and written straight into the box, bypassing the
        /// Betrag setter.
        /// </summary>
        private void ShowEPay(MibelixEPay epay)
        {
            epay.ShowDialog();
            if (epay.Result)
            {
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.flgAllowEPay))
                {
                    if (!String.IsNullOrWhiteSpace(epay.cboEmpf.Text))
                        txtName.Text = epay.cboEmpf.Text;
                    if (!String.IsNullOrWhiteSpace(epay.cboIBAN.Text))
                        txtIBAN.Text = epay.cboIBAN.Text;
                    if (!String.IsNullOrWhiteSpace(epay.cboBetrag.Text))
                        txtBetrag.Text = epay.cboBetrag.Text.Trim();
                    if (!String.IsNullOrWhiteSpace(epay.cboBIC.Text))
                        txtBIC.Text = epay.cboBIC.Text;
                    if (!String.IsNullOrWhiteSpace(epay.txtVWZ.Text))
                        txtVwz.Text = epay.txtVWZ.Text;
                }
            }
        }

        /// <summary>
        /// Toggles the category popup. mKats.Show fills grdKat each time the popup opens.
        /// </summary>
        private void txtKategorie_ButtonClick(object sender, EventArgs e)
        {
            if (popKat.IsOpen)
            {
                popKat.IsOpen = false;
            }
            else
            {
                mKats.Show(grdKat, false, true);
                popKat.IsOpen = true;
            }
        }

        /// <summary>
        /// Lets the user pick a creditor ID. Cancelling leaves the current one.
        /// </summary>
        private void cmdGID_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                frmGID f = new frmGID(mDbConn, GlaeubigerId);
                f.ShowDialog();
                if (f.Result)
                {
                    GlaeubigerId = f.GlaeubigerID;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Gläubiger-ID anzeigen");
            }
        }

        private void txtSequenz_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        /// <summary>
        /// The first four characters of the menu header are taken as the sequence code, the length
        /// that CheckLastschrift requires.
        /// </summary>
        private void mnuSequenz_Click(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            txtSequenz.Sequenz = m.Header.ToString().Substring(0, 4);
        }

        /// <summary>
        /// Maps the header to a debit type: exactly "Basis", anything starting "Cor1", or exactly
        /// "Firmen". Other headers leave mTyp unchanged. Refresh is not called, so only the type
        /// changes, not the layout.
        /// </summary>
        private void mnuLastArt_Click(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            txtLastArt.Text = m.Header.ToString();
            if (txtLastArt.Text == "Basis")
                mTyp = MibelixZahlTyp.LastBasis;
            else if (txtLastArt.Text.Substring(0, 4) == "Cor1")
                mTyp = MibelixZahlTyp.LastCor1;
            else if (txtLastArt.Text == "Firmen")
                mTyp = MibelixZahlTyp.LastFirmen;
        }

        private void mnuTextSchl_Click(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            txtTextSchl.Text = m.Header.ToString();
        }

        private void mnuWaehrung_Click(object sender, RoutedEventArgs e)
        {
            var m = sender as MenuItem;
            txtWährung.Text = m.Header.ToString();
        }

        /// <summary>
        /// Index 0 is the one-off entry except in Dauer mode, where it is the first monthly entry.
        /// Only a one-off choice hides the end date and gives the date its single-payment title.
        /// </summary>
        private void cboTurnus_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cboTurnus.SelectedIndex == 0 && mModus != MibelixZahlModus.Dauer)
            {
                dtpDatumBis.Visibility = Visibility.Hidden;
                if (mModus == MibelixZahlModus.Offline)
                    dtpAusfDatum.Titel = "Buchungsdatum";
                else if (mModus == MibelixZahlModus.Rechnung)
                    dtpAusfDatum.Titel = "Fällig am";
                else
                    dtpAusfDatum.Titel = "Ausführungsdatum";
            }
            else
            {
                dtpDatumBis.Visibility = Visibility.Visible;
                if (mModus == MibelixZahlModus.Wiederk)
                {
                    if (mTyp == MibelixZahlTyp.Gut)
                        dtpAusfDatum.Titel = "Erstmalig";
                    else
                        dtpAusfDatum.Titel = "Erster Einzug";
                }
                else
                    dtpAusfDatum.Titel = "Erstmals";
            }
        }

        /// <summary>
        /// The whole banken8 table is loaded into the bank grid each time the list opens.
        /// </summary>
        private void txtBIC_ButtonClick(object sender, EventArgs e)
        {
            if (gridBanken.Visibility == Visibility.Hidden)
            {
                mRsGrid = new Db.RecordSet("SELECT * FROM banken8", mBLZConn);
                grdBanken.ItemsSource = mRsGrid.DataSource().DefaultView;
                gridBanken.Visibility = Visibility.Visible;
            }
            else
            {
                gridBanken.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// A picked bank fills the BIC box and the bank label, then closes the list.
        /// </summary>
        private void grdBanken_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drv = grdBanken.SelectedItem as DataRowView;
            if (drv != null)
            {
                txtBIC.Text = drv["BIC"].ToString();
                lblBankName.Content = drv["Bezeichnung"].ToString();
                gridBanken.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Splitting needs only the content checks, with no confirmation step, and the form keeps
        /// its entries.
        /// </summary>
        private void cmdSplit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (CheckInhalt())
                {
                    if (ButtonClick != null)
                        ButtonClick("split", 0, "");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Zahlform_Split");
            }
        }

        /// <summary>
        /// Any type other than LastBasis and LastCor1, including plain Last, is shown as "Firmen".
        /// </summary>
        private void zeigeLastschriftArt()
        {
            if (mTyp == MibelixZahlTyp.LastBasis)
            {
                txtLastArt.Text = "Basis";
            }
            else if (mTyp == MibelixZahlTyp.LastCor1)
            {
                txtLastArt.Text = "Cor1/Eil";
            }
            else
            {
                txtLastArt.Text = "Firmen";
            }
        }

        private void txtLastArt_ButtonClick(object sender, EventArgs e)
        {
            try
            {
                MibelixText txt = sender as MibelixText;
                ContextMenu contextMenu = txt.ContextMenu;
                contextMenu.PlacementTarget = txt;
                contextMenu.IsOpen = true;
            }
            catch { }
        }

        /// <summary>
        /// Rebuilds the interval list, which matters in Last mode, where "manuell" adds the
        /// recurring entries.
        /// </summary>
        private void cboManuell_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FillTurnus();
        }

        private void imgInfoReferenz_MouseUp(object sender, MouseButtonEventArgs e)
        {
            popInfo.IsOpen = !popInfo.IsOpen;
        }

        /// <summary>
        /// Hands the popup to the foreign sub-control and sizes it to the control's width and to
        /// its height, capped at 500.
        /// </summary>
        private void expAusland_Expanded(object sender, RoutedEventArgs e)
        {
            ausland.popAusland = popAusland;
            popAusland.Width = this.ActualWidth;
            if (this.ActualHeight < 500)
                popAusland.Height = this.ActualHeight;
            else
                popAusland.Height = 500;
            popAusland.IsOpen = true;
        }

        private void expAusland_Collapsed(object sender, RoutedEventArgs e)
        {
            ausland.popAusland = null;
            popAusland.IsOpen = false;
        }

        private void Ausland_Close()
        {
            ausland.popAusland = null;
            popAusland.IsOpen = false;
        }

        /// <summary>
        /// Opens the sender's context menu at the box. Errors, such as a sender without a menu, are
        /// ignored.
        /// </summary>
        private void ShowContextMenu(object sender)
        {
            try
            {
                MibelixText txt = sender as MibelixText;
                ContextMenu contextMenu = txt.ContextMenu;
                contextMenu.PlacementTarget = txt;
                contextMenu.IsOpen = true;
            }
            catch { }
        }

        /// <summary>
        /// Message box title by mode. Every mode not listed, including Umbuch and Ausland, gets
        /// "Zahlung".
        /// </summary>
        private string MsgTitel
        {
            get
            {
                if (mModus == MibelixZahlModus.Ueberw)
                    return "Überweisung";
                else if (mModus == MibelixZahlModus.Last)
                    return "Lastschrift";
                else if (mModus == MibelixZahlModus.Dauer)
                    return "Dauerauftrag";
                else if (mModus == MibelixZahlModus.Termin)
                    return "Terminüberweisung";
                else if (mModus == MibelixZahlModus.Offline)
                    return "Offline-Buchung";
                else if (mModus == MibelixZahlModus.Split)
                    return "Splitbuchung";
                else if (mModus == MibelixZahlModus.Rechnung)
                    return "Rechnung";
                else
                    return "Zahlung";
            }
        }

        private void tvKat_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
            }
        }

        /// <summary>
        /// An entry without a name keeps the old text, but its category ID is always taken. The
        /// host is told with "KatChanged" and the new ID.
        /// </summary>
        private void txtKategorie_EntrySelected(object sender, Entry e, ref bool FocusHandled)
        {
            if (popKat.IsOpen)
            {
                popKat.IsOpen = false;
            }
            if (!string.IsNullOrEmpty(e.Name))
                txtKategorie.Text = e.Name;
            mKategorie = e.KatId;
            if (ButtonClick != null)
                ButtonClick("KatChanged", this.mKategorie, "");
        }

        /// <summary>
        /// Return moves on to the mandate reference in debit layouts, otherwise to the note.
        /// </summary>
        private void txtReferenz_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (grdLas.Visibility == Visibility.Visible)
                    txtMandatsRef.SetFocus();
                else if (txtNotiz.Visibility == Visibility.Visible)
                    txtNotiz.SetFocus();
                e.Handled = true;
            }
        }

        private void txtBIC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtBetrag.SetFocus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// While the amount box's calculator is open, Return is left to the calculator.
        /// </summary>
        private void txtBetrag_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !txtBetrag.RechnerIsOpen)
            {
                txtVwz.SetFocus();
                e.Handled = true;
            }
        }

        private void txtNotiz_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtKategorie.SetFocus();
                e.Handled = true;
            }
        }

        private void txtKategorie_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (popKat.IsOpen)
            {
                popKat.IsOpen = false;
            }
            if (e.Key == Key.Return)
            {
                if (txtName.Visibility == Visibility.Visible)
                    txtName.SetFocus();
                else
                    txtBetrag.SetFocus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Return leaves the purpose only when it is empty or single-line. In a multi-line box the
        /// key is not handled here, so the box receives it.
        /// </summary>
        private void txtVwz_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (txtVwz.Text == "" || txtVwz.Lines == 1)
                {
                    if (grdRef.Visibility == Visibility.Visible)
                    {
                        txtReferenz.SetFocus();
                    }
                    else
                        txtNotiz.SetFocus();
                    e.Handled = true;
                }
            }
        }

        private void txtMandatsRef_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtNotiz.SetFocus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Appends the discount note only while the purpose is under 110 characters and the
        /// discount option is on. A multi-line box starts a new line while there are fewer line
        /// breaks than lines: a 3-line box holding "A\nB" (1 break) gets "\nBETRAG ABZGL 2 %
        /// SKONTO". Once the break count reaches the line count, the note follows a space.
        /// </summary>
        private void pVwzZeigeSkonto(string skonto)
        {
            if (txtVwz.Text.Length < 110 && MibelixOption.GetFlag(MibelixOption.mibelixFlags.flgOptSkonto))
            {
                if (txtVwz.Lines > 1)
                {
                    int i = MibelixProcs.CountChar(txtVwz.Text, '\n');
                    if (i < txtVwz.Lines)
                    {
                        txtVwz.Text += "\nBETRAG ABZGL " + skonto + " % SKONTO";
                    }
                    else
                    {
                        txtVwz.Text += " BETRAG ABZGL " + skonto + " % SKONTO";
                    }
                }
                else
                {
                    txtVwz.Text += " BETRAG ABZGL " + skonto + " % SKONTO";
                }
            }
        }

        private void txtName_PreKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                txtIBAN.SetFocus();
                e.Handled = true;
            }
        }

        private void txtWährung_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        private void txtTextSchl_ButtonClick(object sender, EventArgs e)
        {
            ShowContextMenu(sender);
        }

        /// <summary>
        /// Restores parked values from clsOffeneZahlung into fields that are still empty or, for
        /// the category, not above 0. The dates are reset only if the execution date was cleared,
        /// and that reset also puts today in as mandate date. The MandatsRef test works because its
        /// getter returns only tabs when all parts are empty, which IsNullOrWhiteSpace treats as
        /// blank; a mandate date alone makes it non-blank.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (dtpAusfDatum.SelectedDate == null)
            {
                dtpAusfDatum.SelectedDate = DateTime.Now;
                dtpDatumBis.SelectedDate = DateTime.Now;
                MandatsRef = "\t" + MibelixProcs.TodayHbci();
            }
            string skonto = MibelixOption.GetSetting(Mibelix.Banco.Option.MibelixOption.mibelixSettings.seSkontoStandard);
            if (!String.IsNullOrWhiteSpace(skonto))
                txtBetrag.Skonto = skonto;
            if (String.IsNullOrWhiteSpace(Betrag))
                Betrag = clsOffeneZahlung.Betrag;
            if (String.IsNullOrWhiteSpace(EmpfName))
                EmpfName = clsOffeneZahlung.Name;
            if (String.IsNullOrWhiteSpace(Vwz))
                Vwz = clsOffeneZahlung.Vwz;
            if (String.IsNullOrWhiteSpace(EmpfKontoNr))
                EmpfKontoNr = clsOffeneZahlung.Konto;
            if (String.IsNullOrWhiteSpace(EmpfBLZ))
                EmpfBLZ = clsOffeneZahlung.BLZ;
            if (Kategorie <= 0)
                Kategorie = clsOffeneZahlung.KatID;
            if (String.IsNullOrWhiteSpace(MandatsRef))
                MandatsRef = clsOffeneZahlung.MandatsRef;
            // Re-armed so that the next unload parks the values again.
            clsOffeneZahlung.SaveByUnload = true;
        }

        private void txtIBAN_MoveNext()
        {
            txtBIC.SetFocus();
        }

        /// <summary>
        /// Keeps only digits, comma, point and minus, so typing "12a,5" leaves "12,5". Writing the
        /// filtered text raises this handler once more, and that pass finds nothing to strip, so
        /// the recursion stops there.
        /// </summary>
        private void txtBetrag_TextChanged(object sender, TextChangedEventArgs e)
        {
            mUserChanged = true;
            string sNew = "";
            string s = txtBetrag.Text;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if ((c >= '0' && c <= '9') || c == ',' || c == '.' || c == '-')
                {
                    sNew += c;
                }

            }
            if (sNew != txtBetrag.Text)
                txtBetrag.Text = sNew;
        }

        private void txtVwz_TextChanged(object sender, TextChangedEventArgs e)
        {
            mUserChanged = true;
        }

        /// <summary>
        /// Takes the picked account as target and clears mEmpfID so that SaveEmpf does not treat it
        /// as a known payee. Offline rebooking uses the account name and keeps the ID in mUmbID.
        /// Other modes use the Name column with tabs replaced by spaces.
        /// </summary>
        private void grdKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DataRowView drv = grdKonten.SelectedItem as DataRowView;
            if (drv != null)
            {
                mEmpfID = 0;
                if (mModus == MibelixZahlModus.Offline && mTyp == MibelixZahlTyp.Umb)
                {
                    mUmbID = (int)drv["ID"];
                    txtName.Text = drv["Kontoname"].ToString();
                }
                else
                {
                    txtName.Text = drv["Name"].ToString().Replace('\t', ' ');
                }
                txtIBAN.Text = drv["IBAN"].ToString();
                txtBIC.Text = drv["BIC"].ToString();
                gridKonten.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Picks the first offline account that is not the ordering account and, for a non-zero
        /// KontoId, has that ID. It fills name, IBAN and BIC and sets both mEmpfID and mUmbID. If
        /// none fits for type Umb, the user is told. With mKonten still null nothing happens.
        /// </summary>
        private void FillOfflineUmbKonto(int KontoId)
        {
            if (mKonten != null)
            {
                mEmpfID = 0;
                foreach (var item in mKonten.Items)
                {
                    if (item.KontoTyp == mibelixKontoTyp.ktyp_offline)
                    {
                        if ((KontoId == 0 || item.KontoID == KontoId) && item.KontoID != mKontoId)
                        {
                            EmpfName = item.KontoName;
                            EmpfKontoNr = item.IBAN;
                            EmpfBLZ = item.BIC;
                            mEmpfID = item.KontoID;
                            mUmbID = item.KontoID;
                            break;
                        }
                    }
                }
                if (mEmpfID == 0 && mTyp == MibelixZahlTyp.Umb)
                {
                    MessageBox.Show("Es sind keine weiteren Offline-Konten für eine Umbuchung vorhanden.", MsgTitel);
                }
            }
        }
        /// <summary>
        /// Copies the account's street and place into the ordering party fields. An unknown ID
        /// leaves them as they are.
        /// </summary>
        private void FillAuslandAuftraggeber(int KontoId)
        {
            if (mKonten != null)
            {
                var item = mKonten.ItemByID(KontoId);
                if (item != null)
                {
                    ausland.txtAusAuftStr.Text = item.Strasse;
                    ausland.txtAusAuftOrt.Text = item.Ort;
                }
            }
        }

        private void imgInfoAusland_MouseUp(object sender, MouseButtonEventArgs e)
        {
            popInfoAusland.IsOpen = !popInfoAusland.IsOpen;
        }

        /// <summary>
        /// Parks the form's values in the static clsOffeneZahlung for the next load, except in
        /// Sammel, Rechnung and Wiederk. SaveByUnload is set back to true afterwards, so a false
        /// value suppresses only a single unload.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (mModus == MibelixZahlModus.Sammel || mModus == MibelixZahlModus.Rechnung || mModus == MibelixZahlModus.Wiederk)
            {

            }
            else
            {
                if (clsOffeneZahlung.SaveByUnload)
                {
                    clsOffeneZahlung.Betrag = Betrag;
                    clsOffeneZahlung.Name = EmpfName;
                    clsOffeneZahlung.Vwz = Vwz;
                    clsOffeneZahlung.Konto = EmpfKontoNr;
                    clsOffeneZahlung.BLZ = EmpfBLZ;
                    clsOffeneZahlung.KatID = Kategorie;
                    clsOffeneZahlung.MandatsRef = MandatsRef;
                }
                clsOffeneZahlung.SaveByUnload = true;
            }
        }

        /// <summary>
        /// Toggles the account grid with the online account list.
        /// </summary>
        private void imgKonten_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (gridKonten.Visibility == Visibility.Visible)
            {
                gridKonten.Visibility = Visibility.Hidden;
            }
            else
            {
                ShowKonten(true);
            }
        }

        private void imgKontenClose_MouseUp(object sender, MouseButtonEventArgs e)
        {
            gridKonten.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// A category clicked in the popup grid is applied and reported like an autocomplete pick.
        /// Unknown IDs and exceptions are ignored.
        /// </summary>
        private void grdKat_GridClicked(int Row, int ID)
        {
            try
            {
                var kat = mKats.ItemById(ID);
                if (kat != null)
                {
                    txtKategorie.Text = kat.Name;
                    mKategorie = kat.ID;
                    if (ButtonClick != null)
                        ButtonClick("KatChanged", this.mKategorie, "");
                    popKat.IsOpen = false;
                }
            }
            catch { }
        }

        private void HeaderKonten_IconClick(string key)
        {
            gridKonten.Visibility = Visibility.Hidden;
        }

        private void HeaderBanken_IconClick(string key)
        {
            gridBanken.Visibility = Visibility.Hidden;
        }

        private void ImgInfoEchtzeit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MessageBox.Show("Wenn Ihr Institut dies unterstützt, wird diese Überweisung als Instant Payment (Echtzeitüberweisung) ausgeführt\n" +
                "Die Zahlung ist dann fast sofort beim Empfänger. Dabei können durch Ihr Institut zusätzliche Kosten entstehen.", "Echtzeitüberweisung");
        }
        #endregion
    }
}
