/*
 * Turns open invoices into entries of one collective order. The constructor joins Rechnungen,
 * Zahlungen and Empfänger for every invoice with status 0, ordered by due date, into grid rows. OK
 * adds one SammelEinzel row per selected invoice with the payee's account data. It then updates
 * each invoice and refreshes the collective order's details.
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
    /// Übernimmt markierte offene Rechnungen (Status 0) in den Sammelauftrag: je Rechnung ein Einzelauftrag mit Empfänger
    /// und Betrag/Verwendungszweck der Zahlung; wiederkehrende Rechnungen rücken zum nächsten Termin vor, andere gelten als bezahlt.
    /// </summary>
    public partial class frmSammelRechnung : MibelixFormBase
    {
        /// <summary>
        /// Grid row. ID is the invoice ID used to update the invoice after transfer, and the other
        /// values are copied into SammelEinzel.
        /// </summary>
        public class Eintrag
        {
            public int ID { get; set; }
            public int EmpfID { get; set; }
            public string Datum { get; set; }
            public string Name { get; set; }
            public string Konto { get; set; }
            public string BLZ { get; set; }
            public string Vwz { get; set; }
            public string Betrag { get; set; }
            public int Kategorie { get; set; }
        }

        /// <summary>
        /// Collective order that receives the new entries.
        /// </summary>
        private readonly int mSammelID;

        public frmSammelRechnung(int SammelID, bool bMulti)
        {
            InitializeComponent();
            mSammelID = SammelID;
            // In single mode OK still reads SelectedItems, which then holds at most one invoice.
            grdDaten.SelectionMode = bMulti ? System.Windows.Controls.DataGridSelectionMode.Extended : System.Windows.Controls.DataGridSelectionMode.Single;
            var liste = new List<Eintrag>();
            // Implicit join, so invoices without a matching payment or payee row are left out.
            string sql = "SELECT Rechnungen.ID AS RID, Rechnungen.Faellig, Zahlungen.Betrag, Zahlungen.Vwz, Zahlungen.Kategorie, Empfänger.ID AS EID, Empfänger.Name, Empfänger.KontoNummer, Empfänger.Bankleitzahl"
                + " FROM Rechnungen, Zahlungen, Empfänger WHERE Rechnungen.ZahlID = Zahlungen.ID AND Rechnungen.EmpfID = Empfänger.ID AND Rechnungen.Status = 0 ORDER BY Rechnungen.Faellig";
            using (RecordSet rs = new RecordSet(sql, User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // Only part 1 of the stored payee name is shown and later written as entry
                    // name; tabs in the purpose become spaces.
                    liste.Add(new Eintrag
                    {
                        ID = rs.GetLong("RID"),
                        EmpfID = rs.GetLong("EID"),
                        Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Faellig")),
                        Name = clsDb.DbSplitWert(rs.GetValue("Name"), 1),
                        Konto = rs.GetValue("KontoNummer"),
                        BLZ = rs.GetValue("Bankleitzahl"),
                        Vwz = rs.GetValue("Vwz").Replace('\t', ' '),
                        Betrag = rs.GetValue("Betrag"),
                        Kategorie = rs.GetLong("Kategorie")
                    });
                    rs.MoveNext();
                }
            }
            grdDaten.ItemsSource = liste;
            tbUnten.Add("Übernehmen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                var sel = grdDaten.SelectedItems.Cast<Eintrag>().ToList();
                if (sel.Count == 0)
                {
                    MibelixOption.MsgBox("Bitte markieren Sie die Rechnungen, die übernommen werden sollen.");
                    return;
                }
                using (RecordSet rs = new RecordSet("SELECT * FROM SammelEinzel WHERE ID = 0", User.Db))
                {
                    // IDs continue from the highest existing SammelEinzel ID. For example, with
                    // highest ID 40 and three invoices, rows 41, 42 and 43 are added.
                    int id = clsDb.FindLastID("SammelEinzel");
                    foreach (Eintrag r in sel)
                    {
                        rs.AddNew();
                        rs.SetLong("ID", ++id);
                        rs.SetLong("SammelID", mSammelID);
                        rs.SetValue("Name", r.Name);
                        rs.SetValue("Konto_Empf", r.Konto);
                        rs.SetValue("BLZ_Empf", r.BLZ);
                        rs.SetValue("Betrag", r.Betrag);
                        // The currency is always EUR.
                        rs.SetValue("Währung", "EUR");
                        rs.SetValue("Vwz", r.Vwz);
                        rs.SetLong("Kategorie", r.Kategorie);
                    }
                    rs.Update();
                }
                foreach (Eintrag r in sel)
                    if (!clsRechnung.UpdateRechnung(r.ID)) User.Db.Execute("UPDATE Rechnungen SET Status = 1 WHERE ID = @p0", r.ID);
                // Runs after all entries and invoices are written, so the details include the new
                // rows.
                clsSammel.UpdateSammelDetails(mSammelID);
                DialogResult = true;
            }
            else DialogResult = false;
            Close();
        }
    }
}
