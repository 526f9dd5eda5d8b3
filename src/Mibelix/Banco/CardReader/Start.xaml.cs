/*
 * First wizard page. It shows the setup checklist and lets the user open or delete two log files:
 * CTInst.log in Global.gsPathAllUsers and ctapi.log in Global.gsPathCurUser. Plausi only resets
 * the wizard's Rotate flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.CardReader
{
    /// <summary>
    /// Interaction logic for Start.xaml
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        public Start()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return this.grd;
        }

        public override bool Plausi()
        {
            Global.gfrm.wiz.Rotate = false;
            return true;
        }

       
        public override bool OnLoad()
        {
            return true;
        }

        public void SetInfoText()
        {
            string sText = "Um das Chipkarten-Terminal einzurichten müssen Sie sicherstellen, dass" +
            "\n\n1. das Chipkartenterminal an den Rechner angeschlossen ist" +
            "\n\n2. das Chipkartenterminal angeschaltet ist" +
            "\n\n3. die Installations-Software des Herstellers ausgeführt wurde" +
            "\n\n4. die Chipkarte sich im Kartenleser befindet" +
            "\n\nWählen Sie 'Weiter >' um fortzufahren oder 'Abbrechen', um das Installationsprogramm " +
            "\r\nzu verlassen.";

            this.lblInfo.Content = sText;
            // The CTInst.log buttons appear only when that file exists; the ctapi.log buttons are
            // not touched here.
            this.btnShowEinr.Visibility = File.Exists(Global.gsPathAllUsers + "CTInst.log") ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            this.btnDeleteEinr.Visibility = this.btnShowEinr.Visibility;
        }

        private void btnShowEinr_Click(object sender, RoutedEventArgs e)
        {
            this.ShowFile("CTInst.log", Global.gsPathAllUsers);
        }

        private void btnDeleteEinr_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteFile("CTInst.log", Global.gsPathAllUsers);
            // Hides both CTInst.log buttons once DeleteFile returns.
            this.btnShowEinr.Visibility = System.Windows.Visibility.Collapsed;
            this.btnDeleteEinr.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void btnShowCtapi_Click(object sender, RoutedEventArgs e)
        {
            this.ShowFile("ctapi.log", Global.gsPathCurUser);
        }

        private void btnDeleteCtapi_Click(object sender, RoutedEventArgs e)
        {
            this.DeleteFile("ctapi.log", Global.gsPathCurUser);
        }

        private void ShowFile(string File, string Path)
        {
            // Path and name are joined by plain concatenation, so Path must end with a directory
            // separator.
            string sFile = Path + File;
            if (this.FileExists(sFile, "Datei anzeigen"))
                System.Diagnostics.Process.Start(sFile);
        }

        private void DeleteFile(string File, string Path)
        {
            string sFile = Path + File;
            if (this.FileExists(sFile, "Datei löschen"))
            {
                // Deletes only after the user confirms with Yes.
                if (MessageBox.Show("Möchten Sie das Protokoll wirklich löschen?", "Protokoll löschen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    System.IO.File.Delete(sFile);
            }
        }

        /// <summary>
        /// Shows a message with the given caption and returns false when the file is missing.
        /// </summary>
        private bool FileExists(string sFile, string sCaption)
        {
            if (!File.Exists(sFile))
            {
                MessageBox.Show("Die Datei " + sFile + " existiert nicht", sCaption);
                return false;
            }
            else
                return true;
        }
    }
}
