/*
 * Button that takes its font from ControlSettings, gets a fixed 150 by 22 size, and then applies
 * ButtonStyle from the library's style dictionary.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    public class MibelixButton : Button
    {
        public MibelixButton()
        {
            this.FontSize = (double)ControlSettings.FONT_SIZE;
            this.FontFamily = ControlSettings.FONT_FAMILY;
            this.Height = (double)ControlSettings.BUTTON_HEIGHT;
            this.Width = (double)ControlSettings.BUTTON_WIDTH;

            ResourceDictionary dict = new ResourceDictionary();
            // Pack-relative URI into this library; the style must be named ButtonStyle.
            dict.Source = new Uri("/Mibelix.Banco;component/src/Mibelix/Banco/Controls/Resources/MibelixBanCoStyles.xaml", UriKind.Relative);
            this.Resources.MergedDictionaries.Add(dict);
            // FindResource throws if ButtonStyle is not found. The font and size set above are
            // local values, so they take precedence over any matching setters in the style.
            this.Style = this.FindResource("ButtonStyle") as Style;

            this.IsTabStop = true;
        }
      }
}
