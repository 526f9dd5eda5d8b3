/*
 * Lists the send protocols stored as rows of table Daten with Typ 3 in a grid, newest date first
 * and, within a date, latest time first. Selecting a row shows its full text in the box below. The
 * bottom toolbar either opens frmSend as a modal dialog owned by this window or closes the window.
 * The list is read once in the constructor and is not reloaded later.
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
    /// <summary>Die Sendeprotokolle (Daten, Typ 3, von 027 beim Senden geschrieben); Weitergabe an den Support über frmSend.</summary>
    public partial class frmSendeprotokolle : MibelixFormBase
    {
        /// <summary>
        /// Grid row type. It uses properties rather than fields because WPF data binding reads only
        /// properties.
        /// </summary>
        public class Protokoll
        {
            public string Datum { get; set; }
            public string Zeit { get; set; }
            public string Titel { get; set; }
            public string Text { get; set; }
        }

        public frmSendeprotokolle()
        {
            InitializeComponent();
            var liste = new List<Protokoll>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Daten WHERE Typ = 3 ORDER BY Datum DESC, Zeit DESC", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Datum is converted from the stored HBCI date string into display form. Text
                    // takes the Daten column and appears only in txtProtokoll, not in the grid.
                    liste.Add(new Protokoll { Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")), Zeit = rs.GetValue("Zeit"), Titel = rs.GetValue("Titel"), Text = rs.GetValue("Daten") });
                    rs.MoveNext();
                }
            }
            grdDaten.ItemsSource = liste;
            tbUnten.Add("An den Support senden", "send");
            tbUnten.Add("Schließen", "cancel");
        }

        private void grdDaten_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var p = grdDaten.SelectedItem as Protokoll;
            // With no selection, for example when the list is empty, the text box is cleared
            // instead of dereferencing null.
            txtProtokoll.Text = p == null ? "" : p.Text;
        }

        private void tbUnten_Click(string key)
        {
            if (key == "send") new frmSend { Owner = this }.ShowDialog();
            else Close();
        }
    }
}
