/*
 * Dialog that writes one or more collective orders, given by their IDs, as XML files either to the
 * desktop or to a chosen file name, then reports how many were written. OK runs Export, which
 * checks the file name and then calls WriteFile. WriteFile checks the export permission and
 * derives one file name per ID. It reads each order's Kennung to decide between credit transfer
 * and direct debit, then calls clsSammel.WriteXML. The two check boxes only set flags that the
 * caller reads afterwards through DruckBegleitzellt and DruckZBeleg.
 */
using Mibelix.Banco.Exe.Forms;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Exe;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel.Design;
using Mibelix.Banco.Db;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Interaktionslogik für frmSammelExport.xaml
    /// </summary>
    public partial class frmSammelExport : MibelixFormBase
    {
        /// <summary>
        /// IDs of the collective orders to export; the list is empty with the parameterless
        /// constructor, and WriteFile then writes no file.
        /// </summary>
        List<int> mIDs = new List<int>();
        private bool mDruckBegleitzellt = false;
        private bool mDruckZBeleg = false;
        public frmSammelExport()
        {
            this.InitializeComponent();
            Init();
        }

        public frmSammelExport(List<int> IDs)
        {
            this.InitializeComponent();
            // The caller's list is kept by reference, not copied.
            mIDs = IDs;
            Init();
        }

        public bool DruckBegleitzellt
        {
            get { return mDruckBegleitzellt; }
        }

        public bool DruckZBeleg
        {
            get { return mDruckZBeleg; }
        }

        private void Init()
        {
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    // Export shows its own message boxes, and its true or false result is handed
                    // to DialogResult.
                    DialogResult = Export();
                    break;
                case "cancel":
                    Close();
                    break;
            }
        }

        private bool Export()
        {
            // Only the file option needs a name; the desktop option builds its own path in
            // WriteFile.
            if (rbFile.IsChecked.Value && tbFile.Text.Trim() == "")
            {
                System.Windows.MessageBox.Show("Bitte geben Sie den Dateinamen ein", "XML Datei speichern");
                return false;
            }
            if(WriteFile())
                return true;

            return false;
        }

        bool WriteFile()
        {
            // Without export permission, WriteFile returns false without showing any message.
            if (!MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.Export))
                return false;

            try
            {
                string sBasis = "";
                string sDatei = "";
                string sExt = ".xml";
                int nr = 1;
                bool bGutschrift = true;
                string sKennung = "";
                int anzahl = 0;

                if (rbDesktop.IsChecked.Value)
                {
                    // Desktop export uses the base name SEPA in the desktop folder, with the .xml
                    // extension set above.
                    sBasis = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "//SEPA";
                }
                else
                {
                    // A name without a dot gets .xml appended, and the text box shows the changed
                    // name. The part from the last dot on becomes the extension. Example:
                    // C:\out\sepa gives base C:\out\sepa and extension .xml.
                    if (tbFile.Text.LastIndexOf('.') < 0)
                        tbFile.Text = tbFile.Text + ".xml";
                    sBasis = tbFile.Text.Substring(0, tbFile.Text.LastIndexOf('.'));
                    sExt = tbFile.Text.Substring(tbFile.Text.LastIndexOf('.'));
                }

                foreach (int sammel_ID in mIDs)
                {
                    // One ID uses the base name as is, while several IDs get a running number.
                    // Example: three IDs with base sepa give sepa_1.xml, sepa_2.xml and
                    // sepa_3.xml.
                    if (mIDs.Count == 1)
                        sDatei = sBasis + sExt;
                    else
                    {
                        sDatei = sBasis + "_" + nr.ToString() + sExt;
                        nr++;
                    }

                    // sKennung and bGutschrift are declared outside the loop. When no row is
                    // found, they keep the values of the previous ID, or true for the first ID.
                    using (RecordSet rs = new RecordSet("Select Kennung from Sammelaufträge where ID = " + sammel_ID, User.Db))
                    {
                        rs.MoveFirst();
                        if (!rs.EOF)
                        {
                            sKennung = rs.GetValue("Kennung");
                            // The order counts as a credit transfer when its Kennung occurs as a
                            // substring of this literal; any other value means direct debit.
                            bGutschrift = "(Kennung = 'HKSUB' OR Kennung = 'HKTSE' OR Kennung = 'HKCME' OR Kennung = 'HKCCM' OR Kennung = 'HKIPM') ".IndexOf(sKennung) > -1;
                        }
                    }

                    // Only files that WriteXML reports as written are counted, and a failing ID
                    // does not stop the loop.
                    if (clsSammel.WriteXML(sammel_ID, bGutschrift, sDatei, false))
                        anzahl++;
                }

                // A single failed export returns false. With several IDs the method returns true
                // even if no file was written, and the message gives the count, for example 2 von
                // 3.
                if (mIDs.Count == 1 && anzahl == 0)
                    return false;

                // For one ID the message names the single file name built in the loop.
                string sMeldung = "Die Datei '" + sDatei + "' wurde erfolgreich erstellt";
                if (mIDs.Count > 1)
                    sMeldung = "Es wurde " + anzahl.ToString() + " von " + mIDs.Count + " Dateien erfolgreich erstellt";
                System.Windows.MessageBox.Show(sMeldung, "Sammelauftrag exportieren");
            }
            catch (Exception ex)
            {
                // An exception anywhere, including the database query, ends the export at that ID
                // and returns false.
                System.Windows.MessageBox.Show(clsSammel.MB_FEHLER + ex.Message, "Sammelauftrag exportieren");
                return false;
            }

            return true;
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            // This is the Windows Forms save dialog; choosing a file also selects the file option.
            SaveFileDialog dlg = new SaveFileDialog();

            // The start folder is the folder of the current text, or else the folder of the
            // running executable.
            if (tbFile.Text.Length > 0)
                dlg.InitialDirectory = Path.GetDirectoryName(tbFile.Text);
            else
                dlg.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            
            DialogResult result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                rbFile.IsChecked = true;
                tbFile.Text = dlg.FileName;
            }
        }

        private void chkBegleit_Click(object sender, RoutedEventArgs e)
        {
            // The flag is only read by the caller through DruckBegleitzellt; nothing here prints.
            mDruckBegleitzellt = chkBegleit.IsChecked.Value;
        }

        private void chkDetails_Click(object sender, RoutedEventArgs e)
        {
            mDruckZBeleg = chkDetails.IsChecked.Value;
        }

    }
}
