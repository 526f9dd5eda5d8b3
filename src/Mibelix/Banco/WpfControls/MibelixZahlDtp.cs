using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Controls;

namespace Mibelix.Banco.WpfControls
{
    /// <summary>
    /// Datumsfeld des Zahlungsformulars mit Titel darüber. Wird IsChecked gesetzt, steht vor dem
    /// Datum ein Haken, der es ein- und ausschaltet (etwa "Letztmalig").
    /// </summary>
    public class MibelixZahlDtp : UserControl
    {
        private readonly Label lblTitel = new Label { Padding = new Thickness(2, 0, 2, 0), Foreground = System.Windows.Media.Brushes.Gray };
        /// <summary>
        /// Starts collapsed and ticked, so IsChecked reads true and the date stays enabled until a
        /// caller assigns IsChecked.
        /// </summary>
        private readonly CheckBox chk = new CheckBox { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0), Visibility = Visibility.Collapsed, IsChecked = true };
        private readonly DatePicker dtp = new MibelixDatePicker();

        public MibelixZahlDtp()
        {
            var dp = new DockPanel();
            DockPanel.SetDock(lblTitel, Dock.Top);
            dp.Children.Add(lblTitel);
            dp.Children.Add(chk);
            dp.Children.Add(dtp);
            Content = dp;
            // Ticking or unticking enables or disables the date. SelectedDate keeps its value
            // either way.
            chk.Click += (s, e) => dtp.IsEnabled = IsChecked;
        }

        public string Titel { get { return (string)lblTitel.Content; } set { lblTitel.Content = value; } }

        public DateTime? SelectedDate { get { return dtp.SelectedDate; } set { dtp.SelectedDate = value; } }

        public bool IsChecked
        {
            // An indeterminate (null) state counts as unchecked.
            get { return chk.IsChecked == true; }
            set
            {
                // Any assignment, true or false, shows the checkbox. Nothing in this class hides
                // it again.
                chk.Visibility = Visibility.Visible;
                chk.IsChecked = value;
                dtp.IsEnabled = value;
            }
        }

        public void SetFocus()
        {
            dtp.Focus();
        }
    }

    /// <summary>Auswahlliste des Zahlungsformulars (Turnus, Ausführungsart).</summary>
    public class MibelixZahlCombo : MibelixComboBox
    {
    }
}
