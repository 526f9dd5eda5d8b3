/*
 * Shows the securities held in the user's depots as a grid and as a price chart. FillDepotGrid
 * reads the Depot table and drops duplicate WKN/ISIN entries. It matches each entry against the
 * securities in Global.Comm.Aktien to fill the latest price and the performance over the range
 * chosen in bereich. Checking rows drives ShowKursInfos, then FillArrays, then FillKurse, then
 * ShowChart, then ShowImage; the last step renders UCBanco7Chart to a bitmap in imgKurse. These
 * methods share lAktien, lKursRows and DepotChartMarkierung, and most event handlers do nothing
 * until mLoaded is set by the grid's first load. PageClosing writes the view settings and checked
 * WKNs back to the options.
 */
using Mibelix.Banco.Auswertung;
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Controls;
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Controls;
using Mibelix.Banco.DockControls;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Exe.Forms;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Serialize;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mibelix.Banco.Exe.Pages
{
  public partial class pageDepotChart : MibelixPageBase
  {
    /// <summary>
    /// True only while AlleKurswerteHolen refills the grid; while true, bereich_SelectionChanged
    /// skips ShowAllPerformances.
    /// </summary>
    private bool mAbruf = false;
    private int mKontoID = 0;
    /// <summary>
    /// Print mode flags read by Drucken: mbChart prints the chart, otherwise mbKurse picks grdKurs
    /// over grdDaten. PopupClick sets both before each print.
    /// </summary>
    private bool mbChart = false;
    private bool mbKurse = false;
    /// <summary>
    /// Column keys of grdDaten; the methods below pass the same text as literals, so renaming a
    /// column means changing both.
    /// </summary>
    public const string DEP_COL_AKT = "+";
    public const string DEP_COL_WKN = "WKN";
    public const string DEP_COL_ISN = "ISIN";
    public const string DEP_COL_NAM = "Name";
    public const string DEP_COL_PRS = "Kurspreis";
    public const string DEP_COL_WAH = "Währung";
    public const string DEP_COL_DAT = "Kursdatum";
    public const string DEP_COL_PFZ = "Performanz (%)";
    public const string DEP_COL_LEG = "Legende";
    /// <summary>
    /// Set by the first grdDaten_GridLoaded; the selection, click and image handlers return early
    /// until then.
    /// </summary>
    private bool mLoaded = false;
    /// <summary>
    /// Keys already placed in grdDaten during one FillDepotGrid pass; AktieInGrid uses them to skip
    /// duplicates, and FillDepotGrid clears them first.
    /// </summary>
    private List<string> WKNs = new List<string>();
    private List<string> ISINs = new List<string>();
    private UCBanco7Chart mChart = null;
    /// <summary>
    /// WKNs of the checked rows. Init loads them from a semicolon-separated setting, FillArrays
    /// adds and removes entries as rows are checked, and FillDepotGrid uses them to restore the
    /// check marks.
    /// </summary>
    private List<string> DepotChartMarkierung = new List<string>();
    private string DepotChartZeitraum;
    private int DepotChartAbweichnung;
    private int DepotChartAnzeigeTyp;
    /// <summary>
    /// Parallel lists: position i of lKursRows is a grdDaten row and position i of lAktien is its
    /// matching security. They are rebuilt by FillArrays or ShowAllPerformances and read by
    /// position in FillKurse.
    /// </summary>
    private List<int> lKursRows = new List<int>();
    private List<clsAktie> lAktien = new List<clsAktie>();

    public pageDepotChart()
    {
      ControlSettings.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.StdCodierung);
      // Init reads and fills the XAML controls, so it must follow InitializeComponent.
      this.InitializeComponent();
      this.Init();
    }

    public override void Aktualisiere()
    {
    }

    public override void Drucken()
    {
      // Chart printing goes through the chart's own preview; both table modes first ask for a
      // print range and stop if it is cancelled.
      if (this.mbChart)
      {
        this.mChart.printWithPreview();
      }
      else
      {
        DruckOptionen druckOptionen = clsDruck.WähleDruckBereich(DruckModus.Original);
        if (!druckOptionen.Result)
          return;
        string[] header = clsDruck.GetHeader();
        string[] footer = clsDruck.GetFooter();
        // The dock item title becomes the print title: item 1 for the price history, item 0 for
        // the holdings table.
        string[] title = this.mbKurse ? new string[1]
        {
          this.depotchart.Items[1].Title
        } : new string[1]
        {
          this.depotchart.Items[0].Title
        };
        string[] subheader = new string[0];
        if (this.mbKurse)
          this.grdKurs.Druck(druckOptionen, header, title, footer, subheader);
        else
          this.grdDaten.Druck(druckOptionen, header, title, footer, subheader);
      }
    }

    public override void KontoChanged()
    {
    }

    public override bool PageClosing()
    {
      // Saves the range, display mode and chart type so that Init restores them next time.
      MibelixOption.Serializer.CurUser.Option.Setting.DepotChartZeitraum = this.bereich.Bereich;
      MibelixOption.Serializer.CurUser.Option.Setting.DepotChartAbweichung = this.cboAnzeige.SelectedIndex;
      MibelixOption.Serializer.CurUser.Option.Setting.DepotChartAnzeigeTyp = this.mChart.ChartTypeAsInt;
      string markierung = "";
      int rowNumber = 0;
      try
      {
        // Any exception here ends the loop, and markierung keeps what was collected so far. If the
        // grid's RowHeight is below 1 the loop exits before reading any row, which leaves
        // markierung empty.
        for (int index = 0; index < this.grdDaten.Rows; ++index)
        {
          if (this.grdDaten.RowHeight < 1.0)
            break;
          rowNumber = this.grdDaten.GetRowNumber(index);
          if (this.grdDaten.GetBool(rowNumber, "+"))
            markierung = markierung + this.grdDaten.GetText(rowNumber, "WKN") + ";";
        }
      }
      catch
      {
      }
      // Stored in MibelixOption.Setting, the same place Init reads the list from, not under
      // CurUser.
      MibelixOption.Setting.DepotChartMarkierung = markierung;
      MibelixOption.Serializer.CurUser.Option.Setting.DepotLegende = this.chkLegende.IsChecked.Value;
      MibelixOption.Serializer.CurUser.Option.Setting.DepotBeschriftung = this.chkBeschriftung.IsChecked.Value;
      return true;
    }

    public override void RefreshLayout()
    {
      this.tbUnten.Background = this.Background;
      this.grdKurs.Refresh();
      this.grdDaten.Refresh();
      this.SetChartBackground();
      this.ShowImage();
      this.grdGraph.Background = this.Background;
      this.auswGraph.Refresh();
      this.auswGrid.Refresh();
      ControlSettings.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.StdCodierung);
    }

    /// <summary>
    /// Applies the saved checkbox states to the chart; both handlers return at once unless grdDaten
    /// has already loaded.
    /// </summary>
    private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e)
    {
      this.chkBeschriftung_Click(null, null);
      this.chkLegende_Click(null, null);
    }

    private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e)
    {
      // Settings are saved on every unload as well as on explicit page closing.
      this.PageClosing();
    }

    private void Init()
    {
      this.lblNoData.Content = "In diesem Zeitraum sind keine Wertpapierkurse vorhanden.\r\nBitte wählen Sie einen anderen Zeitraum oder aktualisieren\r\nSie die Kurse, indem Sie auf 'Abruf' klicken.";
      // The security list must be loaded before FillDepotGrid matches depot entries against it.
      Global.Comm.Aktien.ReadDB();
      this.depotchart.Init(this.spDock);
      // Starts in grid view; mLoaded is still false, so the DepotChart setting is not overwritten
      // here.
      this.auswGrid_Checked("", false);
      string[] markierungen = Mibelix.Banco.Option.MibelixOption.Setting.DepotChartMarkierung.Split(';');
      foreach (string markierung in markierungen)
      {
        if (!string.IsNullOrEmpty(markierung))
          this.DepotChartMarkierung.Add(markierung);
      }
      this.DepotChartZeitraum = MibelixOption.Serializer.CurUser.Option.Setting.DepotChartZeitraum;
      this.DepotChartAbweichnung = MibelixOption.Serializer.CurUser.Option.Setting.DepotChartAbweichung;
      this.DepotChartAnzeigeTyp = MibelixOption.Serializer.CurUser.Option.Setting.DepotChartAnzeigeTyp;
      // An empty saved range falls back to the last three months.
      if (this.DepotChartZeitraum == "")
        this.DepotChartZeitraum = "letzte 3 Monate";
      this.FillToolBar();
      // FillChartTypes needs DepotChartAnzeigeTyp, which is read just above, to preselect the
      // saved type.
      this.FillChartTypes();
      // The chart object must exist before SetChartBackground and the settings below touch it.
      this.mChart = new UCBanco7Chart();
      this.SetChartBackground();
      this.bereich.Bereich = this.DepotChartZeitraum;
      this.cboAnzeige.SelectedItem = this.DepotChartAbweichnung;
      this.mChart.ChartTypeAsInt = this.DepotChartAnzeigeTyp;
      this.chkLegende.IsChecked = new bool?(MibelixOption.Serializer.CurUser.Option.Setting.DepotLegende);
      this.chkBeschriftung.IsChecked = new bool?(MibelixOption.Serializer.CurUser.Option.Setting.DepotBeschriftung);
      bool depotChart = MibelixOption.Serializer.CurUser.Option.Setting.DepotChart;
      this.auswGrid.DoChecked(!depotChart);
      this.auswGraph.DoChecked(depotChart);
      // Only the graph case needs a call, because auswGrid_Checked already set up grid view above.
      if (depotChart)
        this.auswGraph_Checked("", true);
      this.mKontoID = User.AktivKontoId;
      this.FillDepotGrid();
    }

    private void FillToolBar()
    {
      // The second argument is the key that tbUnten_Click switches on ("holen", "neu", "delete",
      // "zusatz").
      this.tbUnten.Add("A_bruf", "holen", "abruf");
      this.tbUnten.Add("_Neu", "neu", "new");
      this.tbUnten.Add("_Löschen", "delete");
      this.tbUnten.AddPopup("_Mehr...", "zusatz");
    }

    /// <summary>
    /// sChartTypes and iChartTypes are read as parallel arrays: the name goes in Content and the
    /// numeric type in Tag. cboChartTyp_SelectionChanged and ShowChart read the Tag back. If no
    /// type matches the saved one, the selection is set to a fresh item that is not in the list.
    /// </summary>
    public void FillChartTypes()
    {
      int index = 0;
      ComboBoxItem selectedItem = new ComboBoxItem();
      foreach (string sChartType in clsDepot.sChartTypes)
      {
        ComboBoxItem item = new ComboBoxItem();
        item.Content = sChartType;
        item.Tag = clsDepot.iChartTypes[index];
        if (clsDepot.iChartTypes[index] == this.DepotChartAnzeigeTyp)
          selectedItem = item;
        this.cboChartTyp.Items.Add(item);
        ++index;
      }
      this.cboChartTyp.SelectedItem = selectedItem;
    }

    /// <summary>
    /// Rebuilds grdDaten from the Depot rows of every account with Nr &gt; 0, in ID order. For each
    /// entry it looks for a security in Global.Comm.Aktien by WKN, ISIN or name and fills the
    /// latest price and date. It then computes the performances and sets the toolbar and chart
    /// visibility from how many rows and prices were found. Any exception restores the cursor and
    /// shows a message.
    /// </summary>
    private void FillDepotGrid()
    {
      try
      {
        int gridIndex = 0;
        int row = 0;
        int aktieId = 0;
        int depotId = 0;
        string wkn = "";
        string isin = "";
        string name = "";
        bool markiert = false;
        bool kursGefunden = false;
        int ohneKurse = 0;
        clsAktie aktie = new clsAktie();
        List<int> doppelte = new List<int>();
        this.lAktien = new List<clsAktie>();
        // The wait cursor is reset on both the normal and the error path.
        System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
        this.grdDaten.Clear();
        this.grdDaten.RowVirtualization = false;
        this.grdDaten.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.DepotChart);
        this.WKNs.Clear();
        this.ISINs.Clear();
        using (Mibelix.Banco.Db.RecordSet recordSet = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Depot WHERE KontoID in (Select ID from Konten where Nr > 0) ORDER BY ID", User.Db))
        {
          recordSet.MoveFirst();
          while (!recordSet.EOF)
          {
            // A negative result means the WKN (or ISIN when the WKN is empty) has not been seen
            // yet; a repeated key adds no row.
            gridIndex = this.AktieInGrid(recordSet.GetValue("WKN"), recordSet.GetValue("ISIN"));
            if (gridIndex < 0)
            {
              depotId = recordSet.GetLong("ID");
              this.grdDaten.Rows = this.grdDaten.Rows + 1;
              wkn = recordSet.GetValue("wkn");
              try
              {
                // markiert becomes true if any rebuilt row was checked before; it later enables
                // the "holen" button.
                markiert |= this.DepotChartMarkierung.IndexOf(wkn) > -1;
                this.grdDaten.SetBool(row, "+", this.DepotChartMarkierung.IndexOf(wkn) > -1);
              }
              catch
              {
                this.grdDaten.SetBool(row, "+", false);
              }
              isin = recordSet.GetValue("isin");
              name = recordSet.GetValue("wpName");
              this.grdDaten.SetText(row, "WKN", wkn);
              this.grdDaten.SetText(row, "ISIN", isin);
              this.grdDaten.SetText(row, "Name", name);
              this.grdDaten.SetText(row, "Währung", recordSet.GetValue("Waehrung"));
              // Takes the first security matching by WKN, then ISIN, then name; empty keys never
              // match. The last price entry is used as the latest one.
              for (int index = 0; index < Global.Comm.Aktien.Count; ++index)
              {
                aktie = Global.Comm.Aktien.Item(index);
                if ((!string.IsNullOrEmpty(wkn) && aktie.WKN == wkn) || (!string.IsNullOrEmpty(isin) && aktie.ISIN == isin) || (!string.IsNullOrEmpty(name) && aktie.Name == name))
                {
                  this.grdDaten.SetText(row, "Kurspreis", MibelixProcs.FormatBetrag(aktie.Kurs(aktie.KursCount - 1).Kurs.Replace(".", ",")));
                  this.grdDaten.SetText(row, "Kursdatum", aktie.Kurs(aktie.KursCount - 1).Datum);
                  // Holdings in non-online accounts get their stored value updated from this
                  // latest price.
                  if (!User.Konten.ItemByID(recordSet.GetLong("KontoID")).IsOnlineKonto)
                    clsDepot.UpdateKurswertDieseAktie(depotId, aktie);
                  kursGefunden = true;
                  break;
                }
              }
              if (!kursGefunden)
              {
                // Marks rows with no matching security; GetKurseHeader uses this exact text to
                // leave such rows out of the price history.
                this.grdDaten.SetText(row, "Kursdatum", "keine Kurse vorhanden");
                ++ohneKurse;
              }
              aktieId = this.GetID(recordSet.GetValue("wkn"), recordSet.GetValue("isin"));
              // Legend colour as RRGGBB hex: a stored colour for the security ID if there is one,
              // otherwise a default chosen by row.
              this.grdDaten.SetText(row, "Legende", GetColor(2, row, aktieId).ToString());
              clsDepotRowData rowData = new clsDepotRowData(depotId, aktieId, row);
              rowData.wkn = wkn;
              rowData.isin = isin;
              rowData.name = name;
              // Row data is the Depot ID, which is 0 or more for saved rows; temporary rows added
              // by New use -1, and Delete and AlleKurswerteHolen test this sign.
              this.grdDaten.SetRowData(row, depotId);
              this.grdDaten.SetRowDataAsObject(row, rowData);
              this.grdDaten.SetRowNumber(row, row);
              ++row;
            }
            else
              doppelte.Add(gridIndex);
            // Reset per record so that one match does not carry over to the next entry.
            kursGefunden = false;
            recordSet.MoveNext();
          }
        }
        // Must run after all rows exist, because it looks rows up by WKN and fills the performance
        // column.
        this.ShowAllPerformances(true);
        this.grdDaten.SetItemSource(false);
        // Three outcomes: no rows disables the controls and both buttons; rows without any prices
        // hide the chart; otherwise the chart is shown and the saved display mode is applied.
        if (row == 0)
        {
          this.EnableAll(false);
          this.tbUnten.Button("holen").IsEnabled = false;
          this.tbUnten.Button("delete").IsEnabled = false;
        }
        else if (ohneKurse == row)
        {
          this.tbUnten.Button("delete").IsEnabled = false;
          this.mChart.Visible = false;
        }
        else
        {
          this.tbUnten.Button("delete").IsEnabled = false;
          this.mChart.Visible = true;
          this.cboAnzeige.SelectedIndex = this.DepotChartAbweichnung;
        }
        this.tbUnten.Button("holen").IsEnabled = markiert;
        System.Windows.Input.Mouse.OverrideCursor = null;
      }
      catch (Exception ex)
      {
        System.Windows.Input.Mouse.OverrideCursor = null;
        System.Windows.MessageBox.Show("Ein Fehler ist aufgetreten!\r\n" + ex.Message, "FillDepotChart");
      }
    }

    /// <summary>
    /// Builds grdKurs as a table with one column per checked row that has prices and one row per
    /// distinct date in the range. Each cell holds that security's price on that date, or stays
    /// empty. It relies on lKursRows and lAktien from FillArrays or ShowAllPerformances, and does
    /// nothing when lAktien is empty or a range date does not parse.
    /// </summary>
    private void FillKurse()
    {
      if (this.lAktien.Count < 1)
        return;
      string wkn = "";
      int datumVon = 0;
      int datumBis = 0;
      int datum = 0;
      int aktieIndex = 0;
      int kursZeile = 0;
      bool found = false;
      // Keeps the previous list, because GetKurseHeader replaces lKursRows with the header rows.
      // The loop below maps each header row to its security through its position in the old list.
      // Example: old rows [0,2,5] with securities [A,C,F], header rows [0,2,3,5] gives
      // [A,C,null,F]; the null column stays empty.
      List<int> aktienRows = this.lKursRows;
      DataTable kurseHeader = this.GetKurseHeader();
      List<clsAktie> spaltenAktien = new List<clsAktie>();
      foreach (int headerRow in this.lKursRows)
      {
        int position = aktienRows.IndexOf(headerRow);
        spaltenAktien.Add(position > -1 && position < this.lAktien.Count ? this.lAktien[position] : null);
      }
      this.grdKurs.Clear();
      this.grdKurs.Init(kurseHeader, true);
      this.grdKurs.Modus = Mibelix.Banco.Grids.MibelixGridBase.eModus.DepotChart;
      this.grdKurs.CanUserSortColumns = true;
      List<int> dates = new List<int>();
      List<int> startIndices = new List<int>();
      if (!int.TryParse(MibelixProcs.ConvDateString2Hbci(this.bereich.DatumVon), out datumVon))
        return;
      if (!int.TryParse(MibelixProcs.ConvDateString2Hbci(this.bereich.DatumBis), out datumBis))
        return;
      clsAktie aktie = new clsAktie();
      string datumText;
      int column;
      int row = 0;
      foreach (int kursRow in this.lKursRows)
      {
        // 20991231 marks "no start index yet" for this column.
        startIndices.Add(20991231);
        if (aktieIndex >= this.lKursRows.Count)
          break;
        if (aktieIndex >= spaltenAktien.Count)
          break;
        aktie = spaltenAktien[aktieIndex];
        if (aktie == null)
        {
          ++aktieIndex;
          continue;
        }
        wkn = this.grdDaten.GetText(kursRow, "WKN");
        row = this.grdDaten.GetRowFromText(wkn, "WKN");
        // Walks from the newest price backwards, collecting each in-range date once. The first
        // price older than the From date becomes the column's starting index for the forward
        // search below.
        for (int kursIndex = aktie.KursCount - 1; kursIndex > -1; --kursIndex)
        {
          if (int.TryParse(aktie.Kurs(kursIndex).Datum, out datum))
          {
            if (datum >= datumVon && datum <= datumBis)
            {
              if (dates.IndexOf(datum) < 0)
              {
                dates.Add(datum);
                found = true;
              }
            }
            else if (datum < datumVon)
            {
              startIndices[aktieIndex] = kursIndex;
              break;
            }
          }
        }
        // If in-range dates were collected but no older price exists, the search starts at the
        // first price.
        if (found && startIndices[aktieIndex] == 20991231)
          startIndices[aktieIndex] = 0;
        ++aktieIndex;
      }
      // Ascending date order is what lets the forward search below advance startIndices instead of
      // rescanning.
      dates.Sort((left, right) => left.CompareTo(right));
      datumText = "";
      column = 1;
      foreach (int date in dates)
      {
        column = 1;
        datumText = date.ToString();
        this.grdKurs.Rows = this.grdKurs.Rows + 1;
        // Column 0 holds the date as an integer string in the same form as the stored price dates,
        // so the text comparison in the search below works.
        this.grdKurs.SetText(kursZeile, 0, datumText);
        foreach (clsAktie current in spaltenAktien)
        {
          if (column - 1 >= startIndices.Count)
            break;
          if (current == null)
          {
            ++column;
            continue;
          }
          found = false;
          // The forward search resumes from the last matched index. This works because both the
          // dates and each security's prices are in ascending order. startIndices and spaltenAktien
          // are matched by position (column - 1), so both follow the header column order.
          for (int kursIndex = startIndices[column - 1]; kursIndex < current.KursCount; ++kursIndex)
          {
            if (current.Kurs(kursIndex).Datum == datumText)
            {
              found = true;
              this.grdKurs.SetText(kursZeile, column, MibelixProcs.FormatBetrag(current.Kurs(kursIndex).Kurs));
              startIndices[column - 1] = kursIndex;
              break;
            }
          }
          ++column;
        }
        ++kursZeile;
      }
      this.grdKurs.SetItemSource(false);
    }

    /// <summary>
    /// Rebuilds lAktien and lKursRows from the checked rows of grdDaten and keeps
    /// DepotChartMarkierung in step with the check marks. A row is listed once for each matching
    /// security that has at least one price inside the chosen range, because the search over
    /// securities does not stop at the first match.
    /// </summary>
    private void FillArrays()
    {
      this.lAktien = new List<clsAktie>();
      this.lKursRows = new List<int>();
      string wkn = "";
      string isin = "";
      string name = "";
      int datumVon = 0;
      int datumBis = 0;
      int datum = 0;
      bool markiert = false;
      clsAktie aktie = new clsAktie();
      if (!int.TryParse(MibelixProcs.ConvDateString2Hbci(this.bereich.DatumVon), out datumVon))
        return;
      if (!int.TryParse(MibelixProcs.ConvDateString2Hbci(this.bereich.DatumBis), out datumBis))
        return;
      for (int row = 0; row < this.grdDaten.Rows; ++row)
      {
        wkn = this.grdDaten.GetText(row, "WKN");
        isin = this.grdDaten.GetText(row, "ISIN");
        name = this.grdDaten.GetText(row, "Name");
        if (this.grdDaten.GetBool(row, "+"))
        {
          markiert = true;
          if (this.DepotChartMarkierung.IndexOf(wkn) < 0)
            this.DepotChartMarkierung.Add(wkn);
          for (int index = 0; index < Global.Comm.Aktien.Count; ++index)
          {
            aktie = Global.Comm.Aktien.Item(index);
            if ((!string.IsNullOrEmpty(wkn) && aktie.WKN == wkn) || (!string.IsNullOrEmpty(isin) && aktie.ISIN == isin) || (!string.IsNullOrEmpty(name) && aktie.Name == name))
            {
              for (int kursIndex = aktie.KursCount - 1; kursIndex > -1; --kursIndex)
              {
                // Scans newest to oldest and stops at the first in-range price; one such price is
                // enough to list the row.
                if (int.TryParse(aktie.Kurs(kursIndex).Datum, out datum) && datum >= datumVon && datum <= datumBis)
                {
                  this.lAktien.Add(aktie);
                  this.lKursRows.Add(row);
                  break;
                }
              }
            }
          }
        }
        else if (this.DepotChartMarkierung.IndexOf(wkn) > -1)
          this.DepotChartMarkierung.Remove(wkn);
      }
      // The price download button is enabled only while at least one row is checked.
      this.tbUnten.Button("holen").IsEnabled = markiert;
    }

    /// <summary>
    /// Sets the chart area colour from the StdBackground colour, or white when no serializer
    /// exists. The hex text is parsed as a 24-bit number, so "FFFFFF" gives 16777215. Any parse or
    /// conversion error leaves the chart colours unchanged.
    /// </summary>
    public void SetChartBackground()
    {
      try
      {
        string hexColor = "FFFFFF";
        int rgb = 0;
        MibelixSerializer serializer = MibelixOption.Serializer;
        if (serializer != null)
        {
          hexColor = serializer.Colors.Farben.GetColorAsHex(Mibelix.Banco.Serialize.BanCoColors.eColors.StdBackground);
          rgb = (int) Convert.ToUInt32(hexColor, 16);
        }
        else
          rgb = (int) Convert.ToUInt32(hexColor, 16);
        this.mChart.BackgroundColorAreaAsRgb = rgb;
        this.mChart.BackColor = (System.Drawing.Color) new System.Drawing.ColorConverter().ConvertFromString("#" + hexColor);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Turns the columns of grdKurs into one chart series each and renders the chart. It needs at
    /// least 4 grid columns, otherwise the image is hidden, and it reads series columns 1 through
    /// Columns - 3. Example: 6 columns gives series from columns 1, 2 and 3.
    /// </summary>
    private void ShowChart()
    {
      if (this.grdKurs.Columns < 4)
      {
        this.imgKurse.Visibility = Visibility.Hidden;
      }
      else
      {
        this.imgKurse.Visibility = Visibility.Visible;
        DataContainerBanco dataContainerBanco = new DataContainerBanco();
        DataItemBancoSeria seria = new DataItemBancoSeria();
        int rows = this.grdKurs.Rows;
        string wkn = "";
        string farbe = "";
        double startKurs = 0.0;
        double kurs = 0.0;
        int ersteZeile = 0;
        int zeile = 0;
        bool abweichung = this.cboAnzeige.SelectedIndex != 0;
        System.Drawing.Color color = new System.Drawing.Color();
        int column = 1;
        while (column < this.grdKurs.Columns - 2)
        {
          wkn = this.grdKurs.Column(column).Header.ToString();
          // Headers look like "KEY (EUR)" from GetKurseHeader; the text before " (" is the WKN or
          // ISIN used to find the legend row.
          wkn = wkn.Substring(0, wkn.IndexOf(" (")).Trim();
          for (int row = 0; row < this.grdDaten.Rows; ++row)
          {
            if (this.grdDaten.GetText(row, "WKN") == wkn)
            {
              farbe = this.grdDaten.GetText(row, "Legende");
              int length = farbe.Length;
              // The stored legend is RRGGBB and is rewritten with its byte pairs reversed:
              // "112233" becomes "#332211".
              farbe = "#" + farbe.Substring(length - 2) + farbe.Substring(length - 4, 2) + farbe.Substring(length - 6, 2);
              color = System.Drawing.ColorTranslator.FromHtml(farbe);
              break;
            }
          }
          ersteZeile = 0;
          // Finds the first row with a nonzero price. If none has one, zeile ends equal to rows
          // and no series is added.
          for (zeile = 0; zeile < rows; ++zeile)
          {
            double.TryParse(this.grdKurs.GetText(zeile, column), out kurs);
            if (kurs != 0.0)
            {
              ersteZeile = zeile;
              break;
            }
          }
          if (zeile != rows)
          {
            seria = dataContainerBanco.createDataSeria(wkn, color.ToArgb());
            // In deviation mode each point is the fraction (kurs - startKurs) / startKurs.
            // Example: start 50 and price 55 gives 0.1, which the Percent axis format displays.
            // Empty or zero cells add no point.
            if (abweichung)
              double.TryParse(this.grdKurs.GetText(ersteZeile, column), out startKurs);
            for (zeile = 0; zeile < rows; ++zeile)
            {
              double.TryParse(this.grdKurs.GetText(zeile, column), out kurs);
              if (abweichung && startKurs != 0.0)
              {
                if (kurs != 0.0)
                  seria.addDataPoint(zeile, (kurs - startKurs) / startKurs, MibelixProcs.ConvHbci2DateString(this.grdKurs.GetText(zeile, 0)));
              }
              else if (kurs != 0.0)
                seria.addDataPoint(zeile, kurs, MibelixProcs.ConvHbci2DateString(this.grdKurs.GetText(zeile, 0)));
            }
            dataContainerBanco.addDataSeria(seria);
          }
          ++column;
        }
        if (abweichung)
          this.mChart.AxisYFormat = EnumAxisYFormat.Percent;
        else
          this.mChart.AxisYFormat = EnumAxisYFormat.Currency;
        this.mChart.Currency = "€";
        // At most about 30 axis labels: 95 rows gives an interval of 3, and 20 rows gives an
        // interval of 20.
        if (rows > 30)
          this.mChart.AxisXInterval = rows / 30;
        else
          this.mChart.AxisXInterval = rows;
        this.mChart.showData(dataContainerBanco);
        // The data is redrawn with the currently selected chart type from the combo's Tag.
        this.mChart.ChartTypeAsInt = Convert.ToInt32(((ComboBoxItem) this.cboChartTyp.SelectedItem).Tag);
        this.ShowImage();
      }
    }

    /// <summary>
    /// Registers the key and returns -1 when the WKN (or the ISIN, if the WKN is empty) is new. It
    /// returns the list index when the key was seen before. If both are empty it always returns -1,
    /// so such entries are never treated as duplicates. Callers use only the sign.
    /// </summary>
    private int AktieInGrid(string wkn, string isin)
    {
      int index = -1;
      if (!(wkn != ""))
      {
        if (isin != "")
        {
          if (this.ISINs.IndexOf(isin) < 0)
            this.ISINs.Add(isin);
          else
            index = this.ISINs.IndexOf(isin);
        }
      }
      else if (this.WKNs.IndexOf(wkn) < 0)
        this.WKNs.Add(wkn);
      else
        index = this.WKNs.IndexOf(wkn);
      return index;
    }

    /// <summary>
    /// Returns the ID of the first security whose WKN or ISIN matches, ignoring empty keys, or 0 if
    /// none matches. Unlike the other lookups, it does not match by name.
    /// </summary>
    private int GetID(string wkn, string isin)
    {
      int id = 0;
      int index = 0;
      while (index < Global.Comm.Aktien.Count)
      {
        if ((!string.IsNullOrEmpty(wkn) && Global.Comm.Aktien.Item(index).WKN == wkn) || (!string.IsNullOrEmpty(isin) && Global.Comm.Aktien.Item(index).ISIN == isin))
          return Global.Comm.Aktien.Item(index).ID;
        ++index;
      }
      return id;
    }

    /// <summary>
    /// Returns a colour as six hex digits: the stored colour for type iTyp and reference ID if one
    /// exists. Otherwise type 2 gets the default colour for the row index, and any other type gets
    /// "000000".
    /// </summary>
    public static string GetColor(int iTyp, int Row, int ID)
    {
      clsFarbe clsFarbe = MibelixOption.Farben.Typ(iTyp).FarbeByRef(ID);
      if (clsFarbe != null)
        return clsFarbe.Color.ToString("X6");
      int B = 0;
      int G = 0;
      int R = 0;
      switch (iTyp)
      {
        case 2:
          clsAuswColor.GetDefaultColor(Row, ref R, ref G, ref B);
          break;
      }
      return R.ToString("X2") + G.ToString("X2") + B.ToString("X2");
    }

    /// <summary>
    /// Inserts or updates the Farben record for this reference, giving new records the highest
    /// existing ID plus one. It then reloads all colours so that GetColor returns the new value.
    /// The lookup filters by Ref only, not by Typ.
    /// </summary>
    private void FarbenNeu(int Typ, int Ref, int Color, string Name)
    {
      try
      {
        using (Mibelix.Banco.Db.RecordSet recordSet = new Mibelix.Banco.Db.RecordSet("SELECT * FROM Farben WHERE Ref = " + Ref.ToString(), User.Db))
        {
          recordSet.MoveFirst();
          if (recordSet.EOF)
          {
            recordSet.AddNew();
            recordSet.SetLong("ID", clsDb.FindLastID("Farben") + 1);
            recordSet.SetLong("Ref", Ref);
          }
          recordSet.SetLong("Typ", Typ);
          recordSet.SetLong("Farbe", Color);
          recordSet.SetValue("Name", Name);
          recordSet.Update();
        }
        MibelixOption.Farben.LeseFarben(User.Db);
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "FarbenNeu");
      }
    }

    private void EnableAll(bool enb)
    {
      // The range picker stays enabled even when everything else is disabled, so the user can pick
      // another period.
      this.bereich.IsEnabled = true;
      this.cboAnzeige.IsEnabled = enb;
      this.cboChartTyp.IsEnabled = enb;
      this.lblZeitraum.IsEnabled = enb;
      this.lblAnzeige.IsEnabled = enb;
      this.mChart.Visible = enb;
    }

    /// <summary>
    /// Builds the column layout for grdKurs: "Datum", then one column per checked row that has
    /// prices, named "WKN (currency)" with the ISIN as fallback. As a side effect it replaces
    /// lKursRows with exactly those rows in grid order.
    /// </summary>
    private DataTable GetKurseHeader()
    {
      DataTable kurseHeader = new DataTable();
      string wkn = "";
      string waehrung = "";
      kurseHeader.Columns.Add("Datum");
      this.lKursRows = new List<int>();
      for (int Row = 0; Row < this.grdDaten.Rows; ++Row)
      {
        if (this.grdDaten.GetBool(Row, "+") && this.grdDaten.GetText(Row, "Kursdatum") != "keine Kurse vorhanden")
        {
          wkn = this.grdDaten.GetText(Row, "WKN");
          if (string.IsNullOrEmpty(wkn))
            wkn = this.grdDaten.GetText(Row, "ISIN");
          waehrung = this.grdDaten.GetText(Row, "Währung");
          kurseHeader.Columns.Add(wkn + " (" + waehrung + ")");
          this.lKursRows.Add(Row);
        }
      }
      return kurseHeader;
    }

    /// <summary>
    /// Fills the performance of the single temporary row that New adds. It starts from the newest
    /// price on or before the From date, or from the first price if there is none, and compares it
    /// with the newest price. Example: 40 to 50 gives 25%. A checked row also adds the security to
    /// lAktien.
    /// </summary>
    private void ShowPerformanceGrid(int Row, clsAktie cls)
    {
      int datumVon = 0;
      int datum = 0;
      int startIndex = 0;
      int anzahl = 0;
      double startKurs = 0.0;
      double endKurs = 0.0;
      double performance = 0.0;
      if (this.grdDaten.GetBool(Row, "+"))
        this.lAktien.Add(cls);
      if (!int.TryParse(MibelixProcs.ConvDateString2Hbci(this.bereich.DatumVon), out datumVon))
        return;
      for (int kursIndex = cls.KursCount - 1; kursIndex > -1; --kursIndex)
      {
        if (int.TryParse(cls.Kurs(kursIndex).Datum, out datum) && datum <= datumVon)
        {
          anzahl = cls.KursCount - kursIndex;
          startIndex = kursIndex;
          break;
        }
      }
      if (anzahl == 0)
        anzahl = cls.KursCount;
      if (startIndex - anzahl < 1)
        anzahl = startIndex - 1;
      startKurs = MibelixProcs.BetragWert(cls.Kurs(startIndex).Kurs);
      endKurs = MibelixProcs.BetragWert(cls.Kurs(cls.KursCount - 1).Kurs);
      performance = (endKurs - startKurs) / startKurs * 100.0;
      this.grdDaten.SetText(Row, "Performanz (%)", MibelixProcs.FormatBetragOut(performance));
    }

    /// <summary>
    /// Computes the performance column for every grid row from the newest price on or before the
    /// From date to the newest price on or before the To date. For checked rows it also rebuilds
    /// lAktien and lKursRows. Rows without a usable interval get -99999999.
    /// </summary>
    private void ShowAllPerformances(bool bLoad = true)
    {
      string wkn = "";
      string isin = "";
      string name = "";
      clsAktie aktie = new clsAktie();
      int datumVon = 0;
      int datum = 0;
      int startIndex = 0;
      int endIndex = 0;
      bool found = false;
      int datumBis = 0;
      int anzahl = 0;
      double startKurs = 0.0;
      double endKurs = 0.0;
      double performance = 0.0;
      int row = 0;
      this.lAktien = new List<clsAktie>();
      this.lKursRows = new List<int>();
      if (!int.TryParse(MibelixProcs.ConvDateString2Hbci(this.bereich.DatumVon), out datumVon))
        return;
      if (!int.TryParse(MibelixProcs.ConvDateString2Hbci(this.bereich.DatumBis), out datumBis))
        return;
      // A From value below 200000 is replaced by 20300101 before the search.
      if (datumVon < 200000)
        datumVon = 20300101;
      for (int index = 0; index < this.grdDaten.Rows; ++index)
      {
        wkn = this.grdDaten.GetText(index, "WKN");
        isin = this.grdDaten.GetText(index, "ISIN");
        name = this.grdDaten.GetText(index, "Name");
        // Rows are looked up by WKN, so grid rows sharing a WKN all resolve to the first such row.
        row = this.grdDaten.GetRowFromText(wkn, "WKN");
        anzahl = 0;
        if (this.grdDaten.GetText(row, "Kurspreis") != "keine Kurse vorhanden")
        {
          for (int aktieIndex = 0; aktieIndex < Global.Comm.Aktien.Count; ++aktieIndex)
          {
            aktie = Global.Comm.Aktien.Item(aktieIndex);
            if ((!string.IsNullOrEmpty(wkn) && aktie.WKN == wkn) || (!string.IsNullOrEmpty(isin) && aktie.ISIN == isin) || (!string.IsNullOrEmpty(name) && aktie.Name == name))
            {
              startIndex = 0;
              endIndex = aktie.KursCount - 1;
              found = false;
              for (int kursIndex = aktie.KursCount - 1; kursIndex > -1; --kursIndex)
              {
                // Start: the newest price dated on or before From. Checked rows are listed here
                // the first time.
                if (int.TryParse(aktie.Kurs(kursIndex).Datum, out datum) && datum <= datumVon)
                {
                  if (this.grdDaten.GetBoolFromText(wkn, "WKN"))
                  {
                    this.lAktien.Add(aktie);
                    this.lKursRows.Add(row);
                  }
                  anzahl = aktie.KursCount - kursIndex;
                  startIndex = kursIndex;
                  found = true;
                  break;
                }
              }
              for (int kursIndex = aktie.KursCount - 1; kursIndex > -1; --kursIndex)
              {
                // End: the newest price dated on or before To; the IndexOf check avoids listing
                // the row twice.
                if (int.TryParse(aktie.Kurs(kursIndex).Datum, out datum) && datum <= datumBis)
                {
                  if (this.grdDaten.GetBoolFromText(wkn, "WKN") && this.lKursRows.IndexOf(row) < 0)
                  {
                    this.lAktien.Add(aktie);
                    this.lKursRows.Add(row);
                  }
                  endIndex = kursIndex;
                  anzahl = endIndex - startIndex;
                  found = true;
                  break;
                }
              }
              // This handles the case where no price interval was found. It reads the second
              // price, index 1; a security with fewer than two prices ends the search for this
              // row. If that price lies after the From date, it becomes the start. Otherwise the
              // row gets the marker -99999999 and the search for this row ends.
              if (anzahl == 0)
              {
                if (aktie.KursCount > 1 && int.TryParse(aktie.Kurs(1).Datum, out datum))
                {
                  if (datum > datumVon)
                  {
                    anzahl = 1;
                    startIndex = 1;
                    if (this.grdDaten.GetBool(row, "+"))
                    {
                      this.lAktien.Add(aktie);
                      this.lKursRows.Add(row);
                    }
                  }
                  else
                  {
                    this.grdDaten.SetText(row, "Performanz (%)", "-99999999");
                    break;
                  }
                }
                else
                  break;
              }
              // Example: start price 80 and end price 100 gives (100 - 80) / 80 * 100 = 25.
              if (found)
              {
                startKurs = MibelixProcs.BetragWert(aktie.Kurs(startIndex).Kurs);
                endKurs = MibelixProcs.BetragWert(aktie.Kurs(endIndex).Kurs);
                performance = (endKurs - startKurs) / startKurs * 100.0;
                this.grdDaten.SetText(row, "Performanz (%)", MibelixProcs.FormatBetragOut(performance));
              }
              else
                this.grdDaten.SetText(row, "Performanz (%)", "-99999999");
              // Only the first matching security is evaluated for each row.
              break;
            }
          }
        }
        else
          this.grdDaten.SetText(row, "Performanz (%)", "-99999999");
      }
    }

    private void depot_MenuClick(string ItemKey, string MenuKey)
    {
      // Only the "daten" item's column options and the search are handled; other menu keys are
      // ignored.
      if (MenuKey == "tabanpassen")
      {
        if (ItemKey != "daten")
          return;
        this.grdDaten.ZeigeOptions();
      }
      else
      {
        if (MenuKey != "tabsuche")
          return;
        this.grdDaten.Search();
      }
    }

    private void grdDaten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      this.ShowPopup(false, clickEvent);
    }

    private void grdKurs_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      this.ShowPopupKurs(clickEvent);
    }

    private void tbUnten_Click(string key)
    {
      switch (key)
      {
        case "holen":
          this.AlleKurswerteHolen();
          break;
        case "neu":
          this.New();
          break;
        case "delete":
          this.Delete();
          break;
        case "zusatz":
          break;
      }
    }

    private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      this.ShowPopup(true, clickEvent);
    }

    /// <summary>
    /// Builds the context menu for the holdings grid, or for the toolbar's "Mehr" popup when bMehr
    /// is true. Every item needs lAktien to be non-empty. "Farbe" also needs exactly one selected
    /// row whose row object is a clsDepotRowData with a nonzero CommID, so temporary rows, which
    /// store a clsNewDepot, cannot be given a colour.
    /// </summary>
    private void ShowPopup(bool bMehr, MibelixContextMenu.PopupClickEvent clickEvent)
    {
      // A grid with zero row height gets no new menu.
      if (this.grdDaten.RowHeight == 0.0)
        return;
      MibelixContextMenu mibelixContextMenu = new MibelixContextMenu(clickEvent);
      bool aktienVorhanden = this.lAktien.Count > 0;
      bool aktieGewaehlt = false;
      if (this.grdDaten.SelectedRows.Count == 1)
      {
        clsDepotRowData rowData = this.grdDaten.GetRowDataAsObject(this.grdDaten.GetRowNumber(this.grdDaten.Row)) as clsDepotRowData;
        aktieGewaehlt = rowData != null && rowData.CommID != 0;
      }
      mibelixContextMenu.AddMenu("Alle Kurswerte erneut holen", "AlleHolen", aktienVorhanden);
      mibelixContextMenu.AddSeparator();
      mibelixContextMenu.AddMenu("Farbe zuordnen", "Farbe", aktienVorhanden && aktieGewaehlt);
      mibelixContextMenu.AddSeparator();
      mibelixContextMenu.AddMenu("Depotkurs Stand als Tabelle drucken", "DruckTabelle", aktienVorhanden);
      mibelixContextMenu.AddMenu("Depotkurs Verlauf als Tabelle drucken", "DruckKurse", aktienVorhanden);
      mibelixContextMenu.AddSeparator();
      mibelixContextMenu.AddMenu("Depotkurs Stand als csv exportieren", "CSVExportStand", aktienVorhanden);
      mibelixContextMenu.AddMenu("Depotkurs Verlauf als csv exportieren", "CSVExport", aktienVorhanden);
      mibelixContextMenu.AddSeparator();
      mibelixContextMenu.AddMenu("Depotkurs Verlauf als Grafik drucken", "DruckChart", aktienVorhanden);
      if (bMehr)
        this.tbUnten.SetContextMenu(mibelixContextMenu.GetContextMenu);
      else
        this.grdDaten.CtxMenu = mibelixContextMenu.GetContextMenu;
    }

    private void ShowPopupKurs(MibelixContextMenu.PopupClickEvent clickEvent)
    {
      MibelixContextMenu mibelixContextMenu = new MibelixContextMenu(clickEvent);
      bool aktienVorhanden = this.lAktien.Count > 0;
      // Items are added only in grid view; in graph view the menu is empty.
      if (this.grdGrid.Visibility == Visibility.Visible)
      {
        mibelixContextMenu.AddMenu("Depotkurs Verlauf als Tabelle drucken", "DruckKurse", aktienVorhanden);
        mibelixContextMenu.AddSeparator();
        mibelixContextMenu.AddMenu("Depotkurs Verlauf als csv exportieren", "CSVExport", aktienVorhanden);
      }
      this.grdKurs.CtxMenu = mibelixContextMenu.GetContextMenu;
    }

    /// <summary>
    /// Menu keys come from ShowPopup and ShowPopupKurs. The print keys set mbKurse and mbChart
    /// before calling Drucken.
    /// </summary>
    private void PopupClick(string key)
    {
      switch (key)
      {
        case "DruckKurse":
          this.mbKurse = true;
          this.mbChart = false;
          this.Drucken();
          break;
        case "CSVExport":
          this.grdKurs.ExportCSV(false);
          break;
        case "AlleHolen":
          this.AlleKurswerteHolen();
          break;
        case "Farbe":
          this.FarbeZuordnen();
          break;
        case "DruckTabelle":
          this.mbKurse = false;
          this.mbChart = false;
          this.Drucken();
          break;
        case "CSVExportStand":
          this.grdDaten.ExportCSV(false);
          break;
        case "DruckChart":
          this.mbKurse = false;
          this.mbChart = true;
          this.Drucken();
          break;
      }
    }

    /// <summary>
    /// Asks for a security and fetches its data into the security store. A temporary entry becomes
    /// an unsaved grid row with row data -1; any other entry is saved as a Depot record and the
    /// grid is rebuilt. The grid, price table and chart are refreshed after a match.
    /// </summary>
    private void New()
    {
      frmDepotNeu frmDepotNeu = new frmDepotNeu();
      frmDepotNeu.ShowDialog();
      if (frmDepotNeu.DialogResult == true)
      {
        clsNewDepot newDepot = frmDepotNeu.NewDepot;
        Global.Comm.Aktien.Clear();
        // The list is cleared before and after the fetch, so the following loop sees only what
        // ReadDB loads from the database.
        clsComm.CommGetWPK(Global.Comm, newDepot.wkn, newDepot.isin, newDepot.name);
        Global.Comm.Aktien.Clear();
        Global.Comm.Aktien.ReadDB();
        clsAktie clsAktie = new clsAktie();
        bool found = false;
        for (int index = 0; index < Global.Comm.Aktien.Count; ++index)
        {
          clsAktie = Global.Comm.Aktien.Item(index);
          // Matching ignores case and succeeds on any of WKN, ISIN or name.
          if (clsAktie.WKN.ToUpper() == newDepot.wkn.ToUpper() || clsAktie.ISIN.ToUpper() == newDepot.isin.ToUpper() || clsAktie.Name.ToUpper() == newDepot.name.ToUpper())
          {
            found = true;
            if (newDepot.IsTemp)
            {
              int Row = this.grdDaten.Rows;
              this.grdDaten.Rows = this.grdDaten.Rows + 1;
              this.grdDaten.SetBool(Row, "+", true);
              this.grdDaten.SetText(Row, "WKN", clsAktie.WKN);
              this.grdDaten.SetText(Row, "ISIN", clsAktie.ISIN);
              this.grdDaten.SetText(Row, "Name", clsAktie.Name);
              // Temporary rows always show "EUR", and their Kursdatum is converted for display.
              this.grdDaten.SetText(Row, "Währung", "EUR");
              this.grdDaten.SetText(Row, "Kurspreis", MibelixProcs.FormatBetrag(clsAktie.Kurs(clsAktie.KursCount - 1).Kurs.Replace(".", ",")));
              this.grdDaten.SetText(Row, "Kursdatum", MibelixProcs.ConvHbci2DateString(clsAktie.Kurs(clsAktie.KursCount - 1).Datum));
              this.grdDaten.SetText(Row, "Legende", GetColor(2, Row, 0).ToString());
              clsDepotRowData clsDepotRowData = new clsDepotRowData(-1, 0, Row);
              newDepot.wkn = clsAktie.WKN;
              newDepot.isin = clsAktie.ISIN;
              newDepot.name = clsAktie.Name;
              this.ShowPerformanceGrid(Row, clsAktie);
              this.grdDaten.SetRowData(Row, -1);
              this.grdDaten.SetRowDataAsObject(Row, newDepot);
              this.grdDaten.SetRowNumber(Row, Row);
              this.grdDaten.SetItemSource(false);
            }
            else
            {
              clsDepot.SetNewDepotEntry(clsAktie.WKN, clsAktie.ISIN, clsAktie.Name, newDepot.KontoID);
              // FillDepotGrid starts with grdDaten.Clear(), so temporary rows added earlier are
              // dropped here.
              this.FillDepotGrid();
            }
            this.FillArrays();
            this.FillKurse();
            this.ShowChart();
            break;
          }
        }
        if (found)
          return;
        if (newDepot.IsTemp)
          return;
        // With no matching security, a saved entry is still created from the keys that were
        // entered.
        clsDepot.SetNewDepotEntry(newDepot.wkn, newDepot.isin, newDepot.name, newDepot.KontoID);
        this.FillDepotGrid();
      }
    }

    /// <summary>
    /// Removes the current row after confirmation and rebuilds the grid, price table and chart. The
    /// toolbar button is enabled only for rows with negative row data (see grdDaten_GridClicked).
    /// </summary>
    private void Delete()
    {
      if (System.Windows.MessageBox.Show("Möchten Sie diesen Eintrag wirklich löschen?", "Löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        return;
      Global.Comm.Aktien.ReadDB();
      // Only non-negative row data is passed; a temporary row's -1 has no database record.
      if (this.grdDaten.GetRowData(this.grdDaten.Row) >= 0)
        Global.Comm.Aktien.DeleteFromDB(this.grdDaten.GetRowData(this.grdDaten.Row));
      this.grdDaten.RemoveRowWithID(this.grdDaten.GetRowData(this.grdDaten.Row));
      this.tbUnten.Button("delete").IsEnabled = false;
      this.FillDepotGrid();
      this.FillKurse();
      this.ShowChart();
    }

    private void Kurse()
    {
    }

    /// <summary>
    /// Replaces the security list with the checked, saved rows and downloads their prices with
    /// WriteDB set. It then reloads the list from the database and rebuilds the grid. With no such
    /// rows, or a failed download, the list is reloaded from the database and nothing else changes.
    /// </summary>
    private void AlleKurswerteHolen()
    {
      Global.Comm.Aktien.Clear();
      clsDepotRowData clsDepotRowData = new clsDepotRowData();
      int rowNumber = 0;
      for (int index = 0; index < this.grdDaten.Rows; ++index)
      {
        rowNumber = this.grdDaten.GetRowNumber(index);
        // Rows with negative row data are temporary and have no CommID to download under.
        if (this.grdDaten.GetBool(index, "+") && this.grdDaten.GetRowData(rowNumber) >= 0)
        {
          clsDepotRowData = this.grdDaten.GetRowDataAsObject(rowNumber) as clsDepotRowData;
          Global.Comm.Aktien.AddWithID(clsDepotRowData.CommID, clsDepotRowData.wkn, clsDepotRowData.isin, clsDepotRowData.name);
        }
      }
      if (Global.Comm.Aktien.Count <= 0)
      {
        Global.Comm.Aktien.ReadDB();
        return;
      }
      Global.Comm.Aktien.WriteDB = true;
      Global.Comm.Modus = gardaRiaModus.cmmStockQuotes;
      if (!clsComm.CommGetNewWPK())
      {
        Global.Comm.Aktien.Clear();
        Global.Comm.Aktien.ReadDB();
        return;
      }
      Global.Comm.Aktien.Clear();
      Global.Comm.Aktien.ReadDB();
      this.mAbruf = true;
      this.FillDepotGrid();
      this.mAbruf = false;
    }

    /// <summary>
    /// Lets the user pick a new legend colour for the selected row. It saves the colour as ARGB in
    /// Farben under the row's CommID with the name "wkn/isin" and writes it back to the grid as
    /// RRGGBB. The chart is redrawn only if the row is checked.
    /// </summary>
    private void FarbeZuordnen()
    {
      int Row = this.grdDaten.Row;
      Row = this.grdDaten.GetRowNumber(Row);
      string legende = this.grdDaten.GetText(Row, "Legende");
      int length = legende.Length;
      // Same byte-pair reversal as in ShowChart: "112233" becomes "#332211".
      legende = "#" + legende.Substring(length - 2) + legende.Substring(length - 4, 2) + legende.Substring(length - 6, 2);
      System.Drawing.Color color = System.Drawing.ColorTranslator.FromHtml(legende);
      System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
      colorDialog.Color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
      if (colorDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        return;
      clsDepotRowData rowDataAsObject = this.grdDaten.GetRowDataAsObject(Row) as clsDepotRowData;
      this.FarbenNeu(2, rowDataAsObject.CommID, colorDialog.Color.ToArgb(), rowDataAsObject.wkn + "/" + rowDataAsObject.isin);
      this.grdDaten.SetText(Row, "Legende", colorDialog.Color.R.ToString("X2") + colorDialog.Color.G.ToString("X2") + colorDialog.Color.B.ToString("X2"));
      if (!this.grdDaten.GetBool(Row, "+"))
        return;
      this.ShowChart();
    }

    private void cboAnzeige_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!this.mLoaded)
        return;
      this.ShowChart();
    }

    private void cboChartTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (!this.mLoaded)
        return;
      this.mChart.ChartTypeAsInt = (int) ((ComboBoxItem) this.cboChartTyp.SelectedItem).Tag;
      this.ShowImage();
    }

    private void chkLegende_Click(object sender, RoutedEventArgs e)
    {
      if (!this.mLoaded)
        return;
      this.mChart.ShowLegend = this.chkLegende.IsChecked.Value;
      this.ShowImage();
    }

    private void chkBeschriftung_Click(object sender, RoutedEventArgs e)
    {
      if (!this.mLoaded)
        return;
      this.mChart.ShowLabels = this.chkBeschriftung.IsChecked.Value;
      this.ShowImage();
    }

    /// <summary>
    /// Switches to grid view. The DoChecked calls keep the two toggle controls mutually exclusive,
    /// and the view choice is saved only once the page has loaded.
    /// </summary>
    private void auswGrid_Checked(string Key, bool Checked)
    {
      if (this.auswGrid != null)
        this.auswGrid.DoChecked(true);
      if (this.auswGraph != null)
        this.auswGraph.DoChecked(false);
      if (this.grdGrid != null)
        this.grdGrid.Visibility = Visibility.Visible;
      if (this.grdGraph != null)
        this.grdGraph.Visibility = Visibility.Hidden;
      if (!this.mLoaded)
        return;
      MibelixOption.Serializer.CurUser.Option.Setting.DepotChart = false;
    }

    private void auswGraph_Checked(string Key, bool Checked)
    {
      if (this.auswGrid != null)
        this.auswGrid.DoChecked(false);
      if (this.auswGraph != null)
        this.auswGraph.DoChecked(true);
      if (this.grdGrid != null)
        this.grdGrid.Visibility = Visibility.Hidden;
      if (this.grdGraph != null)
        this.grdGraph.Visibility = Visibility.Visible;
      if (!this.mLoaded)
        return;
      MibelixOption.Serializer.CurUser.Option.Setting.DepotChart = true;
    }

    /// <summary>
    /// A new range recomputes the performances (except during a price download), then the price
    /// table and the chart; the range is remembered for PageClosing.
    /// </summary>
    private void bereich_SelectionChanged()
    {
      if (!this.mLoaded)
        return;
      if (!this.mAbruf)
        this.ShowAllPerformances(false);
      this.FillKurse();
      this.ShowChart();
      this.DepotChartZeitraum = this.bereich.Bereich;
    }

    /// <summary>
    /// Sizes the chart to the image control's current size and replaces the image with a freshly
    /// rendered bitmap. A sizing error keeps the previous size.
    /// </summary>
    private void ShowImage()
    {
      if (!this.mLoaded)
        return;
      try
      {
        this.mChart.ChartWidth = (int) this.imgKurse.ActualWidth;
        this.mChart.ChartHeight = (int) this.imgKurse.ActualHeight;
      }
      catch
      {
      }
      this.imgKurse.Source = clsChart.ConvertImageToWpfImage(this.mChart.getChartAsBitmap()).Source;
    }

    private void grdDaten_GridClicked(int Row, int ID)
    {
      // Enables delete only when the clicked row's row data is negative, which is the -1 that New
      // gives temporary rows.
      this.tbUnten.Button("delete").IsEnabled = this.grdDaten.GetRowData(this.grdDaten.GetRowNumber(this.grdDaten.Row)) < 0;
    }

    private void grdDaten_GridChecked(int row, int col, int ID, bool isChecked)
    {
      this.ShowKursInfos();
    }

    private void grdDaten_GridBaseHeaderClicked(bool Checked)
    {
      this.ShowKursInfos();
    }

    /// <summary>
    /// Recomputes the checked securities. With none, it clears and hides the price table and image;
    /// otherwise it refills the table and redraws the chart.
    /// </summary>
    private void ShowKursInfos()
    {
      if (!this.mLoaded)
        return;
      this.FillArrays();
      if (this.lAktien.Count < 1)
      {
        this.EnableAll(false);
        this.grdKurs.Clear();
        this.grdKurs.Visibility = Visibility.Hidden;
        this.imgKurse.Visibility = Visibility.Hidden;
      }
      else
      {
        this.grdKurs.Visibility = Visibility.Visible;
        this.EnableAll(true);
        this.FillKurse();
        this.ShowChart();
      }
    }

    private void grdDaten_GridLoaded()
    {
      // The first load only sets mLoaded, because FillDepotGrid has already filled the grid. Later
      // loads, for example after the grid is shown again, rebuild the price table and chart.
      if (this.mLoaded)
      {
        this.FillArrays();
        this.FillKurse();
        this.ShowChart();
      }
      this.mLoaded = true;
    }

    private void depotchart_Resize(MibelixDockItem item)
    {
      this.ShowImage();
    }
  }
}
