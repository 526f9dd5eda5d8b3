/*
 * Edits the global list of foreign-payment instruction codes and an extra text. On load each
 * two-digit code in Global.AuslandWeisung checks its box. On OK the boxes are written back: codes
 * 10, 11 and 12 go into fixed slots 1 to 3, the other checked codes are packed from slot 4, and
 * unused slots get "00". Several boxes exclude each other.
 */
using Mibelix.Banco.Option;
using System;
using System.Windows;
using System.Windows.Controls;

#pragma warning disable 1591

namespace Mibelix.Banco.WpfControls
{
    public partial class frmWeisungen : Window
    {
        public frmWeisungen()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Slot 0 is never written here; slots 1 to 3 each hold one fixed code or "00".
            if (chk10.IsChecked.Value)
                Global.AuslandWeisung[1] = "10";
            else
                Global.AuslandWeisung[1] = "00";

            if (chk11.IsChecked.Value)
                Global.AuslandWeisung[2] = "11";
            else
                Global.AuslandWeisung[2] = "00";

            if (chk12.IsChecked.Value)
                Global.AuslandWeisung[3] = "12";
            else
                Global.AuslandWeisung[3] = "00";


            // Checked boxes fill slots 4 to 7 in this order, e.g. 01, 04, 07 and 09 checked gives
            // "01", "04", "07", "09". With 06/07 and 09/10 exclusive and 02 disabling the rest, at
            // most four of these can be checked.
            int nr = 4;
            CheckWeisung(chk01, ref nr);
            CheckWeisung(chk02, ref nr);
            CheckWeisung(chk04, ref nr);
            CheckWeisung(chk06, ref nr);
            CheckWeisung(chk07, ref nr);
            CheckWeisung(chk09, ref nr);
            for (; nr < Global.AuslandWeisung.Length; nr++)
                Global.AuslandWeisung[nr] = "00";

            Global.AuslandZusatz = txtZusatz.Text;

            // OK hides the window rather than closing it; Cancel closes it and leaves the globals
            // unchanged.
            Hide();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception stops the loop and is shown in full in a message box.
                foreach (string w in Global.AuslandWeisung)
                {
                    SelectWeisung(w);
                }
                txtZusatz.Text = Global.AuslandZusatz;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Window_Loaded");
            }
        }

        #region Hükü

        private void chk02_Checked(object sender, RoutedEventArgs e)
        {
            // Code 02 excludes 04, 06, 07, 09, 10, 11 and 12: they are unchecked and locked until
            // 02 is cleared again.
            chk04.IsEnabled = false;
            chk04.IsChecked = false;
            chk06.IsEnabled = false;
            chk06.IsChecked = false;
            chk07.IsEnabled = false;
            chk07.IsChecked = false;
            chk09.IsEnabled = false;
            chk09.IsChecked = false;
            chk10.IsEnabled = false;
            chk10.IsChecked = false;
            chk11.IsEnabled = false;
            chk11.IsChecked = false;
            chk12.IsEnabled = false;
            chk12.IsChecked = false;
        }

        private void chk02_Unchecked(object sender, RoutedEventArgs e)
        {
            chk04.IsEnabled = true;
            chk06.IsEnabled = true;
            chk07.IsEnabled = true;
            chk09.IsEnabled = true;
            chk10.IsEnabled = true;
            chk11.IsEnabled = true;
            chk12.IsEnabled = true;
        }

        /// <summary>
        /// 06 and 07 exclude each other, as do 09 and 10 below; unchecking one does not recheck the
        /// other.
        /// </summary>
        private void chk06_Checked(object sender, RoutedEventArgs e)
        {
            chk07.IsChecked = false;
        }

        private void chk07_Checked(object sender, RoutedEventArgs e)
        {
            chk06.IsChecked = false;
        }

        private void chk09_Checked(object sender, RoutedEventArgs e)
        {
            chk10.IsChecked = false;
        }

        private void chk10_Checked(object sender, RoutedEventArgs e)
        {
            chk09.IsChecked = false;
        }

        #endregion

        private void SelectWeisung(string w)
        {
            // Entries that are not two characters long or match no box, such as "00", check
            // nothing.
            if (w.Length != 2) return;
            
            if (w == "01")
                chk01.IsChecked = true;
            else if (w == "02")
                chk02.IsChecked = true;
            else if (w == "04")
                chk04.IsChecked = true;
            else if (w == "06")
                chk06.IsChecked = true;
            else if (w == "07")
                chk07.IsChecked = true;
            else if (w == "09")
                chk09.IsChecked = true;
            else if (w == "10")
                chk10.IsChecked = true;
            else if (w == "11")
                chk11.IsChecked = true;
            else if (w == "12")
                chk12.IsChecked = true;
        }

        /// <param name="nr"> Nummer im Array wo eingetragen wird</param>
        private void CheckWeisung(CheckBox chk, ref int nr)
        {
            // The nr < 8 bound keeps writes within slots 4 to 7; the box caption must start with
            // its two-digit code, which is what gets stored.
            if (chk.IsChecked.Value && nr < 8)
            {
                Global.AuslandWeisung[nr] = chk.Content.ToString().Substring(0, 2);
                nr++;
            }
        }
    }
}
