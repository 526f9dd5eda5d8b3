/*
 * Combo box with the shared font and button height, plus two helpers that select the first item
 * matching an account ID or a display text.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Controls
{
    public class MibelixComboBox : ComboBox
    {
        public MibelixComboBox()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.Height = (double)ControlSettings.BUTTON_HEIGHT;
            this.IsTabStop = true;
        }

        public void SelectKontoWithID(int ID)
        {
            try
            {
                // Every item must be a KontoDaten. Any other item type makes the cast throw, and
                // the empty catch then ends the search silently. If no item matches, the selection
                // stays as it was.
                foreach (KontoDaten item in this.Items)
                {
                    if (item.KontoID == ID)
                    {
                        this.SelectedItem = item;
                        break;
                    }
                }
            }
            catch { }
        }

        public void SelectItemWithText(string sText)
        {
            try
            {
                // This only matches ComboBoxItem entries by their Content text. A null Content or
                // another item type ends the search without selecting anything.
                foreach (ComboBoxItem item in this.Items)
                {
                    if (item.Content.ToString() == sText)
                    {
                        this.SelectedItem = item;
                        break;
                    }
                }
            }
            catch { }
        }
    }
}
