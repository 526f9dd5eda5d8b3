/*
 * Shows and saves three table display settings in MibelixOption.Setting: minimum row height, grid
 * font size and grid-line style. The constructor fills the combo boxes from the stored values.
 * SaveOptions writes the selections back and applies the font size to the controls right away.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Layout
{
    /// <summary>
    /// Interaction logic for Tabellen.xaml
    /// </summary>
    public partial class Tabellen : Wizard.MibelixWizardPage
    {
        public Tabellen()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because it selects items in combo boxes that the
            // XAML creates.
            ShowOptions();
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
            ComboBoxItem item = cboMinHeight.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                string val = item.Content.ToString();
                // Only the first two characters are parsed, so the item text must start with the
                // number. If parsing fails, TryParse leaves ih at 0 and 0 is stored.
                if (val.Length > 1) val = val.Substring(0, 2);
                int ih = 0;
                int.TryParse(val, out ih);
                MibelixOption.Setting.RowMinHeight = ih;
            }
            item = null;
            item = cboGrid.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                string val = item.Content.ToString();
                if (val.Length > 1) val = val.Substring(0, 2);
                int ih = 0;
                int.TryParse(val, out ih);
                MibelixOption.Setting.GridFontSize = ih;
            }
            // Applies the font size to the controls right away, read through CurUser rather than
            // MibelixOption.Setting.
            Controls.ControlSettings.SetGridFontSize(MibelixOption.Serializer.CurUser.Option.Setting.GridFontSize); 
            // The index is stored as it is, so the item order in cboLines decides what each stored
            // value means. With nothing selected, -1 is stored.
            MibelixOption.Setting.GridLines =  cboLines.SelectedIndex;
        }

        private void ShowOptions()
        {
            int ih = MibelixOption.Setting.RowMinHeight;
            // A height outside 16 to 30 falls back to RowMinHeightAuto, and to 24 if that is out
            // of range too; e.g. 0 with an auto value of 40 gives 24.
            if (ih < 16 || ih > 30)
            {
                ih = MibelixOption.Setting.RowMinHeightAuto;
                if (ih < 16 || ih > 30) ih = 24;
            }
            for (int i = 0; i < cboMinHeight.Items.Count; i++)
            {
                ComboBoxItem item = cboMinHeight.Items[i] as ComboBoxItem;
                string vali = item.Content.ToString();
                // The whole item text must equal the number. If no item matches, the combo keeps
                // its current selection.
                if (ih.ToString() == vali)
                {
                    cboMinHeight.SelectedIndex = i;
                    break;
                }
            }

            int ig = MibelixOption.Setting.GridFontSize;
            // Font sizes outside 8 to 20 are shown as 12, but the stored setting is not changed
            // until SaveOptions runs.
            if (ig < 8 || ig > 20)
            {
                ig = 12;
            }
            for (int i = 0; i < cboGrid.Items.Count; i++)
            {
                ComboBoxItem item = cboGrid.Items[i] as ComboBoxItem;
                string vali = item.Content.ToString();
                if (ig.ToString() == vali)
                {
                    cboGrid.SelectedIndex = i;
                    break;
                }
            }
            cboLines.SelectedIndex = MibelixOption.Setting.GridLines; 
        }
    }
}
