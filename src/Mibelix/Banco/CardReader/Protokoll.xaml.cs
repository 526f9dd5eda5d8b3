/*
 * Wizard page where the user picks a card reader and a protocol, PC/SC or CT-API, for the
 * detection that follows. OnLoad lists the readers through a temporary MibelixCardReader and
 * stores them in Global.gReaders. Plausi stores the selected name in Global.gReader, test-connects
 * to it, clears the detection page's grid and sets Global.bFromProtokoll for that page.
 * SetProtokoll preselects the protocol from the stored settings, and the radio buttons change
 * Global.gProtokoll before calling SetWizard.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Chipcard;

namespace Mibelix.Banco.CardReader
{
    /// <summary>
    /// Interaction logic for Protokoll.xaml
    /// </summary>
    public partial class Protokoll : MibelixWizardPage
    {
        public Protokoll()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            Global.gfrm.wiz.Rotate = false;
            ShowAvailableReaders();
            return true;
        }

        public override bool Plausi()
        {
            // Refuses to continue when no reader was listed.
            if (Global.gReaders == null || Global.gReaders.Count() < 1)
                return false;

            // Relies on a selection; ShowAvailableReaders always selects the first entry when it
            // lists any readers.
            Global.gReader = this.lstReaders.Items[this.lstReaders.SelectedIndex].ToString();

            // Any reader still held in Global.gAktReader is disconnected and closed before a fresh
            // one tests the selected name.
            if (Global.gAktReader != null)
            {
                if (Global.gAktReader.iCard != null)
                {
                    if (Global.gAktReader.IsConnected())
                        Global.gAktReader.Disconnect();
                }
            }

            try
            {
                if (Global.gAktReader != null)
                    Global.gAktReader.CloseConnection();

                // Test connect to the chosen reader. An exception here is logged, shown to the
                // user, and keeps the wizard on this page.
                using (Global.gAktReader = new MibelixCardReader())
                {
                    Global.gAktReader.iCard.Connect(Global.gReader, SHARE.SHARED, PROTOCOL.Tx);
                    if (Global.gAktReader.IsConnected())
                        Global.gAktReader.Disconnect();
                }
            }
            catch (System.Exception ex)
            {
                Global.WriteLog("Protokoll", "Plausi", ex.Message);
                MessageBox.Show(ex.Message, "Protokoll");
                return false;
            }
            finally
            {
                // gAktReader is cleared on every outcome, since the using block has already
                // disposed it.
                Global.gAktReader = null;
            }

            // Empties the detection page's grid so rows from an earlier run are gone before
            // detection starts again.
            Global.gfrm.ae.grdReaders.Items.Clear();

            Global.WriteLog("Protokoll", "Reader", Global.gReader);
            Global.bFromProtokoll = true;
            return true;
        }

        public void SetProtokoll()
        {
            // The protocol comes from the stored UsePCSC setting, and the radio buttons are then
            // set to match it.
            if (Global.mSerializer.AllUsers.Reader.StandardReader.UsePCSC)
                Global.gProtokoll = Global.eProtokoll.pcsc;
            else
                Global.gProtokoll = Global.eProtokoll.ctapi;

            if (Global.gProtokoll == Global.eProtokoll.ctapi)
                this.rbCTAPI.IsChecked = true;
            else
                this.rbPCSC.IsChecked = true;
        }

        /// <summary>
        /// durchsucht den voreingestellten Gerätetreiber nach verfügbaren
        /// Kartenlesern und zeigt diese in der listbox an
        /// </summary>
        public void ShowAvailableReaders()
        {
            this.lstReaders.Items.Clear();

            // A temporary reader is used only to enumerate reader names. It is then disconnected
            // with LEAVE and disposed, and gAktReader is reset to null afterwards.
            using (Global.gAktReader = new MibelixCardReader())
            {
                Global.gReaders = Global.gAktReader.iCard.ListReaders();
                Global.gAktReader.iCard.Disconnect(DISCONNECT.LEAVE);
            }

            Global.gAktReader = null;


            string sInfo = "";
            string sText = "Bitte wählen Sie, ob die Kommunikation zum Chipkartenleser \r\nüber das PC/SC- oder CT-API-Protokoll stattfinden soll.";

            // With no readers, the protocol choice and the list are hidden and wizard button 1 is
            // disabled. Otherwise they are shown, button 1 is enabled and the first reader is
            // preselected.
            if (Global.gReaders == null || Global.gReaders.Count() < 1)
            {
                sInfo = "Es konnte kein Chipkartenleser gefunden werden.\n\nBitte installieren Sie ggf. die Chipkartenleser-Software erneut";
                this.rbPCSC.Visibility = System.Windows.Visibility.Hidden;
                this.rbCTAPI.Visibility = System.Windows.Visibility.Hidden;
                this.lstReaders.Visibility = System.Windows.Visibility.Hidden;
                this.lblProtokoll.Visibility = System.Windows.Visibility.Hidden;
                Global.WriteLog("Protokoll", "Reader", "Es konnte kein Chipkartenleser gefunden werden");
                this.lblInfo.Content = sInfo;
                Global.gfrm.wiz.EnableButton(1, false);
            }
            else
            {
                if (Global.gReaders.Count() < 2)
                {
                    sInfo = "Das folgende Kartenlesergerät wurden auf dem Rechner gefunden.\n\n";
                    Global.WriteLog("Protokoll", "Reader", Global.gReaders[0]);
                }
                else
                {
                    sInfo = "Folgende Kartenlesergeräte wurde auf dem Rechner gefunden.\r\nBitte wählen Sie einen Kartenleser aus.\n\n";
                    for (int i = 0; i < Global.gReaders.Count(); i++)
                    {
                        Global.WriteLog("Protokoll", "Reader " + (i + 1).ToString(), Global.gReaders[i]);
                    }
                }

                Global.gfrm.wiz.EnableButton(1, true);
                this.rbPCSC.Visibility = Visibility.Visible;
                this.rbCTAPI.Visibility = Visibility.Visible;
                this.lstReaders.Visibility = Visibility.Visible;
                this.lblProtokoll.Visibility = Visibility.Visible;
                this.lblInfo.Content = sInfo;
                this.lblProtokoll.Content = sText;
                foreach (string sReader in Global.gReaders)
                {
                    this.lstReaders.Items.Add(sReader);
                }
                this.lstReaders.SelectedIndex = 0;
            }
        }

        private void rbCTAPI_Click(object sender, RoutedEventArgs e)
        {
            // Stores the protocol before SetWizard runs, so SetWizard sees the new value.
            Global.gProtokoll = Global.eProtokoll.ctapi;
            Global.gfrm.SetWizard();
        }

        private void rbPCSC_Click(object sender, RoutedEventArgs e)
        {
            Global.gProtokoll = Global.eProtokoll.pcsc;
            Global.gfrm.SetWizard();
        }
    }
}
