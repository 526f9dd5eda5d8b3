/*
 * Lets the user pick the account an import is booked against. For some format and import
 * combinations, the user can choose automatic account detection instead. FillKontoGrid fills
 * cboKonto from Global.gKonten and preselects Global.gKontoID. CheckOption shows or hides the
 * rbKonto/rbAutoKonto choice based on Global.gImport and Global.gFormat, and Plausi writes the
 * choice back to Global. GetKontoID resolves an account ID for given bank data, either from the
 * selected entry or by matching against the listed accounts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Import;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Import des Kontos
    /// </summary>
    public partial class Konto : MibelixWizardPage
    {
        public Konto()
        {
            this.InitializeComponent();
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return this.grd;
        }

        /// <summary>
        /// Zahlung is the one kind for which the radio state is left as it was.
        /// </summary>
        public override Boolean OnLoad()
        {
            // Vorbelegen Konto
            if ((Global.gImport != Global.eImport.Zahlung))
            {
                this.rbKonto.IsChecked = true;
            }
            return true;
        }

        /// <summary>
        /// Never rejects the page. gKontoID is only overwritten when an entry is selected, so an
        /// empty list keeps the previous ID.
        /// </summary>
        public override Boolean Plausi()
        {
            // Option setzen
            Global.gbAutoKonto = rbAutoKonto.IsChecked.Value;
            // das gewählte Konto ist das Konto des Imports
            if (cboKonto.SelectedItem != null) Global.gKontoID = ((KontoDaten)cboKonto.SelectedItem).KontoID;
            return true;
        }

        /// <summary>
        /// bDepot passes mibelixKonto_Depot to Anzeige, otherwise mibelixKontoTypen, always with
        /// the write right. The list is rebuilt from scratch, then the entry whose KontoID equals
        /// Global.gKontoID is selected, falling back to the first entry. Example: with IDs 4, 7, 9,
        /// gKontoID 7 selects index 1, and gKontoID 5 or 0 selects index 0. An empty list leaves
        /// nothing selected.
        /// </summary>
        public void FillKontoGrid(Boolean bDepot = false)
        {
            mibelixKontoTyp typ = (mibelixKontoTyp)0;

            if (bDepot)
                typ = mibelixKontoTyp.mibelixKonto_Depot;
            else
                typ = mibelixKontoTyp.mibelixKontoTypen;

            this.cboKonto.Items.Clear();
            Global.gKonten.Anzeige(this.cboKonto, false, typ, MibelixOption.mibelixRights.mibelixWrite);
            if (this.cboKonto.Items.Count > 0)
            {
                if (Global.gKontoID != 0)
                {
                    KontoDaten kto = (KontoDaten)this.cboKonto.Items[0];

                    for (Int32 i = 0; i <= this.cboKonto.Items.Count - 1; i++)
                    {
                        kto = (KontoDaten)this.cboKonto.Items[i];
                        if ((kto.KontoID == Global.gKontoID))
                        {
                            this.cboKonto.SelectedItem = this.cboKonto.Items[i];
                            return;
                        }
                    }
                }
                this.cboKonto.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Automatic detection is offered only for Zahlung with DTAUS or XML and for Umsätze with
        /// MT940, and the radio text names the file type. cboKonto's left margin is 76 while the
        /// radios show and 60 otherwise. In every other case both radios are hidden and rbKonto is
        /// checked, so a leftover automatic choice cannot reach Plausi or GetKontoID.
        /// </summary>
        public void CheckOption()
        {
            if ((Global.gImport == Global.eImport.Zahlung) && (Global.gFormat == Global.eFormat.DTAUS || Global.gFormat == Global.eFormat.XML))
            {
                this.rbKonto.Visibility = Visibility.Visible;
                this.rbAutoKonto.Visibility = Visibility.Visible;
                this.cboKonto.Margin = new Thickness(76, 60, 30, 0);
                if ((Global.gFormat == Global.eFormat.XML))
                {
                    this.rbAutoKonto.Content = "Konto automatisch aus XML-Datei erkennen (nur Business-Version)";
                }
                else
                {
                    this.rbAutoKonto.Content = "Konto automatisch aus DTA-Datei erkennen (nur Business-Version)";
                }
            }
            else if ((Global.gImport == Global.eImport.Umsätze) && (Global.gFormat == Global.eFormat.MT940))
            {
                this.rbKonto.Visibility = Visibility.Visible;
                this.rbAutoKonto.Visibility = Visibility.Visible;
                this.cboKonto.Margin = new Thickness(76, 60, 30, 0);
                this.rbAutoKonto.Content = "Konto automatisch aus MT940-Datei erkennen (nur Business-Version)";
            }
            else
            {
                this.rbAutoKonto.Visibility = Visibility.Hidden;
                this.rbKonto.Visibility = Visibility.Hidden;
                this.cboKonto.Margin = new Thickness(60, 60, 30, 0);
                this.rbKonto.IsChecked = true;
            }
        }

        /// <summary>
        /// In manual mode, returns the selected account's ID, or 0 with no selection. In automatic
        /// mode, it scans the list and returns the first matching ID, or 0 when nothing matches. An
        /// sIBAN longer than 12 characters matches any account with an equal IBAN, whether or not
        /// the BIC agrees. Shorter values are matched as account number, together with sBIC against
        /// BLZ_Konto.
        /// </summary>
        public Int32 GetKontoID(String sBIC, String sIBAN)
        {
            if (this.rbAutoKonto.IsChecked.Value)
            {
                for (Int32 i = 0; i <= this.cboKonto.Items.Count - 1; i++)
                {
                    KontoDaten kto = (KontoDaten)this.cboKonto.Items[i];
                    if ((sIBAN.Length > 12))
                    {
                        // IBAN
                        if ((kto.BIC == sBIC && kto.IBAN == sIBAN))
                        {
                            return kto.KontoID;
                        }
                        if ((kto.IBAN == sIBAN))
                        {
                            return kto.KontoID;
                        }
                    }
                    else
                    {
                        if ((sIBAN.Length > 10))
                        {
                            // Values of 11 or 12 characters lose their last two characters, e.g.
                            // 12345678901 becomes 123456789. sIBAN itself is changed on the first
                            // pass, so later items compare against the shortened value and it is
                            // not cut again.
                            sIBAN = sIBAN.Substring(0, sIBAN.Length - 2);
                        }
                        // BLZ / Kto
                        if ((kto.BLZ_Konto == sBIC && kto.KontoNummer == sIBAN))
                        {
                            return kto.KontoID;
                        }
                    }
                }
            }
            else
            {
                if ((this.cboKonto.SelectedIndex < 0))
                    return 0;
                KontoDaten kto = (KontoDaten)this.cboKonto.SelectedItem;
                return kto.KontoID;
            }
            return 0;
        }

        /// <summary>
        /// SelectedItem is null when the selection is cleared, for example by Items.Clear in
        /// FillKontoGrid; o's lblWaeh then keeps its text.
        /// </summary>
        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            KontoDaten kto = (KontoDaten)this.cboKonto.SelectedItem;
            if ((kto != null))
                Global.gfrmImport.o.lblWaeh.Content = kto.KontoWährung;
        }
    }
}
