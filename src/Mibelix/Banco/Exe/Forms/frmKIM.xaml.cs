/*
 * Pages through institute messages of a RecordSet owned by the caller, starting at its current
 * position. Zeige shows title, date and text of the current record, marks it read, and enables
 * back and forward by position. The back and forward keys move the cursor and call Zeige again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>
    /// Zeigt die Meldungen eines Instituts (Daten, Typ KIM) des übergebenen RecordSets, blättert darin und
    /// markiert jede gezeigte Meldung als gelesen (Flag 1).
    /// </summary>
    public partial class frmKIM : MibelixFormBase
    {
        private readonly RecordSet mRs;

        public frmKIM(RecordSet rs)
        {
            InitializeComponent();
            mRs = rs;
            tbUnten.Add("Zurück", "back", "rueck");
            tbUnten.Add("Weiter", "forward", "vor");
            tbUnten.Add("Schließen", "cancel");
            Zeige();
        }

        private void Zeige()
        {
            lblTitel.Text = mRs.GetValue("Titel");
            lblDatum.Text = MibelixProcs.ConvHbci2DateString(mRs.GetValue("Datum"));
            txtText.Text = mRs.GetValue("Daten");
            // Only unread records (Flag 0) are written, so paging over read messages causes no
            // updates.
            if (mRs.GetLong("Flag") == 0)
            {
                mRs.SetLong("Flag", 1);
                mRs.Update();
            }
            int pos = mRs.Position;
            tbUnten.EnableButton("back", pos > 0);
            // Example: with 3 records at position 2, forward is disabled because the last index is
            // RecordCount minus 1.
            tbUnten.EnableButton("forward", pos < mRs.RecordCount - 1);
        }

        private void tbUnten_Click(string key)
        {
            if (key == "back") mRs.MovePrevious();
            else if (key == "forward") mRs.MoveNext();
            else
            {
                Close();
                return;
            }
            Zeige();
        }
    }
}
