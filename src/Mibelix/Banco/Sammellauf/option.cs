/*
 * Is the second wizard page, where the user picks the target account, the debit type and either
 * online sending or export to an XML file. Its choices go into Global (IsOnline, gXMLName,
 * bSaveXML, bAuftragsliste), where the window and the run read them. Plausi checks the file path
 * and asks before overwriting. It then returns the result of clsLauf.DoSammellauf, so the run
 * itself is started from this page.
 */
using System;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;
using System.Windows;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Microsoft.Win32;

namespace Mibelix.Banco.Sammellauf
{
    public partial class Option : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public Option()
        {
            InitializeComponent();
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// A blank path is rejected even when online is selected. The overwrite question is asked
        /// only for an export with chkOverwrite unchecked. For online, gXMLName is left unchanged
        /// and bSaveXML becomes false.
        /// </summary>
        public override bool Plausi()
        {
            if (txtDatei.Text.Trim() == "")
            {
                System.Windows.MessageBox.Show("Bitte geben Sie ein wo die XML Datei gespeichert werden soll.", "Sammelauftrag erstellen");
                return (false);
            }
            else
            {
                if (rbExport.IsChecked== true && (chkOverwrite.IsChecked == false))
                {
                    if (!FileExists()) return (false);
                }
                if (rbExport.IsChecked == true) Global.gXMLName = txtDatei.Text;

                Global.bSaveXML = (rbExport.IsChecked == true ? true : false);
                return (clsLauf.DoSammellauf());
            }
        }

        public void SetFilename()
        {
            // The default path is the saved XML folder plus \Sammellauf.xml. For example, a stored
            // C:\Export gives C:\Export\Sammellauf.xml.
            txtDatei.Text = MibelixOption.GetSetting(MibelixOption.mibelixSettings.sXMLPath) + "\\Sammellauf.xml";
        }

        /// <summary>
        /// Only gGutLas 2 offers a type choice: the item Tags 0, 1 and 2 hold the type code, and
        /// the first item is preselected. For other values the combo box and its label are hidden
        /// but still take up layout space.
        /// </summary>
        public void FillTyp()
        {
            if (Global.gGutLas == 2)
            {
                ComboBoxItem cbItem = new ComboBoxItem();
                cbItem.Tag=0;
                cbItem.Content="SEPA-Basis Lastschrift";
                cboTyp.Items.Add(cbItem);

                cbItem = new ComboBoxItem();
                cbItem.Tag=1;
                cbItem.Content="SEPA-Firmen Lastschrift";
                cboTyp.Items.Add(cbItem);

                cbItem = new ComboBoxItem();
                cbItem.Tag=2;
                cbItem.Content="SEPA-COR1 Lastschrift";
                cboTyp.Items.Add(cbItem);

                cboTyp.SelectedIndex=0;
            }
            else
            {
                cboTyp.Visibility = Visibility.Hidden;
                lblHead.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Returns false unless the file is absent or the user answers Yes, so both No and Cancel
        /// stop Plausi.
        /// </summary>
        private bool FileExists()
        {
            if(System.IO.File.Exists(txtDatei.Text))
            {
                if(MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" + Environment.NewLine + "Soll Sie überschrieben werden?",
                    "Daten archivieren", MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes) return(false);
            }
            return (true);
        }

        private void rbExport_Checked(object sender, RoutedEventArgs e)
        {
            EnableFields(true);
        }

        private void rbOnline_Checked(object sender, RoutedEventArgs e)
        {
            EnableFields(false);
        }

        /// <summary>
        /// Checked can fire while InitializeComponent is still building the page, so the controls
        /// and Global.gfrm may not exist yet. This is why each one is checked for null.
        /// </summary>
        private void EnableFields(bool b)
        {
            if (txtDatei != null) txtDatei.IsEnabled = b;
            if (btnFind != null) btnFind.IsEnabled = b;
            if (chkOverwrite != null) chkOverwrite.IsEnabled = b;
            if (Global.gfrm != null) Global.gfrm.v.SetOptions(rbOnline.IsChecked.Value);
            Global.IsOnline = !b;
        }

        public void FillKonten()
        {
            // Global.gKonten.Anzeige fills cboKonto using account type ktLast and Write rights, so
            // Init must load gKonten before this call.
            mibelixKontoTyp tKontoTyp = 0;
            tKontoTyp = mibelixKontoTyp.ktLast;

            Global.gKonten.Anzeige(cboKonto, false, tKontoTyp, MibelixOption.mibelixRights.Write);

        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.DefaultExt = ".xml";
            saveFileDialog.Filter = "SEPA-Dateien (*.xml)|*.xml|Alle Dateien (*.*)|*.*";
            // OverwritePrompt is turned off because Plausi asks about overwriting itself, based on
            // chkOverwrite.
            saveFileDialog.OverwritePrompt = false;

            // The dialog starts at the current path, or, when the box is empty, in the saved XML
            // folder with SEPA.xml as the file name.
            if (txtDatei.Text != "")
            {
                saveFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(txtDatei.Text);
                saveFileDialog.FileName = System.IO.Path.GetFileName(txtDatei.Text);
            }
            else
            {
                saveFileDialog.InitialDirectory = MibelixOption.GetSetting(MibelixOption.mibelixSettings.sXMLPath);
                saveFileDialog.FileName = "SEPA.xml";
            }

            if (saveFileDialog.ShowDialog() == true)
            {
                txtDatei.Text = saveFileDialog.FileName;
            }            
        }

        private void chkAuftrag_Click(object sender, RoutedEventArgs e)
        {
            Global.bAuftragsliste = chkAuftrag.IsChecked.Value;
        }
    }
}
