/*
 * RadioButton that applies the shared font size and family, becomes a tab stop, and gets a fresh
 * style based on the "RadioButtonStyle" resource.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Mibelix.Banco.Controls
{
    public class MibelixRadioButton:RadioButton
    {
        public MibelixRadioButton()
        {
            this.FontSize = ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.IsTabStop = true;
            Style newStyle = new Style();
            newStyle.TargetType = typeof(RadioButton);
            // TryFindResource returns null when the key is not found at construction, and the
            // style then has no base.
            newStyle.BasedOn = this.TryFindResource("RadioButtonStyle") as Style;
            this.Style = newStyle;
        }
    }
}
