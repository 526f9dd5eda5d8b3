/*
 * Provides a dialog for entering or editing the single transfers or direct debits that belong to
 * one collective order. The constructor stores the mode, collective ID, single ID and edit flag,
 * and then Init sets up the embedded payment control and the bottom toolbar. When the window has
 * loaded, ShowData reads the SammelEinzel row into the control and keeps a snapshot in mData. Save
 * either appends a new row or updates the current one, then calls UpdateSammelDetails and
 * refreshes the open collective-orders page. In edit mode the caller should assign EinzelIDs after
 * construction so the back and forward buttons can cycle through that list; before moving or
 * closing, CheckChanged compares the control with the snapshot and offers to save.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Exe.Pages;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using Mibelix.Banco.WpfControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using static Mibelix.Banco.Exe.clsSammel;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaction logic for frmSammelZahlForm.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class frmSammelZahlForm : MibelixFormBase
    {
        #region fields
        /// <summary>
        /// A value of 2 selects the direct-debit titles and the Last payment type; any other value
        /// selects transfers.
        /// </summary>
        private int mModus = 0;
        private bool mbEdit = false;
        private int mSammelID = 0;
        private int mEinzelID = 0;
        private List<int> lEinzelIDs = new List<int>();
        /// <summary>
        /// Index of mEinzelID within lEinzelIDs, set by the EinzelIDs setter and advanced by
        /// Toggle.
        /// </summary>
        private int mPosID = 0;
        /// <summary>
        /// Becomes true on every Save call and is exposed through Changed.
        /// </summary>
        private bool mChanged = false;
        /// <summary>
        /// Snapshot of the control taken by ShowData and compared in CheckChanged; it is null after
        /// a failed load, which turns the save prompt off.
        /// </summary>
        private clsEinzel mData;
        #endregion

        public frmSammelZahlForm(int Modus, int iSammelID = 0, int iEinzelID = 0, bool bEdit = false)
        {
            InitializeComponent();
            mModus = Modus;
            mSammelID = iSammelID;
            mEinzelID = iEinzelID;
            mbEdit = bEdit;
            Init();
        }

        /// <summary>
        /// The setter only looks up the position in edit mode. If mEinzelID is not in the list,
        /// IndexOf gives -1, so the next forward step goes to index 0 and the next back step goes
        /// to the last entry.
        /// </summary>
        public List<int> EinzelIDs
        {
            get { return lEinzelIDs; }
            set
            {
                lEinzelIDs = value;
                if (mbEdit)
                {
                    mPosID = lEinzelIDs.IndexOf(mEinzelID);
                }
            }
        }

        public bool Changed
        {
            get { return mChanged; }
        }

        #region Private Methods
        #region Init

        private void Init()
        {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.DetailUG);
            tbUnten.Background = this.Background;
            mibelixZahl.Init(User.Db, User.Kategorien, User.Konten, Global.Images);
            mibelixZahl.Modus = MibelixZahlform.MibelixZahlModus.all;
            mibelixZahl.Typ = mModus == 2 ? MibelixZahlform.MibelixZahlTyp.Last : MibelixZahlform.MibelixZahlTyp.Ueb;
            if (mbEdit)
            {
                if (mModus == 2)
                {
                    this.Title = "Einzellastschriften ändern";
                    lblInfo.Content = "Hier ändern Sie die Daten einer Einzellastschrift";
                }
                else
                {
                    this.Title = "Einzelüberweisungen ändern";
                    lblInfo.Content = "Hier ändern Sie die Daten einer Einzelüberweisung";
                }
            }
            else
            {
                if (mModus == 2)
                {
                    this.Title = "Einzellastschriften erfassen";
                    lblInfo.Content = "Hier erfassen Sie die Daten einer Einzellastschrift";
                }
                else
                {
                    this.Title = "Einzelüberweisungen erfassen";
                    lblInfo.Content = "Hier erfassen Sie die Daten einer Einzelüberweisung";
                }
            }
            // The navigation buttons exist only in edit mode, because Toggle needs a filled
            // EinzelIDs list.
            if (mbEdit)
            {
                tbUnten.Add("Zurück", "back", "rueck");
                tbUnten.Add("Weiter", "forward", "vor");
            }
            tbUnten.Add("Schließen", "cancel");
            mibelixZahl.Focus();
        }

        private void ShowData()
        {
            RecordSet rs = null;
            try
            {
                rs = new RecordSet("Select * from SammelEinzel where ID = " + mEinzelID.ToString(), User.Db);
                rs.MoveFirst();
                // When no row matches, for example in add mode where mEinzelID is 0, the control
                // keeps its current content and the snapshot is taken of that content.
                if (!rs.EOF)
                {
                    mibelixZahl.Clear(true);
                    mibelixZahl.EmpfBLZ = rs.GetValue("BLZ_Empf");
                    mibelixZahl.EmpfKontoNr = rs.GetValue("Konto_Empf");
                    mibelixZahl.EmpfName = rs.GetValue("Name");
                    mibelixZahl.Betrag = rs.GetValue("Betrag");
                    mibelixZahl.Währung = rs.GetValue("Währung");
                    mibelixZahl.Vwz = rs.GetValue("Vwz");
                    mibelixZahl.Kategorie = rs.GetLong("Kategorie");
                    mibelixZahl.EndToEndId = rs.GetValue("EndToEndId");
                    mibelixZahl.MandatsRef = rs.GetValue("MandatsRef");
                    mibelixZahl.TextSchl = rs.GetValue("TextSchl");
                    mibelixZahl.Notiz = rs.GetValue("Zusatz");
                }
                // The snapshot is taken even when no row was found, so CheckChanged has a baseline
                // to compare against in both modes.
                mData = new clsEinzel(mibelixZahl);
                mibelixZahl.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // On a load error the control is cleared and disabled and the snapshot is dropped,
                // so no save prompt appears for data that never loaded.
                mibelixZahl.Clear(true);
                mData = null;
                mibelixZahl.IsEnabled = false;
                MessageBox.Show(MB_FEHLER + ex.Message, "ShowData: Laden");
            }
            finally
            {
                if (rs != null) rs.Close();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Only the "save" key does anything; the other keys are matched but ignored.
        /// </summary>
        private void mibelixZahl_ButtonClick(string Key, int ID, string Reserve)
        {
            switch (Key)
            {
                case "Kategorie":
                    break;
                case "KatSuche":
                    break;
                case "Empfänger":
                    break;
                case "EmpfSuche":
                    break;
                case "save":
                    Save();
                    break;
            }
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "back":
                    Toggle(false);
                    break;
                case "forward":
                    Toggle(true);
                    break;
                case "cancel":
                    DoClose();
                    break;
            }
        }

        private void Toggle(bool forward)
        {
            try
            {
                // The changed-check runs before mEinzelID is replaced, so an accepted save writes
                // to the record that is still on screen.
                CheckChanged();
                // The position wraps around: with 3 IDs, forward from index 2 goes to 0, and back
                // from index 0 goes to 2.
                if (forward) mPosID = mPosID == lEinzelIDs.Count - 1 ? 0 : mPosID + 1;
                else mPosID = mPosID < 1 ? lEinzelIDs.Count - 1 : mPosID - 1;
                mEinzelID = lEinzelIDs[mPosID];
                ShowData();
                SelectEinzel();
            }
            catch { }

        }

        /// <summary>
        /// The check runs before Clear so that unsaved input can still be saved.
        /// </summary>
        private void DoClose()
        {
            CheckChanged();
            mibelixZahl.Clear(true);
            Close();
        }
        #endregion
        #region Aufträge
        private void AddEinzel()
        {
            // These helpers act only on the current page, treated as the collective-orders page;
            // when there is no current page they do nothing.
            pageSammelauftraege page = (pageSammelauftraege)Global.CurrentPage;
            if (page != null)
            {
                page.AddEinzel(mEinzelID, true);
            }
        }

        private void SelectEinzel()
        {
            pageSammelauftraege page = (pageSammelauftraege)Global.CurrentPage;
            if (page != null)
            {
                page.SelectEinzel(mEinzelID);
            }
        }

        private void UpdateEinzel()
        {
            pageSammelauftraege page = (pageSammelauftraege)Global.CurrentPage;
            if (page != null)
            {
                page.UpdateEinzel(mEinzelID);
            }
        }
        #endregion
        #region Berarbeiten
        private void CheckChanged()
        {
            if (mData != null)
            {
                if (!mData.Check(mibelixZahl))
                {
                    if (MessageBox.Show("Der Einzelauftrag wurde geändert. Möchten Sie die Änderungen übernehmen?", "Änderungen vorhanden", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Save();
                    }
                }
            }
        }
    
        private void Save()
        {
            // The flag is set before the write, so it stays true even if the write then shows an
            // error.
            mChanged = true;
            if (mbEdit) ChangeEinzel(); else SaveEinzel();
        }

        private void SaveEinzel()
        {
            try
            {
                RecordSet rs = new RecordSet("Select * from SammelEinzel where SammelID = " + mSammelID.ToString(), User.Db);
                if (rs.State() == 1)
                {
                    rs.AddNew();
                    // The new ID is the highest existing ID plus one, for example 41 becomes 42.
                    // It is stored in mEinzelID so that AddEinzel passes it to the page.
                    mEinzelID = clsDb.FindLastID("SammelEinzel") + 1;
                    rs.SetLong("ID", mEinzelID);
                    // The first argument is true for transfers and false for direct debits.
                    rs.SetValue("Kennung", GetSammelKennung(mibelixZahl.Typ == MibelixZahlform.MibelixZahlTyp.Ueb, true));
                    rs.SetLong("SammelID", mSammelID);
                    // SetEinzelData fills the fields and calls Update, which commits the row
                    // before Close.
                    SetEinzelData(rs);
                    rs.Close();
                    UpdateSammelDetails(mSammelID);

                    // After an insert the control is emptied for the next entry and the snapshot
                    // is reset.
                    mibelixZahl.Clear(true);
                    AddEinzel();
                    if (mData != null) mData.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.Message, "SaveEinzel: Speichern");
            }
        }

        private void ChangeEinzel()
        {
            try
            {
                RecordSet rs = new RecordSet("Select * from SammelEinzel where ID = " + mEinzelID.ToString(), User.Db);
                rs.MoveFirst();
                if (rs.State() == 1 && !rs.EOF)
                {
                    SetEinzelData(rs);
                    UpdateSammelDetails(mSammelID);
                    UpdateEinzel();
                    if (mData != null) mData.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(MB_FEHLER + ex.Message, "ChangeEinzel: Speichern");
            }
        }

        /// <summary>
        /// Writes the same columns that ShowData reads, so a saved row reloads unchanged; it serves
        /// both new and existing rows and ends with Update.
        /// </summary>
        private void SetEinzelData(RecordSet rs)
        {
            rs.SetValue("BLZ_Empf", mibelixZahl.EmpfBLZ);
            rs.SetValue("Konto_Empf", mibelixZahl.EmpfKontoNr);
            rs.SetValue("Name", mibelixZahl.EmpfName);
            rs.SetValue("Betrag", mibelixZahl.Betrag);
            rs.SetValue("Währung", mibelixZahl.Währung);
            rs.SetValue("Vwz", mibelixZahl.Vwz);
            rs.SetLong("Kategorie", mibelixZahl.Kategorie);
            rs.SetValue("EndToEndId", mibelixZahl.EndToEndId);
            rs.SetValue("MandatsRef", mibelixZahl.MandatsRef);
            rs.SetValue("Zusatz", mibelixZahl.Notiz);
            rs.SetValue("TextSchl", mibelixZahl.TextSchl);
            rs.Update();
        }
        #endregion
        #endregion

        /// <summary>
        /// Loading waits for the Loaded event, which comes after the constructor's Init has
        /// configured the control.
        /// </summary>
        private void MibelixFormBase_Loaded(object sender, RoutedEventArgs e)
        {
            ShowData();
        }
    }
}
