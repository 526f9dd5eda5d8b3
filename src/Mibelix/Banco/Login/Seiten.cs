/*
 * Three pages of the first-start wizard. Start offers three ways to begin and, once Init has
 * handed it the Wizard, turns each checked option into a call that makes the wizard show the
 * matching tabs. Pfade takes a new user name, an existing database and a settings file path,
 * checks them in Plausi and registers the user through Procs.AddUser. Users only displays the
 * UserData assigned to it. Init must run before Start or Pfade is used: Start's handlers do
 * nothing without the wizard, and Pfade needs UserList filled so that its name check and new ID
 * see the current users.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Login
{
    /// <summary>Erste Seite beim ersten Start: Musterkunde, neue Datenbank oder vorhandene Daten</summary>
    public class Start : MibelixWizardPage
    {
        public RadioButton optDemo = new RadioButton { Content = "Mit Musterdaten ansehen (Musterkunde)", Margin = new Thickness(0, 5, 0, 5) };
        public RadioButton optNeu = new RadioButton { Content = "Neuen Benutzer mit neuer Datenbank anlegen", Margin = new Thickness(0, 5, 0, 5) };
        public RadioButton optAlt = new RadioButton { Content = "Vorhandene Daten verwenden, Datensicherung oder Umzug von einem anderen PC", Margin = new Thickness(0, 5, 0, 5) };
        Wizard Wiz;

        public Start()
        {
            var sp = new StackPanel { Margin = new Thickness(10) };
            sp.Children.Add(new TextBlock { Text = "Willkommen bei " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.ProgName) + ". Wie möchten Sie beginnen?", Margin = new Thickness(0, 0, 0, 10) });
            sp.Children.Add(optNeu);
            sp.Children.Add(optAlt);
            sp.Children.Add(optDemo);
            Content = new Grid { Children = { sp } };
            // Options checked before Init has set Wiz are ignored; the handlers only forward the
            // choice once the wizard is known.
            optDemo.Checked += (o, e) => { if (Wiz != null) Wiz.ShowTabsDemoDaten(); };
            optNeu.Checked += (o, e) => { if (Wiz != null) Wiz.ShowTabsFirstUser(); };
            optAlt.Checked += (o, e) => { if (Wiz != null) Wiz.ShowTabsFirstUmzugOderAlt(); };
        }

        public void Init(Wizard wiz)
        {
            Wiz = wiz;
            // Wiz is assigned first so that checking optNeu raises Checked with the wizard in
            // place and shows the new-user tabs; WPF raises Checked only on a change, so a second
            // Init with optNeu still checked does not call ShowTabsFirstUser again.
            optNeu.IsChecked = true;
        }

        public override bool OnLoad() { return true; }
        public override bool Plausi() { return true; }
    }

    /// <summary>Vorhandene Datenbank (z. B. aus einer Datensicherung) einem neuen Benutzer zuordnen</summary>
    public class Pfade : MibelixWizardPage
    {
        readonly TextBox txtUser = new TextBox();
        readonly TextBox txtDb = new TextBox();
        readonly TextBox txtOpt = new TextBox();
        Wizard Wiz;

        public Pfade()
        {
            var sp = new StackPanel { Margin = new Thickness(10) };
            var cmdDb = new Button { Content = "Datenbank wählen ...", HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(0, 4, 0, 0) };
            cmdDb.Click += (o, e) =>
            {
                var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "MIBELIX-BanCo 8 Datenbank (.alfdb8)|*.alfdb8;*.alfsql8|Alle Dateien (*.*)|*.*" };
                if (dlg.ShowDialog() == true) txtDb.Text = dlg.FileName;
            };
            sp.Children.Add(new Label { Content = "Name des Benutzers" });
            sp.Children.Add(txtUser);
            sp.Children.Add(new Label { Content = "Datenbank" });
            sp.Children.Add(txtDb);
            sp.Children.Add(cmdDb);
            sp.Children.Add(new Label { Content = "Einstellungsdatei" });
            sp.Children.Add(txtOpt);
            Content = new Grid { Children = { sp } };
        }

        public void Init(Wizard wiz, bool Backup = false, string DbFile = "")
        {
            Wiz = wiz;
            // Fill runs before NextIniName is read, since that name is built from MaxID over the
            // freshly loaded list: with user IDs 1 and 3 the default becomes BanCo004.aop8 under
            // PathAppData.
            UserList.Fill();
            // DbFile is used only when Backup is true; otherwise the database field starts empty.
            txtDb.Text = Backup ? DbFile : "";
            txtOpt.Text = UserList.NextIniName;
        }

        public override bool OnLoad() { return true; }

        public override bool Plausi()
        {
            // Exists trims the name and ignores case, so " Kasse " is refused when a user KASSE
            // exists.
            if (string.IsNullOrWhiteSpace(txtUser.Text) || UserList.Exists(txtUser.Text))
            {
                MessageBox.Show("Bitte geben Sie einen neuen Benutzernamen ein.", "Vorhandene Daten");
                return false;
            }
            string db = txtDb.Text;
            // db is passed by reference, and whatever path CheckIsOldDb leaves in it is the one
            // checked for a password and stored for the user.
            if (!File.Exists(db) || !Procs.CheckIsOldDb(ref db, 0))
            {
                MessageBox.Show("Bitte wählen Sie eine vorhandene Datenbank.", "Vorhandene Daten");
                return false;
            }
            UserData usr = new UserData { DbPath = db };
            string pwd = "";
            // The password is asked only when the database has one; a wrong entry keeps the page
            // open and no user is added.
            if (Procs.PasswordExists(usr) && !Procs.GetAndCheckPwd(ref usr, ref pwd))
            {
                MessageBox.Show("Das eingegebene Passwort ist falsch.", "Vorhandene Daten");
                return false;
            }
            // The new ID is one above the largest ID in the list loaded by Init; the name is
            // stored trimmed and the settings path as typed.
            Procs.AddUser(UserList.MaxID + 1, txtUser.Text.Trim(), db, txtOpt.Text);
            return true;
        }
    }

    /// <summary>Zeigt den Benutzer, dessen Daten übernommen werden</summary>
    public class Users : MibelixWizardPage
    {
        readonly TextBlock tbUser = new TextBlock { Margin = new Thickness(10) };
        UserData mUser;

        public Users()
        {
            Content = new Grid { Children = { tbUser } };
        }

        public UserData User
        {
            get { return mUser; }
            set
            {
                mUser = value;
                // Assigning null clears the text instead of showing empty labels.
                tbUser.Text = value == null ? "" : "Benutzer: " + value.UserName + Environment.NewLine + "Datenbank: " + value.DbPath;
            }
        }

        public override bool OnLoad() { return true; }
        public override bool Plausi() { return true; }
    }
}
