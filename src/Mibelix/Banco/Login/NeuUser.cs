/*
 * A wizard page offering three option buttons: new user, old data, or a backup. Checking an option
 * makes the owning Wizard rebuild the pages that follow. Plausi acts only for optBak. It runs a
 * restore dialog on the next database name, then adds the Pfade page, trims the later pages, or
 * blocks progress. Init must run before any handler fires, because the handlers call Wiz without a
 * null check.
 */
using Mibelix;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Login;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Login
{
  /// <summary>
  /// Interaction logic for NeuUser.xaml
  /// </summary>
  public partial class NeuUser : MibelixWizardPage
  {
    public NeuUser()
    {
      InitializeComponent();
    }
    public void Init(Wizard wiz)
    {
      Wiz=wiz;
      // Setting IsChecked raises optNeu_Checked if the button was not already checked, so Wiz has
      // to be assigned first.
      optNeu.IsChecked=true;
    }
    public Grid GetGrid ()
    {
      return grd;
    }
    public override bool OnLoad()
    {
      return true;
    }
    public override bool Plausi()
    {
      if (optBak.IsChecked.Value)
      {
        string s = UserList.NextDbName;
        // The name is kept in UserList so that the same value is read back below when the Pfade
        // page is added.
        UserList.DbFileBackup = s;
        MibelixBackup mibelixBackup = new MibelixBackup(eModus.Restore, s);
        mibelixBackup.ShowDialog();
        // Result is read after ShowDialog returns and before Close. A result of 1 or 2 lets the
        // wizard move on; any other value keeps the user on this page.
        int nResult = mibelixBackup.Result;
        mibelixBackup.Close();
        if (nResult == 1)
        {
          this.Wiz.ShowTabsBackupDb(UserList.DbFileBackup);
          return true;
        }
        if (nResult == 2)
        {
          this.Wiz.RemoveAllAfterCurrent();
          return true;
        }
        return false;
      }
      return true;
    }

    public Wizard Wiz { get; set; }

    private void optAlt_Checked(object sender, RoutedEventArgs e)
    {
      Wiz.ShowTabsAlteDaten();
    }

    private void optNeu_Checked(object sender, RoutedEventArgs e)
    {
      Wiz.ShowTabsNeuUser();
    }

    private void optBak_Checked(object sender, RoutedEventArgs e)
    {
      Wiz.ShowTabsBackupDb(UserList.NextDbName);
    }
  }
}
