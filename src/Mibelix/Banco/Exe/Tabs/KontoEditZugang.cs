/*
 * Edits the bank access of one account in a WPF wizard page. The account's Medien column lists its
 * accesses as tab-separated BankDaten IDs, and the page shows them in a grid with one row marked
 * active. When an access is chosen, its BankDaten record drives a layout for PIN/TAN, key file,
 * chip card or EBICS. Its TAN procedure list is built from cached bank parameters (mBpd) and an
 * optional allowed list (msTANVerfErl). Zugang.BankID is the shared pointer to the current access,
 * and most actions follow the sequence FillMedien, then ZeigeZugang, then zeigeTANVerfahren. Only
 * the BenutzerKID flag and the TAN choice are written back from here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

using System.Linq.Expressions;

using Mibelix.Banco;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Db;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Exe.Tabs.KontoEdit;
using Mibelix.Banco.Hbci;
using Mibelix.Banco.Send;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Tabs
{
    /// <summary>
    /// Interaktionslogik für KontoEditZugang.xaml
    /// </summary>
    public partial class KontoEditZugang : MibelixWizardPage
    {
        /// <summary>Bits von BankDaten.Flags (wie frmKontoEdit sie speichert)</summary>
        enum Flags { txtKontenAuto = 8, OpticChipTANUSB = 32, BenutzerKIDBankWert = 64 }
        /// <summary>
        /// Column indices of grdMedien: active marker, display name and security type text.
        /// </summary>
        const int COL_MED_AKT = 0;
        const int COL_MED_NAM = 1;
        const int COL_MED_TYP = 2;

        /// <summary>
        /// Cached bank parameter data; LoadBpd reloads it only when the bank code or HBCI version
        /// shown on the page differs from what it holds.
        /// </summary>
        MibelixBPD mBpd = new MibelixBPD();
        /// <summary>
        /// Set by the bank text change handler and reset at the end of ZeigeZugang, so it reflects
        /// edits made after an access was shown.
        /// </summary>
        public bool BankChanged;
        /// <summary>
        /// Set by any TAN combo selection change and reset after the combo is rebuilt or the choice
        /// is saved.
        /// </summary>
        public bool TANChanged = false;
        /// <summary>
        /// Account and access state shared by all methods here; BankID changes whenever another
        /// medium is shown, promoted or removed.
        /// </summary>
        public clsZugangsDaten Zugang;
        /// <summary>
        /// Its zeigePin is called each time an access is shown, so the PIN tab follows the current
        /// BankID.
        /// </summary>
        public KontoEditPin TabPin;

        /// <summary>
        /// Colon-separated list of allowed TAN procedure numbers, read from the TANVerfErlaubt
        /// column in zeigeTANVerfahren; empty means no restriction.
        /// </summary>
        string msTANVerfErl;

        /// <summary>
        /// Only stores the access and the PIN tab; the grid and fields stay empty until a caller
        /// runs FillMedien and ZeigeZugang.
        /// </summary>
        public KontoEditZugang(clsZugangsDaten zugang, KontoEditPin tbPin)
        {
            InitializeComponent();
            TabPin = tbPin;
            Zugang = zugang;
        }

        /// <summary>
        /// Returns the page's root grid so a host can place it.
        /// </summary>
        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// Nothing is loaded here; the host fills the page through the public FillMedien and
        /// ZeigeZugang.
        /// </summary>
        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Page validation always passes; the TAN medium designation check is done separately in
        /// CheckTANVerf.
        /// </summary>
        public override bool Plausi()
        {
            return true;
        }

        /// <summary>
        /// Reloads the account row by Zugang.KontoID and rebuilds the grid from it, closing the
        /// record afterwards.
        /// </summary>
        private void FillMedien()
        {
            RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = " + Zugang.KontoID.ToString(), User.Db);
            FillMedien(rs);
            rs.Close();
            rs = null;
        }

        /// <summary>
        /// Builds the media grid for the account row and settles which access is active, updating
        /// Zugang.BankID and the stored media list when needed.
        /// </summary>
        public void FillMedien(RecordSet rsKonten)
        {
            string[] arr;
            string Id;
            bool isFound = false;
            bool tbankfound = false;
            int row = -1;

            Zugang.Medien = "";
            // Stale IDs are removed first; this may close and reopen rsKonten, so the Medien value
            // read below is already cleaned.
            CheckMedienExist(rsKonten);

            // Without the multi-media option the stored list is ignored and only the current
            // BankID is shown.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllowMultimedia, false))
            {
                Zugang.Medien = rsKonten.GetValue("Medien");
            }

            if (Zugang.Medien == "" )
            {
                //  keine Medien eingetragen, dann nur das aktuelle Konto einfügen -> Abwärstkompatibel zu Versionen mit einem Medium pro Konto 
                Zugang.Medien = Zugang.BankID.ToString();
            }
            // Example: Medien "12\t15" gives two rows, one for each ID; an empty list falls back
            // to a single row for the current BankID.
            arr = Zugang.Medien.Split('\t');

            RecordSet rsBank = new RecordSet("SELECT * FROM BankDaten", User.Db);
            grdMedien.Init(MibelixGridBase.eModus.Kontenmedien);
            grdMedien.Rows = arr.Length;

            // Each list entry is matched by scanning all of BankDaten from the start, so grid rows
            // keep the order of the Medien list.
            if (rsBank.State() == (int)MibelixRsStates.stOpen)
            {
                //  zeige bzw. hinterlege Daten im Grid
                for (int idx = 0; idx < arr.Length; idx++)
                {
                    int Id2 = MibelixProcs.StringToInt(arr[idx]);
                    rsBank.MoveFirst();
                    while (!rsBank.EOF)
                    {
                        if (Id2 == rsBank.GetLong("ID"))
                        {
                            tbankfound = true;
                            grdMedien.SetRowData(idx, Id2);
                            Id = "";
                            Id = rsBank.GetValue("MediumName");
                            // Rows show MediumName and fall back to BankName when no medium name
                            // is set.
                            if (Id == "") Id = rsBank.GetValue("BankName");
                            grdMedien.SetText(idx, COL_MED_NAM, Id);
                            grdMedien.SetText(idx, COL_MED_TYP, MediumName((HbSecModus)rsBank.GetLong("SicherheitsModus"), (HbMedium)rsBank.GetLong("Sicherheitsmedium")));
                            // The row whose ID equals Zugang.BankID is marked active and becomes
                            // the selected row.
                            if (rsBank.GetLong("ID") == Zugang.BankID)
                            {
                                grdMedien.SetText(idx, COL_MED_AKT, "true");
                                row = idx;
                                isFound = true;
                            }
                        }
                        rsBank.MoveNext();
                    }
                }
                rsBank.Close();
            }

            // No list entry matched any BankDaten row, so the grid is cut to one row showing the
            // current BankID alone.
            if (!tbankfound)
            {
                // das aktuell aktive Medium wurde nicht in den Medien, die hinterlegt sind, gefunden, dann jetzt diese Bank suchen 
                rsBank = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Zugang.BankID.ToString(), User.Db);
                grdMedien.Rows = 1;
                if (rsBank.State() == (int)MibelixRsStates.stOpen)
                {
                    int zr = 0;
                    grdMedien.SetRowData(zr, Zugang.BankID);
                    Id = rsBank.GetValue("MediumName");
                    if (Id == "") Id = rsBank.GetValue("BankName");
                    grdMedien.SetText(zr, COL_MED_NAM, Id);
                    grdMedien.SetText(zr, COL_MED_TYP, MediumName((HbSecModus)rsBank.GetLong("SicherheitsModus"), (HbMedium)rsBank.GetLong("Sicherheitsmedium")));
                    grdMedien.SetText(zr, COL_MED_AKT, "true");
                    if (rsBank.GetLong("ID") == Zugang.BankID)
                    {
                        grdMedien.SetText(zr, COL_MED_AKT, "true");
                        row = zr;
                        isFound = true;
                    }

                }
                rsBank.Close();
            }

            // When no row matched the current BankID, the first row is made active; if its ID
            // differs, the account is updated through clsDb.AddMedium and Zugang.BankID follows
            // it.
            if (!isFound && grdMedien.Rows > 0)
            {
                // kein der Medien ist aktiv, dann das erste Medium als aktiv markieren

                grdMedien.SetText(0, COL_MED_AKT, "true");
                int idx = (int)grdMedien.GetRowData(0);
                if (Zugang.BankID != idx)
                {
                    if (rsKonten != null) { clsDb.AddMedium(rsKonten, idx, Zugang.BankID); }
                    Zugang.BankID = idx;
                }
                row = 0;
            }

            // The selected row is set only after the item source is bound; row stays -1 when no
            // row could be chosen.
            grdMedien.SetItemSource(false);
            if (row >= 0) grdMedien.Row = row;
        }

        /// <summary>
        ///	kontrolliert, ob alle im Feld Medien des Kontos enthaltenen Medien auch vorhanden sind, wenn nicht, werden sie aus dem Konto entfernt
        /// </summary>
        /// <param name="rsKonten"></param>
        private void CheckMedienExist(RecordSet rsKonten)
        {
            // Every listed ID missing from BankDaten is removed through RemoveMedium, which works
            // on its own record.
            string medien = rsKonten.GetValue("Medien");
            if (!String.IsNullOrEmpty(medien))
            {
                bool save = false;
                string[] arr = medien.Split('\t');
                foreach (string s in arr)
                {
                    int bankid = MibelixProcs.StringToInt(s);
                    if (!(clsDb.BankExists(bankid)))
                    {
                        RemoveMedium(bankid);
                        save = true;
                    }
                }
                // rsKonten is reopened for the same account so the caller reads the Medien value
                // RemoveMedium just wrote.
                if (save)
                {
                    rsKonten.Close();
                    rsKonten.Open("SELECT * FROM Konten WHERE ID = " + Zugang.KontoID, User.Db);
                }
            }
        }

        /// <summary>
        /// Builds the security type text shown in the grid. PIN/TAN always gives a fixed text.
        /// EBICS depends only on the medium. Other modes combine the medium with the mode label,
        /// e.g. Rdh10 with a chip card gives "Chipkarte mit RDH-10". A mode outside the switch
        /// leaves the label empty.
        /// </summary>
        public static string MediumName(HbSecModus modus, HbMedium Medium)
        {
            string sModus = "";
            switch(modus)
            {
                case HbSecModus.Rdh1: sModus = "RDH-1";  break;
                case HbSecModus.Rdh2: sModus = "RDH-2";  break;
                case HbSecModus.Rdh3: sModus = "RDH-3";  break;
                case HbSecModus.Rdh5: sModus = "RDH-5";  break;
                case HbSecModus.Rdh7: sModus = "RDH-7";  break;
                case HbSecModus.Rdh9: sModus = "RDH-9";  break;
                case HbSecModus.Rdh10: sModus = "RDH-10";  break;
                case HbSecModus.Ddv: sModus = "DDV";  break;
                case HbSecModus.PinTan: sModus = "PIN/TAN";  break;
                case HbSecModus.Rah7: sModus = "RAH-7";  break;
                case HbSecModus.Rah9: sModus = "RAH-9";  break;
                case HbSecModus.Rah10: sModus = "RAH-10";  break;
            }
            if (modus == HbSecModus.PinTan)    return "HBCI/FinTS-PIN/TAN";
            else if (modus == HbSecModus.Ebics)
            {
                if (Medium == HbMedium.Cryptkeys)
                    return "EBICS mit Sicherheitsdatei";
                else return "EBICS mit Chipkarte";
            }
            else
            {
                if (Medium == HbMedium.Cryptkeys)
                    return "Sicherheitsdatei mit " + sModus;
                else return "Chipkarte mit " + sModus;
            }
        }


        /// <summary>
        /// The combo text loses its dots, so "3.00" is compared and loaded as "300". The parameters
        /// are loaded again only when bank code or version changed.
        /// </summary>
        private void LoadBpd()
        {
            string sHbci = cboHbci.Text.Replace(".", "");
            if (this.mBpd.BLZ != txtBlz.Text || this.mBpd.HbciVersion != sHbci)
            {
                this.mBpd.Load(this.txtBlz.Text, sHbci, Global.PathAppData, true, false);
            }
        }

        /// <summary>
        /// Recomputes the TAN hints and buttons for the chosen procedure; it runs on every
        /// selection change, including those made while the combo is refilled.
        /// </summary>
        private void cboTANVerf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string sTANVerf;
            bool tbFound = false;

            TANChanged = true;

            // Bank code or HBCI version may have been edited, so the parameter cache is refreshed
            // before the procedure is checked.
            LoadBpd();

            // All optional TAN controls are hidden first, so controls from a previously chosen
            // procedure never stay visible.
            cmdTAB.Visibility = Visibility.Collapsed;
            txtTANMediumBez.Visibility = Visibility.Collapsed;
            tbTANMediumBez.Visibility = Visibility.Collapsed;
            cmdOpticTest.Visibility = Visibility.Hidden;
            cmdChipUsbTest.Visibility = Visibility.Hidden;
            chkOpticChipTanUSB.Visibility = Visibility.Hidden;

            if (this.cboTANVerf.Items.Count == 0 || this.cboTANVerf.SelectedItem == null) return;

            if (this.mBpd.BankName != "")
            {
                this.tbTANHinweis.Text = "";
                this.tbTANHinweis.Foreground = Brushes.Black;

                // The procedure number is the first three characters of the entry, e.g. "942 -
                // name" gives "942"; shorter text gives an empty number.
                sTANVerf = this.cboTANVerf.SelectedItem.ToString();
                if (String.IsNullOrWhiteSpace(sTANVerf) || sTANVerf.Length < 3)
                    sTANVerf = "";
                else
                    sTANVerf = sTANVerf.Substring(0, 3);

                // A plain substring test against the allowed list; later hints replace this one,
                // since pTANHinweis overwrites the text.
                if (this.msTANVerfErl != "")
                {
                    if (this.msTANVerfErl.Contains(sTANVerf) == false)
                    {
                        pTANHinweis(false, "TAN-Verfahren für diesen Kunden nicht zulässig. Ändern Sie das Verfahren oder führen Sie einen Konto-Abruf durch, um die für Sie gültigen Verfahren zu aktualisieren.");
                    }
                }

                // Number 999 is the entry added for banks without indexed procedures and is
                // rejected outright.
                if (sTANVerf == "999")
                {
                    pTANHinweis(false, "Einschritt-TAN-Verfahren nicht mehr zulässig. Ändern Sie das Verfahren oder die HBCI-Version");
                }
                else
                {
                    for (int i = 0; i < this.mBpd.TANVerfahren.Count; i++)
                    {
                        MibelixTANVerfahren anTanVerfahren = this.mBpd.TANVerfahren[i];
                        if (sTANVerf == anTanVerfahren.Verfahren)
                        {
                            tbFound = true;
                            if (anTanVerfahren != null)
                            {
                                // Procedures that need a medium designation show its input; smsTAN
                                // calls it a phone designation, and the fetch button appears only
                                // if the bank parameters allow HKTAB.
                                if (anTanVerfahren.BezTANMediumErf)
                                {
                                    this.txtTANMediumBez.Visibility = Visibility.Visible;
                                    this.tbTANMediumBez.Visibility = Visibility.Visible;
                                    if (anTanVerfahren.TechID == "smsTAN")
                                        this.tbTANMediumBez.Text = "Telefonbezeichnung";
                                    else
                                        this.tbTANMediumBez.Text = "TAN-Medium-Bezeichnung";
                                    if (this.mBpd.GVs.IsAllowed("HKTAB") == true) this.cmdTAB.Visibility = Visibility.Visible;
                                    if (this.txtTANMediumBez.Text == "")
                                    {
                                        pTANHinweis(true, "Bei diesem Verfahren ist eine " + tbTANMediumBez.Text + " nötig. ");
                                        if (this.mBpd.GVs.IsAllowed("HKTAB") == true) this.tbTANHinweis.Text = this.tbTANHinweis.Text + "Bitte rufen Sie diese mit 'Abrufen' ab.";
                                        else this.tbTANHinweis.Text = this.tbTANHinweis.Text + "Bitte geben Sie diese ein.";
                                    }
                                }

                                // Optical flicker procedures offer the optical test; when the USB
                                // checkbox is set, the USB test button replaces it.
                                if (anTanVerfahren.ZKAVerfahren == "HHDOPT1" || anTanVerfahren.TechID == "HHD1.3.0OPT" || anTanVerfahren.TechID == "HHD1.3.2OPT" || anTanVerfahren.TechID == "HHD1.4OPT")
                                {
                                    cmdOpticTest.Visibility = Visibility.Visible;
                                    chkOpticChipTanUSB.Visibility = Visibility.Visible;
                                    if (chkOpticChipTanUSB.IsChecked.Value)
                                    {
                                        cmdOpticTest.Visibility = Visibility.Hidden;
                                        cmdChipUsbTest.Visibility = Visibility.Visible;
                                    }
                                }
                                else if (anTanVerfahren.TechID == "HHD1.3.0USB" || anTanVerfahren.TechID == "HHD1.3.2USB")
                                {
                                    cmdChipUsbTest.Visibility = Visibility.Visible;
                                }

                            }
                            break;
                        }
                    }
                    // The number is absent from the bank's procedure list.
                    if (!tbFound) this.pTANHinweis(false, "Dieses TAN-Verfahren ist laut Bankparameter nicht zulässig. Ändern Sie das Verfahren oder die HBCI-Version (viele Verfahren sind erst ab HBCI-Version 2.20 oder 3.00 verfügbar)");
                }
            }

        }


        /// <summary>
        /// Rebuilds the TAN combo from the stored record, e.g. after the allowed-procedures
        /// checkbox changes the filter in IsTANVerfErlaubt.
        /// </summary>
        private void chkTan_Click(object sender, RoutedEventArgs e)
        {
            zeigeTANVerfahren();
        }

        /// <summary>
        /// Looks up the current address and version for the bank code and offers to copy them into
        /// the URL and version fields. Nothing is saved here.
        /// </summary>
        private void btnURL_Click(object sender, RoutedEventArgs e)
        {

            if (MibelixOption.MsgBox("Möchten Sie jetzt prüfen, ob es für Ihren Zugang neuere Zugangs-Daten (URL/HBCI-Version) gibt?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                string strUrl;
                string strVersion;

                if (SucheHbciBlz(txtBlz.Text, out strUrl, out strVersion))
                {
                    // The version test is a string comparison, e.g. found "3.00" against shown
                    // "2.20" compares greater, so the new data are offered.
                    if (strUrl == txtUrl.Text && string.Compare(strVersion, cboHbci.Text) <= 0)
                        MibelixOption.MsgBox("Ihre Zugangs-Daten sind aktuell.");
                    else
                        if (MibelixOption.MsgBox("Es wurden neue Zugangs-Daten gefunden:" + "\n\n" + "URL = " + strUrl + "\n" + "HBCI-Version = " + strVersion + "\n\n" + "Möchten Sie diese neuen Daten übernehmen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        txtUrl.Text = strUrl;
                        cboHbci.Text = strVersion;
                    }
                }
                else
                    MibelixOption.MsgBox("Keine Zugangs-Daten für diese Bankleitzahl gefunden: " + txtBlz.Text);
            }
        }

        /// <summary>
        /// Bank/Medium ändern
        /// </summary>
        private void pMediumChg()
        {
            // With account data, the media dialog edits the account, and the active BankID is then
            // read back from the account row. Otherwise only the medium of the current access is
            // changed.
            string s;
            if (Zugang.KontoDaten)
            {
                Forms.frmKontoMedien medien = new Forms.frmKontoMedien(Zugang);
                medien.Edit = true;
                medien.Zugang = Zugang;
                medien.ShowDialog();
                RecordSet rs = new RecordSet();
                if (clsDb.SucheKontoByID(Zugang.KontoID, rs))
                {
                    s = rs.GetValue("Medien");
                    Zugang.BankID = (int)rs.GetLong("BankID");
                    rs.Close();
                }
            }
            else
            {
                Forms.frmKontoMedien medien = new Forms.frmKontoMedien(Zugang);
                medien.ChangeMedium(Zugang.BankID);
            }
            // wenn die BankId aus Zugang.BankID oder Zugang.Medien noch in keiner Tabelle gefunden wird, enwtferne das Medium aus Zugang.Medien
            FillMedien();
            ZeigeZugang(Zugang.BankID);
        }

        private void pMediumDel()
        {

            // The confirmation names the medium, or the bank when no medium name is set.
            string sName = txtMediumName.Text;
            if (sName == "") sName = txtBankName.Text;

            if (MibelixOption.MsgBox("Möchten Sie das Medium '" + sName + "' von diesem Konto entfernen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                RemoveMedium(Zugang.BankID);
                FillMedien();
                ZeigeZugang(Zugang.BankID);
            }
        }

        /// <summary>
        /// Bank/Medium hinzufügen
        /// </summary>
        private void pMediumHinzu()
        {
            // Adding needs the multi-media option; the true argument is passed to the option
            // check, whose effect is not shown here.
            if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AllowMultimedia, true))
            {
                if (Zugang.KontoDaten)
                {
                    string s = Zugang.Medien;
                    Forms.frmKontoMedien medien = new Forms.frmKontoMedien(Zugang);
                    medien.Edit = false;
                    medien.AlleKonten = false;
                    medien.ShowDialog();
                    RecordSet rs = new RecordSet();
                    clsDb.SucheKontoByID(Zugang.KontoID, rs);
                    string sMedien = rs.GetValue("Medien");
                    FillMedien(rs);
                    ZeigeZugang(Zugang.BankID);
                    // The account-changed flag is set only when the account's media list differs
                    // from before the dialog.
                    if (s != sMedien) MibelixOption.SetFlag(MibelixOption.mibelixFlags.KontenGeaendert, true);
                }
                else if (MibelixOption.MsgBox("Möchten Sie allen Konten, die aktuell aktiv mit diesem Zugang verwaltet werden, einen weiteren Zugang hinzufügen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The old BankID is kept, so a media list that still holds only that ID counts
                    // as unchanged, e.g. "12" against BankID 12; "12\t15" sets the flag.
                    int bankId = Zugang.BankID;
                    Forms.frmKontoMedien medien = new Forms.frmKontoMedien(Zugang);
                    medien.Edit = false;
                    medien.AlleKonten = true;           // für alle Konten mit dem aktuellen Zugang hinzuügen
                    medien.ShowDialog();
                    RecordSet rs = new RecordSet();
                    clsDb.SucheKontoByID(Zugang.KontoID, rs);
                    FillMedien(rs);
                    ZeigeZugang(Zugang.BankID);
                    if (bankId.ToString() != rs.GetValue("Medien")) MibelixOption.SetFlag(MibelixOption.mibelixFlags.KontenGeaendert, true);
                }
            }
        }

        /// <summary>
        /// entfernt den Zugang BankID aus dem aktuellen Konto 
        /// </summary>
        /// <param name="BankID"></param>
        private void RemoveMedium(int BankID)
        {
            // IDs of zero or below are ignored.
            if (BankID > 0)
            {
                RecordSet rs = new RecordSet();
                if (clsDb.SucheKontoByID(Zugang.KontoID, rs) == false)
                {
                    MessageBox.Show("Konto nicht gefunden");
                }
                else
                {
                    //  Es gibt immer ein Medium (rs.BankID), wenn das Medium gelöscht wird, muss das andere übernommenv werden
                    string medien = rs.GetValue("Medien");
                    // Rebuilds the list without BankID, with the BankID column always first.
                    // Example: Medien "5\t7\t9", BankID column 5, removing 7 gives "5\t9".
                    // Removing the column's own ID promotes a remaining entry into the BankID
                    // column, and the rest are appended after it.
                    if (medien != "")
                    {
                        string[] arr;
                        arr = medien.Split('\t');
                        medien = "";
                        for (int idx = 0; idx < arr.Length; idx++)
                        {
                            int b = MibelixProcs.StringToInt(arr[idx]);
                            if (b != BankID && b != rs.GetLong("BankID"))
                            {
                                if (BankID == rs.GetLong("BankID"))
                                    rs.SetLong("BankID", b);
                                else
                                    medien += "\t" + arr[idx];
                            }
                        }
                        medien = rs.GetLong("BankID").ToString() + medien;
                    }
                    // An empty list is written back unchanged, and the update is saved before the
                    // record is closed.
                    rs.SetValue("Medien", medien);
                    rs.Update();
                    rs.Close();
                }
            }
        }

        /// <summary>
        /// Lets the user pick the key file of the current access; the result only goes into
        /// txtDatei and is not saved here.
        /// </summary>
        private void btnDatei_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Configure open file dialog box
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".alfdb8";

                // EBICS accepts .ses and .key files, other modes only .key.
                if (this.Zugang.Modus == HbSecModus.Ebics) 
                    dlg.Filter = "*.ses|*.ses|*.key|*.key";
                else
                    dlg.Filter = "*.key|*.key";

                dlg.InitialDirectory = Path.GetDirectoryName(txtDatei.Text);
                dlg.FileName = txtDatei.Text;

                // Show open file dialog box
                bool? result;

                result = dlg.ShowDialog();

                // Process open file dialog box results
                if (result == true)
                {
                    // Names of five characters or fewer are ignored; non-EBICS picks pass through
                    // CheckDatei first.
                    if (dlg.FileName.Length > 5)
                    {
                        if (this.Zugang.Modus == HbSecModus.Ebics)
                            txtDatei.Text = dlg.FileName;
                        else
                        {
                            if (CheckDatei(dlg.FileName)) txtDatei.Text = dlg.FileName;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in this handler, for instance from an unusable path in txtDatei,
                // is shown as a message instead of being raised.
                MessageBox.Show(ex.Message, "Durchsuchen");
            }
        }

        /// <summary>
        /// Clicking a grid row shows the access whose ID is stored as that row's data.
        /// </summary>
        private void grdMedien_GridClicked(int Row, int ID)
        {
            ZeigeZugang(ID);
        }

        /// <summary>
        /// Looks up the BankDaten row and shows it; an unknown ID leaves the page as it is.
        /// </summary>
        private void ZeigeZugang(int BankId)
        {
            RecordSet rs = new RecordSet();
            if (clsDb.SucheBankByID(BankId, rs))
            {
                ZeigeZugang(BankId, rs);
                rs.Close();
            }
        }

        /// <summary>
        /// Copies one BankDaten record into Zugang and the controls, and switches the layout by
        /// mode and medium. Bank code and version are filled before zeigeTANVerfahren, which loads
        /// the bank parameters from those controls.
        /// </summary>
        public void ZeigeZugang(int BankID, RecordSet rsBank)
        {
            if (rsBank.State() != (int)MibelixRsStates.stOpen)
            {
                MibelixOption.MsgBox("Fehler beim Öffnen der Bank-Daten", "ZeigeZugang");
                return;
            }

            // Zugang is updated first, so later steps and the PIN tab work on this access;
            // ModusNeu and KeyLenNeu start equal to the stored values.
            Zugang.BankID = BankID;
            Zugang.Modus = (HbSecModus)rsBank.GetLong("SicherheitsModus");
            Zugang.Medium = (HbMedium)rsBank.GetLong("Sicherheitsmedium");
            Zugang.ModusNeu = Zugang.Modus;
            Zugang.KeyLenNeu = rsBank.GetLong("KeyLen");
            txtMediumName.Text = rsBank.GetValue("MediumName");
            txtBlz.Text = rsBank.GetValue("Bankleitzahl");
            txtBenutzer.Text = rsBank.GetValue("Benutzerkennung");
            txtBankName.MaxLength = 50;
            txtBankName.Text = rsBank.GetValue("BankName");
            txtKundenId.Text = rsBank.GetValue("KundenID");
            if (Zugang.Modus == HbSecModus.PinTan)
                tbUrlRight.Text = "https://";
            else
                tbUrlRight.Text = "";
            txtUrl.MaxLength = 100;
            txtUrl.Text = rsBank.GetValue("Kommunikationsadresse");
            string s;
            int iFlags;

            // A stored port below 10 is replaced by a default: 443 for PIN/TAN, 3000 for other
            // modes.
            int port = (int)rsBank.GetLong("Port");
            if (port < 10)
            {
                if (Zugang.Modus == HbSecModus.PinTan)
                    port = 443;
                else
                    port = 3000;
            }
            txtPort.Text = port.ToString();

            cmdDatei.Visibility = Visibility.Collapsed;
            cmdURL.Visibility = Visibility.Collapsed;

            // Row heights pick the layout: PIN/TAN shows only the TAN area, while file and chip
            // card show the file and key rows.
            if (Zugang.Modus == HbSecModus.PinTan)
            {
                rowTan.Height = new GridLength(180);
                rowDatei.Height = new GridLength(0);
                rowKey.Height = new GridLength(0);
            }
            else
            {
                if (Zugang.Medium == HbMedium.Cryptkeys)
                {
                    // Datei gewünscht
                    rowTan.Height = new GridLength(0);
                    rowDatei.Height = new GridLength(1, GridUnitType.Star);
                    rowKey.Height = new GridLength(1, GridUnitType.Star);
                    tbDatei.Text = "Sicherheitsdatei:";
                    txtDatei.IsEnabled = true;
                    cmdDatei.Visibility = Visibility.Visible;
                    // A stored key length of 0 is displayed as 768.
                    if (rsBank.GetLong("KeyLen") == 0)
                        txtKey.Text = "768";
                    else
                        txtKey.Text = rsBank.GetLong("KeyLen").ToString();
                }
                else
                {
                    // Chipkarte gewünscht
                    rowTan.Height = new GridLength(0);
                    rowDatei.Height = new GridLength(1, GridUnitType.Star);
                    rowKey.Height = new GridLength(1, GridUnitType.Star);
                    tbDatei.Text = "Chipkarten-ID:";
                    txtDatei.Visibility = Visibility.Visible;
                    txtDatei.IsEnabled = false;
                }
            }

            // EBICS reuses the fields with other labels; port and key fields show version codes
            // derived from stored values and are read-only.
            if (Zugang.Modus == HbSecModus.Ebics)
            {
                ebicsupgradekeys.Visibility = Visibility.Visible;
                bpd.Visibility = Visibility.Hidden;
                blockkeys.Visibility = Visibility.Hidden;
                param.Visibility = Visibility.Hidden;
                chkBenutzerKID.Visibility = Visibility.Hidden;
                tbHbciVersion.Text = "EBICS-Version";
                cboHbci.IsEnabled = false;
                cboHbci.Items.Clear();
                cboHbci.Items.Add(rsBank.GetValue("EbicsVersion"));
                cboHbci.SelectedIndex = 0;
                tbBlz.Text = "Host-ID";
                tbKundenId.Text = "Partner-ID";
                tbBenutzer.Text = "User-ID";
                txtBlz.MaxLength = 40;
                tbPort.Text = "Auth.Version";
                // Port 512 shows X002, any other port X001.
                if (rsBank.GetLong("Port") == 512)
                    txtPort.Text = "X002";
                else
                    txtPort.Text = "X001";
                tbKey.Text = "Signatur-Version";
                // BankLand 2 shows A005, else port 4 shows A006, else A004.
                if (rsBank.GetLong("BankLand") == 2)
                    txtKey.Text = "A005";
                else if (rsBank.GetLong("Port") == 4)
                    txtKey.Text = "A006";
                else
                    txtKey.Text = "A004";
                txtPort.IsEnabled = false;
                txtKey.IsEnabled = false;
                chkKontenAuto.Visibility = Visibility.Collapsed;

            }
            else
            {
                cmdURL.Visibility = Visibility.Visible;
                ebicsupgradekeys.Visibility = Visibility.Hidden;
                bpd.Visibility = Visibility.Visible;
                blockkeys.Visibility = Visibility.Visible;
                param.Visibility = Visibility.Visible;
                chkBenutzerKID.Visibility = Visibility.Visible;
                txtKundenId.MaxLength = 30;
                tbHbciVersion.Text = "HBCI-Version";
                // The stored version is a number, e.g. 300, turned into "3.00"; a value not among
                // the three entries leaves no version selected.
                s = rsBank.GetLong("HBCIVersion").ToString();
                s = s.Substring(0, 1) + "." + s.Substring(1, s.Length - 1);
                cboHbci.IsEnabled = true;
                cboHbci.Items.Clear();
                cboHbci.Items.Add("2.10");
                cboHbci.Items.Add("2.20");
                cboHbci.Items.Add("3.00");
                for (int idx = 0; idx <= (cboHbci.Items.Count - 1); idx++)
                {
                    if ((cboHbci.Items[idx]).ToString() == s)
                    {
                        cboHbci.SelectedIndex = idx;
                        break;
                    }
                }
            }

            // Key file paths pass through GetFullPath; for EBICS, forward slashes are first turned
            // into backslashes. Chip cards show the stored value as is.
            if (Zugang.Medium == HbMedium.Cryptkeys)
            {
                string strKey = rsBank.GetValue("SicherheitsDatei");
                if (this.Zugang.Modus == HbSecModus.Ebics)
                    strKey = strKey.Replace("/", "\\");
                txtDatei.Text = MibelixOption.GetFullPath(strKey);
            }
            else
                txtDatei.Text = rsBank.GetValue("SicherheitsDatei");

            iFlags = (int)rsBank.GetLong("Flags");

            // The KontenAuto bit is inverted: a cleared bit checks the box. Example Flags 40 (8 +
            // 32): KontenAuto unchecked, USB checked, BenutzerKID unchecked.
            if ((iFlags & (long)Flags.txtKontenAuto) == 0)
                chkKontenAuto.IsChecked = true;
            else
                chkKontenAuto.IsChecked = false;

            if ((iFlags & (long)Flags.OpticChipTANUSB) == (long)Flags.OpticChipTANUSB)
                chkOpticChipTanUSB.IsChecked = true;
            else
                chkOpticChipTanUSB.IsChecked = false;

            if ((iFlags & (long)Flags.BenutzerKIDBankWert) == (long)Flags.BenutzerKIDBankWert)
                chkBenutzerKID.IsChecked = true;
            else
                chkBenutzerKID.IsChecked = false;

            TabPin.zeigePin();

            zeigeTANVerfahren(rsBank);
            // Reset last, after filling, so that bank text changes made while loading do not count
            // as user edits.
            BankChanged = false;

        }

        /// <summary>
        /// Runs a test TAN in optical mode through a temporary sender.
        /// </summary>
        private void TestOpticTAN()
        {
            MibelixSend send = new MibelixSend();
            send.TestTan(frmTAN.eModus.Optic);
            send = null;
        }


        /// <summary>
        /// Runs a test TAN in USB chip mode through a temporary sender.
        /// </summary>
        private void TestChipTANUSB()
        {
            MibelixSend send = new MibelixSend();
            send.TestTan(frmTAN.eModus.ChipUsb);
            send = null;
        }

        /// <summary>
        /// Looks up the current BankID and rebuilds the TAN combo; an unknown ID leaves the combo
        /// unchanged.
        /// </summary>
        private void zeigeTANVerfahren()
        {
            RecordSet rs = new RecordSet();
            if (clsDb.SucheBankByID(Zugang.BankID, rs))
            {
                zeigeTANVerfahren(rs);
                rs.Close();
            }
        }

        /// <summary>
        /// Fills the TAN combo in one of three ways: disabled with only the stored value when no
        /// bank parameters exist; a 999 entry plus the allowed list when parameters have no
        /// procedures; or the bank's procedures filtered by IsTANVerfErlaubt.
        /// </summary>
        public void zeigeTANVerfahren(RecordSet rsBank)
        {
            this.cboTANVerf.Items.Clear();
            string strTANVerf = rsBank.GetValue("TANVerfahren");
            msTANVerfErl = rsBank.GetValue("TANVerfErlaubt");
            txtTANMediumBez.Text = rsBank.GetValue("TANMediumBez");
            tbTANHinweis.Text = "";

            LoadBpd();
            if (this.mBpd.TANVerfahren.Count == 0)
            {
                if (this.mBpd.BankName == "")
                {
                    pTANHinweis(false, "keine Bankparameter vorhanden - bitte führen Sie einen Konto-Abruf oder eine Synchronisierung durch, bevor Sie das TAN-Verfahren ändern");
                    this.cboTANVerf.IsEnabled = false;
                    this.cboTANVerf.Items.Add(strTANVerf);
                    this.cboTANVerf.SelectedIndex = 0;
                }
                else
                {
                    this.cboTANVerf.Items.Add("999 - nicht-indiziertes TAN-Verfahren");
                    if (msTANVerfErl == "")
                    {
                        this.cboTANVerf.SelectedIndex = 0;
                        this.cboTANVerf.IsEnabled = false;
                    }
                    else
                    {

                        this.cboTANVerf.IsEnabled = true;
                        // The allowed list is split on colons and blank parts are skipped, e.g.
                        // "900:942:" adds 900 and 942 after the 999 entry.
                        string[] arrErl = msTANVerfErl.Split(':');
                        if (arrErl.Length > 0)
                        {
                            for (int i = 0; i < arrErl.Length; i++)
                            {
                                if (arrErl[i].Trim() != "")
                                {
                                    this.cboTANVerf.Items.Add(arrErl[i]);
                                    if (strTANVerf == arrErl[i]) this.cboTANVerf.SelectedIndex = this.cboTANVerf.Items.Count - 1;

                                }
                            }
                        }
                        if (this.cboTANVerf.SelectedIndex == -1) this.cboTANVerf.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                this.cboTANVerf.IsEnabled = true;
                for (int i = 0; i < this.mBpd.TANVerfahren.Count; i++)
                {
                    MibelixTANVerfahren anTanVerfahren = this.mBpd.TANVerfahren[i];
                    if (IsTANVerfErlaubt(anTanVerfahren.Verfahren))
                    {
                        this.cboTANVerf.Items.Add(anTanVerfahren.Verfahren + " - " + anTanVerfahren.Name);
                        if (strTANVerf == anTanVerfahren.Verfahren) this.cboTANVerf.SelectedIndex = this.cboTANVerf.Items.Count - 1;
                    }
                }
            }
            // A stored procedure not present in the list is appended and selected, so the saved
            // value is always visible.
            if (this.cboTANVerf.SelectedIndex == -1)
            {
                this.cboTANVerf.Items.Add(strTANVerf);
                this.cboTANVerf.SelectedIndex = this.cboTANVerf.Items.Count - 1;
            }
            // Refilling the combo can raise the selection handler, which sets TANChanged; it is
            // cleared here so only user choices count.
            TANChanged = false;
        }

        /// <summary>
        /// Prüft, ob die TAN-Verfahren aus den BPDs mit der in den Zugangs-Daten hinterlegten Einschränkung(en) übereinstimmt.
        /// </summary>
        /// <param name="TANVerf">zu prüfendes Verfahren</param>
        /// <returns>true/false</returns>
        private bool IsTANVerfErlaubt(string TANVerf)
        {
            // With the checkbox cleared, or with an empty allowed list, every procedure passes;
            // otherwise a substring test, e.g. "942" passes for "900:942".
            if (this.chkTanVerfErlaubt.IsChecked.Value)
            {
                if (this.msTANVerfErl == "") return true;
                else if (this.msTANVerfErl.Contains(TANVerf)) return true;
                else return false;
            }
            else return true;
        }

        /// <summary>
        /// Returns false only when a designation is missing and the user chooses to enter it now.
        /// It stays true when the field is filled, the procedure is unknown, or at most one active
        /// medium is reported.
        /// </summary>
        public bool CheckTANVerf()
        {
            string sMsg;
            MibelixTANVerfahren anTanVerfahren;
            bool RetValue = true;

            if (txtTANMediumBez.Text == "")
            {
                // A combo text shorter than three characters gives an empty procedure number.
                string sTAN = this.cboTANVerf.Text.Length < 3 ? "" : this.cboTANVerf.Text.Substring(0, 3);
                LoadBpd();
                anTanVerfahren = mBpd.TANVerfByNumber(sTAN);
                if (anTanVerfahren != null)
                {
                    if (anTanVerfahren.AnzAktTANMedien > 1 & anTanVerfahren.BezTANMediumErf)
                    {
                        if (anTanVerfahren.TechID == "smsTAN")
                            sMsg = "Telefonbezeichnung";
                        else
                            sMsg = "TAN-Medium-Bezeichnung";

                        if (MibelixOption.MsgBox("Bei diesem TAN-Verfahren ist eine " + sMsg + " nötig.\n" + "Möchten Sie diese jetzt eingeben/abrufen?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) RetValue = false;
                    }
                }
            }
            return RetValue;
        }

        /// <summary>
        /// Shows a red hint; bShow also shows or hides the designation input, its label and the
        /// fetch button together.
        /// </summary>
        private void pTANHinweis(bool bShow, string Text = "")
        {

            this.tbTANHinweis.Foreground = Brushes.Red;
            this.tbTANHinweis.Text = Text;
            if (bShow)
            {
                this.txtTANMediumBez.Visibility = Visibility.Visible;
                this.cmdTAB.Visibility = Visibility.Visible;
                this.tbTANMediumBez.Visibility = Visibility.Visible;
            }
            else
            {
                this.txtTANMediumBez.Visibility = Visibility.Collapsed;
                this.cmdTAB.Visibility = Visibility.Collapsed;
                this.tbTANMediumBez.Visibility = Visibility.Collapsed;
            }

        }

        private void cmdChipUsbTest_Click(object sender, RoutedEventArgs e)
        {
            TestChipTANUSB();
        }

        private void cmdOpticTest_Click(object sender, RoutedEventArgs e)
        {
            TestOpticTAN();
        }

        /// <summary>
        /// Saves the TAN choice first, so BankDaten holds the current procedure before the
        /// designation is fetched for this BankID; the field is filled only on success.
        /// </summary>
        private void cmdTAB_Click(object sender, RoutedEventArgs e)
        {
            string sTANMediumBez;
            SaveTANVerf();
            if (clsHbciAdmin.GetTanMediumBez(Zugang.BankID, out sTANMediumBez))
            {
                this.txtTANMediumBez.Text = sTANMediumBez;
            }
        }

        private void chgMedium_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Menüoption für Zugang geklickt
        /// </summary>
        private void MenuMedium_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches on the menu item's Name, so item names in the markup must match these
            // cases; unknown names do nothing.
            MenuItem menuItem = sender as MenuItem;
            switch (menuItem.Name)
            {
                case "addMedium":  pMediumHinzu(); break;
                case "chgMedium": pMediumChg();  break;
                case "delMedium": pMediumDel(); break;
                case "bpd": clsHbciAdmin.HbciAdmin("Anon", Zugang.BankID, true); break;
                // For EBICS, both sync and param run the EBICS first initialisation.
                case "sync":
                    if (Zugang.Modus == HbSecModus.Ebics)
                        clsEbics.EbicsAdmin(EbicsAdm.einFirstInit, Zugang.BankID);
                    else
                        clsHbciAdmin.HbciSync(Zugang.BankID);
                    break;
                case "param":
                    if (Zugang.Modus == HbSecModus.Ebics)
                        clsEbics.EbicsAdmin(EbicsAdm.einFirstInit, Zugang.BankID);
                    else
                        clsHbciAdmin.HbciAdmin("Param", Zugang.BankID, true);
                            break;
                case "blockkeys": clsHbciAdmin.HbciAdmin("HKSSP", Zugang.BankID, true); break;
                case "iniMedium":
                   if (Zugang.Modus == HbSecModus.Ebics)
                        clsEbics.PrintIniBrief(Zugang.BankID);
                   else
                        clsHbciAdmin.HbciZeigeIniBrief(Zugang.BankID);
                    break;
                case "pin": clsHbciAdmin.HbciChangePIN(Zugang.BankID, Zugang.Modus); break;
                case "firstinit": clsHbciAdmin.HbciFirstInit(Zugang.BankID); break;
                case "bankkeys": clsHbciAdmin.HbciBankKeys(Zugang.BankID); break;
                case "ebicsupgradekeys": clsEbics.UpgradeKeys(Zugang.BankID); break;
            }
        }

        /// <summary>
        /// Writes the first three characters of the combo text, or the whole text if shorter, with
        /// the designation into BankDaten. With no selection nothing is written, and it returns
        /// true in both cases.
        /// </summary>
        private bool SaveTANVerf()
        {
            RecordSet rs;
            if (cboTANVerf.SelectedIndex > -1)
            {
                rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = " + Zugang.BankID.ToString(), User.Db);
                string strTANVerf = cboTANVerf.Text.Length < 3 ? cboTANVerf.Text : cboTANVerf.Text.Substring(0, 3);
                rs.SetValue("TANVerfahren", strTANVerf);
                rs.SetValue("TANMediumBez", txtTANMediumBez.Text);
                rs.Update();
                rs.Close();
            }
            TANChanged = false;
            return true;
        }

        /// <summary>
        /// Tries the online lookup first. Otherwise it reads HbciData.ini and takes the first
        /// tab-separated line starting with the bank code; since that is a prefix test, a shorter
        /// code matches longer ones.
        /// </summary>
        public bool SucheHbciBlz(string blz, out string url, out string version)
        {
            // check online first

            if (MibelixProcs.SucheHbciDataOnline(Zugang.Modus, blz, out url, out version))
            {
                return true;
            }
            else
            {
                string strLine;
                StreamReader in1;
                bool found = false ;

                in1 = new StreamReader(Global.PathFixData + "HbciData.ini");
                
                url = "";
                version = "";
                while ((strLine = in1.ReadLine()) != null)
                {
                    if (strLine.Contains('\t'))
                    if (strLine.StartsWith(blz))
                     {
                            string[] arr;
                            arr = strLine.Split('\t');
                            // PIN/TAN takes column 4 as version, or column 2 when 4 is empty, and
                            // the address from column 3; other modes take address and version from
                            // columns 1 and 2.
                            if (Zugang.Modus == HbSecModus.PinTan)
                            {
                                if (arr[4] == "") version = arr[2];
                                else version = arr[4];
                                url = arr[3];
                            }
                            else
                            {
                                url = arr[1];
                                version = arr[2];
                            }
                        found = true;
                        break;
                    }
                }
                in1.Close();
                return found;
            }
        }

        private void MenuPin_Click(object sender, RoutedEventArgs e)
        {
            // Dispatches PIN menu items by Name to the admin calls; unknown names do nothing.
            MenuItem menuItem = sender as MenuItem;
            switch (menuItem.Name)
            {
                case "pinChange": clsHbciAdmin.HbciChangePIN(Zugang.BankID, Zugang.Modus); break;
                case "pinEntsperr": clsHbciAdmin.HbciAdmin("HKPSA", Zugang.BankID, true); break;
                case "pinSperr": clsHbciAdmin.HbciAdmin("HKPSP", Zugang.BankID, true); break;
                case "pinTAB": clsHbciAdmin.HbciAdmin("HKTAB", Zugang.BankID, true); break;
                case "pinTSY": clsHbciAdmin.HbciAdmin("HKTSY", Zugang.BankID, true); break;
            }
        }

        /// <summary>
        /// prüft, ob der Key eine nummerische Eingabe darstellt (Ziffernreihe oder Nummernblock)
        /// </summary>
        /// <param name="inKey"></param>
        /// <returns></returns>
        private bool IsNumberKey(Key inKey)
        {
            // Accepts the digit keys of the main row and of the number pad; every other key counts
            // as non-numeric.
            if (inKey < Key.D0 || inKey > Key.D9)
            {
                //  Nummernblock 
                if (inKey < Key.NumPad0 || inKey > Key.NumPad9)
                {
                    return false;
                }
            }
            return true;
        }

        private void txtPort_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key except digits as handled, so it is kept from the port field.
            e.Handled = !IsNumberKey(e.Key);
        }

        private void txtBlz_KeyDown(object sender, KeyEventArgs e)
        {
            // EBICS host IDs are free text, so no key filter applies; other modes allow digits
            // only.
            if (Zugang.Modus == HbSecModus.Ebics)
            {
            }
            else
            {
                e.Handled = !IsNumberKey(e.Key);
            }
        }

        private void txtUrl_KeyDown(object sender, KeyEventArgs e)
        {
            // Spaces are blocked in the address field.
            if (e.Key == Key.Space) e.Handled = true;
        }

        /// <summary>
        /// Any edit to the bank text marks the access as changed until ZeigeZugang resets it.
        /// </summary>
        private void txtBank_TextChanged(object sender, TextChangedEventArgs e)
        {
            BankChanged = true;
        }

        /// <summary>
        /// weitere Tests auf die gewählte Datei durchführen
        /// </summary>
        /// <param name="Datei"></param>
        /// <returns></returns>
        private bool CheckDatei(string Datei)
        {
            return true;
        }


        /// <summary>
        /// Switches between the optical and USB test buttons, but only while the checkbox is
        /// visible; the setting is not saved here.
        /// </summary>
        private void ChkOpticChipTanUSB_Click(object sender, RoutedEventArgs e)
        {
            if (chkOpticChipTanUSB.Visibility == Visibility.Visible)
            {
                if (chkOpticChipTanUSB.IsChecked.Value)
                {
                    cmdOpticTest.Visibility = Visibility.Hidden;
                    cmdChipUsbTest.Visibility = Visibility.Visible;
                }
                else
                {
                    cmdOpticTest.Visibility = Visibility.Visible;
                    cmdChipUsbTest.Visibility = Visibility.Hidden;
                }
            }

        }

        /// <summary>
        /// Toggles the access menu on each click.
        /// </summary>
        private void BtnZugang_Click(object sender, RoutedEventArgs e)
        {
            btnZugang.ContextMenu.IsOpen = !btnZugang.ContextMenu.IsOpen;
        }

        /// <summary>
        /// Toggles the PIN/TAN menu on each click.
        /// </summary>
        private void BtnPinTan_Click(object sender, RoutedEventArgs e)
        {
            btnPinTan.ContextMenu.IsOpen = !btnPinTan.ContextMenu.IsOpen;
        }

        /// <summary>
        /// Writes the BenutzerKID bit of the current access straight to BankDaten, and only when it
        /// differs from the stored bit. Example: Flags 40, checked, becomes 104; unchecking
        /// restores 40.
        /// </summary>
        private void ChkBenutzerKID_Click(object sender, RoutedEventArgs e)
        {
            RecordSet rs = new RecordSet();
            if (clsDb.SucheBankByID(Zugang.BankID, rs))
            {
                {
                    int iFlags = (int)rs.GetLong("Flags");
                    bool bSaved = (iFlags & (long)Flags.BenutzerKIDBankWert) != 0;
                    if (chkBenutzerKID.IsChecked.Value != bSaved)
                    {
                        //  Änderung in der Datenbank speichern
                        if (chkBenutzerKID.IsChecked.Value)
                        {
                            //  auf 64-Bit setzen
                            iFlags = iFlags | (int)Flags.BenutzerKIDBankWert;
                        }
                        else
                        {
                            //  auf 64-Bit zurücksetzen
                            iFlags = iFlags & ~((int)Flags.BenutzerKIDBankWert);
                        }
                        rs.SetLong("Flags", iFlags);
                        rs.Update();
                    }
                }
                rs.Close();
            }
        }
    }
}
