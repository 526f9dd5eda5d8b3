/*
 * A window that hosts the wizard control wiz. Its page list is built step by step as the pages
 * call back the ShowTabs methods. DoInit creates every page object once. It then adds either Start
 * (first-user mode) or NeuUser as the first page, and later calls reuse these same instances.
 * Finish sets Result and possibly DemoDaten. Both Close and Finish close every page, set the
 * fields to null and then close the window.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

using Mibelix;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Login
{
  public partial class Wizard : Window
  {
    Start       tabStart;
    NeuUser     tabNeuUser;
    Pfade       tabPfade;
    Users       tabUsers;
    UserDat     tabUserDat;
    DatenAlt    tabDatenAlt;
    /// <summary>
    /// Stays false unless Finish is clicked, so closing through the close button reports no result.
    /// </summary>
    bool        mbResult=false;
    /// <summary>
    /// Set only by the bool constructor. The parameterless constructor leaves it false, so the
    /// wizard opens on the NeuUser page.
    /// </summary>
    bool        mbFirstUser;

    public Wizard()
    {
      DoInit();
    }
    public Wizard(bool bFirstUser)
    {
      mbFirstUser = bFirstUser;
      DoInit();
    }

    public bool Result
    {
      get { return mbResult; }
    }

    public bool DemoDaten { get; set; }
    /// <summary>
    /// Reads the UserDat page's text box. CloseAll sets that field to null, so this property can
    /// only be read while the window is open.
    /// </summary>
    public string NewUserName
    {
      get {
        return tabUserDat.txtUser.Text;
      }
    }
    private void DoInit()
    {
      InitializeComponent(); //XAML Ereignishandler werden hier in 
                             // Konstruktor ausgeführt.

      this.Owner=Global.Owner;

      // tabStart exists only in first-user mode. Otherwise it stays null, which CloseAll checks
      // for.
      if(mbFirstUser)
        tabStart=new Start();
      tabUserDat=new UserDat();
      tabPfade=new Pfade();
      tabUsers=new Users();
      tabNeuUser=new NeuUser();
      tabDatenAlt=new DatenAlt();

      if(mbFirstUser)
      {
        wiz.AddPage("Willkommen", tabStart, "");
        tabStart.Init(this);
      }
      else
      {
        wiz.AddPage("Neuer Benutzer", tabNeuUser, "");
        // Init checks optNeu, which can call ShowTabsNeuUser on this window right away. That is
        // why all page objects are created before the first page is added.
        tabNeuUser.Init(this);
      }
    }
    private void wiz_BtnCloseClicked(object sender, EventArgs e)
    {
      this.CloseAll();
    }
    private void wiz_BtnForwardClicked(object sender, EventArgs e)
    {
    }

    private void CloseAll()
    {
      if(tabStart!=null)
        tabStart.Close();
      // These pages are always created in DoInit, so only tabStart needs a null check.
      tabNeuUser.Close();
      tabPfade.Close();
      tabUsers.Close();
      tabUserDat.Close();
      tabDatenAlt.Close();

      tabStart=null;
      tabNeuUser=null;
      tabPfade=null;
      tabUsers=null;
      tabUserDat=null;
      tabDatenAlt=null;

      this.Close();
    }

    public void RemoveAllAfterCurrent()
    {
      wiz.RemoveAllPagesAfter(wiz.GetCurrentPage());
    }

    public void ShowTabsDemoDaten()
    {
      wiz.RemoveAllButFirstPage();
    }
    public void ShowTabsFirstUser()
    {
      wiz.RemoveAllButFirstPage();
      wiz.AddPage("Benutzer-Daten", tabUserDat, "");
    }
    public void ShowTabsFirstUmzugOderAlt()
    {
      wiz.RemoveAllButFirstPage();
      wiz.AddPage("Vorhandene Daten", tabDatenAlt, "");
      tabDatenAlt.Init(this);

    }
    public void ShowTabsNeuUser()
    {
      wiz.RemoveAllButFirstPage();
      // This is the only ShowTabs call that passes a non-empty third argument to AddPage.
      wiz.AddPage("Benutzer-Daten", tabUserDat, "Fertigstellen");
    }
    public void ShowTabsAlteDaten()
    {
      wiz.RemoveAllButFirstPage();
      wiz.AddPage("Pfade", tabPfade, "");
      tabPfade.Init(this);
    }
    public void ShowTabsBackupDb(string DbFile)
    {
      // This trims relative to the current page rather than the first one. That lets it serve both
      // the NeuUser page and the DatenAlt page, which each start the restore.
      wiz.RemoveAllPagesAfter(wiz.GetCurrentPage());
      wiz.AddPage("Pfade", tabPfade, "");
      tabPfade.Init(this, true, DbFile);
    }

    public void ShowTabsAlteDaten2(UserData user)
    {
      // Appends without removing anything, so the Users page goes after whatever pages already
      // exist.
      wiz.AddPage("Benutzer", tabUsers, "");
      tabUsers.User=user;
    }

    public void ShowTabsFirstAlteDaten()
    {
      // Uses a fixed page index rather than the current page. It is called from the DatenAlt
      // page's option handler.
      wiz.RemoveAllPagesAfter(1);
      wiz.AddPage("Pfade", tabPfade, "");
      tabPfade.Init(this);
    }

    public void ShowTabsFirstUmzug()
    {
      wiz.RemoveAllPagesAfter(2);
    }
    private void wiz_BtnFinishClicked(object sender, EventArgs e)
    {
      // DemoDaten is set only when Finish is pressed while the Start page is shown and optDemo is
      // checked. Otherwise it keeps its previous value.
      if(wiz.GetPage()==tabStart)
      {
        if(tabStart.optDemo.IsChecked.Value)
        {
          this.DemoDaten=true;
        }
      }
      mbResult=true;
      this.CloseAll();
    }
  }
}
