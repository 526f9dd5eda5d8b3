/*
 * Window that lists EBICS orders given as EbicsOrderDetails, one per grid row, and lets the user
 * release or cancel the selected one. The contact, security medium and bank ID from the
 * constructor are passed unchanged to every clsEbicsSend call. Rows are filled in array order, so
 * the grid row index is used directly as the index into mSignOrders. CmdAbruf replaces the array
 * with a fresh download and redraws the grid.
 */
namespace Mibelix.Banco.NetClient {
    using System.Windows;
    using System.Windows.Controls;
    using Subsembly.EBICS;
    using Mibelix.Banco.Procs;
    using Mibelix.Banco.Grids;

    public partial class frmBestandOrder : Window {
        private const string TXT_NEIN = "nein";
        private const int COL_ANZ = 0;
        private const int COL_ART = 1;
        private const int COL_BET = 2;
        private const int COL_DAT = 3;
        private const int COL_NAM = 4;
        private const int COL_ERS = 5;
        private const int COL_INF = 6;
        private int mBankID;
        private EbicsContact mContact;
        private IEbicsSecurityMedium mSecMedium;

        private EbicsOrderDetails[] mSignOrders { get; set; }
        public bool Result = false;

        public frmBestandOrder(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium, EbicsOrderDetails[] signOrders) {
            InitializeComponent();
            mSignOrders = signOrders;
            mBankID = BankID;
            mContact = contact;
            mSecMedium = secMedium;
        }
        private void cmdCancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        void Window_Loaded(object sender, RoutedEventArgs e) {
            zeigeDaten();
        }
        // Methoden
        private void zeigeDaten() {
            // Runs on load and after each download; with a null array no rows are written.
            int row = 0;
            grdDaten.Init(MibelixDataGrid.eModus.sw_cols);
            if (mSignOrders != null) {
                grdDaten.Rows = mSignOrders.Length;
                foreach (EbicsOrderDetails signOrder in mSignOrders) {
                    grdDaten.SetText(row, COL_ANZ, signOrder.TotalOrders.ToString());
                    grdDaten.SetText(row, COL_ART, signOrder.OrderType);
                    // Dates before 2020 are shown as "ohne Datum" instead of a date. For example,
                    // a ScheduledDate in 2019 prints that text, while one in 2024 prints the short
                    // date.
                    if (signOrder.ScheduledDate.Year < 2020) {
                        grdDaten.SetText(row, COL_DAT, "ohne Datum");
                    } else {
                        grdDaten.SetText(row, COL_DAT, signOrder.ScheduledDate.ToShortDateString());
                    }
                    
                    grdDaten.SetText(row, COL_BET, MibelixProcs.FormatBetragOut((double)signOrder.TotalAmount));
                    grdDaten.SetText(row, COL_NAM, signOrder.OriginatorInfo.Name);
                    grdDaten.SetText(row, COL_INF, signOrder.SigningInfo);
                    // COL_ERS shows only the date part of the originator's timestamp.
                    grdDaten.SetText(row, COL_ERS, signOrder.OriginatorInfo.Timestamp.ToShortDateString());
                    row++;
                }
            }
            grdDaten.SetItemSource(false);
            // Both action buttons stay disabled after each fill until a row is clicked, so a
            // release or cancel always follows an explicit selection.
            cmdFreigeben.IsEnabled = false;
            cmdStornieren.IsEnabled = false;
           
        }

        private void CmdFreigeben_Click(object sender, RoutedEventArgs e) {           
            int iRow = grdDaten.Row;
            // Acts only when Row is a valid index into mSignOrders, and only after the user
            // answers Yes.
            if (iRow >= 0 && iRow < mSignOrders.Length) {
                if (MessageBox.Show("Möchten Sie diesen Auftrag freigeben?","Freigeben",MessageBoxButton.YesNo)==MessageBoxResult.Yes) {
                    EbicsOrderDetails signOrder = mSignOrders[iRow];
                    clsEbicsSend.SendHVE(mBankID, mContact, mSecMedium, signOrder);
                }
            }
        }
        private void CmdStornieren_Click(object sender, RoutedEventArgs e) {
            int iRow = grdDaten.Row;
            if (iRow >= 0 && iRow < mSignOrders.Length) {
                if (MessageBox.Show("Möchten Sie diesen Auftrag stornieren?","Stornieren",MessageBoxButton.YesNo)== MessageBoxResult.Yes) {
                    EbicsOrderDetails signOrder = mSignOrders[iRow];
                    clsEbicsSend.SendHVS(mBankID, mContact, mSecMedium, signOrder);
                }
            }
        }

        private void GrdDaten_GridClicked(int Row, int ID) {
            cmdFreigeben.IsEnabled = true;
            cmdStornieren.IsEnabled = true;
        }

        private void CmdAbruf_Click(object sender, RoutedEventArgs e) {
            // The list is replaced by whatever SendHVZ returns and then redrawn; zeigeDaten skips
            // filling rows when the result is null.
            mSignOrders = clsEbicsSend.SendHVZ(mBankID, mContact, mSecMedium);
            zeigeDaten();

        }
    }
}
