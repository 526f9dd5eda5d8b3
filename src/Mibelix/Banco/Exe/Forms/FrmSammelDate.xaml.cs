/*
 * Dialog that asks for a date, starting at today, and returns it through Date when OK is pressed.
 */
using System;
using System.Windows;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe.Forms {
    /// <summary>
    /// Interaction logic for FrmSammelDate.xaml
    /// </summary>
    public partial class frmSammelDate : MibelixFormBase {
        /// <summary>
        /// Remains default(DateTime) unless OK was pressed.
        /// </summary>
        private DateTime dSent;

        public frmSammelDate() {
            InitializeComponent();
            Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.BanCoColors.eColors.bMainPanel);
            tbUnten.Background = Background;
            // Today's date is passed through the Hbci conversion helpers so the calendar opens on
            // it.
            dtAm.DisplayDate = MibelixProcs.ConvHbci2Date(MibelixProcs.TodayHbci());
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }
        /// <summary>
        /// Das eingestellte Datum
        /// </summary>
        public DateTime Date {
            get {
                return dSent;
            }
        }
        private void tbUnten_Click(string key) {
            switch(key) {
                case "ok":
                    // Without a picked day the displayed date is used, so OK with no click returns
                    // today; setting DialogResult closes a dialog shown with ShowDialog.
                    dSent = dtAm.SelectedDate ?? dtAm.DisplayDate;
                    DialogResult = true;
                    break;
                case "cancel":
                    Close();
                    break;
            }
        } 
    }
}
