/*
 * Shows a clickable colour swatch, and the swatch's brush is the only place the colour is stored.
 * A click opens the Windows Forms colour dialog with the current colour preset and copies an
 * accepted colour back. FarbString reads and writes that same brush as text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Banco.DockControls
{
    /// <summary>Farbfeld; ein Klick öffnet die Farbauswahl. FarbString ist die Farbe als "#AARRGGBB".</summary>
    public class MibelixColorPicker : UserControl
    {
        private readonly Border bdFarbe = new Border { Width = 40, Height = 18, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Cursor = Cursors.Hand, Background = Brushes.White };

        public MibelixColorPicker()
        {
            Content = bdFarbe;
            bdFarbe.MouseLeftButtonUp += (s, e) =>
            {
                // The cast holds because every assignment in this class sets a SolidColorBrush:
                // the white initial value, the setter and the dialog result.
                Color c = ((SolidColorBrush)bdFarbe.Background).Color;
                var dlg = new System.Windows.Forms.ColorDialog { FullOpen = true, Color = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B) };
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    bdFarbe.Background = new SolidColorBrush(Color.FromArgb(dlg.Color.A, dlg.Color.R, dlg.Color.G, dlg.Color.B));
            };
        }

        public string FarbString
        {
            get { return ((SolidColorBrush)bdFarbe.Background).Color.ToString(); }
            set
            {
                // Text the converter rejects falls back to white instead of throwing. A named
                // colour such as "Red" is accepted and reads back in the getter as "#FFFF0000".
                try { bdFarbe.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(value)); }
                catch (System.Exception) { bdFarbe.Background = Brushes.White; }
            }
        }
    }
}
