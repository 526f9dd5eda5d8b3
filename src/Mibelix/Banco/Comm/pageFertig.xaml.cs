/*
 * Final wizard page that, on each load, shows the user's status text and appends a line for extra
 * Business workstations and one for the EBICS module. Plausi always allows finishing.
 */
using System.Windows;
using System.Windows.Controls;

using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
namespace Mibelix.Banco.Comm
{
  /// <summary>
  /// Interaction logic for pageFertig.xaml
  /// </summary>
  public partial class pageFertig : MibelixWizardPage
  {
    private UserDaten mUser = null;

    public pageFertig(UserDaten user)
    {
      InitializeComponent();
      mUser = user;
    }

    public Grid GetGrid()
    {
      return grd;
    }

    public override bool Plausi()
    {
      return true;
    }

    public override bool OnLoad()
    {
      tbStatus.Text = mUser.StatusText;
      // For example, Business with AnzLiz 3 adds "3 Arbeitsplätze", while AnzLiz 1 adds nothing.
      if (mUser.State == gardaRiaState.RegBusiness && mUser.AnzLiz > 1)
      {
        tbStatus.Text += "\nZusätzlich freigeschaltet: " + mUser.AnzLiz.ToString() + " Arbeitsplätze";
      }
      if (mUser.Module == 1)
      {
        tbStatus.Text += "\nZusätzlich freigeschaltet: EBICS-Modul";
      }

      return true;
    }
  }
}
