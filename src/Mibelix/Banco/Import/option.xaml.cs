/*
 * Runs the last option page of the import wizard and carries out the import itself. OnLoad either
 * passes straight through in multi-pay mode or sets default radio choices, and grd_Loaded shows or
 * hides option sections from the flags in Global.gOptions. Plausi reads the controls back into
 * Global.gOptions and writes turnovers or payments to the database through WriteToDB. The click
 * handlers keep enabled states and the type list consistent, while SetValues and SetMultipay let
 * callers preset the page. The two value converters and the row class below serve the data
 * bindings of a preview grid.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Mibelix;
using Mibelix.Banco;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Wizard;
using Mibelix.Banco.Controls;


namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Interaktionslogik für Option.xaml
    /// </summary>
    public partial class Option : MibelixWizardPage
    {
        public Option()
        {
            InitializeComponent();

            // Fills cbTyp with the collective-debit entries right away. Clearing the items resets
            // the selection, so the restored index is -1 at this point and nothing is selected
            // yet.
            rbSammel_Click(null, null);
        }

        public Grid GetGrid()
        {
            return grd;
        }

        /// <summary>
        /// In multi-pay mode the page is never shown: the wizard is advanced and the import form is
        /// closed at once, so the payments are written with whatever options the controls hold at
        /// that moment.
        /// </summary>
        public override bool OnLoad()
        {
            if (Global.gbMultiPay)
            {
                Global.gfrmImport.wiz.WeiterClick();
                Global.gfrmImport.Close();

            }
            else
            {
                // A radio pair is defaulted only when its section is visible and neither button is
                // checked, so a choice made on an earlier visit survives a return to this page.
                if (spGutLast.Visibility == Visibility.Visible)
                {
                    if (rbGut.IsChecked == false && rbLas.IsChecked == false)
                        rbGut.IsChecked = true;
                }

                if (spSammelEinz.Visibility == Visibility.Visible)
                {
                    if (rbSammel.IsChecked == false && rbEinzel.IsChecked == false)
                        rbSammel.IsChecked = true;
                }
            }

            // The file option is offered only for CSV payment imports. When it is hidden and was
            // chosen before, the choice falls back to Sofort so that no hidden option stays
            // selected.
            if (Global.gFormat == Global.eFormat.CSV && Global.gImport == Global.eImport.Zahlung)
                rbFile.Visibility = Visibility.Visible;
            else
            {
                rbFile.Visibility = Visibility.Collapsed;
                if (rbFile.IsChecked == true)
                    rbSofort.IsChecked = true;
            }

            return true;
        }

        /// <summary>
        /// Validates the page and performs the import. A failed profile save or a clashing
        /// collective name returns false before anything is written, and those early exits also
        /// skip storing the file path setting at the end.
        /// </summary>
        public override bool Plausi()
        {
            bool bRes = false;

            if (Global.gOptions.Profil)
            {
                if (!SaveProfile())
                {
                    return false;
                }
            }

            switch (Global.gImport)
            {
                case Global.eImport.Umsätze:

                    if (Global.gFormat == Global.eFormat.QIF)
                    {
                        WriteToDB.CheckQIFKats();
                    }

                    Global.NewProgress("Umsätze importiere", "", true);

                    // The text is only checked for being a number; the original text, not the
                    // parsed value, is stored as the opening balance of the first turnover line.
                    if (txtSaldo.Text != "")
                    {
                        double dSaldo = 0;
                        if (double.TryParse(txtSaldo.Text, out dSaldo))
                        {
                            Global.gUms[0].AnfangsSaldo.Wert = txtSaldo.Text;
                        }
                    }

                    bRes = WriteToDB.WriteUmsToDB();


                    if (bRes)
                    {
                        // The running balance is recalculated from the account of the first
                        // imported line. This assumes that every line in Global.gUms belongs to
                        // one account.
                        MibelixProcs.UmsBerechneSaldoAb(Global.gUms[0].Konto.ID, Global.gDB, "");
                        Global.gsInfo = "Es wurden " + Global.gUms.Count.ToString() + " Umsatzzeilen übernommen.";
                        Global.gResult = 1;
                    }

                    Global.CloseProgress();

                    break;

                case Global.eImport.Zahlung:
                        
                    Global.gOptions.MultiPay = chkMultiPay.IsChecked.Value;
                    // The collective name only needs checking when a collective choice can
                    // actually be made, that is, outside multi-pay and with the section shown.
                    if (!Global.gOptions.MultiPay && spSammelEinz.Visibility == Visibility.Visible)
                    {
                        if (!CheckSammelName())
                        {
                            return false;
                        }
                    }

                    Global.ShowImportOptions anzeigen = Global.gOptions;
                    // Each option counts only when its section is visible, so values left in
                    // hidden controls cannot leak into the import. For example, a checked rbGut
                    // inside a collapsed spGutLast still gives GutLast = false.
                    Global.gOptions.CheckEmpf = (spZahlSend.Visibility == Visibility.Visible && chkCheckEmpf.IsChecked == true);
                    Global.gOptions.GutLast = (spGutLast.Visibility == Visibility.Visible && rbGut.IsChecked == true);
                    Global.gOptions.Sammel = (spSammelEinz.Visibility == Visibility.Visible && rbSammel.IsChecked == true);
                    Global.gOptions.AlsGesendet = (spZahlSend.Visibility == Visibility.Visible && chkZahlSend.IsChecked == true);
                    Global.gOptions.Sofort = rbSofort.IsChecked.Value;
                    // The picker starts empty, and MultiPay passes the page unseen: with no date
                    // picked, the date is today, as Clear() sets it.
                    Global.gOptions.Date = dtAm.SelectedDate ?? DateTime.Now;
                    Global.gOptions.SammelName = (spSammelEinz.Visibility == Visibility.Visible ? txtSammelName.Text : "");
                    // The debit code is taken only when the type section is shown; otherwise an
                    // empty code is stored.
                    Global.gOptions.KennLas = (spTyp.Visibility == Visibility.Visible ? GetKennung() : "");
                    Global.gOptions.ZuAuftraege = (spZahlSend.Visibility == Visibility.Visible && chkAuftrag.IsChecked == true);

                    if (Global.gOptions.MultiPay)
                        bRes = WriteToDB.WriteMultiPayZahlungenToDB();
                    else
                        bRes = WriteToDB.WriteZahlungenToDB();

                    // GutLast, Sammel and ZuAuftraege also say which sections grd_Loaded shows, so
                    // they get their flags back once the write has read the choices.
                    Global.gOptions.GutLast = anzeigen.GutLast;
                    Global.gOptions.Sammel = anzeigen.Sammel;
                    Global.gOptions.ZuAuftraege = anzeigen.ZuAuftraege;

                    if (bRes)
                    {
                        // The name is cleared after a successful write, so the next import on the
                        // same page does not clash with the collective order that was just
                        // created.
                        txtSammelName.Text = "";

                        Global.gResult = 1;

                        // Copying runs before deleting, so when both options are set the files are
                        // backed up before they are removed.
                        if (Global.gOptions.XMLCopy)
                            CopyImportFiles();

                        if (Global.gOptions.XMLDelete)
                            DeleteImportFiles();
                    }
                    break;

                default:
                    bRes = true;
                    break;
            }

            // Stored for every import type, but only when Plausi reaches this point, that is,
            // after no early return.
            MibelixOption.SetSetting(Global.gBancoPathFlag, Global.gDateiname);

            if (bRes)
                Global.GetLookAndFeel();

            return bRes;
        }

        /// <summary>
        /// Returns true when the name can be used. When a collective order is chosen with an empty
        /// name, a timestamped name is generated, for example Sammelauftrag_20240105_143000, and
        /// the database lookup is skipped. Otherwise any existing row with the same name blocks the
        /// import with a message.
        /// </summary>
        private bool CheckSammelName()
        {
            if (rbSammel.IsChecked == true && txtSammelName.Text.Trim() == "")
            {
                txtSammelName.Text = "Sammelauftrag_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                return true;
            }

            // Single quotes are doubled so that a name containing an apostrophe still forms a
            // valid SQL string literal.
            RecordSet r = new RecordSet("Select ID from Sammelaufträge where name = '" + txtSammelName.Text.Replace("'", "''") + "'", Global.gDB);
            r.MoveFirst();
            if (!r.EOF)
            {
                System.Windows.MessageBox.Show("Einen Sammelauftrag mit Name '" + txtSammelName.Text + "' existiert bereits", "Zahlungen importieren");
                return false;
            }
            else
                return true;
        }

        public void SetMultipay()
        {
            chkMultiPay.IsChecked = true;
            // The handler is called by hand because setting IsChecked in code does not raise
            // Click, and the enabled states have to follow the new value.
            chkMultiPay_Click(null, null);
        }

        /// <summary>
        /// Presets the page from the analysed import data. A positive balance is treated as a
        /// turnover import and fills only the balance field. Any other value sets the sums, the
        /// date and the credit/debit choice.
        /// </summary>
        public void SetValues(double dSaldo, DateTime dDate, double dGut, double dLas, string sLasTyp)
        {
                if (dSaldo > 0)
                    txtSaldo.Text = MibelixProcs.FormatBetragOut(dSaldo) + "EUR";
                else
                {
                    if (dGut > 0)
                        lblSummeGut.Content = MibelixProcs.FormatBetragOut(dGut) + "EUR";
                    else
                        lblSummeGut.Content = "";

                    if (dLas > 0)
                        lblSummeLas.Content = MibelixProcs.FormatBetragOut(dLas) + "EUR";
                    else
                        lblSummeLas.Content = "";

                    dtAm.SelectedDate = dDate;
                    if (sLasTyp != "")
                    {
                        rbLas.IsChecked = true;
                        rbLas_Click(null, null);
                        // Maps the debit scheme onto the positions of the cbTyp items: COR1 goes
                        // to 2, B2B goes to 1, and anything else goes to the basic scheme at 0.
                        // GetKennung reads these same positions back.
                        if (sLasTyp == "COR1")
                            cbTyp.SelectedIndex = 2;
                        else if (sLasTyp == "B2B")
                            cbTyp.SelectedIndex = 1;
                        else
                            cbTyp.SelectedIndex = 0;
                    }
                    else
                    {
                        rbGut_Click(null, null);
                        rbSofort.IsChecked = true;
                        // A credit transfer with a past execution date is moved to tomorrow, and
                        // DisplayDate is set as well so that the calendar opens on that month.
                        if (dDate < DateTime.Now)
                        {
                            dtAm.SelectedDate = DateTime.Now.AddDays(1);
                            dtAm.DisplayDate = DateTime.Now.AddDays(1);
                        }
                    }
                }
        }

        /// <summary>
        /// Replays the click handlers for the current choices, because restoring the states in code
        /// does not raise Click and the enabled states would otherwise be stale.
        /// </summary>
        public void DoClicks()
        {
            if (rbGut.IsChecked == true)
                rbGut_Click(null, null);

            if(rbSammel.IsChecked == true)
                rbSammel_Click(null, null);

            if (chkMultiPay.IsChecked == true)
                chkMultiPay_Click(null, null);
        }

        private void SaveSettings()
        {
        }


        /// <summary>
        /// Turns the collective/single choice and the scheme index into a code. Index 2 and index 1
        /// each have their own code, and any other index, including -1 when nothing is selected,
        /// falls back to the basic-scheme code.
        /// </summary>
        private string GetKennung()
        {
            if (rbSammel.IsChecked == true)
            {
                if (cbTyp.SelectedIndex == 2)
                    return "HKDMC";
                else if (cbTyp.SelectedIndex == 1)
                    return "HKBME";
                else
                    return "HKDME";
            }
            else
            {
                if (cbTyp.SelectedIndex == 2)
                    return "HKDSC";
                else if (cbTyp.SelectedIndex == 1)
                    return "HKBSE";
                else
                    return "HKDSE";
            }
        }

        /// <summary>
        /// Section visibility is driven entirely by the flags in Global.gOptions. Plausi's later
        /// checks depend on these visibilities, which is why it gives GutLast, Sammel and
        /// ZuAuftraege back their values after writing.
        /// </summary>
        private void grd_Loaded(object sender, RoutedEventArgs e)
        {
            spSaldo.Visibility = Global.gOptions.Saldo ? Visibility.Visible : Visibility.Collapsed;
            spProfil.Visibility = Global.gOptions.Profil ? Visibility.Visible : Visibility.Collapsed;
            spDate.Visibility = Global.gOptions.ShowDate ? Visibility.Visible : Visibility.Collapsed;
            spSumme.Visibility = Global.gOptions.Summe ? Visibility.Visible : Visibility.Collapsed;
            spGutLast.Visibility = Global.gOptions.GutLast ? Visibility.Visible : Visibility.Collapsed;
            spSammelEinz.Visibility = Global.gOptions.Sammel ? Visibility.Visible : Visibility.Collapsed;
            spZahlSend.Visibility = Global.gOptions.ZuAuftraege ? Visibility.Visible : Visibility.Collapsed;

            spTyp.Visibility = Global.gOptions.Typ > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns true when saving is not requested. An empty profile name shows a message and
        /// blocks the page; otherwise the current field assignment is saved under the trimmed name.
        /// </summary>
        private bool SaveProfile()
        {
            if (!chkProfil.IsChecked.Value)
                return true;

            string sProfil = txtProfil.Text.Trim();

            if (sProfil == "")
            {
                MessageBox.Show("Bitte eine Name der Profil eingeben", "Profil speichern", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            Global.gfrmImport.fe.SaveProfile(sProfil);

            return true;
        }

        /// <summary>
        /// Overwrites existing copies. The target path is the copy folder text joined directly to
        /// the file name, so the folder text must end with a separator for the file to land inside
        /// that folder.
        /// </summary>
        private void CopyImportFiles()
        {
            int iCount = Global.gfrmImport.d.Count;
            string sFile = "";
            string sName = "";
            string sCopy = Global.gfrmImport.d.txtCopy.Text;

            for (int i = 0; i < iCount; i++)
            {
                sFile = Global.gfrmImport.d.GetFilename(i);

                sName = System.IO.Path.GetFileName(sFile);

                System.IO.File.Copy(sFile, sCopy + sName, true);
            }
        }

        private void DeleteImportFiles()
        {
            int iCount = Global.gfrmImport.d.Count;
            string sFile = "";

            for (int i = 0; i < iCount; i++)
            {
                sFile = Global.gfrmImport.d.GetFilename(i);
                System.IO.File.Delete(sFile);
            }
        }

        /// <summary>
        /// Clearing the items resets SelectedIndex to -1, so the index is saved first and restored
        /// afterwards. This keeps the chosen scheme when switching between collective and single
        /// debits, because both lists have their three entries in the same order.
        /// </summary>
        private void rbSammel_Click(object sender, RoutedEventArgs e)
        {
            int i = cbTyp.SelectedIndex;

            cbTyp.Items.Clear();

            cbTyp.Items.Add("SEPA-Basis Sammellastschrift");
            cbTyp.Items.Add("SEPA-Firmen Sammellastschrift");
            cbTyp.Items.Add("SEPA-COR1 Sammellastschrift");

            cbTyp.SelectedIndex = i;

            lblName.IsEnabled = true;
            txtSammelName.IsEnabled = true;
        }

        private void rbEinzel_Click(object sender, RoutedEventArgs e)
        {
            int i = cbTyp.SelectedIndex;

            cbTyp.Items.Clear();

            cbTyp.Items.Add("SEPA-Basis Lastschrift");
            cbTyp.Items.Add("SEPA-Firmen Lastschrift");
            cbTyp.Items.Add("SEPA-COR1 Lastschrift");

            cbTyp.SelectedIndex = i;

            lblName.IsEnabled = false;
            txtSammelName.IsEnabled = false;
        }

        /// <summary>
        /// A credit transfer has no debit scheme, so the type section is disabled, and both timing
        /// options become available again.
        /// </summary>
        private void rbGut_Click(object sender, RoutedEventArgs e)
        {
            spTyp.IsEnabled = false;
            rbSofort.IsEnabled = true;
            rbDate.IsEnabled = true;
        }

        /// <summary>
        /// A direct debit always needs an explicit date, so immediate execution is disabled and the
        /// date option is forced on.
        /// </summary>
        private void rbLas_Click(object sender, RoutedEventArgs e)
        {
            spTyp.IsEnabled = true;
            rbSofort.IsEnabled = false;
            rbDate.IsChecked = true;
        }

        private void chkMultiPay_Click(object sender, RoutedEventArgs e)
        {
            spSammelEinz.IsEnabled = !chkMultiPay.IsChecked.Value;
            spDate.IsEnabled = !chkMultiPay.IsChecked.Value;
            chkZahlSend.IsEnabled = !chkMultiPay.IsChecked.Value;
            // Works out to: enabled only when multi-pay is off and direct debit is chosen.
            spTyp.IsEnabled = (chkMultiPay.IsChecked.Value || !rbLas.IsChecked.Value) == false;
        }

        private void img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.MessageBox.Show("Falls in Ihren Importdaten kein laufender Saldo mitgeliefert wird, können Sie hier einen Anfangssaldo erfassen." + Environment.NewLine + "Dieser sollte vor dem zeitlich ersten Umsatz liegen, der eingelesen wird oder bereits vorhanden ist.", "Anfangssaldo", MessageBoxButton.OK);
        }
        /// <summary>
        /// The handler does nothing while Global.gfrmImport is null, so Checked events raised
        /// before the import form exists do not run the click logic.
        /// </summary>
        private void rbLas_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.gfrmImport != null)
                rbLas_Click(sender, e);
        }

        private void rbGut_Checked(object sender, RoutedEventArgs e)
        {
            if (Global.gfrmImport != null)
                rbGut_Click(sender, e);
        }

        private void chkRegel_Click(object sender, RoutedEventArgs e)
        {

            Global.gbRegelAbgleich = chkRegel.IsChecked.Value;
        }
    }

    public class CellColorConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Picks the row brush by parity: even values use Global.gVerlauf1 and odd values use
        /// Global.gVerlauf2. A value that is not a short returns null, and any exception, for
        /// example a null value or a colour string shorter than six characters, yields a fully
        /// transparent brush.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo info)
        {
            try
            {
                short n = 0;
                if (short.TryParse(value.ToString(), out n))
                {
                    string sCol = "";
                    Color color;
                    if ((n + 2) % 2 == 0)
                        sCol = Global.gVerlauf1;
                    else
                        sCol = Global.gVerlauf2;

                    int i = sCol.Length;
                    // The last six characters are read as hex pairs from the end, with red last,
                    // so the order is blue, green, red. For example, "123456" gives r = 0x56, g =
                    // 0x34 and b = 0x12.
                    int r = int.Parse(sCol.Substring(i - 2), System.Globalization.NumberStyles.HexNumber);
                    int g = int.Parse(sCol.Substring(i - 4, 2), System.Globalization.NumberStyles.HexNumber);
                    int b = int.Parse(sCol.Substring(i - 6, 2), System.Globalization.NumberStyles.HexNumber);

                    color = Color.FromRgb((byte)r, (byte)g, (byte)b);

                    return new SolidColorBrush(color);                  
                }
                return null;
            }
            catch
            {
                return new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo info)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class StatusToBrushConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value converts to false and therefore gives red. A value that cannot be
            // converted throws, because this converter catches nothing.
            if (System.Convert.ToBoolean(value))
                return Brushes.Black;
            else
                return Brushes.Red;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// A row of the preview grid with up to sixteen text columns. Only isChecked raises
    /// PropertyChanged, so changes to the other properties after binding are not pushed to the
    /// view.
    /// </summary>
    public class clsVorschau : System.ComponentModel.INotifyPropertyChanged
    {
        bool _isChecked = false;

        public bool isChecked 
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnChanged("isChecked");
            }
        }

        public bool isIBANOK { get; set; }
        public bool isBICOK { get; set; }
        public bool isMandatOK { get; set; }

        public string Spalte1 { get; set; }
        public string Spalte2 { get; set; }
        public string Spalte3 { get; set; }
        public string Spalte4 { get; set; }
        public string Spalte5 { get; set; }
        public string Spalte6 { get; set; }
        public string Spalte7 { get; set; }
        public string Spalte8 { get; set; }
        public string Spalte9 { get; set; }
        public string Spalte10 { get; set; }
        public string Spalte11 { get; set; }
        public string Spalte12 { get; set; }
        public string Spalte13 { get; set; }
        public string Spalte14 { get; set; }
        public string Spalte15 { get; set; }
        public string Spalte16 { get; set; }
        public int ID { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }

    }
}
