/*
 * Four wizard pages for the mass change of recurring payments. Each page only exposes its grid and
 * the values of its controls. OnLoad and Plausi always return true, so no page blocks the wizard.
 * FillTurnus and FillGruppen fill their combo boxes and have to be called before Turnus and ID are
 * read.
 */
using System.Windows.Controls;
using Mibelix.Banco.Db;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Seite "Ersetzen" der Massenänderung: neuer Betrag (oder zu addieren) und Verwendungszweck.</summary>
    public partial class wizMassenErsetzen : MibelixWizardPage
    {
        public wizMassenErsetzen() { InitializeComponent(); }
        /// <summary>
        /// Betrag and VWZ are returned trimmed and unparsed. AddBetrag tells whether Betrag is to
        /// be added instead of set.
        /// </summary>
        public string Betrag { get { return txtBetrag.Text.Trim(); } }
        public string VWZ { get { return txtVwz.Text.Trim(); } }
        public bool AddBetrag { get { return chkAdd.IsChecked == true; } }
        public Grid GetGrid() { return grd; }
        public override bool OnLoad() { return true; }
        public override bool Plausi() { return true; }
    }

    /// <summary>Seite "Suchen &amp; ersetzen" der Massenänderung; frmSammelMassen liest die Felder.</summary>
    public partial class wizSAVMassSuchen : MibelixWizardPage
    {
        public wizSAVMassSuchen() { InitializeComponent(); }
        public Grid GetGrid() { return grd; }
        public override bool OnLoad() { return true; }
        public override bool Plausi() { return true; }
    }

    /// <summary>Seite "Datum/Turnus" der Massenänderung wiederkehrender Zahlungen.</summary>
    public partial class wizSAVMassDatum : MibelixWizardPage
    {
        public wizSAVMassDatum() { InitializeComponent(); }

        /// <summary>Der gewählte Turnus als Zahl (wie clsSammel.GetTurnusAsLong mit allen Einträgen).</summary>
        public int Turnus { get { return clsSammel.GetTurnusAsLong(cboTurnus.SelectedIndex, true); } }

        public void FillTurnus()
        {
            clsSammel.FillTurnusCombo(cboTurnus);
            // Preselects index 1, which is the second entry added by FillTurnusCombo.
            cboTurnus.SelectedIndex = 1;
        }

        public Grid GetGrid() { return grd; }
        public override bool OnLoad() { return true; }
        public override bool Plausi() { return true; }
    }

    /// <summary>Seite "Gruppen" der Massenänderung: Zahlungen mit passendem Verwendungszweck einer Gruppe zuordnen.</summary>
    public partial class wizSAVMassGruppen : MibelixWizardPage
    {
        public wizSAVMassGruppen() { InitializeComponent(); }

        /// <summary>ID der gewählten Gruppe (0 = keine).</summary>
        public int ID { get { var g = cboGruppe.SelectedItem as clsGruppe; return g == null ? 0 : g.ID; } }

        public void FillGruppen()
        {
            // Clearing first lets FillGruppen run again without duplicating entries.
            cboGruppe.Items.Clear();
            // A placeholder with ID 0 comes first so that "no group" can be chosen. ID then
            // returns 0 for it, the same as when nothing is selected.
            cboGruppe.Items.Add(new clsGruppe(0, 0, "(keine Gruppe)"));
            // Groups are sorted by parent ID and then by name, and all of them are listed flat in
            // one combo.
            using (RecordSet rs = new RecordSet("SELECT * FROM Gruppen ORDER BY Parent, Name", User.Db))
            {
                rs.MoveFirst();
                while (!rs.EOF)
                {
                    cboGruppe.Items.Add(new clsGruppe(rs.GetLong("ID"), rs.GetLong("Parent"), rs.GetValue("Name")));
                    rs.MoveNext();
                }
            }
            cboGruppe.SelectedIndex = 0;
        }

        public Grid GetGrid() { return grd; }
        public override bool OnLoad() { return true; }
        public override bool Plausi() { return true; }
    }
}
