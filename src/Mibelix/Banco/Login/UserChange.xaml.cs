/*
 * Window for switching to another stored user or, with DeleteUser set, deleting one. The combo box
 * is filled from one of two user lists, and each selection change re-evaluates the chosen user's
 * database. It shows the password box only when that database has a password and disables OK when
 * the file is missing. OK then runs Delete or Login depending on DeleteUser; both demand a
 * password only if the box is visible and set User to the chosen entry, while Cancel sets User to
 * null.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.Login
{
    public partial class UserChange : Window
    {
        /// <summary>
        /// Read by cmdOk_Click to choose Delete over Login, and by ShowSelectedUser to keep OK
        /// enabled for users whose database file is missing, so such users can still be deleted.
        /// </summary>
        public bool DeleteUser = false;
        public bool ShowNewUser = false;
        public UserData User { get; set; }
        #region INITIALIZE

        public UserChange(bool fromDemo)
        {
            InitializeComponent();
            // Owner is taken from Global.Owner once, here, so it must be set before this window is
            // created.
            Owner = Global.Owner;
            ShowUsers(fromDemo);
            Procs.CommRegState();
            lblHeader.Content = Procs.CommRegDaten;
        }


        private void ShowUsers(bool fromDemo)
        {
            try
            {
                ShowNewUser = false;
                UserData Active = null;

                UserList.FillWechselList();
                cboUser.ItemsSource = null;
                // fromDemo shows the full UserList.Items; otherwise the WechselList filled just
                // above is shown.
                if (fromDemo) cboUser.ItemsSource= UserList.Items; else cboUser.ItemsSource = UserList.WechselList;

                // If several entries are marked active the last one wins; with none, the first
                // entry is selected.
                foreach (UserData usr in cboUser.ItemsSource)
                {
                    if (usr.Aktiv)
                    {
                        Active = usr;
                    }
                }

                if (Active != null) cboUser.SelectedItem = Active;
                else cboUser.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MiveMex.ShowUser");
            }

        }
        #endregion


        private void cboUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSelectedUser();
            // Clearing the box after a switch keeps a password typed for the previous user from
            // being submitted for the new one.
            txtPwd.Password = "";
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            if (DeleteUser)
            {
                Delete();
            }
            else
            {
                Login();
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            User = null;
            Close();
        }

        private void PasswordExists(UserData usr, bool ADO)
        {

            bool Exists = Procs.PasswordExists(usr);
            if (Exists)
            {
                lblPwd.Visibility = Visibility.Visible;
                txtPwd.Visibility = Visibility.Visible;
                txtPwd.IsEnabled = true;
                // HasPassword is stored on the list item itself, so it stays on that entry after
                // the selection moves on.
                usr.HasPassword = true;
            }
            else
            {
                lblPwd.Visibility = Visibility.Hidden;
                txtPwd.Visibility = Visibility.Hidden;
                usr.HasPassword = false;
            }
        }

        private bool OpenDB(Db.Connection db, string path, string pwd1, string pwd2)
        {
            bool bRetval = false;
            
            if (db != null) db.Close();

            db = new Db.Connection(path, pwd1);

            switch (db.State())
            {
                case Db.Connection.States.DbActive:
                    return true;

                case Db.Connection.States.DbClosed:
                    break;

                case Db.Connection.States.DbError:
                case Db.Connection.States.DbNotExists:
                    return false;
            }

            return bRetval;
        }
        private void ShowSelectedUser()
        {
            UserData usr = (UserData) cboUser.SelectedItem;
            if (usr == null) return;

            cmdOk.IsEnabled = true;

            // A missing file skips the password query entirely and shows the path in lblHinweis
            // instead.
            if (File.Exists(usr.DbPath))
            {
                lblHinweis.Visibility = Visibility.Hidden;

                if (Procs.IsSqliteDB(usr.DbPath))
                {
                    PasswordExists(usr, false);
                }
                else
                {
                    PasswordExists(usr, true);
                }
                // lblUser is shown only for users with Eingeschr set whose database exists.
                if (usr.Eingeschr) lblUser.Visibility = Visibility.Visible; else lblUser.Visibility = Visibility.Hidden;
            }
            else
            {
                if (!DeleteUser)
                {
                    cmdOk.IsEnabled = false;
                }
                lblPwd.Visibility = Visibility.Hidden;
                txtPwd.Visibility = Visibility.Hidden;
                lblHinweis.Visibility = Visibility.Visible;
                lblHinweis.Text = "Datenbank nicht gefunden:\n" + usr.DbPath;
                lblUser.Visibility = Visibility.Hidden;
            }
        }
        private void Login()
        {
            UserData usr = (UserData)cboUser.SelectedItem;

            // The box's visibility, set by the last ShowSelectedUser, decides whether a password
            // is demanded; a user whose database has no password logs in with OK alone.
            if (txtPwd.Visibility == Visibility.Visible)
            {
                if (txtPwd.Password.Length == 0)
                {
                    MessageBox.Show("Bitte geben Sie das Passwort ein", "Passwort");
                    txtPwd.Focus();
                    return;
                }
                // CheckPassword takes the user by ref; User below is read from the combo box again
                // rather than taken from usr.
                if (!Procs.CheckPassword(ref usr, txtPwd.Password))
                {
                    MessageBox.Show("Das eingegebene Passwort ist falsch", "Passwort");
                    txtPwd.Password = "";
                    txtPwd.Focus();
                    return;
                }
            }

            User = (UserData)cboUser.SelectedItem;
            // An already active user is left as is; otherwise UserList.SetAktiv marks the new
            // choice before the window closes.
            if (!User.Aktiv) UserList.SetAktiv(User);
            
            Close();

        }
        private void Delete()
        {
            UserData usr = (UserData)cboUser.SelectedItem;

            // The active user cannot be deleted from this window; the message tells the user to
            // restart and use the login window instead.
            if (usr.Aktiv)
            {
                MessageBox.Show("Der aktuelle Benutzer kann hier nicht gelöscht werden.\n" +
                    "Um diesen zu löschen beenden Sie MIBELIX-BanCo und starten Sie es neu. Wählen Sie dann im Anmelde-Fenster ...");
                return;
            }

            if (txtPwd.Visibility == Visibility.Visible)
            {
                if (txtPwd.Password.Length == 0)
                {
                    MessageBox.Show("Bitte geben Sie das Passwort ein", "Passwort");
                    return;
                }
                if (!Procs.CheckPassword(ref usr, txtPwd.Password))
                {
                    MessageBox.Show("Das eingegebene Passwort ist falsch", "Passwort");
                    return;
                }
            }
            
            // User is set before the confirmation, so answering No leaves User pointing at the
            // selection while the window stays open.
            User = (UserData)cboUser.SelectedItem;

            if (MessageBox.Show("Möchten Sie den Benutzer " + usr.UserName + " wirklich löschen?", "Benutzer löschen",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                UserList.Delete(User.UserID);

                // The database file is offered for deletion only for users without Eingeschr set
                // and only if it exists; the user entry is already gone whatever the answer.
                if (!User.Eingeschr && File.Exists(User.DbPath))
                {
                    if (MessageBox.Show("Möchten Sie auch die zugehörige Datenbank\n" + User.DbPath +
                    "\nmit allen Daten (Konten, Umsätze) dieses Benutzers löschen?",
                    "Benutzer löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        File.Delete(User.DbPath);
                    }
                }
                Close();
            }

        }




   }
}
