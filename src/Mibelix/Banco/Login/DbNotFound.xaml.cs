/*
 * Dialog shown when a user's database file is missing or, with the constructor flag set,
 * defective. The caller must assign User before the window loads, because Window_Loaded builds the
 * message from it. Choosing a new file checks its password if one exists, passes the path through
 * Procs.CheckIsOldDb, writes the accepted path into the user's stored record and sets Result.
 * Deleting removes the user from the list and sets Deleted, and cancelling clears User.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using System;
using System.IO;

using Mibelix.Banco.Option;
using Mibelix.Banco.Login;

namespace Mibelix.Banco.Login
{
    /// <summary>
    /// Interaktionslogik für DbNotFound.xaml
    /// </summary>

    public partial class DbNotFound : Window
    {

        /// <summary>
        /// true selects the "defective or invalid" wording in Window_Loaded instead of "not found".
        /// </summary>
        public DbNotFound(bool DbDefekt)
        {
            InitializeComponent();
            mbDbDefekt = DbDefekt;
        }
        public UserData User { get; set; }

        public bool Deleted { get; set; }

        public bool Result { get; set; }

        private bool mbDbDefekt = false;

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves Result and Deleted unchanged and only clears User.
            User = null;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (mbDbDefekt)     
                tbTitel.Text = "Für den Benutzer \"" + User.UserName + "\" ist die Datenbank\n\n" + User.DbPath
                + "\n\ndefekt oder ungültig. Bitte wählen Sie, was Sie tun möchten:";
            else                
                tbTitel.Text = "Für den Benutzer \"" + User.UserName + "\" wurde die Datenbank\n\n" + User.DbPath
                + "\n\nnicht gefunden. Bitte wählen Sie, was Sie tun möchten:";
        }

        private void cmdEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                OpenFileDialog Dialog = new OpenFileDialog();
                Dialog.DefaultExt = ".alfdb8";
                Dialog.Filter = "MIBELIX-BanCo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8|MIBELIX-BanCo 7 Datenbank (.alfdb7)|*.alfdb7;*.alfsql7|Alle Dateien (*.*)|*.*";

                // The old file's folder becomes the starting directory only while that folder
                // still exists.
                if (Directory.Exists(Path.GetDirectoryName(User.DbPath))) Dialog.InitialDirectory = Path.GetDirectoryName(User.DbPath);
                Dialog.Title = "Datenbank wählen";

                bool? ret = Dialog.ShowDialog();
                if (ret ==true)
                {
                    // A temporary UserData carrying only the chosen path is used for the password
                    // check, so the current User is untouched if the password is wrong.
                    UserData myUser = new UserData();
                    myUser.DbPath = Dialog.FileName;

                    if (Procs.PasswordExists(myUser))
                    {
                        string pwd = "";

                        if (!Procs.GetAndCheckPwd(ref myUser, ref pwd))
                        {
                            MessageBox.Show("Das eingegebene Passwort ist falsch.");
                            return;
                        }
                    }

                   

                    string sPath = Dialog.FileName;

                    // CheckIsOldDb takes the path by ref and may change it; only the returned path
                    // is stored, and a false result leaves the dialog open with nothing saved.
                    if (Procs.CheckIsOldDb(ref sPath, 0))
                    {
                        User.DbPath = sPath;
                        Result = true;

                        SaveUser();

                        Close();
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DbEdit_Click");
            }
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie diesen Benutzer wirklich löschen?", "Benutzer löschen",
            MessageBoxButton.YesNo, MessageBoxImage.Question, 
            MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // The entry is removed right after confirmation; Deleted marks this outcome while
                // Result stays false.
                Login.UserList.Delete(User.UserID);
                Deleted = true;
                Result = false;
                Close();
            }
        }
        /// <summary>
        /// Writes User.DbPath into the user's stored record as a path relative to the program
        /// folder. It returns false when the file is missing or an exception occurs, and true
        /// otherwise, including when FindUser returns no record.
        /// </summary>
        private bool SaveUser()
        {
            try
            {
                if (!File.Exists(User.DbPath))
                {
                    MessageBox.Show("Datenbank-Datei existiert nicht");

                    return false;
                }

                string userFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.UserPath) + "Userdat8.udb";

                Db.Connection cnn = null;
                // cnn starts null and is passed by ref; it and the record set are closed only in
                // the branch where a record came back.
                Db.RecordSet rs = Procs.FindUser(ref cnn, User.UserID);
                string path = MibelixOption.GetSetting(MibelixOption.mibelixSettings.ExePath);

                if (rs != null)
                {
                    rs.SetValue("Pfad", MibelixOption.GetRelativePath(User.DbPath, path));
                    rs.Update();
                    rs.Close();
                    cnn.Close();
                }

                return true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DbNotFound.SaveUser");
                return false;
            }

        }
    }
}
