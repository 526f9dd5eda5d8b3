/*
 * Shows and edits the backup settings on a wizard page. The constructor and the Expert setter fill
 * the controls from MibelixOption through ShowOptions. Plausi checks the automatic-backup folder,
 * and SaveOptions writes the controls back. Two combo boxes convert between stored strings and
 * item indexes in both directions: the backup count and the warning interval. The index tables in
 * ShowOptions and SaveOptions must therefore stay matched. With a SQL server the folder row is
 * hidden and Plausi skips the folder check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Wizard;
using System.Windows.Forms;
using System.IO;

namespace Mibelix.Banco.Option {
    /// <summary>
    /// Interaktionslogik für Backup.xaml
    /// </summary>
    public partial class Backup : MibelixWizardPage {
        public Backup(bool Expert, Boolean isSQLServer) {
            InitializeComponent();
            mExpert = Expert;
            mIsSQLServer = isSQLServer;
            ShowOptions(true);
        }

        public Grid GetGrid() {
            return grd;
        }

        public override bool OnLoad() {
            return true;
        }

        public override bool Plausi() {
            if(chkAutoBackup.IsChecked.Value && !mIsSQLServer) {
                // Accepts only text of at least two characters whose directory part is not empty
                // and which names an existing directory. A bare name such as "Backup" gives ""
                // from Path.GetDirectoryName and is rejected even if such a folder exists.
                if(!(txtAutoBackupPfad.Text.Length < 2 || Path.GetDirectoryName(txtAutoBackupPfad.Text) == "") && Directory.Exists(txtAutoBackupPfad.Text)) {
                } else {
                    // On rejection the user is told, focus moves to the path box and false is
                    // returned.
                    System.Windows.MessageBox.Show("Bitte wählen Sie für die automatische Datensicherung ein gültiges und existierendes Verzeichnis.", "Datensicherung");
                    txtAutoBackupPfad.Focus();
                    return(false);
                }
            }
            return(true);
        }

        private Boolean mExpert = false;
        private Boolean mIsSQLServer = false;

        public Boolean Expert {
            set {
                mExpert = value;
                ShowOptions(false);
            }
        }
        public void SaveOptions() {
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.PathBackup, txtAutoBackupPfad.Text);
            MibelixOption.SetFlag(MibelixOption.mibelixFlags.BackupAuto, chkAutoBackup.IsChecked.Value);
            String s = ((ComboBoxItem)cboAutoBackupAnz.SelectedItem).Content.ToString();
            int anz = 10;
            // TryParse sets anz to 0 when the text is not a number, overwriting the 10 above. The
            // range check below then restores 10, e.g. "abc" → 0 → 10 and "12" → 10.
            int.TryParse(s, out anz);
            if(anz < 1 || anz>10) anz = 10;
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.BackupAnz, anz.ToString());

            // Index to days: 0→"0", 1→"7", 3→"21", 4→"30", 5→"60", and index 2 or any other index
            // → "14". This mirrors the lookup at the end of ShowOptions.
            int idx = cboManBackup.SelectedIndex;
            String txt = "14";
            if(idx == 0) txt = "0"; 
            else if(idx == 1) txt = "7";
            else if(idx == 3) txt = "21";
            else if(idx == 4) txt = "30";
            else if(idx == 5) txt = "60";
            MibelixOption.SetSetting(MibelixOption.mibelixSettings.BackupWarn, txt);
        }

        private void ShowOptions(Boolean Init) {
            optBackup.Clear();
            optBackup.AddHeader("Datensicherung");
            // A WPF element can have only one parent panel, so spBackup is taken out of grd before
            // it is added to the option list. When it is no longer in grd, Remove does nothing.
            grd.Children.Remove(spBackup);
            optBackup.AddContainer(spBackup);
            txtAutoBackupPfad.Text = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathBackup);
            chkAutoBackup.IsChecked = MibelixOption.GetFlag(MibelixOption.mibelixFlags.BackupAuto);
            int anz = 10;
            try {
                // A missing or non-numeric setting makes int.Parse throw; the empty catch keeps
                // the default 10.
                anz = int.Parse(MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupAnz));
            } catch {
            }
            if(anz < 1 || anz > 10) anz = 10;
            // Selects the item whose text equals the count, so the item texts must be plain
            // numbers.
            for(int i = 0; i < cboAutoBackupAnz.Items.Count; i++) {
                if(((ComboBoxItem)cboAutoBackupAnz.Items[i]).Content.ToString() == anz.ToString()) cboAutoBackupAnz.SelectedIndex = i;
            }
            // If no item text matched, index 4 is selected.
            if(cboAutoBackupAnz.SelectedIndex < 0) cboAutoBackupAnz.SelectedIndex = 4;

            if(mIsSQLServer) {
                lblAutoBackupAnz.Content = "letzte Stände der Datenbank werden automatisch auf den SQL-Server gesichert.";
                // Hidden keeps the layout space of the path row, while the expert rows below use
                // Collapsed and give it up.
                spBackupPfad.Visibility = Visibility.Hidden;
                lblPfad.Visibility = Visibility.Hidden;
            }

            if(mExpert) {
                spAutoBackupAnz.Visibility = Visibility.Visible;
                spManBackup.Visibility = Visibility.Visible;
            }
            else {
                spAutoBackupAnz.Visibility = Visibility.Collapsed;
                spManBackup.Visibility = Visibility.Collapsed;
            }

            // An empty or unknown stored value selects index 2, which SaveOptions writes back as
            // "14".
            String bkwarn = MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackupWarn);
            if(bkwarn == "0") cboManBackup.SelectedIndex = 0;
            else if(bkwarn == "7") cboManBackup.SelectedIndex = 1;
            else if(bkwarn == "21") cboManBackup.SelectedIndex = 3;
            else if(bkwarn == "30") cboManBackup.SelectedIndex = 4;
            else if(bkwarn == "60") cboManBackup.SelectedIndex = 5;
            else cboManBackup.SelectedIndex = 2;

        }

        private void cmdAutoBackupPfad_Click(object sender, RoutedEventArgs e) {
            var frm = new FolderBrowserDialog();
            frm.Description = "Bitte wählen Sie den gewünschten Pfad für die automatische Datensicherung";
            // The dialog starts at the user data folder when the box is empty, otherwise at the
            // parent of the typed path. For example, "D:\Sich\Bank" starts the dialog at
            // "D:\Sich".
            if(String.IsNullOrWhiteSpace(txtAutoBackupPfad.Text))
                frm.SelectedPath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.PathUserData);
            else
                frm.SelectedPath = Path.GetDirectoryName(txtAutoBackupPfad.Text);
            // Cancel leaves the text box unchanged; any other result copies the chosen folder.
            if(frm.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;
            txtAutoBackupPfad.Text = frm.SelectedPath;
        }
    }
}
