/*
 * A first-user wizard page with three choices for existing data. Checking optAlt or optUmz asks
 * the Wizard to trim and rebuild the pages that follow. Plausi lets optAlt pass without any check.
 * For optUmz it runs a BegrTools backup dialog and passes only on result 1. For the remaining
 * choice it runs the same restore sequence as the NeuUser page.
 */
using Mibelix;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Wizard;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using IO = System.IO;
using System.Windows.Threading;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Login
{
  /// <summary>
  /// Interaction logic for DatenAlt.xaml
  /// </summary>
  public partial class DatenAlt : MibelixWizardPage
  {
    public DatenAlt()
    {
      InitializeComponent();
    }
    public void Init(Wizard wiz)
    {
      Wiz=wiz;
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
      // The old-data path needs no check here, because its Pfade page was already added when the
      // option was checked.
      if (optAlt.IsChecked.Value)
      {
        return true;
      }
      if (optUmz.IsChecked.Value)
      {
        MibelixBackup mibelixBackup = new MibelixBackup(eModus.BegrTools);
        mibelixBackup.ShowDialog();
        int nResult = mibelixBackup.Result;
        mibelixBackup.Close();
        if (nResult == 1)
        {
          return true;
        }
      }
      else
      {
        // Same sequence as NeuUser.Plausi: restore into the next database name, then add the Pfade
        // page on result 1 or trim the later pages on result 2.
        string s = UserList.NextDbName;
        UserList.DbFileBackup = s;
        MibelixBackup mibelixBackup = new MibelixBackup(eModus.Restore, s);
        mibelixBackup.ShowDialog();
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
      }
      return false;
    }

    public Wizard Wiz { get; set; }

    private void optAlt_Checked(object sender, RoutedEventArgs e)
    {
      // Checked may fire before Init assigns Wiz, so the call is skipped in that case.
      if (this.Wiz != null)
        this.Wiz.ShowTabsFirstAlteDaten();
    }

    private void optUmz_Checked(object sender, RoutedEventArgs e)
    {
      if (this.Wiz != null)
        this.Wiz.ShowTabsFirstUmzug();
    }
  }
}
