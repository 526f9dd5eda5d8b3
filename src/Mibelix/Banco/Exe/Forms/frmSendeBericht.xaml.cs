/*
 * Lists the stored orders of type 0 whose Flags value has bit 1 set, showing account name, order
 * text and error text in the upper grid once the window has loaded. Clicking a row re-reads that
 * one order by ID and fills the detail grid with it. The bottom toolbar either closes the window
 * or opens the send logs.
 */
using System.Windows;
using System.Data;
using Mibelix.Banco.Db;
using System;
using Mibelix.Banco.Grids;
namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmSendeBericht.xaml
    /// </summary>
    public partial class frmSendeBericht : MibelixFormBase
    {

#region constructor/destructor

        public frmSendeBericht()
        {
            InitializeComponent();
            // The keys "ok" and "log" must match the cases in tbUnten_Click.
            tbUnten.Add("_Ok", "ok");
            tbUnten.Add("_Protokolle anzeigen", "log", "sendeprotokoll");
        }
#endregion

#region events

        private void tbUnten_Click(string key)
        {
            // Any other key falls through the switch and does nothing.
            switch (key)
            {
                case "ok":
                {
                    this.Close();
                    break;
                }
                case "log":
                {
                    clsForms.ShowSendeprotokolle(this);
                }
                break;
            }
        }

        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            this.zeigeDaten();
        }
        private void zeigeDaten()
        {
            string langerText;
            int Count = 0;
            // The query keeps only nonzero Flags, and the loop then keeps only those with bit 1
            // set. For example, Flags 2 passes the query but is skipped, while Flags 3 is shown.
            RecordSet rstTemp = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + 0 + " AND Flags <> 0", User.Db);
            // The grid is initialised and filled only when State() returns 1; otherwise it is left
            // unchanged.
            if (rstTemp.State() == 1)
            {
                rstTemp.MoveFirst();
                this.grdDaten.Init(MibelixGridBase.eModus.Sendebericht);
                while (!rstTemp.EOF)
                {
                    if ((rstTemp.GetLong("Flags") & 1) != 0)
                    {
                        // The grid grows by one row before row Count is written, so Count is both
                        // the next row index and the number of rows written so far.
                        this.grdDaten.Rows = Count + 1;
                        this.grdDaten.SetText(Count, 0, User.Konten.ItemByID(rstTemp.GetLong("KontoID")).KontoName);
                        this.grdDaten.SetText(Count, 1, clsHbSubs.HbAuftragsText(rstTemp));
                        // Tab characters in the error text are replaced with spaces.
                        langerText = rstTemp.GetValue("ErrText").Replace('\x0009', ' ');
                        this.grdDaten.SetText(Count, 2, langerText);
                        this.grdDaten.SetRowData(Count, rstTemp.GetLong("ID"));
                        Count++;
                    }
                    rstTemp.MoveNext();
                }
                // The grid is bound once, after all rows are written.
                this.grdDaten.SetItemSource(false);
            }
        }
        private void GrdDaten_GridClicked(int Row, int ID)
        {
            this.zeigeDetails(ID);
        }
        private void zeigeDetails(int ID)
        {
            // IDs of zero or below are ignored, and the detail grid keeps its previous content.
            if (ID > 0)
            {
                RecordSet rstTemp = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + ID, User.Db);
                if (rstTemp.State() == 1)
                {
                    rstTemp.MoveFirst();
                    this.grdDetails.Init(MibelixGridBase.eModus.auftragSendModus);
                    clsGrid.GridFillAuftrDetails(this.grdDetails, rstTemp);
                    rstTemp.Close();
                }
                rstTemp = null;
            }
        }
#endregion
    }
}
