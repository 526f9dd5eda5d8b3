/*
 * Dialog that collects a code in a text box. After the window closes, the caller reads Result,
 * which returns the box text as typed, without any check.
 */
using Mibelix.Banco;
using Mibelix.Banco.Procs;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Comm
{
    /// <summary>
    /// Interaction logic for frmCode.xaml
    /// </summary>
    public partial class frmCode : Window
    {
        public string Result
        {
            get
            {
                return txtCode.Text;
            }
        }
        public frmCode()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing on load lets the user start typing the code at once.
            txtCode.Focus();
        }
    }
}
