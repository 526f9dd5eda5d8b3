using System;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;


namespace Mibelix.Banco.Exe.Forms
{
  /// <summary>
  /// Interaktionslogik für frmKatEdit.xaml
  /// </summary>
  public partial class frmKatEdit : Window
  {
    // Public Variablen
    public KategorieDaten Kat = null;
    public bool EditModus = false;
    public bool Result = false;

    /// <summary>
    /// Baut die Eingabemaske für eine Kategorie auf
    /// </summary>
    public frmKatEdit()
    {
      InitializeComponent();

      // tbdUnten und SavePos am Schluss, da dabei die anderen Steuerelemente aktiviert werden
      tbUnten.Add("Ok", "ok");
      tbUnten.Add("Abbrechen", "cancel");
    }
    #region Private Routinen =============================================================

    /// <summary>
    /// Zeigt die tbdUnten-Funktionen an
    /// </summary>
    /// <param name="key"></param>
    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "ok":
          Ok_Click();
          break;
        case "cancel":
          Close();
          break;
      }
    }

    /// <summary>
    /// Speichert die neue Kategorie oder ändert die vorhandene
    /// </summary>
    private void Ok_Click()
    {
      try
      {
        RecordSet tmpRS;
        if (EditModus)
        {
          tmpRS = new RecordSet("SELECT * FROM Kategorien WHERE ID = " + Kat.ID.ToString(), User.Db);
          if (!tmpRS.EOF)
          {
            tmpRS.SetValue("Kategorie", txtKategorie.Text);
            tmpRS.SetBool("Einnahmen", optEin.IsChecked.Value);
            tmpRS.SetLong("Stand", 0);
            tmpRS.Update();
          }
        }
        else
        {
          if (KategorieExistiert(txtKategorie.Text, Kat.ID)) return;
          tmpRS = new RecordSet("SELECT * FROM Kategorien WHERE ID = 0", User.Db);
          tmpRS.AddNew();
          var newID = clsDb.FindLastID("Kategorien") + 1;
          tmpRS.SetLong("ID", newID);
          tmpRS.SetValue("Kategorie", txtKategorie.Text);
          tmpRS.SetBool("Einnahmen", optEin.IsChecked.Value);
          tmpRS.SetLong("Parent", Kat.ID);
          tmpRS.SetLong("Stand", 0);
          tmpRS.Update();
          Kat.ID = newID;
        }
        tmpRS.Close();
        tmpRS = null;

        Result = true;
        Close();
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "KatEdit Ok");
      }
    }
    #endregion

    #region privat ======================================================================

    /// <summary>
    /// Prüft ob die Kategorie schon existiert 
    /// </summary>
    /// <param name="Name"></param>
    /// <param name="ParentID"></param>
    /// <returns></returns>
    private bool KategorieExistiert(String Name, int ParentID = 0)
    {
      if (User.Kategorien.IdByName(Name, ParentID) > 0)
      {
        MibelixOption.MsgBox("Eine Kategorie mit diesem Namen existiert schon!"); return true;
      }
      else return false;
    }

    /// <summary>
    /// Initialisiert die Form - liest ID und tiotel des Nodes
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      if (Kat == null)
        Kat = new KategorieDaten();

      if (Kat.Einnahme) optEin.IsChecked = true; else optAus.IsChecked = true;

      if (EditModus)
        txtKategorie.Text = Kat.Name;
      else
      {
        if (Kat.ID == 0)
          Title = "Neue Kategorie";
        else
          Title = "Neue Unterkategorie zu " + User.Kategorien.NameByID(Kat.ID);
      }

      //++ v6.0.0  wenn Unterkategorie oder NeueUnter per Rechtsklick => Einnahme/Ausgabe nicht änderbar
      if (!((Kat.ID == 0) || EditModus) || (Kat.ParentID != 0) && EditModus)
      {
        optEin.IsEnabled = false;
        optAus.IsEnabled = false;
      }// ^^ v6.0.0  wenn Unterkategorie oder NeueUnter per Rechtsklick => Einnahme/Ausgabe nicht änderbar

    }
    #endregion privat
  }

}
