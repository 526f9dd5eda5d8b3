/*
 * Dialog that edits the automatic-retrieval settings. On load it reads the stored mode (index
 * 0–3), the period (index 0–1) and the repeat flag into two combo boxes and a checkbox. Ok and
 * Cancel both save the checkbox flag and close the window. Only Ok, from the button or the Return
 * key, stores the two combo indexes as strings and sets Result to true for the caller to read
 * after the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    public partial class frmAutoAbruf : Window
    {
        /// <summary>
        /// Reset to false on every load, so it is true only if Ok ran during this showing.
        /// </summary>
        public Boolean Result = false;

        public frmAutoAbruf()
        {
            InitializeComponent();

            tbUnten.Add("Ok", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(String key)
        {
            if (key == "ok")
            {
                Ok();
            }
            // Runs for cancel as well, so the checkbox state is saved even when the combo changes
            // are discarded.
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.AutoAbrufErneut, chkAutoAbrufShow.IsChecked.Value);
            Close();
        }

        private void Ok()
        {
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.AutoAbrufModus, cboAbruf.SelectedIndex.ToString());
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.AutoAbrufZeitraum, cboZeit.SelectedIndex.ToString());
            Result = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Result = false;
                Int32 version = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.AutoAbrufModus));
                // A stored index outside 0–3 falls back to 0; for example a stored "7" selects the
                // first mode.
                if (version < 0 | version > 3) version = 0;
                cboAbruf.SelectedIndex = version;
                version = MibelixProcs.StringToInt(MibelixOption.GetSetting(MibelixOption.mibelixSettings.AutoAbrufZeitraum));
                if (version < 0 | version > 1) version = 0;
                cboZeit.SelectedIndex = version;
                if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.AutoAbrufErneut)) chkAutoAbrufShow.IsChecked = true;
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, "frmAutoAbruf_Load");
            }
        }

        private void cboAbruf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 hides the period combo; Hidden rather than Collapsed keeps its layout space.
            if (cboAbruf.SelectedIndex == 0) cboZeit.Visibility = Visibility.Hidden; else cboZeit.Visibility = Visibility.Visible;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return does the same as the Ok button: it stores the settings, saves the flag and
            // closes.
            if (e.Key == Key.Return)
            {
                Ok();
                MibelixOption.SetFlag(MibelixOption.mibelixFlags.AutoAbrufErneut, chkAutoAbrufShow.IsChecked.Value);
                Close();                
            }
        }
    }
}
