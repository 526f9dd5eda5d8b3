/*
 * Wizard page for purchase options: extra network workstations and an optional module, with a
 * running total price. OnLoad decides which panels and radio buttons show, based on Global.Mode,
 * KaufVersion, the user's state and the pay data, and prefills the price texts. Each change of the
 * radio buttons, the count combo box or chkEbics calls ShowPrice. ShowPrice recomputes KaufPreis,
 * KaufPlaetze and KaufModule on the shared UserDaten and shows the total. Plausi blocks moving on
 * only in BuyEBICS mode when the module is not chosen; other modes accept any selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System.Diagnostics;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaktionslogik für pageOptionen.xaml
    /// </summary>
    public partial class pageOptionen : MibelixWizardPage
    {
        private UserDaten mUser = null;

        public pageOptionen(Wizard wiz, UserDaten user)
        {
            InitializeComponent();
            mUser = user;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool Plausi()
        {
            if (Global.Mode == WizMode.BuyEBICS)
            {
                if (chkEbics.IsChecked == false)
                {
                    MessageBox.Show("Bitte wählen Sie, ob Sie das EBICS-Modul kaufen möchten.", "EBICS-Modul");
                    return false;
                }
            }
            return true;
        }

        public override bool OnLoad()
        {
            // BuyEBICS mode offers only the module, priced from the RegBusiness pay entry rather
            // than from the purchase version.
            if (Global.Mode == WizMode.BuyEBICS)
            {
                spPlaetze.Visibility = System.Windows.Visibility.Collapsed;
                tbTitel.Visibility = System.Windows.Visibility.Hidden;
                if (mUser.PayData.Versions.Count > 0)
                {
                    clsPayVersion payPro;
                    payPro = mUser.PayData.GetPayByVersion(gardaRiaState.RegBusiness);
                    if (payPro != null)
                    {
                        tbEbicsPreis.Text = "Ihr Preis: " + payPro.ModulPreis + " Euro";
                    }
                }
            }
            else
            {
                clsPayVersion pay;
                pay = mUser.PayData.GetPayByVersion(mUser.KaufVersion);
                if (pay != null)
                {
                    // Version values below 35 hide the workstation panel entirely.
                    if ((int)mUser.KaufVersion >= 35)
                    {
                        spPlaetze.Visibility = System.Windows.Visibility.Visible;
                        // An existing RegBusiness user with more than one licence can only add
                        // places: rbNetz is preselected, both buttons are hidden or collapsed, and
                        // the hint shows the current licence count.
                        if (mUser.State == gardaRiaState.RegBusiness)
                        {
                            tbTitel.Visibility = System.Windows.Visibility.Hidden;
                            if (mUser.AnzLiz > 1)
                            {
                                rbEinzel.Visibility = System.Windows.Visibility.Collapsed;
                                rbNetz.Visibility = System.Windows.Visibility.Hidden;
                                rbNetz.IsChecked = true;
                                tbStatus.Text = "Bitte wählen Sie, ob Sie weitere Plätze kaufen möchten";
                                tbNetzHinweis.Text = "Sie können die Business-Version aktuell auf insgesamt " + mUser.AnzLiz + " Arbeitsplätzen nutzen.";
                            }
                            else
                            {
                                rbEinzel.IsChecked = true;
                            }
                        }
                        else
                        {
                            // Otherwise the preselection follows KaufPlaetze, the count ShowPrice
                            // last stored.
                            if (mUser.KaufPlaetze > 0)
                                rbNetz.IsChecked = true;
                            else
                                rbEinzel.IsChecked = true;
                        }
                        // The sentence about discounted places is added only when such places
                        // remain; the per-place price line is always appended.
                        if (mUser.PayData.AnzPlaetzeVerguenstigt > 0)
                        {
                            tbNetzPreis.Text = "Sie können noch " + mUser.PayData.AnzPlaetzeVerguenstigt + " Plätze zum vergünstigten Preis von " +
                                mUser.PayData.UpdatePreisProPlatz + " kaufen." + Environment.NewLine;
                        }
                        else
                        {
                            tbNetzPreis.Text = "";
                        }
                        tbNetzPreis.Text += "Jeder weitere Arbeitsplatz im Netzwerk kostet " + pay.PlatzPreis + " Euro.";
                    }
                    else
                    {
                        spPlaetze.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // A Module value of 1 hides the module option.
                    if (mUser.Module == 1)
                    {
                        spEbics.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    tbEbicsPreis.Text = "Ihr Preis: " + pay.ModulPreis + " Euro";
                }
                else if (mUser.State == gardaRiaState.RegProfi && Global.Mode == WizMode.Upgrade)
                {
                    spPlaetze.Visibility = System.Windows.Visibility.Collapsed;
                    tbTitel.Visibility = System.Windows.Visibility.Hidden;
                    if (mUser.PayData.Versions.Count > 0)
                    {
                        pay = mUser.PayData.GetPayByVersion(gardaRiaState.RegBusiness);
                        if (pay != null)
                        {
                            tbEbicsPreis.Text = "Ihr Preis: " + pay.ModulPreis + " Euro";
                        }
                    }
                }
            }
            return true;
        }

        private void rbEinzel_Checked(object sender, RoutedEventArgs e)
        {
            spAnzahl.Visibility = System.Windows.Visibility.Hidden;
            ShowPrice();
        }

        private void rbNetz_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                spAnzahl.Visibility = System.Windows.Visibility.Visible;
                ShowPrice();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any exception, such as a missing pay entry for KaufVersion, ends the method in the empty
        /// catch and leaves the total text as it was.
        /// </summary>
        private void ShowPrice()
        {
            try
            {
                // Versions below 10 leave KaufPreis, KaufPlaetze and KaufModule as they were.
                if ((int)mUser.KaufVersion < 10) return;
                string sPreis;
                sPreis = mUser.PayData.GetPayByVersion(mUser.KaufVersion).Preis;
                // KaufPreis and KaufPlaetze are reset to base values first, so repeated calls
                // never add onto an earlier total.
                mUser.KaufPreis = sPreis;
                mUser.KaufPlaetze = 0;
                if (rbNetz.IsChecked == true)
                {
                    // SelectedIndex is zero-based, so the first entry means one place; with no
                    // selection (-1) the count is 0.
                    int iAnz = cboAnz.SelectedIndex + 1;
                    Log.Add("Netzwerk-Version - Preis berechnen anz = " + iAnz);
                    double dbWert = MibelixProcs.BetragWert(mUser.PayData.GetPayByVersion(mUser.KaufVersion).PlatzPreis);
                    Log.Add("  Preis pro Platz: " + dbWert);
                    // A per-place price outside 1 to 99 is reported and replaced by 90 so that a
                    // total can still be computed.
                    if (dbWert < 1 || dbWert > 99)
                    {
                        MessageBox.Show("Ungültiger Preis pro Platz: " + dbWert, "ShowPrice");
                        dbWert = 90;
                    }
                    double netz = iAnz * dbWert;
                    Log.Add("  Vergünstigt: " + mUser.PayData.AnzPlaetzeVerguenstigt + " / Preis: " + mUser.PayData.UpdatePreisProPlatz);
                    // Discounted places are counted first: 5 places at 90 with 2 discounted at 50
                    // cost 3*90 + 2*50 = 370, while buying only 1 place takes the else branch and
                    // costs 1*50.
                    if (mUser.PayData.AnzPlaetzeVerguenstigt > 0 && iAnz > 0)
                    {
                        int iAnzGes = iAnz - mUser.PayData.AnzPlaetzeVerguenstigt;
                        double dbPreisVer = MibelixProcs.BetragWert(mUser.PayData.UpdatePreisProPlatz);
                        if (iAnzGes > 0)
                        {
                            netz = iAnzGes * dbWert + mUser.PayData.AnzPlaetzeVerguenstigt * dbPreisVer;
                        }
                        else
                        {
                            netz = iAnz * dbPreisVer;
                        }
                    }
                    Log.Add("  Preis für Plätze: " + netz);
                    // The version's base price is added, and the sum goes through BetragWert and
                    // Betrag2String.
                    double preis = netz + MibelixProcs.BetragWert(sPreis);
                    Log.Add("  Gesamtpreis: " + preis);
                    mUser.KaufPreis = MibelixProcs.Betrag2String(preis);
                    Log.Add("  Anzahl Plätze: " + iAnz);
                    mUser.KaufPlaetze = iAnz;
                }
                // The module price is added to whatever KaufPreis holds at this point, and
                // KaufModule records the choice.
                if (chkEbics.IsChecked == true)
                {
                    mUser.KaufPreis = MibelixProcs.Betrag2String(MibelixProcs.BetragWert(mUser.KaufPreis) + MibelixProcs.BetragWert(mUser.PayData.GetPayByVersion(mUser.KaufVersion).ModulPreis));
                    mUser.KaufModule = 1;
                }
                else
                {
                    mUser.KaufModule = 0;
                }
                tbGesamt.Text = "Gesamtpreis: " + mUser.KaufPreis + " Euro";
            }
            catch (Exception)
            {
            }
        }

        private void cboAnz_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowPrice();
        }

        private void chkEbics_Click(object sender, RoutedEventArgs e)
        {
            ShowPrice();
        }

        private void lnkEbics_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link target with its default handler; Handled stops the Hyperlink from
            // navigating by itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
