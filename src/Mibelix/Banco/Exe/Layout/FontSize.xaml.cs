/*
 * Shows a wizard page where the user picks a minimum grid row height and a grid font size from two
 * combo boxes. The constructor builds the page and then preselects entries from the stored
 * settings. SaveOptions reads the two selections back into MibelixOption.Setting and then calls
 * ControlSettings.SetGridFontSize with the current user's stored grid font size. OnLoad and Plausi
 * always report success, so the page never blocks the wizard.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Layout
{
    public partial class FontSize : MibelixWizardPage
    {
        public FontSize()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it needs the combo boxes and their items to
            // exist.
            ShowOptions();
        }
        public Grid GetGrid()
        {
            return grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }
        public void SaveOptions()
        {
            if (cboMinHeight.SelectedItem is ComboBoxItem selitem)
            {
                string vall = selitem.Content.ToString();
                // Only the first two characters are parsed, so an item text such as "18x" becomes
                // 18, while a one-character text is parsed whole.
                if (vall.Length > 1) vall = vall.Substring(0, 2);
                // If parsing fails, vali stays 0 and that 0 is still stored as the setting.
                int.TryParse(vall, out int vali);
                MibelixOption.Setting.RowMinHeight = vali;
            }
            selitem = null;
            if (cboGrid.SelectedItem is ComboBoxItem item)
            {
                string vall = item.Content.ToString();
                if (vall.Length > 1) vall = vall.Substring(0, 2);
                int.TryParse(vall, out int vali);
                MibelixOption.Setting.GridFontSize = vali;
            }

            // fire...
            ControlSettings.SetGridFontSize(MibelixOption.Serializer.CurUser.Option.Setting.GridFontSize);
        }

        private void ShowOptions()
        {
            int vi = MibelixOption.Setting.RowMinHeight;
            // A stored height outside 16 to 30 falls back to the auto value; if that is also out
            // of range, 24 is used. For example, 40 with an auto value of 20 gives 20.
            if (vi < 16 || vi > 30)
            {
                // vorschlag...
                vi = MibelixOption.Setting.RowMinHeightAuto;
                if (vi < 16 || vi > 30)
                {
                    vi = 24;
                }
            }

            // minheight
            for (int i = 0; i < cboMinHeight.Items.Count; i++)
            {
                ComboBoxItem vor = cboMinHeight.Items[i] as ComboBoxItem;
                string vall = vor.Content.ToString();
                // Matching uses exact text, so if no item equals the number, the selection is left
                // unchanged.
                if (vi.ToString() == vall)
                {
                    cboMinHeight.SelectedIndex = i;
                    break;
                }
            }

            vi = MibelixOption.Setting.GridFontSize;
            // A font size outside 8 to 20 is replaced by 12.
            if (vi < 8 || vi > 20)
            {
                vi = 12;
            }

            for (int i = 0; i < cboGrid.Items.Count; i++)
            {
                ComboBoxItem vor = cboGrid.Items[i] as ComboBoxItem;
                string vall = vor.Content.ToString();
                if (vi.ToString() == vall)
                {
                    cboGrid.SelectedIndex = i;
                    return;
                }
            }
        }
    }
}
