/*
 * Version-selection page of the licensing wizard. On load it picks a heading from the mode and
 * state, asks the server for pay data, and fills up to four VersionInfo controls from the returned
 * versions or preselects one from the test version. Plausi takes the first checked control, writes
 * the chosen version, price and free flag into comm.User, saves a changed TestVer to the licence
 * file, and reshapes the later pages through SetKaufTabs. The buy link and the Basis option close
 * the whole wizard with Result true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;


namespace Mibelix.Banco.Comm
{
  /// <summary>
  /// Interaction logic for pageVersion.xaml
  /// </summary>
  public partial class pageVersion : MibelixWizardPage
  {
    /// <summary>
    /// Public so that Wizard.CloseAll can clear these references.
    /// </summary>
    public GardaRia mComm = null;
    public Wizard mWiz = null;
    

    public pageVersion(Wizard wiz, GardaRia comm)
    {
      InitializeComponent();
      mWiz = wiz;
      mComm = comm;
    }

    public Grid GetGrid()
    {
      return grd;
    }

    public override bool OnLoad()
    {
      // Heading precedence: Basis at program start, then Upgrade, then an expired test, then a
      // note about the last registered old version. tbOldVer is only changed in the last two
      // branches.
      if (mComm.User.State == gardaRiaState.RegBasis && Global.Mode == WizMode.PrgStart)
      {
        tbTitel.Text = "Bitte wählen Sie, ob Sie die Basis-Version weiternutzen, oder eine andere Version freischalten möchten.";
      }
      else
        if (Global.Mode == WizMode.Upgrade)
        {
          if (mComm.User.State == gardaRiaState.RegBusiness)
          {
            tbTitel.Text = "Sie haben die Business-Version bereits erworben. Um weitere Arbeitsplätze oder das EBICS-Modul hinzuzukaufen klicken Sie bitte 'Weiter'.";
          }
          else
          {
            string modul = "";
            if (mComm.User.State == gardaRiaState.RegProfi) modul = " oder das EBICS-Modul";
            tbTitel.Text = "Sie haben die " + mComm.User.VersionName(mComm.User.State) + " bereits erworben. Um eine höhere Version" +
                           modul + 
                           " zu kaufen, wählen Sie die gewünschte Version bitte aus und klicken Sie 'Weiter'.";
          }
        }
        else
          if (mComm.User.State == gardaRiaState.TestOver)
          {
            tbTitel.Text = "Der Testzeitraum ist abgelaufen. Bitte wählen Sie Ihre Version.";
          }
          else
            if (mComm.User.OldVerNr > 1 && mComm.User.OldRegVer >= gardaRiaState.RegBasis)
            {
              tbOldVer.Text = "Sie hatten zuletzt die " + mComm.User.VersionName(mComm.User.OldRegVer) + " von Version " + mComm.User.OldVerNr + " freigeschaltet.";
              tbOldVer.Visibility = Visibility.Visible;
            }
            else
              tbOldVer.Visibility = Visibility.Collapsed;

      // Pay data is requested on every load, and its Versions list decides how the controls are
      // filled.
      mComm.Modus = gardaRiaModus.PayData;
      mComm.Send();

      if (mComm.User.PayData.Versions.Count > 0)
      {
        zeigeVersionen();
      }
      else
      {
        // Without server versions, the test version maps Basis, Spezial, Profi and Business to
        // controls 1 to 4, and a RegBasis user gets control 1.
        if (mComm.User.State == gardaRiaState.TestStarted)
        {
          if (mComm.User.TestVer == gardaRiaState.RegBasis)
            verInfo1.IsChecked = true;
          else if (mComm.User.TestVer == gardaRiaState.RegSpezial)
            verInfo2.IsChecked = true;
          else if (mComm.User.TestVer == gardaRiaState.RegProfi)
            verInfo3.IsChecked = true;
          else if (mComm.User.TestVer == gardaRiaState.RegBusiness)
            verInfo4.IsChecked = true;
        }
        else
          if (mComm.User.State == gardaRiaState.RegBasis)
          {
            verInfo1.IsChecked = true;
          }
      }
      return true;
    }

    public override bool Plausi()
    {
      bool OK = false;

      // Controls are checked in order 1 to 4, and the first checked one wins. Check writes into
      // comm.User as a side effect.
      OK = Check(verInfo1);
      if(!OK)
        OK = Check(verInfo2);
      if( !OK )
        OK = Check( verInfo3 );
      if( !OK )
        OK = Check( verInfo4 );

      if (OK)
      {
        mWiz.SetKaufTabs(mComm.User.KaufVersion);
      }
      else
      {
        MessageBox.Show("Bitte wählen Sie eine Version.", "Freischaltung");
      }

      return OK;
    }

    private bool Check(VersionInfo info)
    {
      if (info != null)
      {
        if (info.IsChecked)
        {
          mComm.User.KaufVersion = info.Version;
          // If the pay data has no entry for this version, the previous KaufPreis is kept.
          clsPayVersion vers = mComm.User.PayData.GetPayByVersion(info.Version);
          if (vers != null)
          {
            mComm.User.KaufPreis = vers.Preis;
          }

          // The free flag is a text comparison: "0,00" gives true and "12,50" gives false.
          mComm.User.VersionIsKostenlos = (mComm.User.KaufPreis == "0,00");

          // The licence file is saved only when the chosen version differs from the stored
          // TestVer.
          if( mComm.User.TestVer != info.Version )
          {
            mComm.User.TestVer = info.Version;
            mComm.mLicFile.SaveUser(true, false);
          }

          MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Mail);
          
          return true;
        }
      }

      return false;
    }

    private void zeigeVersionen()
    {
      // A Profi owner with exactly one offered version and no module sees the owned Profi version
      // in control 1 and the offer in control 2, and controls 3 and 4 are hidden.
      if (mComm.User.State == gardaRiaState.RegProfi &&
          mComm.User.PayData.Versions.Count == 1 &&
          mComm.User.Module < 1)
      {
        verInfo1.Titel = "Profi-Version";
        verInfo1.Version = gardaRiaState.RegProfi;
        verInfo1.Preis = "Sie haben diese Version bereits erworben.";
        verInfo1.Text = "Sie können das EBICS-Modul hinzukaufen. Klicken Sie hierfür 'Weiter'";
        verInfo1.IsChecked = true;

        FillVersion(verInfo2, mComm.User.PayData.Versions[0]);

        verInfo3.Visibility = Visibility.Collapsed;
        verInfo4.Visibility = Visibility.Collapsed;
      }
      else
      {
        // Versions are placed in list order, and unused controls are collapsed. For example, Count
        // 2 fills controls 1 and 2 and hides 3 and 4; entries beyond the fourth are not shown.
        if (mComm.User.PayData.Versions.Count > 0)
        {
          FillVersion(verInfo1, mComm.User.PayData.Versions[0]);
        }
        if (mComm.User.PayData.Versions.Count > 1)
        {
          FillVersion(verInfo2, mComm.User.PayData.Versions[1]);
        }
        else
        {
          verInfo2.Visibility = Visibility.Collapsed;
        }
        if (mComm.User.PayData.Versions.Count > 2)
        {
          FillVersion(verInfo3, mComm.User.PayData.Versions[2]);
        }
        else
        {
          verInfo3.Visibility = Visibility.Collapsed;
        }
        if (mComm.User.PayData.Versions.Count > 3)
        {
          FillVersion(verInfo4, mComm.User.PayData.Versions[3]);
        }
        else
        {
          verInfo4.Visibility = Visibility.Collapsed;
        }
      }
    }

    private void FillVersion(VersionInfo info, clsPayVersion version)
    {
      info.Version = version.Version;
      info.Titel = version.Name;

      info.Text = version.Beschreibung;
      info.Url = version.Url;

      info.IsBasis = false;

      // The restart-test version is only checked, and its price text and visibility are left as
      // they were.
      if (mComm.User.IsRestartTest && mComm.User.RestartVer == version.Version)
      {
        info.IsChecked = true;
      }
      else
      {
        // Price text precedence: the owned version, a blank price, "0,00", a differing PreisNeu,
        // and then the plain price.
        if (mComm.User.State == version.Version)
        {
          if (mComm.User.State == gardaRiaState.RegBasis)
          {
            info.IsBasis = true;
          }
          else
          {
            info.Preis = "Sie haben diese Version bereits gekauft.";
          }
        }
        else
          if (string.IsNullOrWhiteSpace(version.Preis))
          {
            info.Preis = "";
          }
          else
            if (version.Preis == "0,00")
            {
              info.Preis = "Diese Version ist für Sie kostenlos";
            }
            else
              if (!string.IsNullOrWhiteSpace(version.PreisNeu) && version.PreisNeu != version.Preis)
              {
                // For example, Preis "99,00" and PreisNeu "149,00" give "Ihr Preis: 99,00 statt
                // 149,00".
                info.Preis = "Ihr Preis: " + version.Preis + " statt " + version.PreisNeu;
              }
              else
              {
                info.Preis = "Ihr Preis: " + version.Preis;
              }
        info.Visibility = Visibility.Visible;

        // InitChecked
        if (mComm.User.State == gardaRiaState.TestStarted)
        {
          if (mComm.User.TestVer == info.Version) info.IsChecked = true;
        }
        else
          if (mComm.User.State >= gardaRiaState.RegBasis)
          {
            if (mComm.User.State == info.Version) info.IsChecked = true;
          }
      }
    }

    private void lnkKaufen_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Buying ends the wizard here: the chosen version becomes TestVer, is saved, and the wizard
      // closes with Result true.
      if (Plausi())
      {
        mComm.User.TestVer = mComm.User.KaufVersion;
        mComm.mLicFile.SaveUser(true, false);

        mWiz.Result = true;
        mWiz.CloseAll();
      }
    }

    private void lnkVersionen_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Opens the link's URI through the shell. Setting Handled stops WPF's own navigation.
      System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.ToString()));
      e.Handled = true;
    }

    /// <summary>
    /// Keeps the Basis version by closing the wizard with Result true, without running Plausi.
    /// </summary>
    private void VerInfo1_UseBasis()
    {
      mWiz.Result = true;
      mWiz.CloseAll();
    }

  }
}
