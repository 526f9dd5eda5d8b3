/*
 * A small dialog that edits two time values as text. Digit keystrokes are filtered so that the
 * first field stays at or below 60 and the second at or below 15. The entered texts are copied to
 * Time1 and Time2 only when OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.CardReader
{
    /// <summary>
    /// Interaktionslogik für Timeout.xaml
    /// </summary>
    public partial class Timeout : Window
    {
        public string Time1 = "";
        public string Time2 = "";
        public Timeout()
        {
            InitializeComponent();
        }
        public Timeout(string T1, string T2)
        {
            InitializeComponent();
            txtT1.Text = T1;
            txtT2.Text = T2;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Time1 = txtT1.Text;
            Time2 = txtT2.Text;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Accepts the WPF Key values for the top-row digits (D0 to D9), the numeric keypad digits
        /// and Backspace; every other key goes to the text box unchecked.
        /// </summary>
        private bool ValidateNumber(int key)
        {
            if ((key >= 34 && key <= 43) || (key >= 74 && key <= 83) || key == 2)
                return true;
            return false;
        }

        /// <summary>
        /// Predicts the text after the keystroke by appending the digit to the end of sIN. For
        /// example, text "6" plus D1 gives 61, which exceeds 60, so the key is rejected. Values
        /// beyond the Int16 range fail to parse and are also rejected.
        /// </summary>
        private bool CheckMax(string sIN, int key, int max)
        {
            short n1;

            // Backspace passes without a range check.
            if (key < 3) return true;

            // Turns the key value into its digit by subtracting the first digit key of its row, so
            // D7 (41) and NumPad7 (81) both give 7.
            if (key < 44)  key-= 34;
            else
            {
                if (key < 84) key -= 74;
                else return false;
            }

            if (Int16.TryParse(sIN + key.ToString(), out n1))
                return n1 <= max;
                
            return false;
        }

        private void txtT1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (ValidateNumber((int)e.Key)) e.Handled = !CheckMax(txtT1.Text, (int)e.Key, 60);
        }

        private void txtT2_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ValidateNumber((int)e.Key)) e.Handled = !CheckMax(txtT2.Text, (int)e.Key, 15);
        }
    }
}
