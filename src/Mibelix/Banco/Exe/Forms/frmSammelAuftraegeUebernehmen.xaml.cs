/*
 * Lists open single orders of one account that may join a collective order, and moves the marked
 * ones into clsSammel.gAktSammelID on OK. The constructor picks the allowed order codes from the
 * mode and the credit flag, reads matching Aufträge rows into grid items, and sets the title from
 * the credit flag. OK passes the IDs of the selected rows to clsSammel.Auftrag2Sammel.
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
    /// Übernimmt markierte offene Einzelaufträge des Kontos (Überweisungen, Terminüberweisungen oder Lastschriften)
    /// in den aktuellen Sammelauftrag (clsSammel.gAktSammelID); DialogResult = etwas übernommen.
    /// </summary>
    public partial class frmSammelVerschieben : MibelixFormBase
    {
        /// <summary>
        /// Grid row. ID is the Aufträge ID passed to Auftrag2Sammel, and the other properties are
        /// display text.
        /// </summary>
        public class Eintrag
        {
            public int ID { get; set; }
            public string Datum { get; set; }
            public string Name { get; set; }
            public string Vwz { get; set; }
            public string Betrag { get; set; }
        }

        public frmSammelVerschieben(clsSammel.eSammelSentModus Modus, int KontoID, bool bGutschrift)
        {
            InitializeComponent();
            // Without bGutschrift three codes qualify. With it, Termin mode allows only HKCSE and
            // any other mode only HKCCS.
            string[] kennungen = !bGutschrift ? new[] { "HKDSE", "HKDSC", "HKBSE" }
                : Modus == clsSammel.eSammelSentModus.Termin ? new[] { "HKCSE" } : new[] { "HKCCS" };
            var liste = new List<Eintrag>();
            // Type 0 and status 0 or 5 are filtered in SQL, while the code and SammelID tests run
            // in the loop.
            using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = @p0 AND Typ = 0 AND (Status = 0 OR Status = 5) ORDER BY ID", User.Db, KontoID))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    // SammelID 0 excludes orders already in a collective order. The date shows
                    // AusfDatum, or Datum when AusfDatum is empty, and tabs in name and purpose
                    // become spaces.
                    if (kennungen.Contains(rs.GetValue("Kennung")) && rs.GetLong("SammelID") == 0)
                        liste.Add(new Eintrag
                        {
                            ID = rs.GetLong("ID"),
                            Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("AusfDatum") != "" ? rs.GetValue("AusfDatum") : rs.GetValue("Datum")),
                            Name = rs.GetValue("Name").Replace('\t', ' '),
                            Vwz = rs.GetValue("Vwz").Replace('\t', ' '),
                            Betrag = rs.GetValue("Betrag")
                        });
                    rs.MoveNext();
                }
            }
            grdDaten.ItemsSource = liste;
            // The title depends on bGutschrift only, not on Modus.
            Title = bGutschrift ? "Überweisungen in den Sammelauftrag übernehmen" : "Lastschriften in den Sammelauftrag übernehmen";
            tbUnten.Add("Übernehmen", "ok");
            tbUnten.Add("Abbrechen", "cancel");
        }

        private void tbUnten_Click(string key)
        {
            if (key == "ok")
            {
                var ids = grdDaten.SelectedItems.Cast<Eintrag>().Select(e => e.ID).ToList();
                // With nothing selected the dialog stays open.
                if (ids.Count == 0)
                {
                    MibelixOption.MsgBox("Bitte markieren Sie die Aufträge, die übernommen werden sollen.");
                    return;
                }
                clsSammel.Auftrag2Sammel(ids, clsSammel.gAktSammelID);
                DialogResult = true;
            }
            else DialogResult = false;
            Close();
        }
    }
}
