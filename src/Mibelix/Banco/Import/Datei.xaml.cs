/*
 * Wizard page where the user picks the file or files to import and sets the import options.
 * SetInput chooses between a single-file text box and a multi-file list, and the lstBox visibility
 * it sets decides which source Count, GetFilename, IsMultiFile and FilesExist read from. AddFile
 * fills the chosen control from an open-file dialog. Plausi validates the page through FilesExist,
 * which fills mFiles and Global.gDateiname. It then copies the checkbox states into
 * Global.gOptions and Global.gbUTF8, calls the Import parser that matches Global.gImport, and
 * shows the preview on success.
 */
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für Datei.xaml
    /// </summary>
    public partial class Datei : MibelixWizardPage
    {
        /// <summary>
        /// Holds the import paths built by FilesExist. In list mode each path is followed by "§",
        /// so a.xml and b.xml give "a.xml§b.xml§". In single mode it holds the text box value. Only
        /// the Zahlung branch of Plausi passes it on.
        /// </summary>
        private string mFiles = "";
        //--------------------------------------------------------------------------
        /// <summary>
        /// Default Constructor
        /// </summary>
        //--------------------------------------------------------------------------
		public Datei()
		{
            InitializeComponent();
        }
        public Grid GetGrid()
		{
            return grd;
		}
        public override bool OnLoad()
        {
            // The summary checkbox and its note are shown only when the file list is shown.
            chkImportSammelToOne.Visibility = lstBox.Visibility;
            txtInfo.Visibility = lstBox.Visibility;

            // The checkbox stays enabled only if it was already enabled and more than one file is
            // listed. Once it is disabled, for example by DoChecked(false), OnLoad does not enable
            // it again.
            chkImportSammelToOne.IsEnabled = lstFile.Items.Count > 1 && chkImportSammelToOne.IsEnabled == true;
            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
            txtUTF8.Text = "Falls Sie eine UTF-8-kodierte Datei importieren möchten, setzen Sie das Häkchen." + System.Environment.NewLine +
                           "UTF-8 ('8-Bit UCS Transformation Format') ist die am weitesten verbreitete Kodierung für Unicode-Zeichen.Sie hat eine zentrale Bedeutung als globale Zeichenkodierung im Internet und wird anstelle einer ASCII-Kodierung verwendet.";
            return true;
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// Plausi-Check (diese Seite verlassen zu wollen)
        /// </summary>
        /// <returns>Forderung erfüllt</returns>
        //--------------------------------------------------------------------------
        public override bool Plausi()
        {
            bool bRet = false;

            // FilesExist must run first, because it shows its own messages and fills mFiles and
            // Global.gDateiname, which the parsers below rely on.
            if (FilesExist() == false) return false;
            // The copy target is checked only when the copy option is ticked. A missing directory
            // keeps the user on this page.
            if (chkXMLCopy.IsChecked == true && !Directory.Exists(txtCopy.Text))
            {
                System.Windows.MessageBox.Show("Bitte wählen Sie eine gültige Verzeichnis aus!", "XML Datei nach Import im folgenden Verzeichnis kopieren");
                return false;
            }
            Import.mbAllocateFields = true;
            Global.gOptions.Clear();
            Global.gOptions.XMLPassThrough = (bool)chkXMLDurch.IsChecked ? true : false;
            Global.gOptions.XMLDelete = (bool)chkXMLDelete.IsChecked ? true : false;
            Global.gOptions.XMLCopy = (bool)chkXMLCopy.IsChecked ? true : false;
            Global.gbUTF8 = (bool)chkUTF8.IsChecked;
            // Every case except Zahlung parses Filename, which is the text box value. Zahlung
            // parses mFiles, which in list mode carries all listed files. For an import type with
            // no case, bRet stays false and the page cannot be left.
            switch (Global.gImport)
            {
                case Global.eImport.Umsätze:
                    // Fields are inserted only when the XML file is not passed through unchanged.
                    if (chkXMLDurch.IsChecked == false) Global.gfrmImport.InsertField(false);
                    bRet = Import.ParseUms(Filename);
                    break;
                case Global.eImport.Empfänger:
                    bRet = Import.ParseEmpf(Filename);
                    break;
                case Global.eImport.Mandat:
                    bRet = Import.ParseMandat(Filename);
                    break;
                case Global.eImport.Kategorien:
                    bRet = Import.ParseKategorie(Filename);
                    break;
                case Global.eImport.OPOS:
                    bRet = Import.ParseOPOS(Filename);
                    break;
                case Global.eImport.Depot:
                    bRet = Import.ParseDepot(Filename);
                    break;
                case Global.eImport.DepotUms:
                    bRet = Import.ParseDepotUms(Filename);
                    break;
                case Global.eImport.Zahlung:
                    if (chkXMLDurch.IsChecked == false) Global.gfrmImport.InsertField(false);
                    Global.gOptions.XMLPassThrough = ((bool)chkXMLDurch.IsChecked ? true : false);
                    bRet = Import.ParseZahlung(mFiles);
                    break;
            }
            // The preview is shown only after a successful parse and only when Import.Zuordnung is
            // false.
            if (bRet == true && Import.Zuordnung == false) Global.gfrmImport.v.ShowPreview();

            return bRet;
        }
        //--------------------------------------------------------------------------------------
        /// <summary>
        /// Liefert true wenn mehr als eine Datei importiert werden soll
        /// </summary>
        /// <param name="bMulti">Flag multifile ist gesetzt</param>
        /// <returns></returns>
        //--------------------------------------------------------------------------------------
        public bool IsMultiFile(bool bMulti)
        {
            // In single-file mode, or with fewer than two listed files, the caller's flag is
            // returned unchanged.
            if (lstBox.Visibility != Visibility.Visible) return bMulti;
            if (lstFile.Items.Count < 2) return bMulti;

            // Returns true only when files stay separate: the summary checkbox must be enabled and
            // unticked. With 3 files and the box ticked the result is false, because they are
            // merged into one.
            return lstFile.Items.Count > 1 && chkImportSammelToOne.IsEnabled == true && chkImportSammelToOne.IsChecked == false;
        }
        #region Accessors
        //--------------------------------------------------------------------------
        /// <summary>
        /// Liefert/setzt den aktuellen Dateinamen
        /// </summary>
        //--------------------------------------------------------------------------
        public string Filename
        {
            get { return txtDatei.Text; }
            set { this.txtDatei.Text = value; }
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// Liefert den Dateinamen i
        /// </summary>
        /// <param name="i">Index des Dateinames</param>
        /// <returns>Dateiname</returns>
        //--------------------------------------------------------------------------
        public string GetFilename(int i)
        {
            // In list mode an index outside 0..Count-1 yields "". In single mode i is ignored and
            // the text box value is returned.
            if (this.lstBox.Visibility == Visibility.Visible)
            {
                if (i < this.lstFile.Items.Count && i > -1)
                {
                    return this.lstFile.Items[i].ToString();
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return this.txtDatei.Text;
            }
        }
        #endregion
        //------------------------------------------------------------------------------
        /// <summary>
        /// Halte Anzahl der Elemente
        /// </summary>
        /// <returns>Anzahl der Elemente</returns>
        //--------------------------------------------------------------------------
        public int Count
        {
            get
            {
                // Single-file mode always counts 1, even if the text box is empty.
                if (this.lstBox.Visibility == Visibility.Visible)
                {
                    return this.lstFile.Items.Count;
                }
				return 1;
			}
		}
		//------------------------------------------------------------------------------
		/// <summary>
		/// Passt die Eingabemaske zwischen mehrere Dateien importieren und eine Datei an
		/// </summary>
		//--------------------------------------------------------------------------
		public void SetInput()
        {
            // The copy controls are hidden by default and shown again only in the XML payment
            // branch.
            chkXMLCopy.Visibility = Visibility.Hidden;
            txtCopy.Visibility = Visibility.Hidden;
            btnCopy.Visibility = Visibility.Hidden;
            // The list and summary options are offered only for a Zahlung import in XML format
            // with the SEPA option allowed.
            if (Global.gImport == Global.eImport.Zahlung && MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPA, false) && Global.gFormat == Global.eFormat.XML)
            {
                //mehrere Dateien auswählen
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.SEPAMulti, false) == true)
                {
                    lstBox.Visibility = Visibility.Visible;
                    btnFind.Visibility = Visibility.Hidden;
                    txtDatei.Visibility = Visibility.Hidden;
                }
                else
                {
                    lstBox.Visibility = Visibility.Hidden;
                    btnFind.Visibility = Visibility.Visible;
                    txtDatei.Visibility = Visibility.Visible;
                }
                // The summary panel is shown in both XML cases. In single-file mode IsMultiFile
                // and OnLoad still read lstBox, so the panel's checkbox has no effect there.
                spSammel.Visibility = Visibility.Visible;
                chkImportSammelToOne.Content = "XML-Dateien zu einem Sammelauftrag zusammenfassen.";
                chkXMLDelete.Content = "XML Datei nach Import löschen";
                txtInfo.Text = "Bitte beachten Sie, dass in diesem Fall der Sammelaftrag dem ersten in den XML-Dateien enthaltenen Konto zugeordnet wird.";
                chkXMLCopy.Visibility = Visibility.Visible;
                txtCopy.Visibility = Visibility.Visible;
                btnCopy.Visibility = Visibility.Visible;
            }
            else
            {
                // Every other import type uses the single text box, and the labels switch to DTA
                // wording.
                lstBox.Visibility = Visibility.Hidden;
                btnFind.Visibility = Visibility.Visible;
                txtDatei.Visibility = Visibility.Visible;
                spSammel.Visibility = Visibility.Hidden;
                chkImportSammelToOne.Content = "DTA-Dateien zu einem Sammelauftrag zusammenfassen.";
                chkXMLDelete.Content = "DTA Datei nach Import löschen";
                txtInfo.Text = "Bitte beachten Sie, dass in diesem Fall der Sammelaftrag dem ersten in den DTA-Dateien enthaltenen Konto zugeordnet wird.";

            }
        }
        //------------------------------------------------------------------------------------------------
		/// <summary>
		/// Halte Dateiname(n)
		/// </summary>
		/// <returns>True wenn alle Dateinamen OK sind</returns>
		//--------------------------------------------------------------------------
		private bool FilesExist()
        {
            bool bRet = true;

            // List mode: each listed file is checked and appended to mFiles.
            if (lstBox.Visibility == Visibility.Visible)
            {
                // mFiles is reset so that repeated calls to Plausi do not append the files twice.
                mFiles = "";
                // An empty list only sets the result to false; the loop then does nothing and
                // mFiles stays "".
                if (this.lstFile.Items.Count == 0)
                {
                    System.Windows.MessageBox.Show("Bitte wählen Sie mindestens eine Datei aus!", "Import-Assistent");
                    bRet = false;
                }
                Global.gDateiname = "";
                // The loop goes on after a missing file, so each missing file gets its own message
                // and mFiles still lists every entry.
                for (int i = 0; i < this.lstFile.Items.Count; i++)
                {
                    // Global.gDateiname takes the first listed file.
                    if (Global.gDateiname == "") Global.gDateiname = this.lstFile.Items[i].ToString();
                    if (File.Exists(lstFile.Items[i].ToString()) == false)
                    {
                        System.Windows.MessageBox.Show("Die Datei " + lstFile.Items[i].ToString() + " existiert nicht", "Import-Assistent");
                        bRet = false;
                    }
                    // The "§" separator is appended after every entry, including the last.
                    mFiles += lstFile.Items[i].ToString() + "§";
                }

            }
            else
            {
                // Single mode: the text box path must exist. It is copied to mFiles and
                // Global.gDateiname even when it does not.
                if (File.Exists(txtDatei.Text) == false)
                {
                    System.Windows.MessageBox.Show("Die Datei " + txtDatei.Text + " existiert nicht", "Import-Assistent");
                    bRet = false;
                }
                mFiles = txtDatei.Text;
                Global.gDateiname = txtDatei.Text;
            }
            return bRet;
        }
        #region Events
        //--------------------------------------------------------------------------
        /// <summary>
        /// Click-Event Button "Datei auswählen"
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        //--------------------------------------------------------------------------
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            AddFile(false);
        }
        //--------------------------------------------------------------------------
        /// <summary>
        ///  Click-Event Button "Datei(en) hinzufügen"
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        //--------------------------------------------------------------------------
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddFile(true);
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// Öffnet den Dialog zur Auswahl der Datei(en)
        /// </summary>
        /// <param name="bList">Flag, Liste benutzen</param>
        //--------------------------------------------------------------------------
        private void AddFile(bool bList)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = Global.gDefaultExtension;
            dlg.Filter = Global.gFilter;
            // The dialog starts near the file already in the text box, if there is one.
            if (string.IsNullOrEmpty(txtDatei.Text.Trim()) == false)
            {
                var dir = Path.GetDirectoryName(txtDatei.Text);
                if (dir != null)
                {
                    // Strips leading and trailing backslashes from the directory part before the
                    // existence check.
                    dir = dir.Trim('\\');
                    if (!Directory.Exists(dir))
                    {
                        // An unknown directory falls back to the directory part of
                        // Global.gsPathAppData.
                        dlg.InitialDirectory = Path.GetDirectoryName(Global.gsPathAppData);
                    }
                    else
                    {
                        if (txtDatei.Text.IndexOf("..\\") > -1)
                        {
                            // A relative path containing "..\" is combined with the working
                            // directory and normalised. With the working directory C:\App and
                            // "..\data\x.xml" the result is "C:\data\x.xml".
                            var path = Path.Combine(Directory.GetCurrentDirectory(), txtDatei.Text.Trim());
                            dlg.InitialDirectory = Path.GetFullPath(path);
                        }
                        else
                        {
                            dlg.InitialDirectory = Path.GetDirectoryName(txtDatei.Text);
                        }
                    }
                }

                // Preselects the current file name in the dialog.
                dlg.FileName = Path.GetFileName(txtDatei.Text);
            }
            // Several files can be picked only when adding to the list.
            dlg.Multiselect = bList;
            bool? res = dlg.ShowDialog();
            if (res == true)
            {
                if (bList == true)
                {
                    foreach (string f in dlg.FileNames)
                    {
                        // Paths already in the list are skipped, so each file appears only once.
                        if (lstFile.Items.IndexOf(f) < 0)
                        {
                            lstFile.Items.Add(f);
                            // The newly added entry becomes the selection, so the delete button
                            // acts on it by default.
                            lstFile.SelectedIndex = ((lstFile.Items.Count - 1));

                            // Merging into one order becomes possible once at least two files are
                            // listed.
                            chkImportSammelToOne.IsEnabled = lstFile.Items.Count > 1;
                            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
                        }
                    }
                }
                else
                {
                    // Single mode replaces the previous path.
                    txtDatei.Text = dlg.FileName;
                }
            }
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// Click-Event Button "Datei(en) löschen"
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        //--------------------------------------------------------------------------
        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection nothing is removed, but the enable state below is still
            // recomputed.
            if (lstFile.SelectedIndex > -1)
            {
                lstFile.Items.RemoveAt(lstFile.SelectedIndex);
                // After a removal the selection moves to the first entry.
                lstFile.SelectedIndex = 0;
            }
            // With one file or none left, the summary option is disabled again.
            chkImportSammelToOne.IsEnabled = lstFile.Items.Count > 1;
            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// Checkbox "XML-Datei durchschleusen" selektiert
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        private void chkXMLDurch_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking pass-through disables merging and removes the Info page.
            DoChecked(false);
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// Checkbox "XML-Datei durchschleusen" deeselektiert
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        private void chkXMLDurch_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unticking pass-through enables merging again and adds the Info page back.
            DoChecked(true);
        }
        /// <summary>
        /// Aktiviert/Deaktiviert "XML Datei durchschleusen"
        /// </summary>
        /// <param name="bChecked">True/false</param>
        private void DoChecked(bool bChecked)
        {
            chkImportSammelToOne.IsEnabled = bChecked;
            txtInfo.IsEnabled = chkImportSammelToOne.IsEnabled;
            // Skipped when no import form is set, so only the checkbox state changes.
            if (Global.gfrmImport != null) Global.gfrmImport.AddRemovePage((int)frmImport.Pages.Info, bChecked);
        }
        //--------------------------------------------------------------------------
        /// <summary>
        /// Click-Event Button "Datei(en) kopieren"
        /// </summary>
        /// <param name="sender">Objekt</param>
        /// <param name="e">Parameter</param>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            string sfile = MibelixOption.BrowseFolder(txtCopy.Text, txtCopy.Text);
            // An empty result from the folder browser leaves the current copy directory unchanged.
            if (sfile != "") txtCopy.Text = sfile;
        }
        #endregion
    }
}
