/*
 * A wizard page that collects a user name, a password and two file paths, then creates the new
 * user's database. The constructor fills in the next ID and the default paths from UserList.
 * Plausi checks the inputs in order and stops at the first failure with a message and focus on the
 * field. It then deletes an existing database if the user confirms and calls NeueDatenbank. The
 * return value is mDbOk, which NeueDatenbank sets true only after the template copy, the password
 * change and the user registration all succeed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Login
{
  /// <summary>
  /// Interaction logic for UserDat.xaml
  /// </summary>
  public partial class UserDat : MibelixWizardPage
  {
    /// <summary>
    /// Fixed when the page is constructed, as one above the highest existing ID. For example, a
    /// MaxID of 3 gives 4.
    /// </summary>
    private int mUserID = 0;
    /// <summary>
    /// Cleared at the start of NeueDatenbank and set only on success. Plausi returns it as the
    /// page's result.
    /// </summary>
    private bool mDbOk = false;

    public UserDat()
    {
      InitializeComponent();
      this.mUserID = UserList.MaxID+1;
      txtDb.Text  = UserList.NextDbName;
      txtOpt.Text = UserList.NextIniName;
    }
    public Grid GetGrid()
    {
      return grd;
    }
    public override bool OnLoad()
    {
      return true;
    }

    public override bool Plausi()
    {
      if(String.IsNullOrWhiteSpace(txtUser.Text))
      {
        MessageBox.Show("Bitte geben Sie einen Benutzernamen ein.", "Neuer Benutzer");
        txtUser.Focus();
        return false;
      }
      if(UserList.Exists(txtUser.Text))
      {
        MessageBox.Show("Ein Benutzer mit diesem Namen existiert bereits.", "Neuer Benutzer");
        txtUser.Focus();
        return false;
      }
      if(txtPwd.Password!=txtPwd2.Password)
      {
        MessageBox.Show("Die eingegebenen Passwörter sind nicht identisch!", "Neuer Benutzer");
        txtPwd.Focus();
        return false;
      }
      // Reached only when both password boxes match. Answering Yes returns to the password box;
      // answering No accepts the empty password.
      if(String.IsNullOrWhiteSpace(txtPwd.Password))
      {
        if(MessageBox.Show("ACHTUNG: Wenn Sie kein Passwort für Ihre Datenbank vergeben, dann kann diese Datenbank von jedem geöffnet werden, der Zugriff auf Ihren PC hat!\nAußerdem können Sie zu Ihrer eigenen Sicherheit in einer Datenbank ohne Passwort keine PIN oder TANs speichern.\nMöchten Sie jetzt ein Passwort vergeben?", "Sicherheits-Warnung", MessageBoxButton.YesNo, MessageBoxImage.Warning)==MessageBoxResult.Yes)
        {
          txtPwd.Focus();
          return false;
        }
      }
      // A bare name such as HbDat001.alfdb8 passes this check. However, Path.GetDirectoryName then
      // yields an empty string, for which Directory.Exists returns false, so the next check
      // effectively requires a full path.
      if(String.IsNullOrWhiteSpace(txtDb.Text) || txtDb.Text.Length<6 || !txtDb.Text.EndsWith(".alfdb8"))
      {
        MessageBox.Show("Bitte wählen Sie einen gültigen Dateinamen - z.B. HbDat001.alfdb8", "Neuer Benutzer");
        txtDb.Focus();
        return false;
      }
      if(!Directory.Exists(Path.GetDirectoryName(txtDb.Text)))
      {
        MessageBox.Show("Das gewählte Verzeichnis für die Datenbank existiert nicht.", "Neuer Benutzer");
        txtDb.Focus();
        return false;
      }
      // The options file is checked only for an existing folder, not for its extension.
      if(!Directory.Exists(Path.GetDirectoryName(txtOpt.Text)))
      {
        MessageBox.Show("Das gewählte Verzeichnis für die Einstellungen existiert nicht.", "Neuer Benutzer");
        txtOpt.Focus();
        return false;
      }
      // Answering No expands expPaths so the path box is visible. Answering Yes deletes the file
      // now, because the File.Copy in NeueDatenbank does not overwrite and would throw if the
      // target existed.
      if(File.Exists(txtDb.Text))
      {
        if(MessageBox.Show("Diese Datenbank existiert bereits. Möchten Sie diese überschreiben?", "Neuer Benutzer", MessageBoxButton.YesNo, MessageBoxImage.Question)==MessageBoxResult.No)
        {
          expPaths.IsExpanded=true;
          txtDb.Focus();
          return false;
        }
        File.Delete(txtDb.Text);
      }
      this.NeueDatenbank();
      return this.mDbOk;
    }

    private void txtUserPwd_PasswordChanged(object sender, RoutedEventArgs e)
    {

    }
    private void NeueDatenbank()
    {
      this.mDbOk=false;
      // The template path is formed by appending the file name straight onto the AppFolderPath
      // setting, so that setting has to end with a path separator.
      var dbEmpty=MibelixOption.GetSetting(MibelixOption.mibelixSettings.AppFolderPath)+"HbLeer.new";
      if(!File.Exists(dbEmpty))
      {
        MessageBox.Show("Leere Datenbank-Datei existiert nicht. Bitte installieren Sie MIBELIX-BanCo neu.", "Neue Datenbank", MessageBoxButton.OK, MessageBoxImage.Stop);
        return;
      }
      // Exceptions from the copy are not caught here and propagate out of Plausi.
      File.Copy(dbEmpty, txtDb.Text);
      // If the password change fails, the user is not added and mDbOk stays false, so Plausi keeps
      // the wizard on this page.
      if(Procs.ChangePassword(txtDb.Text, txtPwd.Password, chkPwdReset.IsChecked.Value, txtUser.Text))
      {
        // The user is registered with the ID fixed at construction, the trimmed name and both
        // paths.
        Procs.AddUser(this.mUserID, txtUser.Text.Trim(), txtDb.Text, txtOpt.Text);
        this.mDbOk=true;
      }
    }
    private void cmdDb_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The dialog opens at the current folder and file name. The text box changes only if the
        // user confirms, and any exception is shown as a message.
        Microsoft.Win32.SaveFileDialog dlgCSV=new Microsoft.Win32.SaveFileDialog();
        dlgCSV.DefaultExt=".alfdb8";
        dlgCSV.Filter="MIBELIX-BanCo 8 Datenbank (.alfdb8)|*.alfdb8";
        dlgCSV.InitialDirectory=Path.GetDirectoryName(txtDb.Text);
        dlgCSV.FileName        =Path.GetFileName(this.txtDb.Text);
        var result=dlgCSV.ShowDialog();
        if(result==true)
        {
          var pfad=dlgCSV.FileName;
          txtDb.Text=pfad;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Login.NeuUser.Db_Click");
      }
    }
    private void cmdOpt_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Same pattern as cmdDb_Click, applied to the options file path.
        Microsoft.Win32.SaveFileDialog dlgCSV=new Microsoft.Win32.SaveFileDialog();
        dlgCSV.DefaultExt=".aop8";
        dlgCSV.Filter="MIBELIX-BanCo 8 Optionendatei (.aop8)|*.aop8";
        dlgCSV.InitialDirectory=Path.GetDirectoryName(txtOpt.Text);
        dlgCSV.FileName        =Path.GetFileName(this.txtOpt.Text);
        var b=dlgCSV.ShowDialog().Value;
        if(b==true)
        {
          var pfad=dlgCSV.FileName;
          txtOpt.Text=pfad;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "Login.NeuUser.IniEdit_Click");
      }
    }
  }
}
