/*
 * Lets the user pick a booking from the Umsätze table of one giro account and shows its split
 * postings in a second grid. The constructor fills and preselects the account combo box. The
 * Loaded handler and later account changes reload the upper grid through ZeigeDaten, which also
 * notes the row whose BuchungsID matches the one passed in. Once the grid has loaded, that row is
 * selected and handled like a click, which reads the record and fills grdDetails. KontoID and
 * BuchungsID hold the last clicked booking for the caller, and OK sets DialogResult.
 */
using System.Windows;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms {
    /// <summary>
    /// Interaction logic for FrmRegelSplit.xaml
    /// </summary>
    public partial class frmRegelSplit : MibelixFormBase {
        const string COL_BCH = "Buchung";
        const string COL_KAT = "Kategorie";
        const string COL_NAM = "Name";
        const string COL_VWZ = "Verwendungszweck";
        const string COL_BET = "Betrag";
        const string COL_SAL = "Saldo";
        /// <summary>
        /// Account filter for ZeigeDaten; it is replaced by the combo selection on load and by the
        /// account of each clicked row.
        /// </summary>
        private int mKontoID = 0;
        private string mBuchungsID = "";
        /// <summary>
        /// Grid row of the booking matching mBuchungsID, or -1 when none was found; set by
        /// ZeigeDaten and read by grdDaten_GridLoaded.
        /// </summary>
        private int mBuchRow = -1;
        /// <summary>
        /// Stays false until the first load, so setting SelectedItem in the constructor does not
        /// trigger a reload before the form is shown.
        /// </summary>
        private bool mbLoaded = false;
        public frmRegelSplit() {
            InitializeComponent();
        }
        public frmRegelSplit(int KontoID, string BuchungsID, Window wOwner) {
            InitializeComponent();
            splitums.Init(spDock, spHeader);
            mBuchungsID = BuchungsID;
            Owner = wOwner;

            Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.bMainPanel);
            tbUnten.Background = this.Background;
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
            // Only giro accounts are listed; the loop preselects the entry whose KontoID equals
            // the passed one, and if none matches the combo keeps whatever selection Anzeige left.
            User.Konten.Anzeige(cboKonto, true,mibelixKontoTyp.atGiro);
            mKontoID = KontoID;
            foreach (KontoDaten kto in cboKonto.Items) {
                if(kto.KontoID == mKontoID) {
                    cboKonto.SelectedItem = kto;
                    break;
                }
            }
            grdDetails.Init(MibelixGridBase.eModus.Splitbuchung);
        }
        /// <summary>
        /// ID des Kontos das ausgwählt wurde
        /// </summary>
        public int KontoID {
            get {
                return mKontoID;
            }
        }
        /// <summary>
        /// ID der ausgewählten Buchung
        /// </summary>
        public string BuchungsID {
            get {
                return mBuchungsID;
            }
        }
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e) {
            // The combo selection wins over the constructor argument, so the grid always shows the
            // account visible in the combo box.
            KontoDaten kto = cboKonto.SelectedItem as KontoDaten;
            mKontoID = kto.KontoID;
            ZeigeDaten();
            mbLoaded = true;
        }
        private void cboKonto_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (!mbLoaded) return;
            KontoDaten kto = cboKonto.SelectedItem as KontoDaten;
            mKontoID = kto.KontoID;
            ZeigeDaten();
        }
        private void ZeigeDaten() {
            string sSel = "SELECT * FROM Umsätze WHERE ";
            // A KontoID of 0 leaves out the account filter, so edited bookings of all accounts are
            // listed; for example, 5 gives "... WHERE KontoID = 5 AND EditStatus <> 0 order by
            // BuchungsID".
            if(mKontoID > 0) sSel += "KontoID = " + mKontoID + " AND ";

            sSel += "EditStatus <> 0 order by BuchungsID";
            mBuchRow = -1;
            // The search runs only when a BuchungsID was given; an empty one leaves mBuchRow at
            // -1.
            bool bSuch = !string.IsNullOrEmpty(mBuchungsID);
            using (RecordSet rsUms = new RecordSet(sSel, User.Db)){
                grdDaten.Init(MibelixGridBase.eModus.Split_Ums);
                rsUms.MoveFirst();
                int row = 0;
                while (!rsUms.EOF) {
                    // Sizes the grid to the full record count before the first row is written;
                    // each pass sets the same value again.
                    grdDaten.Rows = rsUms.RecordCount;
                    grdDaten.SetText(row, COL_BCH, rsUms.GetValue("Buchungsdatum"));
                    grdDaten.SetText(row, COL_KAT, rsUms.GetValue(COL_KAT));
                    grdDaten.SetText(row, COL_NAM, rsUms.GetValue(COL_NAM));
                    grdDaten.SetText(row, COL_VWZ, rsUms.GetValue("Vwz"));
                    grdDaten.SetText(row, COL_BET, rsUms.GetValue(COL_BET));
                    grdDaten.SetText(row, COL_SAL, rsUms.GetValue("SaldoNach"));
                    grdDaten.SetRowData(row, rsUms.GetLong("ID"));
                    // Only the first row with an equal BuchungsID is remembered, because bSuch is
                    // cleared on the match.
                    if(bSuch) {
                        if(mBuchungsID == rsUms.GetValue("BuchungsID")) {
                            bSuch = false;
                            mBuchRow = row;
                        }
                    }
                    row++;
                    rsUms.MoveNext();
                }
                // Binds the filled rows to the grid; selecting mBuchRow happens later, in
                // grdDaten_GridLoaded.
                grdDaten.SetItemSource();
            }
        }
        private void tbUnten_Click(string key) {
            switch(key) {
                case "ok":
                    // Only OK sets DialogResult; both buttons then close the form, so Cancel
                    // leaves the result unset.
                    DialogResult = true;
                    break;
                case "cancel":
                    break;
            }
            Close();
        }

        private void grdDaten_GridClicked(int Row, int ID) {
            // Reloads the full record by the ID kept as row data; the clicked booking then becomes
            // the result exposed by KontoID and BuchungsID.
            using (RecordSet rsUms = new RecordSet("Select * from umsätze where ID = " + ID, User.Db)) {
                rsUms.MoveFirst();
                if (!rsUms.EOF) {
                    mBuchungsID = rsUms.GetValue("BuchungsID");
                    mKontoID = rsUms.GetLong("KontoID");
                    clsUms.zeigeSplitBuchung(grdDetails, rsUms);
                }
            }
        }

        private void splitums_MenuClick(string ItemKey, string MenuKey) {
            if(MenuKey == "tabanpassen") {
                // "header" addresses the upper booking grid; any other item key goes to the detail
                // grid.
                if(ItemKey== "header") {
                    grdDaten.ZeigeOptions();
                } else {
                    grdDetails.ZeigeOptions();
                }
            } else if(MenuKey == "tabsuche") {
                if(ItemKey == "header") {
                    grdDaten.Search();
                } else {
                    grdDetails.Search();
                }
            }
        }
        /// <summary>
        /// Bei Split wird die entsprechende gesplittete Buchung hier selektiert
        /// </summary>
        private void grdDaten_GridLoaded() {
            // Reuses the click handler so the preselected booking shows its split details just as
            // if the user had clicked it.
            if(mBuchRow > -1) {
                grdDaten.Row = mBuchRow;
                int rowID = grdDaten.GetRowData(mBuchRow);
                grdDaten_GridClicked(mBuchRow, rowID);
            }
        }
    }
}
