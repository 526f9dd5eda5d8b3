/*
 * This tab of the account edit dialog fills its controls from a Konten record and the related
 * BankDaten record. The constructor puts a "(bitte wählen)" placeholder at index 0 of the type
 * combo, followed by the Typen entries, each tagged with its enum value. ZeigeDetailsKonto fills
 * the text fields, sets which fields can be edited for offline, screen-scraping and online
 * accounts, selects the type entry whose tag matches, and rebuilds the sort combo from the current
 * number of accounts.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Tabs.KontoEdit
{
    /// <summary>
    /// Seite "Konto-Daten" von frmKontoEdit: zeigt die Felder des Kontos; frmKontoEdit prüft und speichert sie.
    /// cboKontoTyp: Eintrag 0 = nicht gewählt, sonst Tag = mibelixKontoTyp; cboSort: letzter Eintrag = am Ende.
    /// </summary>
    public partial class KontoEditKontoDaten : MibelixWizardPage
    {
        /// <summary>
        /// Label and enum value pairs. Their order here is their order in the combo, starting at
        /// index 1 because the placeholder takes index 0.
        /// </summary>
        private static readonly object[][] Typen =
        {
            new object[] { "Girokonto", mibelixKontoTyp.Giro },
            new object[] { "Girokonto mit Depot", mibelixKontoTyp.GiroWP },
            new object[] { "Depot", mibelixKontoTyp.Depot },
            new object[] { "Spar-/Tagesgeldkonto", mibelixKontoTyp.Spar },
            new object[] { "Kreditkarte", mibelixKontoTyp.Kreditkarte },
            new object[] { "Bausparvertrag", mibelixKontoTyp.Bauspar },
            new object[] { "Offline-Konto", mibelixKontoTyp.Offline },
            new object[] { "Offline-Depot", mibelixKontoTyp.OfflineWP },
            new object[] { "Rechnungskonto", mibelixKontoTyp.Rechnung },
            new object[] { "PayPal", mibelixKontoTyp.Paypal }
        };

        /// <summary>
        /// Access data handed in by the dialog. The code shown stores it and does not read it.
        /// </summary>
        public clsZugangsDaten Zugang;

        public KontoEditKontoDaten(clsZugangsDaten zugang)
        {
            InitializeComponent();
            Zugang = zugang;
            cboKontoTyp.Items.Add(new ComboBoxItem { Content = "(bitte wählen)" });
            foreach (object[] t in Typen)
                cboKontoTyp.Items.Add(new ComboBoxItem { Content = t[0], Tag = t[1] });
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public void ZeigeDetailsKonto(RecordSet rsKonto, RecordSet rsBank, mibelixKontoTyp KontoTyp, bool SscKonto, bool OfflineKonto)
        {
            txtKontoName.Text = rsKonto.GetValue("KontoName");
            txtKontoNummer.Text = rsKonto.GetValue("KontoNummer");
            txtUnterkonto.Text = rsKonto.GetValue("UnterKonto");
            txtKontoBlz.Text = rsKonto.GetValue("BLZ_Konto");
            txtIban.Text = rsKonto.GetValue("IBAN");
            txtBic.Text = rsKonto.GetValue("BIC");
            // Name holds up to two owner lines separated by a tab. A value without a tab leaves
            // the second box empty, and parts after a second tab are not shown.
            string[] name = rsKonto.GetValue("Name").Split('\t');
            txtKontoInhaber1.Text = name[0];
            txtKontoInhaber2.Text = name.Length > 1 ? name[1] : "";
            txtKundenId.Text = rsKonto.GetValue("KundenID");
            txtWährung.Text = rsKonto.GetValue("KontoWährung");
            txtNotiz.Text = rsKonto.GetValue("Notiz");
            cboIcon.Text = rsKonto.GetValue("Icon");
            // Bit 2048 of Flags drives the EBICS signature checkbox. The box is visible only for
            // non-offline accounts whose bank record uses the EBICS security mode; rsBank may be
            // null, which hides it.
            chkEbicsSignatur.IsChecked = (rsKonto.GetLong("Flags") & 2048) != 0;
            chkEbicsSignatur.Visibility = !OfflineKonto && rsBank != null && rsBank.GetLong("SicherheitsModus") == (int)HbSecModus.Ebics ? Visibility.Visible : Visibility.Collapsed;

            // Offline-Konten führen in Medien die Filiale, Online-Konten die Medien der Bank.
            txtFiliale.Text = OfflineKonto ? rsKonto.GetValue("Medien") : "";
            txtFiliale.IsEnabled = OfflineKonto;
            // Online-Konten: Nummer und BLZ kommen von der Bank.
            txtKontoNummer.IsEnabled = txtKontoBlz.IsEnabled = txtUnterkonto.IsEnabled = OfflineKonto || SscKonto;

            // The placeholder is selected first, so an account type with no entry in Typen leaves
            // "(bitte wählen)" shown.
            cboKontoTyp.SelectedIndex = 0;
            for (int i = 1; i < cboKontoTyp.Items.Count; i++)
                if ((mibelixKontoTyp)((ComboBoxItem)cboKontoTyp.Items[i]).Tag == KontoTyp) { cboKontoTyp.SelectedIndex = i; break; }

            cboSort.Items.Clear();
            // The list is rebuilt on every call and sized by the current account count.
            for (int i = 1; i <= User.Konten.Count; i++) cboSort.Items.Add(i.ToString());
            cboSort.Items.Add("am Ende");
            int nr = rsKonto.GetLong("Nr");
            // Nr is 1-based. With 5 accounts and Nr 3, index 2 ("3") is selected. An Nr of 0, a
            // negative value or a value above 5 selects index 5, "am Ende".
            cboSort.SelectedIndex = nr > 0 && nr <= User.Konten.Count ? nr - 1 : cboSort.Items.Count - 1;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// This tab checks nothing itself; returning true lets the wizard go on.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }
    }
}
