/*
 * Dialog that lets the user pick a date, passed in and read back as an HBCI-format string,
 * together with an "update" flag from a check box. The string constructor converts the date and
 * pre-selects it before Init colours the window and adds OK and cancel entries to the tbUnten bar.
 * Clicking "ok" sets DialogResult to true, which closes a modally shown window. Clicking "cancel"
 * only closes it, leaving DialogResult unset. The caller then reads AuswDatum and Aktualisieren.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Option;
using Mibelix.Banco.Serialize;
using System.Windows.Media;

namespace Mibelix.Banco.Controls
{
    /// <summary>
    /// Interaction logic for frmAuswVerschieben.xaml
    /// </summary>
    public partial class frmAuswVerschieben : Window
    {
        /// <summary>
        /// Mirrors the check box through chkAktualisieren_Click and starts false, so an untouched
        /// box reports false to the caller.
        /// </summary>
        bool mAktualisieren = false;

        public frmAuswVerschieben()
        {
            InitializeComponent();
            Init();
        }

        public frmAuswVerschieben(string dt)
        {
            InitializeComponent();
            // DisplayDate is set first so the calendar opens on the month of the given date, then
            // that same date becomes the selection.
            dtUms.DisplayDate = MibelixProcs.ConvHbci2Date(dt);
            dtUms.SelectedDate = dtUms.DisplayDate;
            Init();
        }

        private void Init()
        {
            // The window takes its colour from the configured colour scheme, and the bottom bar
            // reuses it so both match.
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(BanCoColors.eColors.AuswertungDialog);
            this.tbUnten.Background = this.Background;
            // The second argument is the key that tbUnten_Click switches on, so "ok" and "cancel"
            // must match the cases there.
            tbUnten.Add("OK", "ok");
            tbUnten.Add("Abrechen", "cancel");
        }

        public bool Aktualisieren
        {
            get { return this.mAktualisieren; }
            set { mAktualisieren = value; }
        }

        public string AuswDatum
        {
            // Requires a selected date, because .Value on an empty SelectedDate throws.
            get { return MibelixProcs.ConvDate2Hbci(dtUms.SelectedDate.Value); }
            set
            {
                dtUms.DisplayDate = MibelixProcs.ConvHbci2Date(value);
                dtUms.SelectedDate = dtUms.DisplayDate;
            }
        }

        private void tbUnten_Click(string key)
        {
            switch (key)
            {
                case "ok":
                    this.DialogResult = true;
                    break;
                case "cancel":
                    this.Close();
                    break;
            }
        }

        private void chkAktualisieren_Click(object sender, RoutedEventArgs e)
        {
            mAktualisieren = chkAktualisieren.IsChecked.Value;
        }

    }
}
