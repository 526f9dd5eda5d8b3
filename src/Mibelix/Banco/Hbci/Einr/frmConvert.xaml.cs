/*
 * Dialog for choosing a security file path with a save dialog filtered to .key, .rdh or all files.
 * OK copies the text box into DateiName and sets Result. Cancel closes with Result still false.
 * The caller reads both fields after the dialog closes.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Hbci.Einr
{
    public partial class frmConvert : Window
    {
        public string DateiName = "";
        public bool Result = false;

        public frmConvert()
        {
            InitializeComponent();
            txtDatei.Text = DateiName;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CmdDatei_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "Sicherheitsdatei";
            dlg.DefaultExt = ".key";
            dlg.Filter = "MIBELIX-BanCo-Sicherheitsdatei (*.key)|*.key|DataDesign-Datei (Wiso/Quicken) (*.rdh)|*.rdh|alle (*.*)|*.*";
            // The save dialog opens on the path already typed, so reopening it keeps the earlier
            // choice.
            dlg.FileName = txtDatei.Text;
            // Show save file dialog box
            if (dlg.ShowDialog().Value)
            {
                txtDatei.Text = dlg.FileName;
            }
        }

        private void CmdOk_Click(object sender, RoutedEventArgs e)
        {
            DateiName = txtDatei.Text;
            Result = true;
            Close();
        }
    }
}
