/*
 * Lets the user pick a collective order from SammelAufträge that fits a given booking amount and
 * date, tick its single orders from Sammeleinzel, and confirm a split. Changing the filter combo
 * runs ZeigeSammelAuftraege, which queries and filters the orders into grdDaten and then loads the
 * first order's single orders into grdDetails through grdDaten_GridClicked. mSammelID is shared
 * state: each grid click sets it and Splitten reads it. On OK, Splitten checks the ticked rows and
 * writes their IDs into mEinzelIDs. The dialog closes with DialogResult true only when that check
 * passes, and SammelID and EinzelIDs then hold the choice.
 */
#region Imports

using System;
using System.Linq;
using System.Windows;

using Mibelix.Banco.Db;
using Mibelix.Banco.Exe;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

using System.Data;

#endregion Imports

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmSammelSplitten.xaml
    /// </summary>
    public partial class frmSammelSplitten : MibelixFormBase
    {
        /// <summary>
        /// These values are used as column indices in grdDetails, so their order must match the
        /// column layout of the MibelixSammelEinzel grid mode.
        /// </summary>
        private enum DetailCol
        {
            Splitten,
            Name,
            KtoNr,
            BLZ,
            Kategorie,
            Betrag,
            Zusatz,
            Vwz
        }

        /// <summary>
        /// Target amount of the split. Its sign picks which Kennung values are queried, and its
        /// absolute value is both the smallest order amount kept by filter 0 and the ceiling for
        /// the sum of ticked single amounts.
        /// </summary>
        private double mBetrag = 0;
        private DateTime mBuchungsdatum = DateTime.Now;

        /// <summary>
        /// Index of cboFilter: 0 keeps only orders matching date, flags and amount, 1 drops only
        /// orders with flag bits 9 set, and 2 or higher keeps all queried orders.
        /// </summary>
        private int mFilter = 0;

        /// <summary>
        /// ID of the collective order whose single orders grdDetails currently shows.
        /// </summary>
        private int mSammelID = 0;
        /// <summary>
        /// Parenthesised comma list of the ticked single-order IDs, such as "(12,15)". Splitten
        /// builds it.
        /// </summary>
        private string mEinzelIDs = "";

        /// <summary>
        /// Without arguments mBetrag stays 0, so the non-negative Kennung branch is queried and any
        /// order amount passes the amount test.
        /// </summary>
        public frmSammelSplitten()
        {
            this.InitializeComponent();
            Init();
        }

        public frmSammelSplitten(double Betrag, DateTime Buchungsdatum)
        {
            this.InitializeComponent();
            mBetrag = Betrag;
            mBuchungsdatum = Buchungsdatum;
            Init();
        }

        public int SammelID
        {
            get { return mSammelID; }
            set { mSammelID = value; }
        }

        public string EinzelIDs
        {
            get { return mEinzelIDs; }
            set { mEinzelIDs = value; }
        }

        /// <summary>
        /// Grids are initialised before the filter index is set, because the filter's change
        /// handler is what queries and fills them.
        /// </summary>
        private void Init()
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(Mibelix.Banco.Serialize.BanCoColors.eColors.BackGround);
            tbUnten.Background = Background;
            sammel.Init(spDock);
            tbUnten.Add("Splitten", "ok");
            tbUnten.Add("Abbrechen", "cancel");

            lblInfo.Content = "Such-Eingabe :Sammelauftrags-Datum = " + mBuchungsdatum.ToString("dd.MM.yyyy") + ", Betrag = " +
                MibelixProcs.FormatBetragOut(mBetrag) + " EUR";
            grdDaten.MibelixKonten = User.Konten;

            grdDetails.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SammelSplittenEinzel);
            grdDaten.Init(Mibelix.Banco.Grids.MibelixGridBase.eModus.SammelSplitten);
            cboFilter.SelectedIndex = 0;
        }

        /// <summary>
        /// Reloads grdDaten from the database with the current mFilter and selects the first row,
        /// or clears both grids and disables OK when nothing remains.
        /// </summary>
        private void ZeigeSammelAuftraege()
        {
            string sSQL = "SELECT * FROM SammelAufträge WHERE ([Typ] = 0 OR  [Typ] = 16)";
            // Lower bound of the date window: ten days before the booking date. Filter 0 keeps
            // execution dates from there up to the booking date, both ends included.
            DateTime DatBis = mBuchungsdatum.AddDays(-10);
            DateTime DatAusf = DateTime.Now;
            double dBetrag = 0;
            int iFlags = 0;

            grdDaten.Clear();

            if (User.AktivKontoId > 0)
                sSQL = sSQL + " and KontoID = " + User.AktivKontoId.ToString();

            // A negative amount selects one set of order kinds and a zero or positive amount
            // selects the other.
            if (mBetrag < 0)
                sSQL += " and (Kennung = 'HKCME' or Kennung = 'HKCCM')";
            else
                sSQL += " and (Kennung = 'HKBME' or Kennung = 'HKDME' OR Kennung = 'HKDMC')";

            sSQL += " and (Status = 1 OR Status = 4) order by kontoid, Kennung, ID";

            using (RecordSet rsAuftraege = new RecordSet(sSQL, User.Db))
            {
                rsAuftraege.MoveLast();
                if (mFilter < 2)
                {
                    // Walks the records from last to first, removing those that fail the active
                    // filter and then moving back one record.
                    for (int i = rsAuftraege.RecordCount - 1; i > -1; i--)
                    {
                        iFlags = rsAuftraege.GetLong("Flags");
                        if (mFilter == 0)
                        {
                            // The execution date falls back to Datum when AusfDatum is empty, the
                            // same rule the grid display uses.
                            if (!string.IsNullOrEmpty(rsAuftraege.GetValue("AusfDatum")))
                                DatAusf = MibelixProcs.ConvHbci2Date(rsAuftraege.GetValue("AusfDatum"));
                            else
                                DatAusf = MibelixProcs.ConvHbci2Date(rsAuftraege.GetValue("Datum"));

                            // (iFlags & 9) == 9 holds only when bits 1 and 8 are both set. Such
                            // orders count as already split and are excluded here.
                            if (DatBis <= DatAusf && DatAusf <= mBuchungsdatum && (!((iFlags & 9) == 9)))
                            {
                                dBetrag = MibelixProcs.BetragWert(rsAuftraege.GetValue("Betrag"));
                                // Example: mBetrag = -250 removes an order of 200 (250 > 200) but
                                // keeps one of 300, so only orders at least as large as the
                                // booking survive.
                                if (Math.Abs(mBetrag) > dBetrag)
                                    rsAuftraege.RemoveRow();
                            }
                            else
                            {
                                rsAuftraege.RemoveRow();
                            }
                        }
                        else if (mFilter == 1)
                        {
                            if ((iFlags & 9) == 9)
                                rsAuftraege.RemoveRow();
                        }
                        rsAuftraege.MovePrevious();
                    }
                }

                // Rewinds after filtering so the display starts at the first remaining record.
                rsAuftraege.MoveFirst();
                if (!rsAuftraege.EOF)
                {
                    zeigeEinenSammelauftragTyp(rsAuftraege);
                }
            }

            if (grdDaten.Rows < 1)
            {
                grdDaten.Clear();
                grdDetails.Clear();
                tbUnten.Button("ok").IsEnabled = false;
            }
            else
            {
                tbUnten.Button("ok").IsEnabled = true;
                grdDaten.Row = 0;
                // Loads the details of the first order just as a user click would, so mSammelID is
                // set whenever OK is enabled.
                grdDaten_GridClicked(0, grdDaten.GetRowData(0));
            }
        }

        /// <summary>
        /// Adds one grid row per record, growing Rows before each write, then binds the grid once
        /// at the end.
        /// </summary>
        private void zeigeEinenSammelauftragTyp(RecordSet rs)
        {
            rs.MoveFirst();
            int iRow = 0;

            while (!rs.EOF)
            {
                grdDaten.Rows = iRow + 1;
                grdDaten.SetText(iRow, "Status", rs.GetLong("Status").ToString());
                grdDaten.SetText(iRow, "Konto", rs.GetLong("KontoID").ToString());
                grdDaten.SetText(iRow, "Typ", rs.GetValue("Kennung"));
                grdDaten.SetText(iRow, "Name", rs.GetValue("Name"));
                grdDaten.SetText(iRow, "Aufträge", rs.GetLong("Anzahl").ToString());
                grdDaten.SetText(iRow, "Betrag", rs.GetValue("Betrag"));
                if (string.IsNullOrEmpty(rs.GetValue("AusfDatum")))
                    grdDaten.SetText(iRow, "Ausführungs-Datum", rs.GetValue("Datum"));
                else
                    grdDaten.SetText(iRow, "Ausführungs-Datum", rs.GetValue("AusfDatum"));
                grdDaten.SetText(iRow, "Turnus", rs.GetLong("Turnus").ToString());
                grdDaten.SetText(iRow, "Gläubiger-ID", rs.GetValue("GläubigerID"));
                grdDaten.SetText(iRow, "Sequenz", rs.GetValue("Sequenz"));
                // The row data carries the order ID, which grdDaten_GridClicked receives to look
                // up its single orders.
                grdDaten.SetRowData(iRow, rs.GetLong("ID"));
                iRow++;
                rs.MoveNext();
            }

            grdDaten.SetItemSource(false);
        }

        /// <summary>
        /// Stores the clicked ID in mSammelID and refills grdDetails with that order's single
        /// orders, ordered by ID.
        /// </summary>
        private void grdDaten_GridClicked(int Row, int ID)
        {
            mSammelID = ID;

            int iRow = 0;

            using (RecordSet rs = new RecordSet("Select * from Sammeleinzel where SammelID = " + mSammelID + " order by ID", User.Db))
            {
                rs.MoveFirst();
                grdDetails.Clear();
                grdDetails.Rows = rs.RecordCount;
                while (!rs.EOF)
                {
                    // Every single order starts ticked, so by default the whole order is split.
                    grdDetails.SetText(iRow, (int)DetailCol.Splitten, true.ToString());
                    grdDetails.SetText(iRow, (int)DetailCol.Name, rs.GetValue("Name"));
                    grdDetails.SetText(iRow, (int)DetailCol.KtoNr, rs.GetValue("Konto_Empf"));
                    grdDetails.SetText(iRow, (int)DetailCol.BLZ, rs.GetValue("BLZ_Empf"));
                    grdDetails.SetText(iRow, (int)DetailCol.Kategorie, rs.GetValue("Kategorie"));
                    grdDetails.SetText(iRow, (int)DetailCol.Betrag, rs.GetValue("Betrag"));
                    grdDetails.SetText(iRow, (int)DetailCol.Zusatz, rs.GetValue("Zusatz"));
                    grdDetails.SetText(iRow, (int)DetailCol.Vwz, rs.GetValue("Vwz"));
                    grdDetails.SetRowData(iRow, rs.GetLong("ID"));
                    iRow++;
                    rs.MoveNext();
                }
            }
            grdDetails.SetItemSource(false);
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // The dialog stays open when validation fails, so the user can fix the
                    // selection.
                    if (Splitten())
                    {
                        DialogResult = true;
                        Close();
                    }
                    break;

                case "cancel":
                    DialogResult = false;
                    Close();
                    break;
            }
        }

        /// <summary>
        /// Returns true only when at least one row is ticked and the ticked sum does not exceed the
        /// target. Any exception is shown to the user and returns false.
        /// </summary>
        private bool Splitten()
        {
            double dSumme = 0;
            bool bAlreadySplit = false;

            try
            {
                using (RecordSet rs = new RecordSet("Select * from Sammeleinzel where SammelID = " + mSammelID + " order by ID", User.Db))
                {
                    rs.MoveFirst();
                    if (!rs.EOF)
                    {
                        // Only the first single order's Flags are tested, and both bits 1 and 8
                        // must be set for the repeat-split prompt to appear.
                        bAlreadySplit = ((rs.GetLong("Flags") & 9) == 9);
                    }

                }

                if (bAlreadySplit)
                {
                    if (MessageBox.Show("Die gewählte Sammelauftrag wurde bereits gesplittet. Möchten Sie diese Sammelauftrag wieder splitten?",
                        "Sammelauftrag splitten", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return false;
                }

                // Example: ticked rows with IDs 12 and 15 give "(12,15," here, and the trim below
                // turns it into "(12,15)".
                mEinzelIDs = "(";
                for (int i = 0; i < grdDetails.Rows; i++)
                {
                    if (grdDetails.GetText(i, (int)DetailCol.Splitten) == true.ToString())
                    {
                        mEinzelIDs = mEinzelIDs + grdDetails.GetRowData(i) + ",";
                        dSumme = dSumme + MibelixProcs.BetragWert(grdDetails.GetText(i, "Betrag"));
                    }
                }

                // An unchanged "(" means no row was ticked.
                if (mEinzelIDs == "(")
                {
                    MessageBox.Show("Bitte wählen Sie midestens einen Einzelauftrag aus", "Sammellauftrag splitten");
                    return false;
                }
                else
                {
                    mEinzelIDs = mEinzelIDs.Substring(0, mEinzelIDs.Length - 1) + ")";

                    // Only a ticked sum larger than the target by more than 0.001 is rejected.
                    // Example: ticked 260 against 250 fails, while ticked 240 passes.
                    if (Math.Abs(dSumme) - Math.Abs(mBetrag) > 0.001)
                    {
                        string sMsg = "Die Summe alle gewählte Einzel-Beträge (" + MibelixProcs.FormatBetrag(dSumme.ToString()) + 
                            " EUR) entspricht nicht die zu splittenden Betrag (" + MibelixProcs.FormatBetrag(mBetrag.ToString()) + " EUR)";
                        MessageBox.Show(sMsg, "Sammelauftrag splitten");
                        return false;
                    }
                }

            }
            catch (Exception exc)
            {
                // The message is prefixed with clsSammel.MB_FEHLER.
                MessageBox.Show(clsSammel.MB_FEHLER + exc.Message, "Sammelauftrag splitten");
                return false;
            }
            return true;
        }

        private void FillEinzelIDs()
        {
        }

        /// <summary>
        /// Every filter change re-runs the full query, so any earlier detail selection is
        /// discarded.
        /// </summary>
        private void cboFilter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            mFilter = cboFilter.SelectedIndex;
            ZeigeSammelAuftraege();
        }

        /// <summary>
        /// ItemKey "sammel" targets grdDaten and any other item targets grdDetails. MenuKey
        /// "tabanpassen" opens the grid options, "tabsuche" starts a search, and other keys do
        /// nothing.
        /// </summary>
        private void sammel_MenuClick(string ItemKey, string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                if (ItemKey == "sammel")
                {
                    grdDaten.ZeigeOptions();
                }
                else
                {
                    grdDetails.ZeigeOptions();
                }
            }
            else if (MenuKey == "tabsuche")
            {
                if (ItemKey == "sammel")
                {
                    grdDaten.Search();
                }
                else
                {
                    grdDetails.Search();
                }
            }
        }
    }
}
