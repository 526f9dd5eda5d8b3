/*
 * Dialog for entering or choosing a creditor ID, in one of two layouts picked by a permission: a
 * list holding several IDs with names, or a single text box. The database constructor loads the
 * stored IDs into mGID and preselects one, and ShowForm picks the layout and title. In list mode
 * each edit in the text boxes is written straight into the selected item. OK validates the ID with
 * SepaCheck, saves, sets GlaeubigerID and Result and closes; delete saves at once.
 */
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Sepa;
using System;
using System.Windows;
using System.Windows.Controls;

#pragma warning disable 1591

namespace Mibelix.Banco.WpfControls
{
    public partial class frmGID : Window
    {
        private bool mbMulti = false;
        /// <summary>
        /// In list mode the list view is bound to mGID.Items, so the text box handlers change these
        /// objects directly and Save writes them all.
        /// </summary>
        private clsGlaeubigerID mGID = new clsGlaeubigerID();
        private Connection mDb = null;
        private bool mbResult = false;

        /// <summary>
        /// Loads nothing and leaves mbMulti false, so ShowForm shows the single layout here.
        /// </summary>
        public frmGID()
        {
            InitializeComponent();
            Owner = Global.Owner;
            ShowForm();
        }

        /// <summary>
        /// GläubigerID Form für Verwaltung
        /// </summary>
        public frmGID(Connection db, string glaeubigerID)
        {
            try
            {
                GlaeubigerID = glaeubigerID;
                InitializeComponent();
                Owner = Global.Owner;
                mDb = db;
                mGID.Load(db);

                mbMulti = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPA_GLG_ALLE_VERW, false);
                if (mbMulti)
                {
                    lvGIDs.ItemsSource = mGID.Items;

                    // vorauswählen
                    for (int i = 0; i < mGID.Count; i++)
                    {
                        if (mGID.Item(i).GlaeubigerID == GlaeubigerID)
                        {
                            lvGIDs.SelectedItem = mGID.Item(i);
                            break;
                        }
                    }
                    if (mGID.Count > 0 && lvGIDs.SelectedItem == null) lvGIDs.SelectedIndex = 0;
                }
                else
                {
                    // Only the first stored ID is shown; an empty passed ID is replaced by it, so
                    // ShowForm then judges the stored ID.
                    if (mGID.Count > 0) txtSingleID.Text = mGID.Item(0).GlaeubigerID;
                    if (string.IsNullOrEmpty(GlaeubigerID)) GlaeubigerID = txtSingleID.Text;
                }

                ShowForm();
            }
            catch (Exception ex)
            {
                // Any exception is only shown, so the window can still open without ShowForm
                // having run.
                MessageBox.Show(ex.Message, "frmGID Init");
            }
        }


        public string GlaeubigerID { get; set; }

        public bool Result { get { return mbResult; } }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            string sGID = "";
            if (mbMulti)
                sGID = txtMultiID.Text;
            else
                sGID = txtSingleID.Text;

            // An invalid ID keeps the dialog open and saves nothing.
            if (! SepaCheck.CheckGlaubigerID(sGID))
            {
                MessageBox.Show("Die Gläubiger-ID ist ungültig!");
                return;
            }

            if (!mbMulti)
            {
                // With nothing stored, Add gets the database and the dialog closes without calling
                // Save; otherwise the first entry is overwritten and saved below.
                if (mGID.Count == 0)
                {
                    mGID.Add(sGID, 0, mDb);
                    GlaeubigerID = sGID;
                    mbResult = true;
                    Close();
                    return;
                }
                else
                {
                    mGID.Item(0).GlaeubigerID = sGID;
                }
            }

            // In list mode the items already hold every edit, including entries added with New,
            // and Save writes the whole collection.
            GlaeubigerID = sGID;
            mGID.Save(mDb);
            mbResult = true;
            Close();
        }

        private void ShowForm()
        {
            // Result is reset on each call. The title depends on whether the current GlaeubigerID
            // passes the check, and the unused grid is hidden with a window height of 470 or 260.
            mbResult = false;
            bool bChecked = SepaCheck.CheckGlaubigerID(GlaeubigerID);
            if (mbMulti)
            {
                Height = 470;
                grdSingle.Visibility = Visibility.Hidden;

                if (bChecked)
                {
                    lblMultiTitel.Text = "Für den aktuellen Auftrag ist diese Gläubiger-ID gewählt.\nSie können bei Bedarf eine andere Gläubiger-ID wählen oder neu eingeben.";
                }
                else if (mGID.Count == 0)
                {
                    // With no stored IDs a blank entry is created right away so the user can type
                    // into it.
                    lblMultiTitel.Text = "Sie haben noch keine Gläubiger-ID eingegeben.\nGeben Sie jetzt Ihre (erste) Gläubiger-ID ein.\nDiese ID wird dann automatisch für alle zukünftigen Aufträge verwendet.";
                    imgMultiOk.Visibility = Visibility.Hidden;
                    NewId();
                }
                else
                {
                    lblMultiTitel.Text = "Aktuell ist diese Gläubiger-ID gewählt.\nSie können bei Bedarf eine andere Gläubiger-ID wählen oder neu eingeben.";
                }
            }
            else
            {
                if (bChecked)
                {
                    lblSingleTitel.Text = "Für den aktuellen Auftrag ist diese Gläubiger-ID gewählt.\nSie können bei Bedarf eine andere Gläubiger-ID eingeben.";
                }
                else
                {
                    lblSingleTitel.Text = "Sie haben noch keine Gläubiger-ID in MIBELIX-BanCo hinterlegt.\nBitte geben Sie Ihre Gläubiger-ID ein.\nDiese ID wird dann automatisch für alle zukünftigen Aufträge verwendet.";
                    imgSingleOk.Visibility = Visibility.Hidden;
                }

                grdMulti.Visibility = Visibility.Hidden;
                Height = 260;
            }
        }

        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lvGIDs.SelectedItem is clsGlaeubigerDaten)
            {
                clsGlaeubigerDaten gid = (clsGlaeubigerDaten)lvGIDs.SelectedItem;
                if (gid != null)
                {
                    // Removal is saved to the database at once, not on OK. The selection is
                    // cleared before the text boxes so their change handlers find no item and
                    // write nothing back.
                    mGID.Items.Remove(gid);
                    mGID.Save(mDb);
                    lvGIDs.SelectedItem = null;
                    lvGIDs.Items.Refresh();
                    txtMultiID.Text = "";
                    txtBezeichnung.Text = "";
                }
            }
        }

        private void cmdNew_Click(object sender, RoutedEventArgs e)
        {
            // NewId makes mGID non-empty, so the ShowForm call below never adds a second blank
            // entry.
            NewId();
            ShowForm();
        }

        private void NewId()
        {
            clsGlaeubigerDaten gid = new clsGlaeubigerDaten();
            mGID.Items.Add(gid);
            // Selecting the new item fires SelectionChanged, and setting the text then fires
            // TextChanged, which stores "DE" as the new item's ID.
            lvGIDs.SelectedItem = gid;
            txtMultiID.Text = "DE";
            txtBezeichnung.Text = "";
        }

        private void lvGIDs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lvGIDs.SelectedItem is clsGlaeubigerDaten)
            {
                clsGlaeubigerDaten gid = (clsGlaeubigerDaten)lvGIDs.SelectedItem;
                if (gid != null)
                {
                    // These assignments fire the TextChanged handlers, which write the same values
                    // back into the item and refresh the list.
                    txtMultiID.Text = gid.GlaeubigerID;
                    txtBezeichnung.Text = gid.Name;
                }
            }
        }

        private void txtMultiID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke goes into the selected item before the icons show whether the text
            // is a valid ID.
            SetChangedText(true);

            if (SepaCheck.CheckGlaubigerID(txtMultiID.Text))
            {
                imgMultiOk.Visibility = Visibility.Visible;
                imgMultiFalse.Visibility = Visibility.Hidden;
            }
            else
            {
                imgMultiOk.Visibility = Visibility.Hidden;
                imgMultiFalse.Visibility = Visibility.Visible;
            }
        }

        private void txtBezeichnung_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetChangedText(false);
        }

        /// <summary>
        /// bGID picks the field to copy: true for the ID, false for the name. Without a selected
        /// item nothing is written.
        /// </summary>
        private void SetChangedText(bool bGID)
        {
            if (lvGIDs.SelectedItem is clsGlaeubigerDaten)
            {
                clsGlaeubigerDaten gid = (clsGlaeubigerDaten)lvGIDs.SelectedItem;
                if (gid != null)
                {
                    if (bGID)
                        gid.GlaeubigerID = txtMultiID.Text;
                    else
                        gid.Name = txtBezeichnung.Text;

                    lvGIDs.Items.Refresh();
                }
            }
        }

        private void txtSingleID_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The single layout only updates the icons; the value is read when OK is clicked.
            if (SepaCheck.CheckGlaubigerID(txtSingleID.Text))
            {
                imgSingleOk.Visibility = Visibility.Visible;
                imgSingleFalse.Visibility = Visibility.Hidden;
            }
            else
            {
                imgSingleOk.Visibility = Visibility.Hidden;
                imgSingleFalse.Visibility = Visibility.Visible;
            }
        }

    }
}
