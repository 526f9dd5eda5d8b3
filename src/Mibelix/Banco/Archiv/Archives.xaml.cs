/*
 * Lists the archive files found in a chosen folder and shows the entries stored in the selected
 * one, as a wizard page. SetFilename puts the backup folder into txtDatei and fills the list
 * through ShowArchives, and btnFind_Click lets the user pick another folder and refills the list.
 * Selecting an archive opens it through clsSecure and lists its Typ 99 rows in lstInhalt. Plausi
 * stores the chosen path in Global.gResult, saves its folder in the user settings and closes the
 * wizard form.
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
using Mibelix.Banco.Secure;

namespace Mibelix.Banco.Archiv
{
    public partial class Archives : MibelixWizardPage
    {
        #region private Members
        /// <summary>
        /// Stays empty unless OnLoad finds a row in Optionen.
        /// </summary>
        private string mPass = "";
        /// <summary>
        /// While false, lstArchiv_SelectionChanged returns at once. ShowArchives lowers it while
        /// clearing the lists, because clearing lstArchiv raises SelectionChanged with no item
        /// selected.
        /// </summary>
        private bool mbClearInhalt = true;
        #endregion
        #region Construktor
        public Archives()
        {
            this.InitializeComponent();
        }
        #endregion
        #region public methods
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        #endregion
        #region override methods
        public override bool OnLoad()
        {
            // Only the first row of Optionen is read. EOF right after MoveFirst means the table is
            // empty, and mPass then keeps its empty default.
            Db.RecordSet rs = new Db.RecordSet("Select * from Optionen", Global.gDB);
            rs.MoveFirst();
            if(!rs.EOF)
                mPass = rs.GetValue("Passwort");

            return true;
        }
        public override bool Plausi()
        {
            // With no archive selected, the page refuses to finish.
            if (lstArchiv.SelectedIndex < 0)
                return false;

            Global.gResult = lstArchiv.Items[lstArchiv.SelectedIndex].ToString();

            // In load mode the folder comes from the txtDatei of Global.gfrm.a, and in every other
            // mode from that of Global.gfrm.d. A blank field leaves ExPathArchiv unchanged. The
            // stored value is the directory part plus a backslash, so "C:\Backup\x.aba8" gives
            // "C:\Backup\".
            if (Global.gModus == Global.eModus.Mod_LoadArchive)
            {
                if (!String.IsNullOrEmpty(Global.gfrm.a.txtDatei.Text.Trim()))
                    Mibelix.Banco.Option.MibelixOption.Serializer.CurUser.Option.Setting.ExPathArchiv = System.IO.Path.GetDirectoryName(Global.gfrm.a.txtDatei.Text) + "\\";
            }
            else
            {
                if (!String.IsNullOrEmpty(Global.gfrm.d.txtDatei.Text.Trim()))
                    Mibelix.Banco.Option.MibelixOption.Serializer.CurUser.Option.Setting.ExPathArchiv = System.IO.Path.GetDirectoryName(Global.gfrm.d.txtDatei.Text) + "\\";
            }

            Global.gfrm.Close();
            return true;
        }
        #endregion
        #region public methods
        public void SetFilename()
        {
            txtDatei.Text = Global.gsBackupPfad;

            // Sets the default extension and filter in Global, where the file dialogs read them.
            Global.gDefaultExtension = ".aba8";
            Global.gFilter = "BanCo Archiv (*.aba8)|*.aba8|Alle Dateien (*.*)|*.*";
            ShowArchives();
        }
        #endregion
        #region private methods
        private void ShowArchives()
        {
            mbClearInhalt = false;
            lstArchiv.Items.Clear();
            lstInhalt.Items.Clear();
            mbClearInhalt = true;

            // A folder that does not exist leaves both lists empty.
            if (!System.IO.Directory.Exists(txtDatei.Text))
                return;

            string ext = ".aba8";

            // The pattern becomes "*aba8", so .aba8 files are listed first.
            foreach (String sFile in System.IO.Directory.GetFiles(txtDatei.Text, "*" + ext.Substring(1)))
            {
                lstArchiv.Items.Add(sFile);
            }
            // This second pass adds the other ".aba" variants, such as ".aba7". It skips any name
            // containing ".aba8", because the first pass already added those.
            foreach (String sFile in System.IO.Directory.GetFiles(txtDatei.Text, "*.aba*"))
            {
                if(sFile.IndexOf(".aba8") < 0)
                    lstArchiv.Items.Add(sFile);
            }
            if (lstArchiv.Items.Count > 0)
            {
                // Selecting the first entry raises SelectionChanged, which fills lstInhalt for
                // that entry.
                lstArchiv.SelectedIndex = 0;
            }

        }
        #endregion
        #region events
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDlg = new System.Windows.Forms.FolderBrowserDialog();

            // The dialog starts in the directory part of txtDatei, or in the backup path when the
            // field is empty.
            if (txtDatei.Text != "")
                folderDlg.SelectedPath = System.IO.Path.GetDirectoryName(txtDatei.Text);
            else
                folderDlg.SelectedPath = Global.gsBackupPfad;

            System.Windows.Forms.DialogResult result = folderDlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen folder gets a trailing backslash before the list is rebuilt from it.
                txtDatei.Text = folderDlg.SelectedPath + "\\";

                ShowArchives();
            }
        }
        private void lstArchiv_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!mbClearInhalt)
                return;

            lstInhalt.Items.Clear();
            Db.Connection dbx = null;

                // Only .aba8 and .aba7 files are opened, both through clsSecure.OpenConnection.
                // Any other extension shows a message and leaves lstInhalt empty.
                if (System.IO.Path.GetExtension(lstArchiv.Items[lstArchiv.SelectedIndex].ToString()) == ".aba8")    
                    dbx = clsSecure.OpenConnection(lstArchiv.Items[lstArchiv.SelectedIndex].ToString());
                else if (System.IO.Path.GetExtension(lstArchiv.Items[lstArchiv.SelectedIndex].ToString()) == ".aba7")
                    dbx = clsSecure.OpenConnection(lstArchiv.Items[lstArchiv.SelectedIndex].ToString());
                else
                {
                    System.Windows.MessageBox.Show("Es können keine ältere Archive geöffnet werden", "Archiv");
                    return;
                }

                // Each Typ 99 row of Daten adds one Daten value to lstInhalt. The record set and
                // then the connection are closed afterwards.
                Db.RecordSet rs = new Db.RecordSet("Select * from Daten where Typ = 99", dbx);
                rs.MoveFirst();

                while (!rs.EOF)
                {
                    lstInhalt.Items.Add(rs.GetValue("Daten"));
                    rs.MoveNext();
                }
                rs.Close();

                dbx.Close();
        }
        private void lstArchiv_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        #endregion

    }
}
