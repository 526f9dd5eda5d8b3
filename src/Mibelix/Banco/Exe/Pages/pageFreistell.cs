/*
 * Shows, edits, prints and stores a list of per-bank entries with amount, note and from/to dates,
 * all kept in the grid grdDaten. zeigeDaten loads the single row of table Daten whose Typ is
 * cDatenFreistellAuftrag and splits it into grid rows; with no such row it seeds the grid from
 * BankDaten via FillDefault. Save and grid clicks move values between the edit fields and a grid
 * row, and every save or delete goes through SaveToDb. SaveToDb rebuilds the whole stored string
 * from the grid. mbEdit decides whether Save overwrites the selected row or appends, and mbDaten
 * gates clicks into the edit fields.
 */
#pragma warning disable 1591

namespace Mibelix.Banco.Exe.Pages {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Text;
    using Mibelix.Banco.DockControls;
    using Mibelix.Banco.Controls;
    using Mibelix.Banco.Db;
    using Mibelix.Banco.Option;
    using Mibelix.Banco.Grids;
    using Mibelix.Banco.Procs;

/// <summary>
/// Interaction logic for pageFreistell.xaml
/// </summary>
public partial class pageFreistell : MibelixPageBase {
  /// <summary>
  /// Grid column indexes; the stored field order is bank, amount, note, from, to, which differs
  /// from the column order here.
  /// </summary>
  private const int COL_BNK = 0;
  private const int COL_NOT = 1;
  private const int COL_BET = 2;
  private const int COL_VON = 3;
  private const int COL_BIS = 4;
  
  /// <summary>
  /// Field separator inside one stored line; lines themselves are separated by tab characters.
  /// </summary>
  private const char TRENNZ = '~';
  
  /// <summary>
  /// True after a grid row was clicked into the edit fields, so Save overwrites grdDaten.Row
  /// instead of appending; Leeren resets it.
  /// </summary>
  private bool mbEdit = false;
  
  /// <summary>
  /// Set once any row is added; grdDaten_GridClicked ignores clicks while it is false.
  /// </summary>
  private bool mbDaten;

  
  public pageFreistell() {
    this.InitializeComponent();
    this.dock.Init(((System.Windows.Controls.StackPanel)(this.spDock)));
    this.tbDaten.Add("_Speichern", "save", "speichern", "Daten des Freistellungsauftrags speichern");
    this.tbDaten.Add("_Leeren", "clear", "leeren", "Daten der Felder leeren");
    this.tbUnten.Add("_Löschen", "delete", "delete", "Freistellungsauftrag löschen");
  }
  
  private void MibelixPage_Loaded(object sender, RoutedEventArgs e) {
    zeigeDaten();
  }
  
  public override bool PageClosing() {
    return true;
  }
  
  public override void RefreshLayout() {
  }
  
  public override void Aktualisiere() {
  }

  public override void Drucken() {
    DruckOptionen druckOpt;
    string[] arrTitel;
    string[] arrHeader;
    string[] arrFooter;
    string[] sortierung;

    // Printing is limited to the selected grid rows, with a title-only header and no sort columns.
    druckOpt = clsDruck.WähleDruckBereich(DruckModus.nurSelektierteZeilen);
    arrTitel = new string[] { "Freistellungsaufträge"};
    arrHeader = clsDruck.GetHeaderNurTitel("Freistellungsaufträge");
    arrFooter = clsDruck.GetFooter();
    //Einstellung für Sortierung
    sortierung = new string[0];

    this.grdDaten.Druck(druckOpt, arrHeader, arrTitel, arrFooter, sortierung);
  }

  public override void KontoChanged() {
  }

  private void tbDaten_Click(string key) {
    switch (key) {
      case "save":
        Save();
        break;
      case "clear":
        Leeren();
        break;
    }
  }

  private void tbUnten_Click(string key) {
    switch (key) {
      case "delete":
        Loesche();
        break;
      case "print":
        Drucken();
        break;
    }
  }

  /// <summary>
  /// Die Daten aus der Tabelle Daten lesen und in den Listview einfügen
  /// </summary>
  private void zeigeDaten() {
    string sDaten;
    string[] aLines, aLine;
    double dSumme = 0;
    try {
      mbDaten = false;
      this.grdDaten.Init(MibelixGridBase.eModus.Freistellungsaufträge);
      this.grdDaten.Clear();
      this.grdDaten.Rows = 0;
      // Only the row of the freistell data type is read; the whole list lives in its Daten column.
      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixOption.MibelixDaten.cDatenFreistellAuftrag).ToString(), User.Db);
      if (rs.State() == 1) {
        rs.MoveFirst();
        //fehlen die Daten, sofort die Default füllen und beenden
        if (rs.EOF) {
          FillDefault();
        }
        else {
          sDaten = rs.GetValue("Daten");
          //aus dem String wieder das Array machen
          aLines = sDaten.Split('\t');
          for (int i = 0; i < aLines.Length; i++) {
            aLine = aLines[i].Split(TRENNZ);
            if (aLine.Length < 4)
              continue;
            // The running total feeds the "Summe" text in the dock title.
            dSumme += MibelixProcs.BetragWert(aLine[1]);
            AddInstitut(aLine[0], aLine[1], aLine[2], aLine[3], aLine[4]);
          }
        }
        rs.Close();
      }
      else {
        FillDefault();
      }
      //Summenanzeige im Titel der Übersicht
      MibelixDockItem di = this.dock.ItemByKey("freistell");
      if (di != null) {
        di.TitleRight = "Summe: " + MibelixProcs.Betrag2String(dSumme);
      }
      this.grdDaten.SetItemSource(false);
    }
    catch (Exception ex) {
      MessageBox.Show(ex.Message, "Freistell_zeigeDaten");
    }
  }
  
  /// <summary>
  /// Appends one row at index Rows before incrementing, so the first call writes row 0.
  /// </summary>
  private void AddInstitut(string sBank, string sBetrag, string sNotiz = "", string sVon = "", string sBis = "") {
    this.mbDaten = true;
    int a = this.grdDaten.Rows;
    this.grdDaten.Rows++;
    //Grid aktualisieren
    SetRowData(a, sBank, sBetrag, sNotiz, sVon ,sBis);

  }
  
  /// <summary>
  /// Returns text unchanged when shorter than maxLen, otherwise its first maxLen characters.
  /// </summary>
  private string Right(string text, int maxLen) {
    if (text.Length < maxLen) {
      return text;
    }
    else
      return text.Substring(0, maxLen);
  }

  //Aus den Daten einen langen String machen, in die Tabelle Daten schreiben
  private void Save() {
    string dtVon = "";
    string dtBis = "";
    // For a new entry the row index is the old count, i.e. the slot the following increment
    // creates.
    int iRow = this.grdDaten.Rows;
    //bei Edit auf die angezeigten Daten
    if (mbEdit) {
      iRow = this.grdDaten.Row;
    }
    else {
      this.grdDaten.Rows++;
    }
    // Picker dates are turned into HBCI form first, because SetRowData expects HBCI input and
    // converts it to display text.
    if (this.dtpVon.SelectedDate.HasValue)
      dtVon = MibelixProcs.ConvDate2Hbci(this.dtpVon.SelectedDate.Value);
    if (this.dtpBis.SelectedDate.HasValue)
      dtBis = MibelixProcs.ConvDate2Hbci(this.dtpBis.SelectedDate.Value);

    SetRowData(iRow, this.txtInstitut.Text, this.txtBetrag.Text, this.txtNotiz.Text, dtVon, dtBis);

    //in Db schreiben
    SaveToDb();

  }

  /// <summary>
  /// Takes dates in HBCI form and writes display strings to the grid; blank dates become empty
  /// cells.
  /// </summary>
  private void SetRowData(int Row, string sBank, string sBetrag, string sNotiz = "", string sVon = "", string sBis = "") {
    this.grdDaten.SetText(Row, COL_BNK, sBank);
    this.grdDaten.SetText(Row, COL_BET, sBetrag);
    this.grdDaten.SetText(Row, COL_NOT, sNotiz);
    if (string.IsNullOrWhiteSpace(sVon))
      this.grdDaten.SetText(Row, COL_VON, "");
    else
      this.grdDaten.SetText(Row, COL_VON, MibelixProcs.ConvHbci2DateString(sVon));
    if (string.IsNullOrWhiteSpace(sBis))
      this.grdDaten.SetText(Row, COL_BIS, "");
    else
      this.grdDaten.SetText(Row, COL_BIS, MibelixProcs.ConvHbci2DateString(sBis));
    //Daten reinschreiben
    this.grdDaten.SetRowData(Row, Row);

  }

  private void Loesche() {
    if (this.grdDaten.SelectedRows.Count > 0) {
      if (MibelixOption.MsgBox("Möchten Sie die markierten Einträge löschen?", "Löschen", MessageBoxButton.YesNo,
                                  MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
        // Each selected index is removed in turn, then the remaining grid is saved and reloaded so
        // IDs and the total match the stored string.
        for (int row = 0; row < this.grdDaten.SelectedRows.Count; row++) {
          int iRow = this.grdDaten.SelectedRows[row];
          this.grdDaten.RemoveRowWithID(iRow);
        }
        SaveToDb();
        zeigeDaten();
      }
    }

  }
  
  private void Leeren() {
    this.txtBetrag.Text = "";
    this.txtInstitut.Text = "";
    this.txtNotiz.Text = "";
    this.dtpVon.SelectedDate = null;
    this.dtpBis.SelectedDate = null;
    this.mbEdit = false;
    // Clearing the selection together with mbEdit makes the next Save append a new row.
    this.grdDaten.Row = -1;
  }

  /// <summary>
  /// Alles wird in einem string gespeichert, zeigeDaten zerlegt ihn dann wieder
  /// in Zeilen und 5 Spalten
  /// </summary>
  private void SaveToDb() {
    StringBuilder sb = new StringBuilder();
    string sVon, sBis;
    double dSumme = 0;
    //die Anzeigedaten kommen immer aus dem Grid, diese werden gespeichert
    try {
      // The grid is the only source; rows not in the grid are dropped from the stored string.
      for (int i = 0; i < this.grdDaten.Rows; i++) {
        //3,4 Daten werden in HBCI Datum gewandelt
        sVon = this.grdDaten.GetText(i, COL_VON);
        // Grid dates are display strings and go back to HBCI form so zeigeDaten and SetRowData can
        // read them again.
        if (sVon != "") {
          sVon = MibelixProcs.ConvDateString2Hbci(sVon);
        }
        sBis = this.grdDaten.GetText(i, COL_BIS);
        if (sBis != "") {
          sBis = MibelixProcs.ConvDateString2Hbci(sBis);
        }
        StringBuilder sbLine = new StringBuilder();
        sbLine.Append(this.grdDaten.GetText(i, COL_BNK) + TRENNZ);
        sbLine.Append(this.grdDaten.GetText(i, COL_BET) + TRENNZ);
        sbLine.Append(this.grdDaten.GetText(i, COL_NOT) + TRENNZ);
        sbLine.Append(sVon + TRENNZ);
        sbLine.Append(sBis);
        // Each line ends with a tab, so the stored text ends with one trailing separator.
        sb.Append(sbLine.ToString() + "\t");
        dSumme += MibelixProcs.BetragWert(this.grdDaten.GetText(i, COL_BET));
      }
      //Summenanzeige im Titel der Übersicht
      MibelixDockItem di = this.dock.ItemByKey("freistell");
      if (di != null) {
        di.TitleRight = "Summe: " + MibelixProcs.Betrag2String(dSumme);
      }

      RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = " + ((int)MibelixOption.MibelixDaten.cDatenFreistellAuftrag).ToString(), User.Db);
      // On first save a new Daten row is created with the type and the next free ID; otherwise the
      // existing row is overwritten.
      if (rs.EOF) {
        rs.AddNew();
        rs.SetLong("Typ", (int)MibelixOption.MibelixDaten.cDatenFreistellAuftrag);
        rs.SetLong("ID", clsDb.FindLastID("Daten") + 1);
      }
      rs.SetValue("Daten", sb.ToString());
      rs.Update();
      rs.Close();
    }
    catch (Exception ex) {
      MessageBox.Show(ex.Message, "SaveToDB");
    }
  }
  
  private void FillDefault() {
    //Grunddaten aus den Banken zuordnen
    string sBank;
    string b;
    // Each bank becomes one row with its FreistellBetrag and no note or dates.
    RecordSet rs = new RecordSet("SELECT * FROM BankDaten", User.Db);
    rs.MoveFirst();
    while (!rs.EOF) {
      sBank = rs.GetValue("BankName");
      b = rs.GetValue("FreistellBetrag");
      AddInstitut(sBank, b, "", "", "");
      rs.MoveNext();
    }
  }

  /// <summary>
  /// Copies the clicked row into the edit fields and switches Save into overwrite mode.
  /// </summary>
  private void grdDaten_GridClicked(int Row, int ID) {
    DateTime dt;
    if (mbDaten) {
      this.mbEdit = true;
      this.txtInstitut.Text = this.grdDaten.GetText(Row, COL_BNK);
      this.txtBetrag.Text = MibelixProcs.FormatBetragOut(this.grdDaten.GetText(Row, COL_BET));
      this.txtNotiz.Text = this.grdDaten.GetText(Row, COL_NOT);
      //Datum Von
      string dat = this.grdDaten.GetText(Row, COL_VON);
      if (string.IsNullOrWhiteSpace(dat))
        dtpVon.SelectedDate = null;
      else {
        // The display date goes to HBCI form and back to DateTime so the picker gets a real date.
        dt = MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(dat));
        // Only years 2001 to 2998 are shown; any other year leaves the picker empty.
        if (dt.Year > 2000 && dt.Year < 2999) {
          dtpVon.SelectedDate = dt;
        }
        else
          dtpVon.SelectedDate = null;
      }
      //Datum Bis
      dat = this.grdDaten.GetText(Row, COL_BIS);
      if (string.IsNullOrWhiteSpace(dat))
        this.dtpBis.SelectedDate = null;
      else {
        dt = MibelixProcs.ConvHbci2Date(MibelixProcs.ConvDateString2Hbci(dat));
        if (dt.Year > 2000 && dt.Year < 2999) {
          this.dtpBis.SelectedDate = dt;
        }
        else
          this.dtpBis.SelectedDate = null;
      }
    }
  }

  private void Dock_MenuClick(string ItemKey, string MenuKey) {
    if (MenuKey == "tabanpassen") {
      this.grdDaten.ZeigeOptions();
    }
    else if (MenuKey == "tabsuche") {
      this.grdDaten.Search();
    }
  }

  private void TxtBetrag_LostFocus(object sender, RoutedEventArgs e) {
    // Reformats the typed amount on leaving the field, the same formatting used when a row is
    // clicked.
    this.txtBetrag.Text = MibelixProcs.FormatBetragOut(this.txtBetrag.Text);
  }
}
}
