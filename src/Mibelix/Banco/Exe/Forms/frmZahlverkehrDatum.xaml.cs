/*
 * Confirmation before releasing or deleting the selected payment files; it shows their count and
 * total. For a release the user picks an execution date no earlier than today, and on OK the date
 * is stored in DatumNeu in HBCI format and Result becomes true. For a deletion the date controls
 * are hidden. For Sparkasse DK the picker is disabled, so the file's date is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Bestätigt Freigabe (HKZDF) oder Löschen der gewählten Zahlungsverkehrsdateien; bei der Freigabe mit
    /// Ausführungsdatum (DatumNeu, HBCI-Format). Bei der Sparkasse (DK) bleibt das Datum der Datei.
    /// </summary>
    public partial class frmZahlverkehrDatum : MibelixFormBase
    {
        public bool Result;
        public string DatumNeu = "";

        public frmZahlverkehrDatum(int Anzahl, double Summe, DateTime Datum, bool bLoeschen, bool IsSparkasseDK)
        {
            InitializeComponent();
            // For example, Anzahl 1 on a release reads "1 Datei über <amount> EUR freigeben?", and
            // Anzahl 3 uses "Dateien".
            lblText.Text = Anzahl + (Anzahl == 1 ? " Datei" : " Dateien") + " über " + MibelixProcs.Betrag2String(Summe) + " EUR "
                + (bLoeschen ? "löschen?" : "freigeben?");
            // A file date in the past is raised to today, so the preset value always passes the
            // check in tbUnten_Click.
            dtDatum.SelectedDate = Datum < DateTime.Today ? DateTime.Today : Datum;
            dtDatum.IsEnabled = !IsSparkasseDK;
            lblDatum.Visibility = dtDatum.Visibility = bLoeschen ? Visibility.Collapsed : Visibility.Visible;
            tbUnten.Add(bLoeschen ? "Löschen" : "Freigeben", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // A null SelectedDate compares false here, so it passes the check and falls back
                // to today below.
                if (dtDatum.SelectedDate < DateTime.Today)
                {
                    MibelixOption.MsgBox("Das Ausführungsdatum darf nicht in der Vergangenheit liegen.");
                    return;
                }
                DatumNeu = MibelixProcs.ConvDate2Hbci(dtDatum.SelectedDate ?? DateTime.Today);
                Result = true;
            }
            Close();
        }
    }
}
