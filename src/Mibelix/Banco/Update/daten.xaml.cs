/*
 * Wizard page that shows the details of the offered update. Init hands it the shared clsUpdate,
 * and OnLoad copies the installer's date, size in MB, change list and info link from it into the
 * controls. Clicking the link opens the address outside the wizard.
 */
using Mibelix.Banco.Wizard;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Mibelix.Banco.Update
{
    /// <summary>
    /// Interaktionslogik für daten.xaml
    /// </summary>
    public partial class Daten : MibelixWizardPage
    {
        private clsUpdate mUpdate = null;

        public Daten()
        {
            InitializeComponent();

        }

        public void Init(clsUpdate upd)
        {
            mUpdate = upd;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            // Any exception, including an empty or relative InfoUrl rejected by the Uri
            // constructor, is shown in a message box and reported as false.
            try
            {
                Subs.DoLog("Daten.OnLoad");

                Subs.DoLog("Datum = " + mUpdate.FileDate);
                Subs.DoLog("Größe = " + mUpdate.Size);
                Subs.DoLog("InfoURL = " + mUpdate.InfoUrl);


                lblDatum.Content = "Datum: " + mUpdate.FileDate;
                lblSize.Content = "Größe: " + mUpdate.Size + " MB";

                // Clearing first keeps the list from doubling when the page is loaded again.
                lstChanges.Items.Clear();
                foreach (string Item in mUpdate.Changes)
                {
                    lstChanges.Items.Add(Item);
                }

                lnkInfos.NavigateUri = new Uri(mUpdate.InfoUrl);
                return true;
            }

            catch (Exception er)
            {
                MessageBox.Show(er.ToString(), "Update.Daten.OnLoad");
                return false;
            }


        }

        public override bool Plausi()
        {
            return true;
        }

        private void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
        {
            mUpdate = null;

        }

        private void lnkInfos_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Handled stops the Hyperlink's own navigation once the address has been passed to
            // Process.Start.
            e.Handled = true;
        }
    }
}
