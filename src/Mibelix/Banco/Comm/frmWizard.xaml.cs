/*
 * Builds and drives a multi-page licensing wizard whose page order depends on Global.Mode and on
 * the user's registration state held in comm.User. All pages except pageNotAvail are created up
 * front, and each is handed the shared GardaRia object and, for most pages, this window. Pages
 * such as pageVersion then call back public methods here (SetKaufTabs, CloseAll and the
 * tab-rebuilding helpers) to reshape the pages that follow the current one. Result stays false
 * unless the finish button or a page sets it before CloseAll tears everything down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Mibelix.Banco.Wizard;
using Mibelix.Banco.Option;
using Mibelix.Banco.Login;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Comm
{
  public partial class Wizard : Window
  {
    public bool DemoDaten { get; set; }

    private UserDaten mUser = null;
    private LicFile mLicFile = null;
    private pageStart tabStart;
    private pageNotAvail tabNotAvail;
    private pageVersion tabVersion;
    private pageDaten tabDaten;
    private pageKey tabKey;
    private pageOptionen tabOptionen;
    private pageZahlung tabZahlung;
    private pageFertig tabFertig;
    private pageOnline tabOnline;
    /// <summary>
    /// Becomes true only when the finish button is clicked or a page such as pageVersion sets it
    /// before closing.
    /// </summary>
    public bool Result = false;

    internal Wizard(UserDaten user, GardaRia comm, LicFile lic, WizMode mode, MibelixOption.mibelixFunctions funct)
    {
      mUser = user;
      mLicFile = lic;
      // Set before DoInit because DoInit and the pages' OnLoad methods branch on Global.Mode.
      Global.Mode = mode;

      DoInit(comm, funct);
    }

    private void DoInit(GardaRia comm, MibelixOption.mibelixFunctions funct)
    {
      InitializeComponent();

      tabStart = new pageStart(this, mUser, comm);
      tabVersion = new pageVersion(this, comm);
      tabDaten = new pageDaten(this, mUser, comm);
      tabKey = new pageKey(this, mUser, comm);
      tabOptionen = new pageOptionen(this, mUser);
      tabZahlung = new pageZahlung(mUser);
      tabOnline = new pageOnline( mUser, comm );
      tabFertig = new pageFertig(mUser);

      // In NotAvail mode pageNotAvail replaces the normal welcome page. For EBICS, pay data is
      // fetched and the mode switches to BuyEBICS, so the non-Upgrade order below applies and
      // Version comes before Daten.
      if (Global.Mode == WizMode.NotAvail)
      {
        this.tabNotAvail = new pageNotAvail(this, mUser, funct);
        wiz.AddPage("Willkommen", this.tabNotAvail, "");
        tabNotAvail.Init();

        if (funct == MibelixOption.mibelixFunctions.EBICS)
        {
          comm.Modus = gardaRiaModus.PayData;
          comm.Send();

          comm.User.KaufModule = 1;
          comm.User.KaufVersion = comm.User.State;
          Global.Mode = WizMode.BuyEBICS;
        }
      }
      else
      {
        // Outside program start, a user already at RegBasis or higher is treated as upgrading, and
        // this changes where the Version page is placed below.
        if (Global.Mode != WizMode.PrgStart && comm.User.State >= gardaRiaState.RegBasis)
        {
          Global.Mode = WizMode.Upgrade;
          wiz.Modus = MibelixWizard.eModus.Freigeschaltet;
        }

        if (Global.Mode == WizMode.PrgStart && comm.User.State < gardaRiaState.RegBasis)
        {
          // At program start, an unregistered user who turns out to be registered on the server
          // gets only the Fertig page, because the early return skips every other page.
          if (this.CheckIfReg(comm))
          {
            wiz.AddPage("Fertig", tabFertig, "");
            return;
          }
        }

        // The empty branch skips the welcome page for a running test of a registered-level version
        // with more than 10 days left and no restart test. For example, RestTage 11 skips the page
        // and RestTage 10 shows it.
        if (Global.Mode == WizMode.PrgStart &&
            comm.User.State != gardaRiaState.RegBasis &&
            comm.User.State == gardaRiaState.TestStarted && comm.User.TestVer >= gardaRiaState.RegBasis &&
            comm.User.RestTage > 10 && !comm.User.IsRestartTest)
        {
        }
        else
        {
          wiz.AddPage("Willkommen", tabStart, "");
          tabStart.Init();
        }

        if (comm.User.State == gardaRiaState.RegBasis)
        {
          wiz.Modus = MibelixWizard.eModus.Basis;
        }
      }

      // The Version page goes before Daten, except in Upgrade mode, where it follows the key page.
      if (Global.Mode != WizMode.Upgrade)
        wiz.AddPage("Version", tabVersion, "");

      wiz.AddPage("Daten", tabDaten, "");
      wiz.AddPage("Freischalt-Key", tabKey, "");

      if (Global.Mode == WizMode.Upgrade)
        wiz.AddPage("Version", tabVersion, "");

      wiz.AddPage("Optionen", tabOptionen, "");
      wiz.AddPage("Zahlung", tabZahlung, "");
      wiz.AddPage("Online", tabOnline, "");

      wiz.AddPage("Fertig", tabFertig, "");
    }

    /// <summary>
    /// Asks the server only when e-mail and first name are filled and the user is below RegBasis.
    /// It returns true only if the state read back after Send is RegBasis or higher.
    /// </summary>
    private bool CheckIfReg(GardaRia comm)
    {
      if ((!string.IsNullOrEmpty(comm.User.EMail)) && (!string.IsNullOrEmpty(comm.User.Vorname)) && (comm.User.State < gardaRiaState.RegBasis))
      {
        comm.Modus = gardaRiaModus.CheckUser;
        comm.Send();

        if (comm.User.State >= gardaRiaState.RegBasis)
        {
          return true;
        }
      }

      return false;
    }

    void wiz_BtnCloseClicked(object sender, EventArgs e)
    {
      CloseAll();
    }

    void wiz_BtnForwardClicked(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// Drops the pages' back-references to the comm object and this window before closing. Because
    /// the fields are nulled afterwards, a second call, such as from Window_Unloaded, skips the
    /// page cleanup.
    /// </summary>
    public void CloseAll()
    {
      mLicFile = null;
      mUser = null;
      this.wiz.CloseAllPages();

      if (this.tabStart != null)
      {
        this.tabStart.Close();
        this.tabStart.mComm = null;
        this.tabStart.mWiz = null;
      }

      if (this.tabVersion != null)
      {
        this.tabVersion.Close();
        this.tabVersion.mComm = null;
        this.tabVersion.mWiz = null;
      }

      if (this.tabDaten != null)
      {
        this.tabDaten.Close();

        this.tabDaten.mComm = null;
        this.tabDaten.mWiz = null;
      }

      if (this.tabKey != null)
      {
        this.tabKey.Close();

        this.tabKey.mComm = null;
        this.tabKey.mWiz = null;
      }

      if (this.tabOptionen != null)
      {
        this.tabOptionen.Close();
      }

      if (this.tabZahlung != null)
      {
        this.tabZahlung.Close();
      }

      if (this.tabOnline != null)
      {
        this.tabOnline.Close();
        this.tabOnline.mComm = null;
      }

      if (this.tabFertig != null)
      {
        this.tabFertig.Close();
      }


      tabStart = null;
      tabVersion = null;
      tabDaten = null;
      tabKey = null;
      tabNotAvail = null;
      tabOptionen = null;
      tabZahlung = null;
      tabOnline = null;
      tabFertig = null;

      Close();
    }

    /// <summary>
    /// Truncates the page list after the current page so the helpers below can append a new tail.
    /// </summary>
    public void RemoveAllAfterCurrent()
    {
      this.wiz.RemoveAllPagesAfter(wiz.GetCurrentPage());
    }

    void wiz_BtnFinishClicked(object sender, EventArgs e)
    {
      Result = true;
      CloseAll();
    }

    private void Window_KeyUp(object sender, KeyEventArgs e)
    {
      // Ctrl+R opens a code dialog. Only a non-blank six-character code reaches RestartCode; any
      // other non-blank entry is reported as invalid, and a blank entry shows nothing.
      if (e.Key == Key.R && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
      {
        frmCode frm = new frmCode();
        frm.ShowDialog();
        if (!string.IsNullOrWhiteSpace(frm.Result))
          if (frm.Result.Length == 6)
          {
            if (mLicFile.RestartCode(frm.Result))
            {
              MessageBox.Show("Der eingegebene Code ist gültig.\nDer Testzeitraum wurde verlängert.");
            }
            else
            {
              MessageBox.Show("Der eingegebene Code ist nicht gültig.");
            }
          }
          else
          {
            MessageBox.Show("Der eingegebene Code ist nicht gültig.");
          }
      }
    }

    /// <summary>
    /// Rebuilds every page after the first one. Existing customers (IsKunde) see Daten before
    /// Version, and everyone else sees Version first.
    /// </summary>
    public void IsKundeSetTabs(bool IsKunde)
    {
      wiz.RemoveAllButFirstPage();

      if (IsKunde)
      {
        wiz.AddPage("Daten", tabDaten, "");
        wiz.AddPage("Version", tabVersion, "");
      }
      else
      {
        wiz.AddPage("Version", tabVersion, "");
        wiz.AddPage("Daten", tabDaten, "");
      }

      wiz.AddPage("Freischalt-Key", tabKey, "");
      wiz.AddPage("Optionen", tabOptionen, "");
      wiz.AddPage("Zahlung", tabZahlung, "");
      wiz.AddPage("Online", tabOnline, "");
      wiz.AddPage("Fertig", tabFertig, "");
    }

    /// <summary>
    /// Called from pageVersion.Plausi with the chosen version. RegBasis hides Optionen and Zahlung,
    /// RegSpezial hides only Optionen, and any other version shows both.
    /// </summary>
    public void SetKaufTabs(gardaRiaState state)
    {
      if (state == gardaRiaState.RegBasis)
      {
        wiz.Visible("Optionen", Visibility.Collapsed);
        wiz.Visible("Zahlung", Visibility.Collapsed);
      }
      else if (state == gardaRiaState.RegSpezial)
      {
        wiz.Visible("Optionen", Visibility.Collapsed);
        wiz.Visible("Zahlung", Visibility.Visible);
      }
      else
      {
        wiz.Visible("Optionen", Visibility.Visible);
        wiz.Visible("Zahlung", Visibility.Visible);
      }
    }

    /// <summary>
    /// An EBICS purchase needs no version, data or key page, so those three are hidden.
    /// </summary>
    public void SetKaufTabsEBICS()
    {
      wiz.Visible("Version", Visibility.Collapsed);
      wiz.Visible("Daten", Visibility.Collapsed);
      wiz.Visible("Freischalt-Key", Visibility.Collapsed);
    }

    /// <summary>
    /// For a free version, only Online and Fertig follow the current page, which skips Optionen and
    /// Zahlung.
    /// </summary>
    public void ShowNextTabKostenlos()
    {
      RemoveAllAfterCurrent();
      wiz.AddPage("Online", tabOnline, "");
      wiz.AddPage("Fertig", tabFertig, "");
    }

    public void ShowLastTabNext()
    {
      RemoveAllAfterCurrent();
      wiz.AddPage("Fertig", tabFertig, "");
    }

    private void Window_Unloaded(object sender, RoutedEventArgs e)
    {
      CloseAll();
    }
  }
}
