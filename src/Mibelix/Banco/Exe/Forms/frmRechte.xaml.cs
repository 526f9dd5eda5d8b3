/*
 * Shows a WPF dialog for managing restricted users of the current database and their per-account
 * rights, stored in the Benutzer table. Each user row's Rechte column holds a password, a NUL
 * character and a rights string. Selecting a user parses that string into mRechte, attaches
 * account IDs and names, and binds it to grdRechte. Edits set mReEdit or grdRechte.IsChanged, and
 * CheckChanged must approve before the selection changes, the dialog closes or a user is added.
 * Admins see the user list. Other users see only their own rights read-only and can change their
 * password. The local user list in msLocal is read again after every add, rename or delete.
 */
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmRechte.xaml
    /// </summary>
    public partial class frmRechte : MibelixFormBase
    {
        /// <summary>
        /// ID in Benutzer of the user whose rights are shown. Values of zero or below make
        /// sucheBenutzer fail, so every edit, save and delete is skipped.
        /// </summary>
        private int mAktID;
        /// <summary>
        /// Dirty flag for changes made outside grdRechte: the checkboxes, the all/none buttons and
        /// import. CheckChanged also checks grdRechte.IsChanged.
        /// </summary>
        private bool mReEdit;
        /// <summary>
        /// Tab-delimited list of local user names, filled by UserLocal in Lesen mode. It must be
        /// read again after each Hinzufuegen or Ersetzen so UserIsLocal stays current.
        /// </summary>
        private string msLocal;
        private MibelixLogin mLogin = null;
        /// <summary>
        /// Rights being edited. For admins this is a fresh collection refilled per selected user.
        /// For other users it is replaced in Loaded by the global MibelixOption.Rechte object.
        /// </summary>
        private colRechte mRechte;
        /// <summary>
        /// Admin status is read once in the constructor and decides the button set, which layout
        /// rows are shown and whether the rights controls are enabled.
        /// </summary>
        private bool mbAdmin;
        /// <summary>
        /// Name of the last user found by sucheBenutzer. It is used in the unsaved-changes prompt
        /// and as the test identity in RechteAnwenden.
        /// </summary>
        private string mBenName;

        public frmRechte()
        {
            InitializeComponent();
            // The toolbar differs by role. Admins get export, import, test-as-user and options.
            // Other users get only password change, and the user-list rows collapse to zero
            // height.
            mbAdmin = MibelixOption.Rechte.HasRightAdmin();
            if (mbAdmin)
            {
                tbUnten.Add("Rechte _exportieren", "export");
                tbUnten.Add("Rechte _importieren", "import");
                tbUnten.Add("_Benutzer verwenden", "rechte");
                tbUnten.Add("_Mehr ...", "zusatz");
            }
            else
            {
                tbUnten.Add("Passwort ändern", "edit");
                this.rowBenutzer.Height = new GridLength(0);
                this.rowBenutzerTitel.Height = new GridLength(0);
            }
            // Added after the role-specific buttons, so the close button comes last in both
            // layouts.
            this.tbUnten.Add("Schließen", "cancel");

            headerTop.Title = "Diese Datenbank wird verwaltet von Benutzer " + User.UserName;
        }

        private void tbUnten_Click(string key)
        {
            // Keys match those passed to tbUnten.Add in the constructor. Only the buttons added
            // for the current role can raise their keys.
            switch (key)
            {
                case "edit":
                    Edit();
                    break;
                case "export":
                    this.Export();
                    break;
                case "import":
                    this.Import();
                    break;
                case "rechte":
                    RechteAnwenden();
                    break;
                case "zusatz":
                    Optionen();
                    break;
                case "cancel":
                    // Closes only when CheckChanged returns true, which means changes were saved,
                    // discarded, or there were none. Cancel in the prompt keeps the dialog open.
                    if (CheckChanged())
                        this.Close();
                    break;
            }
        }

        private void chkAdmin_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox value is copied into mRechte only by SetRights during SaveRights. Until
            // then this flag is the only record of the change.
            this.mReEdit = true;
        }

        private void chkKonten_Click(object sender, RoutedEventArgs e)
        {
            mReEdit = true;
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            string sUser;

            Db.RecordSet rsBen = null;
            // sucheBenutzer also sets mBenName, but the name used here comes straight from the
            // record.
            if (sucheBenutzer(mAktID, ref rsBen))
            {
                sUser = rsBen.GetValue("Name");
                if (MibelixOption.MsgBox("Möchten Sie den Benutzer " + sUser + " löschen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    rsBen.Delete(true);
                    // A local user is also dropped from the login's local list, which is then read
                    // back into msLocal so the grid's "lokal" column stays correct.
                    if (UserIsLocal(sUser))
                    {
                        mLogin.UserLocal(MibelixLogin.UserMode.Ersetzen, ref sUser, "");
                        mLogin.UserLocal(MibelixLogin.UserMode.Lesen, ref msLocal, "");
                    }
                    // After the reload the deleted ID is no longer in the table, so the first row
                    // is selected and its rights are loaded. With no rows left, zeigeBenutzer
                    // shows the empty-table notice instead.
                    zeigeBenutzer();
                    if (grdBenutzer.Rows > 0)
                        SelectBenutzer((int)grdBenutzer.GetRowData(0));
                }
            }
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            string sBenName;
            bool bLocal = false;
            string sRights = "";

            Db.RecordSet rsBen = null;
            if (sucheBenutzer(mAktID, ref rsBen))
            {
                sBenName = rsBen.GetValue("Name");
                if (UserIsLocal(sBenName))
                    bLocal = true;

                // Editing your own account uses EditByUser mode. Any other user is edited in Edit
                // mode.
                frmRechteNeu.formModus fMod = frmRechteNeu.formModus.Edit;
                if (sBenName == User.UserName)
                {
                    fMod = frmRechteNeu.formModus.EditByUser;
                }
                frmRechteNeu fBen = new frmRechteNeu(fMod);

                fBen.BenName = sBenName;
                // The stored value is split so the dialog gets only the password. The rights part
                // is ignored because the rights currently shown in mRechte are written back below.
                fBen.BenPwd = SplitPwdAndRechte(rsBen.GetValue("Rechte"), ref sRights);
                fBen.IsLocal = bLocal;
                fBen.Title = "eingeschränkten Benutzer ändern";
                fBen.ShowDialog();
                // The dialog returns an empty name on cancel, and nothing is saved then.
                if (fBen.BenName != "")
                {
                    rsBen.SetValue("Name", fBen.BenName);
                    // The new password is joined with the rights currently shown, so this also
                    // saves pending checkbox and grid edits for this user.
                    rsBen.SetValue("Rechte", fBen.BenPwd + "\0" + mRechte.MakeRightString());
                    rsBen.Update();

                    // Syncs the local list with the dialog. Still local and renamed: Ersetzen for
                    // the old name, then Hinzufuegen for the new one. No longer local: Ersetzen
                    // for the old name only. Newly local: Hinzufuegen. Still local with the same
                    // name: no change.
                    if (bLocal)
                    {
                        if (fBen.IsLocal)
                        {
                            if (sBenName != fBen.BenName)
                            {
                                mLogin.UserLocal(MibelixLogin.UserMode.Ersetzen, ref sBenName, "");
                                mLogin.UserLocal(MibelixLogin.UserMode.Hinzufuegen, ref fBen.BenName, User.DbPath);
                            }
                        }
                        else
                            mLogin.UserLocal(MibelixLogin.UserMode.Ersetzen, ref sBenName, "");
                    }
                    else if (fBen.IsLocal)
                        mLogin.UserLocal(MibelixLogin.UserMode.Hinzufuegen, ref fBen.BenName, User.DbPath);

                    // Reads the list again after any of the branches above so UserIsLocal and the
                    // grid reflect the change.
                    mLogin.UserLocal(MibelixLogin.UserMode.Lesen, ref msLocal, "");

                    zeigeBenutzer();
                }
            }
        }

        /// <summary>
        /// Password change for the current non-admin user, whose ID Loaded took from the login. The
        /// name is shown but not written back. Only the Rechte column is updated.
        /// </summary>
        private void Edit()
        {
            string sRights = "";
            Db.RecordSet rsBen = null;
            if (sucheBenutzer(mAktID, ref rsBen))
            {
                frmRechteNeu fBen = new frmRechteNeu(frmRechteNeu.formModus.EditByUser);

                fBen.BenName = rsBen.GetValue("Name");
                fBen.BenPwd = SplitPwdAndRechte(rsBen.GetValue("Rechte"), ref sRights);
                fBen.Title = "Passwort ändern";
                fBen.ShowDialog();
                if (fBen.BenName != "")
                {
                    // The rights part is rebuilt from mRechte, which in this mode is the global
                    // rights object, so the user's rights are kept as they are.
                    rsBen.SetValue("Rechte", fBen.BenPwd + "\0" + mRechte.MakeRightString());
                    rsBen.Update();
                }
            }
        }

        /// <summary>
        /// Writes only the rights string of the displayed user to a text file. The password part of
        /// the stored value is never exported. Any I/O error is shown in a message box.
        /// </summary>
        private void Export()
        {
            try
            {
                Microsoft.Win32.SaveFileDialog f = new Microsoft.Win32.SaveFileDialog();
                f.DefaultExt = "*.rig";
                f.Filter = "Alle Dateien (*.*)|*.*|Rechte-Datei (*.rig)|*.rig";
                f.InitialDirectory = Global.PathAppData;
                f.Title = "Rechte exportieren";
                f.FileName = "MibelixBanCoRechte.rig";
                bool? result = f.ShowDialog();
                
                if (result == true)
                {
                    if (System.IO.File.Exists(f.FileName))
                    {
                        // Answering No leaves the existing file untouched and skips the success
                        // message.
                        if (MibelixOption.MsgBox("Datei existiert - überschreiben?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                            return;
                    }

                    System.IO.File.WriteAllText(f.FileName, mRechte.MakeRightString());

                    MibelixOption.MsgBox("Rechte erfolgreich exportiert");

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Rechte exportieren");
            }
        }

        private void Import()
        {
            //Import der Rechte
            try
            {
                Microsoft.Win32.OpenFileDialog f = new Microsoft.Win32.OpenFileDialog();
                f.DefaultExt = "*.rig";
                f.Filter = "Alle Dateien (*.*)|*.*|Rechte-Datei (*.rig)|*.rig";
                f.InitialDirectory = Global.PathAppData;
                f.Title = "Rechte importieren";
                f.FileName = "MibelixBanCoRechte.rig"; 
                bool? result = f.ShowDialog();

                if (result == true)
                {
                    if (System.IO.File.Exists(f.FileName))
                    { 
                        var sContent = System.IO.File.ReadAllText(f.FileName);
                        // Imported rights replace the displayed user's rights in memory only.
                        // Setting mReEdit makes CheckChanged offer to save them later.
                        if (mRechte.ParseRights(sContent))
                        {
                            // Parsing gives no account IDs, so these are matched again from the
                            // Konten table. Accounts missing from the file get default entries and
                            // names.
                            SetzeKontoIDs(mRechte);
                            AddKontoName();
                            this.ZeigeRechte();
                            this.mReEdit = true;
                            MibelixOption.MsgBox("Rechte erfolgreich importiert");
                        }
                    }
                    else
                    {
                        // Shown when the chosen path does not exist at read time. A failed parse
                        // shows nothing.
                        MibelixOption.MsgBox("Die Datei existiert nicht!");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Rechte importieren");
            }
        }

        private void cmdNeu_Click(object sender, RoutedEventArgs e)
        {
            bool bFound;


            // Pending changes to the current user are settled first. On Cancel no new user is
            // created.
            if (CheckChanged())
            {
                Db.RecordSet rsKon;
                rsKon = new Db.RecordSet("SELECT * FROM Benutzer", User.Db);

                frmRechteNeu fBen = new frmRechteNeu(frmRechteNeu.formModus.Neu);
                fBen.BenName = "";
                fBen.BenPwd = "";
                fBen.IsLocal = false;
                // The dialog is shown again until the name is unique or empty. The name is
                // compared case-insensitively with every Benutzer row, so "anna" collides with
                // "Anna". It is also checked against the local list, where the match is
                // case-sensitive.
                do
                {
                    fBen.ShowDialog();
                    bFound = false;
                    // An empty name means the dialog was cancelled. The loop ends and nothing is
                    // created.
                    if (fBen.BenName != "")
                    {
                        rsKon.MoveFirst();
                        while (!rsKon.EOF)
                        {
                            if (fBen.BenName.ToUpper() == rsKon.GetValue("Name").ToUpper())
                            {
                                MibelixOption.MsgBox("Ein Benutzer mit diesem Namen existiert bereits!");
                                bFound = true;
                                break;
                            }
                            rsKon.MoveNext();
                        }

                        if (!bFound & UserIsLocal(fBen.BenName))
                        {
                            MibelixOption.MsgBox("Ein Benutzer mit diesem Namen existiert bereits lokal!");
                            bFound = true;
                        }
                    }
                } while (bFound);

                if (fBen.BenName != "")
                {
                    // The new ID is the highest existing ID plus one, for example 8 when the last
                    // ID is 7. mAktID is set first so zeigeBenutzer highlights the new row.
                    mAktID = clsDb.FindLastID("Benutzer") + 1;
                    rsKon.AddNew();
                    rsKon.SetLong("ID", mAktID);
                    rsKon.SetValue("Name", fBen.BenName);
                    // The new user starts with the rights currently in mRechte, which are those of
                    // whichever user was shown before.
                    rsKon.SetValue("Rechte", fBen.BenPwd + "\0" + mRechte.MakeRightString());
                    rsKon.Update();

                    if (fBen.IsLocal)
                    {
                        mLogin.UserLocal(MibelixLogin.UserMode.Hinzufuegen, ref fBen.BenName, User.DbPath);
                        mLogin.UserLocal(MibelixLogin.UserMode.Lesen, ref msLocal, "");
                    }

                    zeigeBenutzer();
                    // mRechte is unchanged, so this shows the copied rights now under the new
                    // user's name, ready to be edited.
                    this.ZeigeRechte();
                    MibelixOption.MsgBox("Der neue Benutzer wurde erfolgreich angelegt. Sie können nun die Rechte des Benutzers ändern.");
                }
            }
        }

        private void Optionen()
        {
            frmRechteOptionen iFrm = new frmRechteOptionen();
            iFrm.ShowDialog();
            
        }

        /// <summary>
        /// Lets an admin try out the selected user's rights in the running program. Pending edits
        /// are settled first, then the user must confirm with OK.
        /// </summary>
        private void RechteAnwenden()
        {
            if (CheckChanged())
            {
                if (MibelixOption.MsgBox(Global.ProgrammName + " wird nun mit den Rechten von Benutzer " + this.mBenName +
                    " gestartet." + Environment.NewLine + "Damit können Sie die Rechte testen." + Environment.NewLine + "Um den Original - Benutzer wieder zu aktivieren," +
                    " wählen Sie diesen über 'Benutzer wechseln'.", "Rechte anwenden", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    // The selected user's rights are loaded into the global rights object. The
                    // account list and the main display are rebuilt before the login switches to
                    // test mode.
                    MibelixOption.Rechte.ParseRights(mRechte.MakeRightString());
                    User.FillKonten();
                    clsAnzeige.AktualisiereAnzeige();
                    mLogin.UserLocalID = mAktID;
                    mLogin.UserLocal(MibelixLogin.UserMode.TestRechte, ref mBenName, "");
                    // UserId -1 together with the selected name marks the session as a rights
                    // test. The main window title shows this until the user is changed through
                    // 'Benutzer wechseln'.
                    User.UserId = -1;
                    User.UserName = mBenName;
                    Global.MainWin.Title = Global.ProgrammName + " -  " + User.UserName + "  -  Test der Rechte";
                    this.Close();
                }
            }
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {

            // The login helper and the local list are created here, not in the constructor. Every
            // handler that uses mLogin or msLocal relies on Loaded having run.
            mLogin = new MibelixLogin();
            mLogin.UserLocal(MibelixLogin.UserMode.Lesen, ref msLocal, "");
            mRechte = new colRechte();
            SetzeKontoIDs(mRechte);
            if (mbAdmin)
            {
                // Admins see all users and start with the first row, whose rights are loaded at
                // once.
                this.zeigeBenutzer();
                //Erste Rechte anzeigen
                if (grdBenutzer.Rows > 0)
                {
                    var lID = (int)grdBenutzer.GetRowData(0);
                    SelectBenutzer(lID);
                }
            }
            else
            {
                //Immer aktuellen Benutzer editieren nicht die Tabelle mit den Benutzern zeigen
                mAktID = mLogin.UserLocalID;
                this.grdBenutzer.Visibility = Visibility.Hidden;
                this.cmdNeu.IsEnabled = false;
                this.cmdEdit.IsEnabled = false;
                this.cmdDelete.IsEnabled = false;
                mRechte = MibelixOption.Rechte;
                this.grdRechte.IsEnabled = false;
                this.btnAlle.Visibility = Visibility.Hidden;
                this.btnKeine.Visibility = Visibility.Hidden;
                this.ZeigeRechte();
                this.tbTabelle.Text = "Rechte dieses Benutzers pro Konto:";
            }

            // Cleared last so that loading the first user never counts as an unsaved change.
            this.mReEdit = false;
        }

        private void ZeigeRechte()
        {
            bool bAlle;

            // In admin mode the title takes column 0 of the current grid row, which zeigeBenutzer
            // set to the selected user.
            if (this.mbAdmin)
                this.header.Title = "Rechte für den Benutzer " + this.grdBenutzer.GetText(this.grdBenutzer.Row, 0);
            else
                this.header.Title = "Rechte für den Benutzer " + User.UserName;

            this.chkAdmin.IsChecked = mRechte.HasRightAdmin();
            this.chkAdmin.IsEnabled = this.mbAdmin;

            this.chkKonten.IsChecked = mRechte.HasRightKonten();
            this.chkKonten.IsEnabled = this.mbAdmin;
            //zeigeGridRechte
            bAlle = true;
            // Binding the grid to mRechte shows the per-account rights. Admin and Konten are shown
            // through the two checkboxes above.
            this.grdRechte.cRechte = mRechte;
            foreach (clsRechte oRecht in mRechte.ItemList)
            {
                bAlle = oRecht.HasAll & bAlle;
            }

            this.btnAlle.IsEnabled = this.mbAdmin;
            this.btnKeine.IsEnabled = this.mbAdmin;
        }

        private void SetRights()
        {
            // Copies only the two global checkboxes into mRechte. Per-account changes are made
            // directly through the bound grid.
            mRechte.SetRight(MibelixOption.mibelixRights.Admin, this.chkAdmin.IsChecked.Value);
            mRechte.SetRight(MibelixOption.mibelixRights.Konten, this.chkKonten.IsChecked.Value);
        }

        /// <summary>
        /// Rebuilds the user grid from the Benutzer table. Rights controls are disabled first and
        /// enabled again only when at least one user exists.
        /// </summary>
        private void zeigeBenutzer()
        {
            int lRow = 0;

            this.grdBenutzer.Init(MibelixGridBase.eModus.Standard);
            this.chkKonten.IsEnabled = false;
            this.chkAdmin.IsEnabled = false;
            this.btnAlle.IsEnabled = false;
            this.btnKeine.IsEnabled = false;
            string sben, slocal;
            Db.RecordSet rsBen = new Db.RecordSet("SELECT * FROM Benutzer", User.Db);
            // A state other than 1 is treated as a failure to open the table, and the dialog
            // closes.
            if (rsBen.State() != 1)
            {
                MibelixOption.MsgBox("Fehler beim Öffnen der Benutzer-Tabelle", "Rechte");
                this.Close();
            }
            else
            {
                rsBen.MoveFirst();
                // With no users the grid is replaced by an explanatory text. Import, export, test
                // and edit/delete are disabled because no user is selected. The dirty flag is
                // cleared.
                if (rsBen.EOF)
                {
                    tbBenutzerLeer.Text = "Es ist noch kein Benutzer mit eingeschränkten Rechten vorhanden."
                                                                         + Environment.NewLine + "Klicken Sie auf 'Neuer Benutzer', um einen Benutzer anzulegen."
                                                                         + Environment.NewLine + "Der Administrator oder Benutzer mit entsprechenden Rechten können weitere Benutzer mit eingeschränkten Rechten anlegen oder verwalten.";
                    this.tbBenutzerLeer.Visibility = Visibility.Visible;
                    this.grdBenutzer.Visibility = Visibility.Hidden;
                    this.grdUnten.Visibility = Visibility.Hidden;
                    this.mReEdit = false;
                    this.tbUnten.Button("import").IsEnabled = false;
                    this.tbUnten.Button("export").IsEnabled = false;
                    this.tbUnten.Button("rechte").Visibility = Visibility.Collapsed;
                    this.cmdEdit.IsEnabled = false;
                    this.cmdDelete.IsEnabled = false;
                }
                else
                {
                    this.tbBenutzerLeer.Visibility = Visibility.Hidden;
                    this.grdBenutzer.Visibility = Visibility.Visible;
                    this.grdUnten.Visibility = Visibility.Visible;
                    while (!rsBen.EOF)
                    {
                        sben = rsBen.GetValue("Name");
                        // The "lokal" column reads "ja" or "nein" depending on whether the name is
                        // in msLocal.
                        if (UserIsLocal(sben))
                            slocal = "ja";
                        else
                            slocal = "nein";

                        clsGrid.AddGridRow(grdBenutzer, sben, slocal);
                        // Each row keeps the user ID as row data. Clicks and Loaded read it to
                        // select a user.
                        grdBenutzer.SetRowData(grdBenutzer.Rows - 1, rsBen.GetLong("ID"));
                        // Remembers the row of the current user. If mAktID matches no row, lRow
                        // stays 0 and the first row is selected.
                        if (rsBen.GetLong("ID") == mAktID)
                        {
                            lRow = grdBenutzer.Rows - 1;
                        }

                        rsBen.MoveNext();
                    }

                    // jetzt setzen - ist jetzt schneller
                    this.grdBenutzer.SetItemSource(false);

                    this.btnAlle.IsEnabled = true;
                    this.btnKeine.IsEnabled = true;
                    this.chkAdmin.IsEnabled = true;
                    this.chkKonten.IsEnabled = true;
                    this.tbUnten.Button("import").IsEnabled = true;
                    this.tbUnten.Button("export").IsEnabled = true;
                    this.tbUnten.Button("rechte").Visibility = Visibility.Visible;
                    this.cmdEdit.IsEnabled = true;
                    this.cmdDelete.IsEnabled = true;
                    grdBenutzer.Row = lRow;

                }
            }
        }

        /// <summary>
        /// Loads the Benutzer row with this ID into rsBen and records its name in mBenName. Returns
        /// false for IDs of zero or below and for unknown IDs. In those cases mBenName keeps its
        /// earlier value.
        /// </summary>
        private bool sucheBenutzer(int ID, ref Db.RecordSet rsBen)
        {
            if (ID > 0)
            {
                rsBen = new Db.RecordSet("SELECT * FROM Benutzer WHERE ID = " + ID, User.Db);
                rsBen.MoveFirst();
                if (!rsBen.EOF)
                {
                    mBenName = rsBen.GetValue("Name");
                    return true;
                }
            }
            return false;
        }

        private string SplitPwdAndRechte(string pwdandrechte, ref string Rechte)
        {
            // Stored value is password, a NUL character, then the rights string. With no
            // separator, "" is returned and Rechte keeps its prior value,
            // so callers must pass a preset default.
            int n = pwdandrechte.IndexOf('\0');
            // Example: "pw\0R" gives "pw" as the result and sets Rechte to "R".
            if (n >= 0)
            {
                Rechte = pwdandrechte.Substring(n + 1);
                return pwdandrechte.Substring(0, n);
            }
            return "";
        }

        /// <summary>
        /// Saves the displayed rights for user mAktID and keeps the stored password. Example: a
        /// stored "geheim\0old" becomes "geheim\0" plus the new rights string.
        /// </summary>
        private void SaveRights()
        {
            string sPass;
            Db.RecordSet rsBen = null;
            if (sucheBenutzer(mAktID, ref rsBen))
            {
                // The checkbox states must go into mRechte before the string is built, or Admin
                // and Konten changes would be lost.
                SetRights();
                string sRights = "";
                sPass = SplitPwdAndRechte(rsBen.GetValue("Rechte"), ref sRights);
                sRights = mRechte.MakeRightString();
                rsBen.SetValue("Rechte", sPass + "\0" + sRights);
                rsBen.Update();
                this.mReEdit = false;
            }
        }

        /// <summary>
        /// Returns true when the caller may go on. Yes saves and No discards by clearing mReEdit.
        /// Cancel returns false so the caller stops. With no changes it returns true without
        /// asking.
        /// </summary>
        private bool CheckChanged()
        {
            if (mReEdit || grdRechte.IsChanged)
            {
                MessageBoxResult result = MibelixOption.MsgBox("Die Rechte des Benutzers " + mBenName + " wurden geändert.\nMöchten Sie die Änderungen übernehmen?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    SaveRights();
                    return true;
                }
                else if (result == MessageBoxResult.No)
                {
                    mReEdit = false;
                    return true;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Attaches the database account ID to each rights entry by passing each account's BLZ,
        /// account number and subaccount to SetKontoID, in order of Nr.
        /// </summary>
        private void SetzeKontoIDs(colRechte Rechte)
        {
            var rsKon = new Db.RecordSet("SELECT * FROM Konten ORDER BY Nr", User.Db);
            rsKon.MoveFirst();
            while (!rsKon.EOF)
            {
                string sBlz = rsKon.GetValue("BLZ_Konto");
                string sKonto = rsKon.GetValue("KontoNummer");
                string sUKonto = rsKon.GetValue("UnterKonto");
                int lKontoID = rsKon.GetLong("ID");
                Rechte.SetKontoID(lKontoID, sBlz, sKonto, sUKonto, true);
                rsKon.MoveNext();
            }
            rsKon.Close();
            rsKon = null;
        }

        /// <summary>
        /// Order matters: parse first, then attach IDs, so AddKontoName can find existing entries
        /// by ID and create entries only for the accounts that have none.
        /// </summary>
        private void ParseRights(string s)
        {
            // Rechte neuer Benutzer neu anlegen für fehlende Konten
            mRechte.ParseRights(s);
            //IDs hinzufügen
            SetzeKontoIDs(mRechte);
            //neue Konten hinzufügen
            AddKontoName();
        }

        private void AddKontoName()
        {
            var rsKon = new Db.RecordSet("SELECT * FROM Konten ORDER BY Nr", User.Db);
            // Every account without a rights entry gets a new one. Each flag is taken from the
            // default rights for new accounts through HasRightNeue.
            while (!rsKon.EOF)
            {
                var lId = rsKon.GetLong("ID");
                clsRechte oRechte = mRechte.ItemByKontoID(lId);
                if (oRechte == null)
                {
                    oRechte = new clsRechte();
                    //Neue Konten verursachen Laufzeitfehler, da in der Tabelle Rechte die Einträge fehlen.
                    //Bisher wurden alle Rechts nachträglich per TRUE gesetzt. Durch die neuen Prüfungen ist das nicht ganz korrekt.
                    //Ziel ist es die Konten so anzeigen als Hätte der Benutzer Rechte auf alle Konten(ob diese dann noch umgesetzt werden, ist eine andere Frage)

                    oRechte.Abrufen = mRechte.HasRightNeue(MibelixOption.mibelixRights.Abrufen);
                    oRechte.Buchen = mRechte.HasRightNeue(MibelixOption.mibelixRights.Buchen);
                    oRechte.Saldo = mRechte.HasRightNeue(MibelixOption.mibelixRights.Saldo);
                    oRechte.Senden = mRechte.HasRightNeue(MibelixOption.mibelixRights.Senden);
                    oRechte.Sichtbar = mRechte.HasRightNeue(MibelixOption.mibelixRights.Sichtbar);
                    oRechte.Umsatz = mRechte.HasRightNeue(MibelixOption.mibelixRights.Umsatz);

                    oRechte.Konto = rsKon.GetValue("Kontonummer");
                    oRechte.BLZ = rsKon.GetValue("BLZ_Konto");
                    oRechte.KontoID = lId;
                    mRechte.Add(oRechte);
                }
                // The display name is set for both new and existing entries, because neither the
                // parsed string nor SetKontoIDs supplies it.
                oRechte.KontoName = rsKon.GetValue("Kontoname");
                rsKon.MoveNext();
            }
        }

        private bool UserIsLocal(string sUser)
        {
            // Names are tab-delimited, so both tabs must match. "\tAnnabel\t" does not count as a
            // match for "Anna". The check is case-sensitive.
            if (msLocal.Contains("\t" + sUser + "\t"))
                return true;
            return false;
        }

        private void grdBenutzer_GridClicked(int Row, int ID)
        {
            // The preview handler below has already run CheckChanged and could cancel the click.
            SelectBenutzer(ID);
        }

        private void SelectBenutzer(int ID)
        {
            Db.RecordSet rsBen = null;
            if (sucheBenutzer(ID, ref rsBen))
            {
                mAktID = ID;
                string sRights = "";
                // Only the rights part is used here. If it is empty, the previous user's rights
                // stay displayed while mAktID already points to the new user.
                SplitPwdAndRechte(rsBen.GetValue("Rechte"), ref sRights);
                if (sRights != "")
                {
                    this.ParseRights(sRights);
                    this.ZeigeRechte();
                }
            }
        }

        /// <summary>
        /// Entry point for rights management. It needs the Modules_BenutzerRechte permission, and
        /// the database must have a password or be demo data.
        /// </summary>
        public static void DoRechteVerwaltung()
        {
            //Fehlerkorrektur: F260 Beim Vergeben von Rechten muss ein Passwort gesetzt sein.
            //Rechte vergeben ohne Passwort ist unsinnig.
            if(MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Modules_BenutzerRechte, true))
            {
                bool bAgain;
                // Without a password the user may set one. Answering Yes runs User.Edit and then
                // the check again, so the prompt repeats until a password exists or the answer is
                // No.
                do
                {
                    bAgain = false;
                    if (User.HasPassword || User.IsDemoDaten)
                    {
                        // The usage counter is increased only when the dialog actually opens.
                        // After it closes, the current page and the display are refreshed to match
                        // any rights changes.
                        clsCounter.AddFuncCount("REC");
                        frmRechte fRec = new frmRechte();
                        fRec.ShowDialog();
                        Global.CurrentPage.Aktualisiere();
                        clsAnzeige.AktualisiereAnzeige();
                    }
                    else
                    {
                        if (MibelixOption.MsgBox("Sie können Rechte für diese Datenbank nur vergeben, wenn es ein Passwort für diese Datenbank gibt.\nMöchten Sie nun ein Passwort vergeben?",
                                             MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            User.Edit();
                            bAgain = true;
                        }
                    }
                } while (bAgain);

            }
        }




        private void grdBenutzer_PreviewGridClicked(int Row, int ID, ref bool Cancel)
        {
            // Vetoes the row change when the user cancels the unsaved-changes prompt. Yes or No
            // lets the new user be selected.
            if (!CheckChanged())
            {
                Cancel = true;
            }
            else
                Cancel = false;
        }

        private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
        {
            mLogin = null;
        }


        /// <summary>
        /// Aufruf aus Option, wenn ein neuer Benutzer angelegt ist.
        /// Sofort Benutzer weiter anlegen?
        /// </summary>
        /// <param name="BenName">Benutzer, der gefunden oder geändert werden soll</param>
        /// <returns>True, wenn Benutzername geändert wurde</returns>
        public bool EditUser(string BenName)
        {
            string sRights = "";
            // Single quotes in the name are doubled so it stays inside the SQL string literal. A
            // null name is looked up as an empty name.
            Db.RecordSet rsBen = new Db.RecordSet("SELECT * FROM Benutzer WHERE Name = '" + (BenName ?? "").Replace("'", "''") + "'", User.Db);
            if (rsBen.EOF)
            {
                MessageBox.Show("Benutzer mit Namen " + BenName + " nicht gefunden.", "Rechte.EditUser");
            }
            else
            {
                frmRechteNeu fBen = new frmRechteNeu(frmRechteNeu.formModus.EditByUser);

                fBen.BenName = BenName;
                fBen.BenPwd = SplitPwdAndRechte(rsBen.GetValue("Rechte"), ref sRights);
                fBen.Title = "eingeschränkten Benutzer ändern";
                fBen.ShowDialog();
                if (fBen.BenName != "")
                {
                    rsBen.SetValue("Name", fBen.BenName);
                    // The stored rights string is written back unchanged. Only the name and
                    // password can change here.
                    rsBen.SetValue("Rechte", fBen.BenPwd + "\0" + sRights);
                    rsBen.Update();
                    // After a rename the old name is passed to Ersetzen and the new name is added
                    // with the current database path. The session's UserName follows the new name.
                    // Only this path returns true.
                    if (fBen.BenName != BenName)
                    {
                        MibelixLogin mLogin1 = new MibelixLogin();
                        mLogin1.UserLocal(MibelixLogin.UserMode.Ersetzen, ref BenName, "");
                        mLogin1.UserLocal(MibelixLogin.UserMode.Hinzufuegen, ref fBen.BenName, User.DbPath);
                        User.UserName = fBen.BenName;
                        mLogin1 = null;
                        return true;
                    }
                }
            }
            return false;
        }

        private void BtnKeine_Click(object sender, RoutedEventArgs e)
        {
            // Clears every right on every account. The result stays in memory, marked dirty, until
            // CheckChanged saves it.
            if (mbAdmin)
            {
                mReEdit = true;
                foreach (var item in mRechte.ItemList)
                {
                    item.SetAll(false);
                }
                this.ZeigeRechte();
            }
        }

        private void BtnAlle_Click(object sender, RoutedEventArgs e)
        {
            // Grants every right on every account, marked dirty but not saved until CheckChanged
            // or SaveRights.
            if (this.mbAdmin)
            {
                this.mReEdit = true;
                foreach (var item in mRechte.ItemList)
                {
                    item.SetAll(true);
                }
                this.ZeigeRechte();
            }
        }
    }
}
