/*
 * Shows a colour swatch beside a name and stores the colour as a System.Drawing ARGB int, which
 * the Farbe setter copies into the swatch brush. Clicking the swatch opens the Windows Forms
 * colour dialog. An accepted choice stores the new value and sets Changed, which this class never
 * resets. ID and Ref are only held for the caller.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Mibelix.Banco.DockControls
{
    /// <summary>
    /// Eine Markierungsfarbe (Farbfeld und Name), etwa als Eintrag einer Liste. Farbe ist der
    /// ARGB-Wert (System.Drawing); ein Klick auf das Farbfeld wählt eine neue und setzt Changed.
    /// </summary>
    public class MibelixFarbe : UserControl
    {
        private readonly Border bdFarbe = new Border { Width = 30, Height = 16, Margin = new Thickness(2, 2, 8, 2), BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Cursor = Cursors.Hand };
        private readonly TextBlock tbName = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private int mFarbe;

        public int ID;
        public int Ref;
        public bool Changed;

        public MibelixFarbe()
        {
            var sp = new StackPanel { Orientation = Orientation.Horizontal };
            sp.Children.Add(bdFarbe);
            sp.Children.Add(tbName);
            Content = sp;
            // White is assigned through the property so the swatch has a brush before the first
            // click.
            Farbe = System.Drawing.Color.White.ToArgb();
            bdFarbe.MouseLeftButtonUp += (s, e) =>
            {
                var dlg = new System.Windows.Forms.ColorDialog { FullOpen = true, Color = System.Drawing.Color.FromArgb(mFarbe) };
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                Farbe = dlg.Color.ToArgb();
                Changed = true;
            };
        }

        /// <summary>
        /// `new` hides FrameworkElement.Name, so code holding a base-class reference sees the WPF
        /// element name, not this text.
        /// </summary>
        public new string Name { get { return tbName.Text; } set { tbName.Text = value; } }

        public int Farbe
        {
            get { return mFarbe; }
            set
            {
                mFarbe = value;
                // Alpha is dropped for display, so a translucent value is shown opaque while
                // mFarbe keeps the full ARGB.
                var c = System.Drawing.Color.FromArgb(value);
                bdFarbe.Background = new SolidColorBrush(Color.FromRgb(c.R, c.G, c.B));
            }
        }
    }
}
