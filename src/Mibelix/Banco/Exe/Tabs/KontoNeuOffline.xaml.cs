/*
 * Wizard page that collects the data for a new offline account or offline depot and, once the
 * input passes its checks, writes a new row into the Konten table. KontoTyp is set from outside
 * before the page is shown. OnLoad uses it to choose the heading, and Plausi stores it in the row
 * and derives the product label from it. Plausi runs the name rules first, then the duplicate
 * lookup in CheckKontoNew, and only then inserts; on success it sets frmKontoNeu.Result to
 * Offline.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Exe.Tabs;
using Mibelix.Banco.Wizard;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoNeuOffline.xaml
    /// </summary>
    public partial class KontoNeuOffline : MibelixWizardPage
    {
        /// <summary>
        /// Account type this page creates; it picks the heading in OnLoad, is written to the
        /// KontoTyp column and decides the product label in Plausi.
        /// </summary>
        public mibelixKontoTyp KontoTyp;

        #region NeuerTabs
        public KontoNeuOffline()
        {
            InitializeComponent();
            // The bank code box gets the user's database object as its data context, for whatever
            // bindings its markup declares.
            txtBlz.DataContext = User.Db;
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        #endregion NeuerTabs
        #region OVERRIDES

        public override bool OnLoad()
        {
            // The currency list is rebuilt on every load and offers EUR as its only entry, which
            // is preselected.
            cboWaehrung.Items.Clear();
            cboWaehrung.Items.Add("EUR");
            cboWaehrung.SelectedIndex = 0;
            // Icon choices are the image names as strings; selecting index 0 raises
            // cboIcon_SelectionChanged, which shows the matching image.
            foreach (ImageItem item in Global.Images.Konten)
            {
                cboIcon.Items.Add(item.Name);
            }
            cboIcon.SelectedIndex = 0;

            // For Rechnung or any other type, the heading from the markup stays as it is.
            if (KontoTyp == mibelixKontoTyp.OfflineKonto)
                tbTitel.Text = "Bitte geben Sie die Daten des neuen Offline-Kontos ein.";
            else if (KontoTyp == mibelixKontoTyp.OfflineDepot)
                tbTitel.Text = "Bitte geben Sie die Daten des neuen Offline-Depots ein.";

            return true;
        }

        /// <summary>
        /// Returns true only after the account row has been written. Checks run in order: a name of
        /// at least two characters, no '@' in the name, then CheckKontoNew; the first two failures
        /// show a message and move focus to the name box.
        /// </summary>
        public override bool Plausi()
        {
            try
            {
                string kontotyp = "";

                if (txtKontoName.Text.Length < 2)
                {
                    MibelixOption.MsgBox("Bitte geben Sie einen Konto-Namen ein.");
                    txtKontoName.Focus();
                    return false;
                }
                else if (txtKontoName.Text.Contains("@"))
                {
                    MibelixOption.MsgBox("Im Konto-Namen darf das Zeichen '@' nicht verwendet werden.");
                    txtKontoName.Focus();
                    return false;
                }
                else if(CheckKontoNew())
                {
                    // The query opens Konten only to append: AddNew starts a row that Update
                    // writes and Close releases.
                    RecordSet rs = new RecordSet("SELECT * FROM Konten", User.Db);
                    rs.AddNew();
                    // The ID is the highest existing ID plus one, e.g. 41 gives 42; the Nr column
                    // comes separately from DbGetNextNr.
                    int id = clsDb.FindLastID("Konten") + 1;
                    rs.SetLong("ID", id);
                    rs.SetLong("Nr", clsDb.DbGetNextNr("Konten"));
                    rs.SetValue("KontoNummer", txtKontoNummer.Text);
                    rs.SetValue("BLZ_Konto", txtBlz.Text);
                    rs.SetValue("KontoName", txtKontoName.Text);
                    rs.SetValue("Name", txtInhaber.Text);
                    // Offline accounts have no sub-account, media, bank link or retrieval, so
                    // these columns get empty strings and zeros.
                    rs.SetValue("UnterKonto", "");
                    rs.SetValue("Medien", "");
                    rs.SetValue("KontoWährung", cboWaehrung.Text);
                    rs.SetLong("KontoTyp", (int)KontoTyp);
                    // The balance is stored as text in German decimal format, starting at zero.
                    rs.SetValue("Saldo", "0,00");
                    rs.SetLong("BankID", 0);
                    rs.SetValue("Icon", cboIcon.Text);
                    rs.SetLong("Abruf", 0);
                    // Product label by type; a type outside these three leaves it empty, both in
                    // the row and in the confirmation message.
                    if (KontoTyp == mibelixKontoTyp.OfflineKonto) kontotyp = "Offline-Konto";
                    else if (KontoTyp == mibelixKontoTyp.OfflineDepot) kontotyp = "Offline-Depot";
                    else if (KontoTyp == mibelixKontoTyp.Rechnung) kontotyp = "Rechnungs-Konto";
                    rs.SetValue("Kontoproduktbezeichnung", kontotyp);
                    rs.SetValue("KundenID", txtInstitut.Text);
                    rs.Update();
                    rs.Close();
                    MibelixOption.MsgBox("Das " + kontotyp + " " + txtKontoName.Text + " wurde erstellt.");
                    // Tells the owning form that an offline account was created.
                    frmKontoNeu.Result = frmKontoNeu.eResult.Offline;

                    return true;
                }
                // Reached only when CheckKontoNew reported an existing account.
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "PayPal-Konto anlegen");
                return false;
            }
        }

        public void OnWizardBackClick()
        {
        }

        public void OnWizardForwardClick()
        {
        }

        #endregion OVERRIDES

        #region PRIVAT
        /// <summary>
        /// Returns true when no account with the same bank code, account number and currency
        /// exists. The lookup runs only when both bank code and account number are filled in; if
        /// either is empty the account counts as new without a database query. On a match it shows
        /// a message and returns false.
        /// </summary>
        private bool CheckKontoNew()
        {
            if (txtBlz.Text != "" && txtKontoNummer.Text != "")
            {
                RecordSet rs = new RecordSet();
                if (clsDb.SucheKonto(rs, txtBlz.Text, txtKontoNummer.Text, cboWaehrung.Text))
                    MibelixOption.MsgBox("Dieses Konto mit dieser Kontonummer/Bankleitzahl existiert bereits!", "Neues Konto");
                else
                {
                    rs.Close();
                    return true;
                }
                rs.Close();
                return false;
        }
            return true;
    }

        #endregion PRIVAT

        private void cboIcon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string name = cboIcon.SelectedItem.ToString();
            imgIcon.Source = Global.Images.KontoIconByName(name).Image;
        }
    }
}
