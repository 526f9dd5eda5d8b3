/*
 * Shows the rules from the Regeln table in a grid and lets the user create, edit, delete, reorder,
 * import, export and apply them. Before the grid is built, the constructor renumbers Nr with
 * CheckSort. After that, the account combo, the type combo and the search box each rebuild the
 * grid through zeigeRegeln, which reads mKontoID, cboTyp and mSuchText and sets mbKeineRegeln. The
 * Loaded handler and the grid's context menu read mbKeineRegeln. Toolbar buttons and both context
 * menus pass string keys to parallel switch dispatchers. Keys of the form "neu" plus a number
 * carry the rule type for a new rule.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Parser;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using MibelixUmsatz = Mibelix.Banco.Parser.MibelixUmsatz;


namespace Mibelix.Banco.Exe.Forms
{
  /// <summary>
  /// Interaktionslogik für frmRegeln.xaml
  /// </summary>
  public partial class frmRegeln : MibelixFormBase
  {
    #region Variablen ==============================================================================
#region Variablen

    /// <summary>
    /// Column indexes in grdRegeln: number, account, rule text, assignment text and origin (MIBELIX
    /// or own).
    /// </summary>
    private const int COL_NR = 0;
    private const int COL_KTO = 1;
    private const int COL_REG = 2;
    private const int COL_ZUW = 3;
    private const int COL_URS = 4;

    /// <summary>
    /// Anwenden sets this to true before it applies rules, and the toolbar's cancel key sets it
    /// back to false; the form itself never reads it.
    /// </summary>
    public bool          ReShow = false;
    /// <summary>
    /// A value of 0 means no account filter; cboKonto_SelectionChanged clamps negative KontoIDs to
    /// 0, so the value is never negative.
    /// </summary>
    private int          mKontoID = 0;
    private bool         mChanged = false;
    private int[]        mEditRegeln;
    /// <summary>
    /// Set by each zeigeRegeln run that gets an open recordset; true when the query returned no
    /// rows. MibelixFormBase_Loaded and the Edit/Delete entries of the grid's context menu read it.
    /// </summary>
    private bool         mbKeineRegeln = false;
    /// <summary>
    /// Holds either an empty string or text longer than two characters, as kept by
    /// TxtSuche_TextChanged.
    /// </summary>
    private string       mSuchText    = "";

    #endregion

    /// <summary>
    /// Initialisiert das Regel-Fenster
    /// </summary>
    public frmRegeln()
    {
      Log.Add("frmRegeln Start");
      InitializeComponent();

      // Renumbers Nr to 1..n before anything is shown, so the grid and DoSort work with gap-free
      // numbers.
      CheckSort();
      // The constructor fills no grid rows itself; rows come only from zeigeRegeln, which the
      // selection and search handlers call.
      User.Konten.Anzeige(cboKonto, true, mibelixKontoTyp.arActive);

      // "kat_neu" and "zusatz" are popup entries whose menus tbUnten_Popup builds; "kat_neu" lists
      // one entry per rule type.
      tbUnten.AddPopup("Neu", "kat_neu");
      tbUnten.Add("_Ändern", "edit");
      tbUnten.Add("_Löschen", "delete");
      tbUnten.AddPopup("_Mehr", "zusatz");
      tbUnten.Add("_Schließen", "cancel");

      Log.Add("frmRegeln Konstuktor fertig");
    }

    /// <summary>
    /// Zeigt die mibelixToolbar-Funktion an
    /// </summary>
    /// <param name="key"></param>
    private void tbUnten_Click(string key)
    {
      // Same keys as PopupClick, except that "cancel" here also clears ReShow before closing.
      switch (key)
      {
        case "edit":
          Edit();
          break;
        case "delete":
          Loesche();
          break;
        case "anwenden":
          Anwenden(false);
          break;
        case "anwAlle":
          Anwenden(true);
          break;
        case "import":
          this.Import();
          break;
        case "export":
          clsRegeln.ExportRegeln();
          break;
        case "standard":
          this.Standard();
          break;
        case "cancel":
          ReShow = false;
          Close();
          break;
        default:
          // The suffix after "neu" is the rule type number, e.g. "neu" +
          // (int)MibelixRegelTyp.entFarb creates a new colour-marking rule.
          if (key.StartsWith("neu"))
            Neu(MibelixProcs.StringToInt(key.Substring(3)));
          break;
      }
    }

    /// <summary>
    /// Liest und zeigt die Regeln im Grid an
    /// </summary>
    private void zeigeRegeln()
    {
      // Rebuilds the grid from a new query each time. Errors are shown in a message box and leave
      // the grid as far as it got.
      try
      {
        int i = 0;
        bool bGlobal = false;
        bool bSuche = false;
        string regText = "";
        string zuwText = "";
        string suchText = "";

        Log.Add("frmRegeln zeigeRegeln");
        // The grid stays hidden while it is rebuilt; if the recordset state is not 1, it is never
        // made visible again in this call.
        grdRegeln.Clear();

        grdRegeln.Visibility = Visibility.Hidden;
        grdRegeln.Init(MibelixGridBase.eModus.Regeln);
        grdRegeln.Rows = 1;

        // Combo index 0 means all types, so the index is shifted down by one: index 0 gives -1 (no
        // filter), index 3 gives Typ 2.
        var typ = cboTyp.SelectedIndex - 1;

        var sql = "SELECT * FROM Regeln";
        // Four cases: no filter, type only, account only, or both. For example, typ 2 with account
        // 5 gives "WHERE Typ = 2 AND KontoID = 5".
        if ((typ != -1) || (mKontoID != 0))
        {
          if ((typ > -1) && (mKontoID == 0))
            sql += " WHERE Typ = " + typ.ToString();
          else if ((typ == -1) && (mKontoID > 0))
            sql += " WHERE KontoID = " + mKontoID.ToString();
          else
            sql += " WHERE Typ = " + typ.ToString() + " AND KontoID = " + mKontoID.ToString();
        }
        // Sorting by Stand first puts own rules (Stand 0) before MIBELIX-supplied ones, and within
        // each group orders by Nr.
        sql += " ORDER BY Stand, Nr";

        var mRS = new RecordSet(sql, User.Db);
        if (mRS.State() == 1)
        {
          mRS.MoveFirst();
          if (mRS.EOF)
          {
            // With no rows, the grid is still shown (empty) and the flag tells the Loaded handler
            // to offer the standard rules.
            mbKeineRegeln = true;
            grdRegeln.Visibility = Visibility.Visible;
            grdRegeln.SetItemSource(false);
            return;
          }
          else
            mbKeineRegeln = false;


          // The search applies only from three characters on; both sides are upper-cased, so the
          // match ignores case.
          if (!string.IsNullOrWhiteSpace(mSuchText) && (mSuchText.Length > 2))
          {
            bSuche = true;
            suchText = mSuchText.ToUpper();
          }

          while (!mRS.EOF)
          {
            // Builds the assignment text from Typ and KatID, whose meaning depends on the type:
            // category ID, account ID, VWZ line number or colour reference.
            regText = clsRegeln.RegelText(mRS.GetValue("Regel"));
            var ID = mRS.GetLong("KatID");
            switch (mRS.GetLong("Typ"))
            {
              case (int)MibelixRegelTyp.entKat:
                // NameByID returns an empty string for a category that no longer exists, which is
                // shown as a warning instead of a name.
                if (User.Kategorien.NameByID(ID) == "")
                {
                  zuwText = "Kategorie " + ID.ToString() + " EXISTIERT NICHT MEHR!"; // evtl. alte Regel
                }
                else
                  zuwText = "Kategorie " + User.Kategorien.NameByID(ID) + " zuweisen";
                break;
              case (int)MibelixRegelTyp.entUmb:
                var kto = User.Konten.ItemByID(ID);
                if (kto == null)
                {
                  zuwText = "Konto INAKTIV oder GELÖSCHT!";
                }
                else
                  zuwText = "Gegenbuchung auf Konto " + kto.KontoName + " erstellen";
                break;
              case (int)MibelixRegelTyp.entEmpf:
                zuwText = "Empfänger aus VWZ-Zeile " + ID.ToString() + " lesen";
                break;
              case (int)MibelixRegelTyp.entFarb:
                if (Option.MibelixOption.Farben.Typ(MibelixFarbTyp.umsGen).FarbeByRef((int)ID) == null)
                {
                  zuwText = "Farbe EXISTIERT NICHT!";
                }
                else
                  zuwText = "Umsatz markieren: " + Option.MibelixOption.Farben.Typ(MibelixFarbTyp.umsGen).FarbeByRef((int)ID).Name;
                break;
              case (int)MibelixRegelTyp.entSplt:

                // Split rules store the account ID and the booking ID in Daten, separated by a
                // tab; the first eight characters of the booking ID are converted to the date
                // shown.
                var daten = mRS.GetValue("Daten").Split('\t');
                if (daten.Length > 1)
                {
                  var UID = daten[0];
                  var ZID = daten[1];
                  var strZID = MibelixProcs.ConvHbci2DateString(ZID.Substring(0, 8));

                  // Checks that the split template still exists as a UmsZusatz row of Typ 1 for
                  // that account and booking ID; single quotes in the ID are doubled for the SQL
                  // literal.
                  var chk = new RecordSet("SELECT * FROM UmsZusatz WHERE KontoId = " + MibelixProcs.StringToInt(UID).ToString() + " AND BuchungsID = '" + ZID.Replace("'", "''") + "' AND Typ = " + 1, User.Db);
                  if (chk.State() == 1)
                  {
                    if (chk.EOF)
                    {
                      zuwText = "Split-Vorlage EXISTIERT NICHT!";
                    }
                    else
                      zuwText = "Buchung anhand Vorlage vom " + strZID + " aufsplitten";
                    chk.Close();
                  }
                  else
                  {
                    zuwText = "Split-Vorlage EXISTIERT NICHT!";
                  }
                  chk = null;
                }
                else
                {
                  zuwText = "Regel UNGÜLTIG!";
                }
                break;
            }

            // Without a search, every row is shown; with a search, a row is shown if either the
            // rule text or the assignment text contains the search term.
            if (bSuche)
            {
              bGlobal = false;
              if (regText.ToUpper().Contains(suchText) || zuwText.ToUpper().Contains(suchText))
              {
                bGlobal = true;
              }
            }
            else
            {
              bGlobal = true;
            }

            if (bGlobal)
            {
              // i counts only the rows shown, so Rows grows one at a time and filtered-out records
              // leave no gaps.
              grdRegeln.Rows = i + 1;
              grdRegeln.SetText(i, COL_NR, mRS.GetLong("Nr").ToString());
              var idKonto = mRS.GetLong("KontoID");
              if (idKonto == 0)
                grdRegeln.SetText(i, COL_KTO, "(alle)");
              else
              {
                var kto = User.Konten.ItemByID(idKonto);
                if (kto == null)
                {
                  grdRegeln.SetText(i, COL_KTO, "Konto inaktiv");
                }
                else
                {
                  grdRegeln.SetText(i, COL_KTO, kto.KontoName);
                }
                kto = null;
              }
              grdRegeln.SetText(i, COL_REG, regText);
              // A Stand greater than 0 marks a rule as supplied by MIBELIX, and 0 marks it as the
              // user's own.
              if (mRS.GetLong("Stand") > 0)
                grdRegeln.SetText(i, COL_URS, "MIBELIX");
              else
                grdRegeln.SetText(i, COL_URS, "eigene");
              grdRegeln.SetText(i, COL_ZUW, zuwText);
              // The rule ID is stored as row data; Edit, Loesche, Anwenden and DoSort read it back
              // to reach the database record.
              grdRegeln.SetRowData(i, mRS.GetLong("ID"));
              i++;
            }

            mRS.MoveNext();
          }
          grdRegeln.Visibility = Visibility.Visible;
          grdRegeln.SetItemSource(false);
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, "zeigeRegeln");
      }
    }

    /// <summary>
    /// Bearbeitet die Regel bei Doppelklick im Grid
    /// </summary>
    /// <param name="Row"></param>
    /// <param name="ID"></param>
    private void grdRegeln_GridDblClicked(int Row, int ID)
    {
      Edit();
    }

    /// <summary>
    /// Ber. Konto in der ComboBox gewechselt
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cboKonto_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // An item that is not a KontoData, or no selection, resets the filter to all accounts, and
      // the grid is then reloaded.
      KontoDaten kto;
      kto = cboKonto.SelectedItem as KontoDaten;
      mKontoID = 0;
      if (kto!=null)
      {
        mKontoID = kto.KontoID;
        if (mKontoID < 0)
          mKontoID = 0;
      }

      zeigeRegeln();
    }

    /// <summary>
    /// Zeigt die Regeln abh. des Regel-Typs an
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cboTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The null check covers selection events raised while the XAML is still loading, before
      // grdRegeln exists.
      if (grdRegeln != null)
        zeigeRegeln();
    }

    /// <summary>
    /// Fragt beim Laden evtl. nach den Standard-Regeln
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
    {
      Log.Add("frmRegeln Loaded");

      // Evtl. nach sinnvollen Standard-Regeln fragen wenn keine vorhanden sind
      if (mbKeineRegeln)
      {
        // The question appears only when the last zeigeRegeln found no rules at all for the filter
        // in effect.
        if (MibelixOption.MsgBox("Es sind keine Regeln vorhanden. Möchten Sie die Standard-Kategorien und Regeln verwenden?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          clsRegeln.ImportRegelnStd(false); // STD: Regeln einlesen
          zeigeRegeln();
        }
      }
    }

    /// <summary>
    /// Schließen des frmRegeln: evtl. noch die Regeln auf bestehende Datensätze anwenden
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MibelixFormBase_Unloaded(object sender, RoutedEventArgs e)
    {
      // Runs when the window unloads, applying the rules held in mEditRegeln to the existing
      // transactions only if mChanged is set and the user agrees.
      if (mChanged)
      {
        if (MibelixOption.MsgBox("Möchten Sie die geänderten Regeln auf alle vorhandenen Umsätze anwenden?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
          RegelnAnwenden(mEditRegeln);
      }
    }

    /// <summary>
    /// Regeln aus tblRegeln löschen
    /// </summary>
    private void Loesche()
    {
      int ID;

      // SelectedRows yields the rule IDs stored as row data, not grid row indexes.
      int cnt = grdRegeln.SelectedRows.Count;
      if (cnt > 0)
      {
        if (MibelixOption.MsgBox("Möchten Sie die markierten Regeln löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
        {
          for (int i = 0; i < cnt; i++)
          {
            ID = grdRegeln.SelectedRows[i];
            // Only positive IDs are deleted.
            if (ID > 0)
              User.Db.Execute("DELETE FROM Regeln WHERE ID = " + ID.ToString());
          }

          // Renumbering closes the gaps left by deleted rules, e.g. Nr 1, 2, 4 becomes 1, 2, 3.
          CheckSort();
          zeigeRegeln();
        }
      }
    }

    private void Edit()
    {
      int cStand;
      int nStand = 0;
      // Opens the rule under the current grid row; the dialog receives the open recordset and
      // edits that record directly.
      var row = grdRegeln.GetRowData(grdRegeln.Row);

      var rst = new RecordSet("SELECT * FROM Regeln WHERE ID = " + row.ToString(), User.Db);
      if (!rst.EOF)
      {
        // Stand is kept from before the edit to tell whether a MIBELIX rule (Stand > 0) has become
        // an own rule (Stand 0).
        cStand = rst.GetLong("Stand");
        var eRegel = new frmRegelEdit(rst.GetLong("Typ"), mKontoID, rst, true, false);

        if (eRegel.ShowDialog().Value)
        {


          // Stand is read again from the same recordset after the dialog; when it dropped from
          // above 0 to 0, DoSort renumbers grid rows 1 to Rows-1 after the reload.
          nStand = rst.GetLong("Stand");
          zeigeRegeln();

          // Datensatz mit Standard-Nummer muss anders sortiert werden
          if ((cStand > 0) & (nStand == 0))
            DoSort(1, grdRegeln.Rows - 1);
        }
      }
      rst.Close();
    }

    private void Neu(int Typ)
    {
      // A null recordset means a new rule of type Typ; the grid reloads only when the dialog
      // returns true.
      var regel = new frmRegelEdit(Typ, mKontoID, null, false, false);
      if (regel.ShowDialog().Value)
        zeigeRegeln();
    }

    /// <summary>
    /// Ausgewählte Regeln auf Umsätze anwenden
    /// </summary>
    /// <param name="bAlle"></param>
    private void Anwenden(bool bAlle)
    {
      // vRegs stays null when the grid has no rows or nothing is selected, and is passed on to
      // RegelnAnwenden unchanged.
      int[] vRegs = null;
      int cnt;

      if (bAlle)
      {
        if (grdRegeln.Rows > 0)
        {
          if (MibelixOption.MsgBox("Möchten Sie alle Regeln auf alle vorhandenen Umsätze anwenden?\nDies kann einige Minuten dauern.", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
          {
            vRegs = new int[grdRegeln.Rows];
            for (int i = 0; i < grdRegeln.Rows; i++)
            {
              // Math.Abs is applied to each ID from row data before it is passed on.
              vRegs[i] = Math.Abs(grdRegeln.GetRowData(i));
            }
          }
          else
          {
            return;
          }
        }
      }
      else
      {
        if (grdRegeln.SelectedRows.Count > 0)
        {
          if (MibelixOption.MsgBox("Möchten Sie die markierten Regeln auf alle vorhandenen Umsätze anwenden?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
          {
            vRegs = new int[grdRegeln.SelectedRows.Count];
            for (int i = 0; i < grdRegeln.SelectedRows.Count; i++)
            {
              vRegs[i] = Math.Abs(grdRegeln.SelectedRows[i]);
            }
          }
          else
          {
            return;
          }
        }
      }


      Hide();                 // verstecken, da sonst das Anim von clsRegeln.Anwenden nicht gleichzeitig laeuft
      ReShow = true;          // frmRegeln nach Regelanwenden wieder anzeigen
      // cnt is the number of transactions the rules were applied to; 0 produces the "no match"
      // message.
      cnt = RegelnAnwenden(vRegs);
      if (cnt > 0)
      {
        // bei Anwendung in der Rechner-Ansicht wird Conv-cat nicht aktualisiert,
        // daher Aktualisierung durchrufen
        MibelixOption.MsgBox("Die Regeln wurden auf " + cnt.ToString() + " Umsätze angewendet");
        Global.CurrentPage.Aktualisiere();
      }
      else
        MibelixOption.MsgBox("Die Regeln trafen auf keine Umsätze zu und wurden nicht angewendet");
    }

    /// <summary>
    /// Loads all rules into MibelixRegeln and applies the ones in RegIDs to the transactions.
    /// Returns the number affected, or 0 after an error has been shown.
    /// </summary>
    public static int RegelnAnwenden(int[] RegIDs)
    {
      int cnt = 0;
      try
      {
        // The using block disposes the recordset even when applying the rules throws.
        using (var rst = new RecordSet("SELECT * FROM Regeln", User.Db))
        {

          var regeln = new MibelixRegeln(rst, false);
          cnt = regeln.UmsRegelnAnwenden(RegIDs, 0, false);
        }
        return cnt;
      }
      catch (Exception e)
      {
        MessageBox.Show(clsSammel.MB_FEHLER + e.Message, "Regel anwenden", MessageBoxButton.OK);
      }
      var regeln2 = new MibelixUmsatz();
      return cnt;
    }

    #region  globale Routinen ===========================================================

    /// <summary>
    /// After a row is dragged in the grid, DoSort renumbers the rules according to the new grid
    /// order.
    /// </summary>
    private void grdDaten_AfterMoveRow(long Row, long Position)
    {
      // Die Variablen Row und Position enthalten die selektierte Zeile und 
      // diejenige Zeile, vor der sie eingeschoben wird.
      DoSort(Row, Position);
    }

    private void grdDaten_BeforeMouseDown(int Button, int Shift, float x, float y, bool Cancel)
    {
      long ua, ub;
    }

    private void grdDaten_SelChange()
    {
    }

    /// <summary>
    /// Reassigns the existing Nr values in grid order. For example, if rows 1 to 3 show Nr 5, 2, 9,
    /// RegNrNeu becomes 2, 5, 9, so row 1 gets 2 and row 2 gets 5.
    /// </summary>
    private void DoSort(long VonRow, long NachRow)
    {
      int[] RegNrAlt, RegNrNeu;
      int MinNr = 0;
      int MinAlt = 0;

      // Die Sortierung der Regeln erfolgt so, dass die Nr 0 unterbrechungsfrei anschließt.
      RegNrAlt = new int[grdRegeln.Rows];
      RegNrNeu = new int[grdRegeln.Rows];
      for (int i = 1; i < grdRegeln.Rows; i++) RegNrAlt[i] = MibelixProcs.StringToInt(grdRegeln.GetText(i, COL_NR)); // bestehende Nr
      for (int i = 1; i < grdRegeln.Rows; i++)
      {
        // Each pass picks the smallest Nr above the previous pick. When values repeat, the
        // distinct values run out and later slots keep this sentinel.
        MinNr = 16777215;
        for (int j = 1; j < grdRegeln.Rows; j++)
        {
          if (RegNrAlt[j] < MinNr & RegNrAlt[j] > MinAlt) MinNr = RegNrAlt[j];
        }
        RegNrNeu[i] = MinNr;
        MinAlt = MinNr;
      }

      // Regel-Nr. speichern
      using (var rstTmp = new RecordSet("SELECT * FROM Regeln", User.Db))
      {
        for (int i = 1; i < grdRegeln.Rows; i++)
        {
          if (RegNrAlt[i] != RegNrNeu[i])
          {
            // Find searches by ID from the first record; only rows whose number changes are
            // written.
            rstTmp.MoveFirst();  // da ansonsten nach Nr gefunden wird
            rstTmp.Find("ID", grdRegeln.GetRowData(i).ToString());
            if (!rstTmp.EOF)
              rstTmp.SetLong("Nr", RegNrNeu[i]);
          }
        }
        // A single Update after the loop writes the changed Nr values.
        rstTmp.Update();
        rstTmp.Close();
      }

      zeigeRegeln();
    }

    /// <summary>
    /// Importiert aus einer Datei neue Regeln und Kategorien
    /// </summary>
    private void Import()
    {
      // Starts in the program path with the default rule file name; the filter offers all files or
      // .arg files.
      var dlgOpen = new OpenFileDialog();
      dlgOpen.InitialDirectory = Global.PathBanCo;
      dlgOpen.FileName = "MIBELIXBanCo_Regeln.arg";
      dlgOpen.Filter = "Alle Dateien (*.*)|*.*|Regel-Datei (*.arg)|*.arg";
      var ok = dlgOpen.ShowDialog() == true;

      // Cancelling the dialog or an empty file name imports nothing and leaves the grid unchanged.
      if (ok && dlgOpen.FileName != "")
      {
        clsRegeln.DoImportRegeln(dlgOpen.FileName, false);
        zeigeRegeln();
      }
    }

    /// <summary>
    /// Lädt die Standard-Regeln und Kategorien
    /// </summary>
    private void Standard()
    {
      // Two questions: the first confirms the import, and the second optionally empties the
      // Kategorien and Regeln tables beforehand.
      if (MibelixOption.MsgBox("Möchten Sie die Standard-Regeln und Kategorien in Ihre Datenbank einlesen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        if (MibelixOption.MsgBox("Sollen die vorhandenen Regeln und Kategorien zuvor ALLE gelöscht werden?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          User.Db.Execute("DELETE FROM Kategorien");
          User.Db.Execute("DELETE FROM Regeln");
          // Reloads the in-memory category list so that it matches the emptied table before the
          // standard import runs.
          User.Kategorien.Fill(User.Db);
        }

        clsRegeln.ImportRegelnStd(false); // STD: Regeln einlesen
        zeigeRegeln();
      }
    }

    /// <summary>
    /// Prüft auf fehlerhafte Sortierung in der Datenbank
    /// </summary>
    public void CheckSort()
    {
      // Walks the rules ordered by Nr and rewrites Nr as 1, 2, 3 and so on, e.g. 1, 3, 7 becomes
      // 1, 2, 3. Update runs only if a value changed; errors appear in a message box.
      try
      {
        bool bSave = false;

        using (var mRs = new RecordSet("SELECT * FROM Regeln ORDER BY Nr", User.Db))
        {
          if (mRs.State() == 1)
          {
            int i = 1;

            while (!mRs.EOF)
            {

              if (mRs.GetLong("Nr") != i)
              {
                mRs.SetLong("Nr", i);
                bSave = true;
              }


              mRs.MoveNext();
              i += 1;
            }

            if (bSave)
            {
              mRs.Update();
            }

            mRs.Close();
          }
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.ToString(), "Regeln CheckSort");
      }
    }
    #endregion

    /// <summary>
    /// Prüft das Regel-Menü und ersetzt es evtl durch einen Popup bei Right-Click
    /// </summary> 
    /// <param name="key"></param>
    /// <param name="clickEvent"></param>
    private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      // "kat_neu" lists one "neu"+type entry per rule type; any other popup key gets the "Mehr"
      // menu without Edit and Delete.
      var ctx = new MibelixContextMenu(clickEvent);
      switch (key)
      {
        case "kat_neu":
          ctx.AddMenu("Neue Kategorie-Regel", "neu" + (int)MibelixRegelTyp.entKat);
          ctx.AddMenu("Neue Markierungs-Regel", "neu" + (int)MibelixRegelTyp.entFarb);
          ctx.AddMenu("Neue Umbuchungs-Regel", "neu" + (int)MibelixRegelTyp.entUmb);  // Umbuchung
          ctx.AddMenu("Neue Verwendungszweck-Regel", "neu" + (int)MibelixRegelTyp.entEmpf);
          ctx.AddMenu("Neue Splitbuchungs-Regel", "neu" + (int)MibelixRegelTyp.entSplt);
          break;
        default:
          zeigePopup(true, ctx);
          break;
      }

      tbUnten.SetContextMenu(ctx.GetContextMenu);
    }

    /// <summary>
    /// With bMehr false, Edit and Delete are added at the top, enabled only while rules exist.
    /// </summary>
    private void zeigePopup(bool bMehr, MibelixContextMenu menu)
    {
      if (!bMehr)
      {
        menu.AddMenu("Ändern", "edit", !mbKeineRegeln);
        menu.AddSeparator();
        menu.AddMenu("Löschen", "delete", !mbKeineRegeln);
        menu.AddSeparator();
      }
      menu.AddMenu("Markierte Regeln anwenden", "anwenden");
      menu.AddMenu("Alle Regeln anwenden", "anwAlle");
      menu.AddSeparator();
      menu.AddMenu("Regeln und Kategorien importieren", "import");
      menu.AddMenu("Regeln und Kategorien exportieren", "export");
      menu.AddSeparator();
      menu.AddMenu("Standard-Regeln und Kategorien wiederherstellen", "standard");
    }
    private void tbUnten_PopupClick(string key)
    {
      PopupClick(key);
    }
    /// <summary>
    /// Shared by the toolbar popup and the grid context menu; unlike tbUnten_Click, "cancel" here
    /// closes without changing ReShow.
    /// </summary>
    private void PopupClick(string key)
    {
      switch (key)
      {
        case "edit":
          Edit();
          break;
        case "delete":
          Loesche();
          break;
        case "anwenden":
          Anwenden(false);
          break;
        case "anwAlle":
          Anwenden(true);
          break;
        case "import":
          this.Import();
          break;
        case "export":
          clsRegeln.ExportRegeln();
          break;
        case "standard":
          this.Standard();
          break;
        case "cancel":
          Close();
          break;
        default:
          if (key.StartsWith("neu"))
            Neu(MibelixProcs.StringToInt(key.Substring(3)));
          break;
      }
    }
    /// <summary>
    /// The grid's context menu is the full menu, including Edit and Delete.
    /// </summary>
    private void GrdRegeln_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      var ctx = new MibelixContextMenu(clickEvent);
      zeigePopup(false, ctx);
      grdRegeln.CtxMenu = ctx.GetContextMenu;
    }

    private void GrdRegeln_PopupClick(string key)
    {
      PopupClick(key);
    }

    /// <summary>
    /// Below three characters, the filter is cleared only once, so further short keystrokes don't
    /// reload the grid.
    /// </summary>
    private void TxtSuche_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (txtSuche.Text.Length > 2)
      {
        mSuchText = txtSuche.Text;
        zeigeRegeln();
      }
      else
      {
        if (mSuchText != "")
        {
          mSuchText = "";
          zeigeRegeln();
        }
      }
    }

    #endregion
  }
}
