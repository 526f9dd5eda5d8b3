/*
 * Data page for a new invoice account: the user enters a name and picks an icon, and Plausi writes
 * a Konten row of type Rechnung. Unlike the offline page, bank code, account number, holder,
 * currency and KundenID are stored as empty strings and there is no duplicate check, so only the
 * name rules can stop the insert. On success frmKontoNeu.Result is set to Offline, the same value
 * the offline page reports.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaction logic for KontoNeuRechnung.xaml
    /// </summary>
    public partial class KontoNeuRechnung : MibelixWizardPage
    {
        #region NeuerTabs
        public KontoNeuRechnung()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        #endregion NeuerTabs
        #region OVERRIDES

        /// <summary>
        /// The combo box holds the ImageItem objects themselves rather than their names, so the
        /// icon lookup and the stored Icon text depend on how an ImageItem is rendered as text.
        /// </summary>
        public override bool OnLoad()
        {
            foreach (ImageItem item in Global.Images.Konten)
            {
                cboIcon.Items.Add(item);
            }
            cboIcon.SelectedIndex = 0;

            return true;
        }

        public override bool Plausi()
        {
            try
            {
                string kontotyp = "";

                // Same name rules as the offline page: at least two characters and no '@'.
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

                // AddNew starts a row on the Konten recordset that Update writes and Close
                // releases.
                RecordSet rs = new RecordSet("SELECT * FROM Konten", User.Db);
                rs.AddNew();
                // The new ID is the highest existing ID plus one; with 7 the row gets 8.
                int id = clsDb.FindLastID("Konten") + 1;
                rs.SetLong("ID", id);
                rs.SetLong("Nr", clsDb.DbGetNextNr("Konten"));
                // Invoice accounts carry no bank data, so these columns are left empty.
                rs.SetValue("KontoNummer", "");
                rs.SetValue("BLZ_Konto", "");
                rs.SetValue("KontoName", txtKontoName.Text);
                rs.SetValue("Name", "");
                rs.SetValue("UnterKonto", "");
                rs.SetValue("Medien", "");
                rs.SetValue("KontoWährung", "");
                rs.SetLong("KontoTyp", (int)mibelixKontoTyp.Rechnung);
                // The balance starts at zero, stored as text in German decimal format.
                rs.SetValue("Saldo", "0,00");
                rs.SetLong("BankID", 0);
                rs.SetValue("Icon", cboIcon.Text);
                rs.SetLong("Abruf", 0);
                kontotyp = "Rechnungs-Konto";
                rs.SetValue("Kontoproduktbezeichnung", kontotyp);
                rs.SetValue("KundenID", "");
                rs.Update();
                rs.Close();
                MibelixOption.MsgBox("Das " + kontotyp + " " + txtKontoName.Text + " wurde erstellt.");
                // Reports the same Offline result as the offline data page.
                frmKontoNeu.Result = frmKontoNeu.eResult.Offline;
                return true;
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

        /// <summary>
        /// Shows the image for the selected icon, looked up by the selected item's ToString() text.
        /// </summary>
        private void cboIcon_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            string name = cboIcon.SelectedItem.ToString();
            imgIcon.Source = Global.Images.KontoIconByName(name).Image;
        }
    }
}
