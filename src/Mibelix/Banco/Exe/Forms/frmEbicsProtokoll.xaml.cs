/*
 * Asks for a date range for the EBICS customer protocol, preset to the last seven days up to
 * today. OK validates the range and returns both dates as HBCI date strings with Result true.
 * Otherwise VonDatum and BisDatum stay empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Zeitraum für den Abruf des EBICS-Kundenprotokolls (VonDatum/BisDatum im HBCI-Datumsformat).</summary>
    public partial class frmEbicsProtokoll : MibelixFormBase
    {
        public bool Result;
        public string VonDatum = "";
        public string BisDatum = "";

        public frmEbicsProtokoll()
        {
            InitializeComponent();
            dtVon.SelectedDate = DateTime.Today.AddDays(-7);
            dtBis.SelectedDate = DateTime.Today;
            tbUnten.Add("Abrufen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                // Both dates must be set. Von may equal Bis but may not lie after it, and on
                // failure the dialog stays open.
                if (!dtVon.SelectedDate.HasValue || !dtBis.SelectedDate.HasValue || dtVon.SelectedDate > dtBis.SelectedDate)
                {
                    MibelixOption.MsgBox("Bitte geben Sie einen gültigen Zeitraum ein.");
                    return;
                }
                VonDatum = MibelixProcs.ConvDate2Hbci(dtVon.SelectedDate.Value);
                BisDatum = MibelixProcs.ConvDate2Hbci(dtBis.SelectedDate.Value);
                Result = true;
            }
            Close();
        }
    }
}
