/*
 * Defines an attached string property holding "Name: value" pairs separated by semicolons and
 * applies them to the element it is set on. Whenever the value changes, the callback parses each
 * pair. FontSize, Weight and Padding are set at once through WPF's invariant-culture converters.
 * Radius and RadiusCBo instead register a Loaded handler that searches the visual tree for the
 * first Border and sets its corner radius, because the template's elements exist only after the
 * element has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Angehängte Eigenschaft MibelixWpfProperty: Darstellungsangaben in Kurzform, etwa
    /// "Radius: 5; Padding: 5,2,5,2" oder "FontSize: 18; Weight: Bold". Radius/RadiusCBo runden
    /// den Rahmen der Vorlage ab (nach dem Laden), die übrigen setzen die gleichnamigen Werte.
    /// </summary>
    public static class ControlProps
    {
        /// <summary>
        /// The default is "". WPF calls OnChanged only when the effective value changes, so setting
        /// the same string again does nothing.
        /// </summary>
        public static readonly DependencyProperty MibelixWpfPropertyProperty = DependencyProperty.RegisterAttached(
            "MibelixWpfProperty", typeof(string), typeof(ControlProps), new PropertyMetadata("", OnChanged));

        public static string GetMibelixWpfProperty(DependencyObject d) { return (string)d.GetValue(MibelixWpfPropertyProperty); }
        public static void SetMibelixWpfProperty(DependencyObject d, string value) { d.SetValue(MibelixWpfPropertyProperty, value); }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fe = d as FrameworkElement;
            // Targets that are not FrameworkElements are ignored.
            if (fe == null) return;
            // Null counts as empty. For example, "FontSize: 18; Weight: Bold" splits into
            // "FontSize: 18" and " Weight: Bold", and both are trimmed below.
            foreach (string teil in ((string)e.NewValue ?? "").Split(';'))
            {
                // Pieces without a colon, such as the empty piece after a trailing ';', are
                // skipped. The split happens at the first colon only, so a value may itself
                // contain colons.
                int p = teil.IndexOf(':');
                if (p < 0) continue;
                string name = teil.Substring(0, p).Trim(), wert = teil.Substring(p + 1).Trim();
                // Names are matched case-sensitively, and unknown names are ignored.
                switch (name)
                {
                    case "FontSize":
                        // Invariant culture means "10.5" is read with a dot whatever the system
                        // locale. Text that is not a number throws FormatException from the
                        // callback.
                        fe.SetValue(TextElement.FontSizeProperty, double.Parse(wert, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case "Weight":
                        fe.SetValue(TextElement.FontWeightProperty, new FontWeightConverter().ConvertFromInvariantString(wert));
                        break;
                    case "Padding":
                        // TextBlock is not a Control and has its own PaddingProperty. "5,2,5,2"
                        // means left 5, top 2, right 5, bottom 2.
                        fe.SetValue(fe is TextBlock ? TextBlock.PaddingProperty : Control.PaddingProperty, new ThicknessConverter().ConvertFromInvariantString(wert));
                        break;
                    case "Radius":
                    case "RadiusCBo":
                        // "5" sets all four corners to 5. Four values are read in the order
                        // top-left, top-right, bottom-right, bottom-left.
                        var radius = (CornerRadius)new CornerRadiusConverter().ConvertFromInvariantString(wert);
                        // The handler stays attached, so it runs again on every later Loaded event
                        // of the element.
                        fe.Loaded += (s, a) => Runden(fe, radius);
                        break;
                }
            }
        }

        /// <summary>Setzt den Eckenradius des ersten Rahmens in der Vorlage des Elements.</summary>
        private static bool Runden(DependencyObject d, CornerRadius radius)
        {
            // Depth-first search: each child is searched through before its next sibling. The
            // first Border found gets the radius and ends the search with true; false means the
            // tree holds no Border.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                DependencyObject c = VisualTreeHelper.GetChild(d, i);
                if (c is Border) { ((Border)c).CornerRadius = radius; return true; }
                if (Runden(c, radius)) return true;
            }
            return false;
        }
    }
}
