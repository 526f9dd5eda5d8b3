/*
 * Chooses between the standard program folder and an own folder as root for statement files. The
 * constructor loads User.AuszugRelativ and User.AuszugRootPath into the controls, and the browse
 * button fills the text box and selects the own-folder option. OK checks the folder, writes both
 * User values and persists them with clsAuszug.AuszugRootSave.
 */
using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Ordner, unter dem die Dateien der Kontoauszüge liegen (User.AuszugRootPath, gespeichert über clsAuszug.AuszugRootSave).</summary>
    public partial class frmAuszugPfad : MibelixFormBase
    {
        public frmAuszugPfad()
        {
            InitializeComponent();
            optEigen.IsChecked = User.AuszugRelativ;
            optStandard.IsChecked = !User.AuszugRelativ;
            txtOrdner.Text = User.AuszugRootPath;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void cmdOrdner_Click(object sender, RoutedEventArgs e)
        {
            var d = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = txtOrdner.Text };
            if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtOrdner.Text = d.SelectedPath;
                optEigen.IsChecked = true;
            }
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // Only the own-folder option is checked; a missing folder returns early and leaves
                // the dialog open.
                if (optEigen.IsChecked == true && !System.IO.Directory.Exists(txtOrdner.Text))
                {
                    MibelixOption.MsgBox("Der Ordner existiert nicht.");
                    return;
                }
                User.AuszugRelativ = optEigen.IsChecked == true;
                // With the standard option the root becomes Global.PathBanCo, so text typed in
                // txtOrdner is not saved.
                User.AuszugRootPath = User.AuszugRelativ ? txtOrdner.Text : Global.PathBanCo;
                clsAuszug.AuszugRootSave();
            }
            Close();
        }
    }
}
