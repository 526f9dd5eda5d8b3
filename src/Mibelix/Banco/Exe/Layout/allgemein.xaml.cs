/*
 * Lets the user pick a colour layout from the *.ac8 template files in the shared layouts folder,
 * plus the user's own "EigenesLayout" file if it exists in the user folder. Choosing an entry
 * switches the serializer to that layout and recolours the preview controls. Editing always works
 * on the user's own file: a template is first copied over EigenesLayout.ac8, then the LayoutFarben
 * dialog opens. If the dialog is accepted, the colours are written and the list is rebuilt.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Mibelix.Banco.Option;
using System.IO;

namespace Mibelix.Banco.Exe.Layout
{
    /// <summary>
    /// Interaction logic for allgemein.xaml
    /// </summary>
    public partial class Allgemein : Wizard.MibelixWizardPage
    {
        List<RowData> mList = new List<RowData>();
        /// <summary>
        /// Set by ShowOptions when EigenesLayout.ac8 is found in the user folder; nothing in this
        /// class sets it back to false.
        /// </summary>
        bool mUserLayoutExists = false;
        /// <summary>
        /// Name of the layout last selected in the combo box; the link handlers use it to choose
        /// between editing and copying.
        /// </summary>
        string mLayout = "";

        public Allgemein()
        {
            InitializeComponent();
            
            this.mainMenu.Page = MibelixOption.mibelixPages.Setting;
            ShowOptions();
        }

        private void ShowOptions()
        {
            // Clearing drops the current selection, so the list can be rebuilt when
            // ShowLayoutWizard calls this method again.
            this.cboLayout.Items.Clear();
            string curLayout = MibelixOption.Setting.Layout;
            string curPath = MibelixOption.Paths.Layouts;
            string[] Dateien = Directory.GetFiles(curPath, "*.ac8");
            foreach(string datei in Dateien)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(datei);
                this.cboLayout.Items.Add(name);
                if(name == curLayout)
                {
                    this.cboLayout.SelectedItem = name;
                }
            }
            curPath = MibelixOption.Paths.CurUser;
            Dateien = Directory.GetFiles(curPath, "*.ac8");
            foreach (string datei in Dateien)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(datei);
                // Only the user's own layout is taken from the user folder; any other .ac8 files
                // there are not listed.
                if (name=="EigenesLayout")
                {
                    this.mUserLayoutExists = true;
                    this.cboLayout.Items.Add(name);
                    if (name == curLayout)
                    {
                        this.cboLayout.SelectedItem = name;
                    }
                }
            }
            // With no saved layout, or a saved name that matches no file, the first listed entry
            // becomes the setting. The combo box selection itself is not changed here.
            if (string.IsNullOrEmpty(curLayout)||cboLayout.SelectedIndex < 0)
            {
                if (cboLayout.Items.Count > 0)
                {
                    curLayout = cboLayout.Items[0] as string;
                    MibelixOption.Setting.Layout = curLayout;
                }
            }
            this.mainMenu.PreviewLayout = true;
        }

        public override bool OnLoad()
        {
            
            return true;
        }

        public override bool Plausi()
        {

            return true;
        }

        public Grid GetGrid()
        {
            return grd;
        }

        public void SaveOptions()
        {
            
        }

        private void CboLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string lok = this.cboLayout.SelectedItem as string;
            // A cleared or empty selection gives null here and is ignored.
            if(lok!=null)
            {
                this.mLayout = lok;
                // Loads the chosen layout's colours first, because the preview controls below read
                // their brushes from the serializer.
                MibelixOption.Serializer.SetLayout(lok);
                this.mainMenu.PreviewLayout = true;
                this.header1.Page = MibelixOption.mibelixPages.Setting   ;
                this.tbVor1.Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.AuswahlKontoUndZahlung);
                this.tbVor2.Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.AuswahlKontoUndZahlung);
                this.tbVor1.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);
                this.tbVor2.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.Hintergrund);
                // Only the user's own layout can be edited directly; a template offers the copy
                // link instead.
                if(this.mLayout=="EigenesLayout")
                {
                    this.tbAnpassen.Visibility = Visibility.Visible;
                    this.tbVorlage.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.tbAnpassen.Visibility = Visibility.Hidden;
                    this.tbVorlage.Visibility = Visibility.Visible;
                }

                
            }
        }

        private void LnkAnpassen_Click(object sender, RoutedEventArgs e)
        {
            // Guards the edit link so it never opens the dialog for a template.
            if(this.mLayout=="EigenesLayout")
            {
                ShowLayoutWizard();
            }
        }

        private void ShowLayoutWizard()
        {
            LayoutFarben frm = new LayoutFarben();
            // ShowDialog blocks until LayoutFarben closes itself. On cancel, that dialog restores
            // the previous layout on its own.
            frm.ShowDialog();
            if(frm.Result==true)
            {
                this.mLayout = "EigenesLayout";
                // After accepting, the user's own layout becomes the active one. ShowOptions then
                // lists it and selects it by this name.
                MibelixOption.Setting.Layout = this.mLayout;
                MibelixOption.Serializer.WriteColors(MibelixOption.Paths.CurUser);
                ShowOptions();
            }
        }

        private void LnkVorlage_Click(object sender, RoutedEventArgs e)
        {
            if(this.mUserLayoutExists==true)
            {
                if(this.mLayout != "UserLayout")
                {
                    // An existing own layout is only replaced after the user confirms; answering
                    // No leaves the files alone and opens no dialog.
                    if(MessageBox.Show("Möchten Sie das bereits angepasste eigene Layout 'EigenesLayout' überschreiben?", "Überschreiben", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        File.Delete(MibelixOption.Paths.CurUser + "EigenesLayout.ac8");
                        // The paths are joined by plain concatenation, so both folder paths must
                        // end with a separator.
                        File.Copy(MibelixOption.Paths.Layouts + this.mLayout + ".ac8", MibelixOption.Paths.CurUser + "EigenesLayout.ac8");
                        ShowLayoutWizard();
                    }
                }
                else
                {
                    ShowLayoutWizard();
                }
            }
            else
            {
                // With no own layout yet, the template is copied with overwrite enabled before the
                // colour dialog opens.
                File.Copy(MibelixOption.Paths.Layouts + this.mLayout + ".ac8", MibelixOption.Paths.CurUser + "EigenesLayout.ac8", true);
                ShowLayoutWizard();
            }
        }
    }
}
