/*
 * Wizard page where the user names the archive file to create, extend or load. SetFilename
 * proposes a name built from the backup path, the database name and today's date, depending on
 * Global.gModus. btnFind_Click offers a save-file dialog, or a folder dialog in load mode, using
 * the extension and filter that SetFilename left in Global. Plausi checks the name against the
 * mode, may switch OldArchive to NewArchive, and on success hands the name on in
 * Global.gDateiname.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using System.IO;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;
using Microsoft.Win32;


namespace Mibelix.Banco.Archiv
{
    /// <summary>
    /// Interaktionslogik für Datei.xaml
    /// </summary>
    public partial class Datei : MibelixWizardPage
    {

        public Datei()
        {
            InitializeComponent();
            
        }
        #region init 
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        #endregion

        #region override methods
        public override bool OnLoad()
        {
            return true;

        }
        public override bool Plausi()
        {
            // A name made only of blanks counts as empty.
            if (txtDatei.Text.Trim() == "")
            {
                System.Windows.MessageBox.Show("Bitte geben Sie einen Dateiname ein.", "Dateiname eingeben");

                return false;
            }
            else
            {
                // In new mode an existing file needs confirmation. Both No and Cancel keep the
                // page open.
                if (Global.gModus == Global.eModus.Mod_NewArchive)
                {
                    if (System.IO.File.Exists(txtDatei.Text) == true)
                    {
                        if (System.Windows.MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" + Environment.NewLine + "Soll Sie überschrieben werden?",
                                        "Daten archivieren", MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes) return false;
                    }
                }
                else if (Global.gModus == Global.eModus.Mod_OldArchive)
                {
                    // In old mode a missing file can be created instead. Confirming switches
                    // Global.gModus to Mod_NewArchive, which makes Vorschau run NewArchive rather
                    // than AddToArchive.
                    if (System.IO.File.Exists(txtDatei.Text) == false)
                    {
                        if (System.Windows.MessageBox.Show("Die Datei " + txtDatei.Text + " existiert nicht!" + Environment.NewLine + "Soll Sie angelegt werden?",
                                        "Daten archivieren", MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes) return false;
                        Global.gModus = Global.eModus.Mod_NewArchive;
                    }
                }
                else if (Global.gModus == Global.eModus.Mod_LoadArchive)
                {
                    if (System.IO.File.Exists(txtDatei.Text))
                    {
                        System.Windows.MessageBox.Show("Die Datei " + txtDatei.Text + " existiert nicht!",
                                        "Daten archivieren");
                        return false;
                    }
                }
                else
                    return false;

                // Only an accepted name reaches Global.gDateiname.
                Global.gDateiname = txtDatei.Text;
                return true;
            }
        }

        public void SetFilename()
        {
            // Only the new and old archive modes set a name. For any other mode, txtDatei and the
            // Global dialog settings keep their values.
            switch (Global.gModus)
            {
                case Global.eModus.Mod_NewArchive:
                    // The default name is the backup path, the database file name without
                    // extension, "_Archiv_", today's date converted by
                    // MibelixProcs.ConvDateString2Hbci, and then ".aba8". For a database "bank.db"
                    // the file name starts with "bank_Archiv_".
                    txtDatei.Text = Global.gsBackupPfad + Path.GetFileNameWithoutExtension(Global.gDBName) + "_Archiv_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".aba8";

                    Global.gDefaultExtension = ".aba8";
                    Global.gFilter = "BanCo Archiv (*.aba8)|*.aba8|Alle Dateien (*.*)|*.*"; 
                    break;
                case Global.eModus.Mod_OldArchive:
                    //check whether *.aba8 archives exists

                    string[] flist = System.IO.Directory.GetFiles(Global.gsBackupPfad, "*" + ".aba8".Substring(1));
                    // The first *aba8 file in the backup folder is proposed for extending. If
                    // there is none, the same default as for a new archive is used.
                    if(flist.Count() > 0)
                        txtDatei.Text = flist[0];
                    else
                      txtDatei.Text = Global.gsBackupPfad + Path.GetFileNameWithoutExtension(Global.gDBName) + "_Archiv_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".aba8";

                    Global.gDefaultExtension = ".aba8";
                    Global.gFilter = "BanCo Archiv (*.aba8)|*.aba8|Alle Dateien (*.*)|*.*"; 
                    break;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Asks the same overwrite question as Plausi does in new mode. Returns true when the file
        /// is missing or the user answers Yes.
        /// </summary>
        private bool FileExists()
        {
            if (System.IO.File.Exists(txtDatei.Text) == true)
            {
                if (System.Windows.MessageBox.Show("Die Datei " + txtDatei.Text + " existiert bereits!" + Environment.NewLine + "Soll Sie überschrieben werden?",
                                "Daten archivieren", MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes) return false;
            }
            
            return true;
        }
        #endregion

        #region events
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // Load mode expects a folder rather than a file, so the folder dialog is used there.
            if (Global.gModus == Global.eModus.Mod_LoadArchive)
                ChoseDirectory();
            else
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();

                // Set filter for file extension and default file extension 
                dlg.DefaultExt = Global.gDefaultExtension;
                dlg.Filter = Global.gFilter;
                // The dialog itself does not ask about overwriting; for new archives Plausi asks
                // that question.
                dlg.OverwritePrompt = false;

                if (txtDatei.Text != "")
                {
                    // GetDirectoryRoot of "D:\Arch\x.aba8" is "D:\", which is trimmed to "D:". If
                    // that drive does not exist, the dialog starts in the backup folder.
                    string rootpath = System.IO.Directory.GetDirectoryRoot(txtDatei.Text).Trim(new char[] { '\\' });
                    if (!System.IO.Directory.Exists(rootpath))
                        dlg.InitialDirectory = Global.gsBackupPfad;
                    else
                    {
                        // A path containing "..\" is combined with the current working directory
                        // and resolved to a full path.
                        if (txtDatei.Text.IndexOf("..\\") > -1)
                        {
                            string uri = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), txtDatei.Text.Trim());
                            dlg.InitialDirectory = Path.GetFullPath(uri);
                        }
                        else
                            dlg.InitialDirectory = Path.GetDirectoryName(txtDatei.Text);
                    }

                    dlg.FileName = Path.GetFileName(txtDatei.Text);
                }
                else
                {
                    dlg.InitialDirectory = Global.gsBackupPfad;
                    // With an empty field, the dialog proposes the default archive name in the
                    // backup folder.
                    dlg.FileName = System.IO.Path.GetFileNameWithoutExtension(Global.gDBName) + "_Archiv_" + MibelixProcs.ConvDateString2Hbci(DateTime.Now.ToShortDateString()) + ".aba8";
                }

                Nullable<bool> result = dlg.ShowDialog();

                // Get the selected file name and display in a TextBox 
                if (result == true)
                {
                    // Cancelling the dialog leaves txtDatei unchanged.
                    txtDatei.Text = dlg.FileName;
                }
            }
        }
        /// <summary>
        /// Lets the user pick a folder, starting where btnFind_Click would start. That is the
        /// folder of txtDatei, or its resolved form for "..\" paths. It is the backup folder when
        /// the field is empty or its drive is missing.
        /// </summary>
        private void ChoseDirectory()
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();

            // Set the initial selected folder
            if (txtDatei.Text != "")
            {
                string rootpath = System.IO.Directory.GetDirectoryRoot(txtDatei.Text).Trim(new char[] { '\\' });
                if (!System.IO.Directory.Exists(rootpath))
                    folderDlg.SelectedPath = Global.gsBackupPfad;
                else
                {
                    if (txtDatei.Text.IndexOf("..\\") > -1)
                    {
                        string uri = System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), txtDatei.Text.Trim());
                        folderDlg.SelectedPath = System.IO.Path.GetFullPath(uri);
                    }
                    else
                        folderDlg.SelectedPath = Path.GetDirectoryName(txtDatei.Text);
                }
            }
            else
                folderDlg.SelectedPath = Global.gsBackupPfad;
            
            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder is stored with a trailing backslash; cancelling keeps the old
                // text.
                txtDatei.Text = folderDlg.SelectedPath + "\\";
            }
        }
        #endregion

    }
}
