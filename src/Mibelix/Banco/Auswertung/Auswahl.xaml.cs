/*
 * A wizard page that lists either categories or payees with tick boxes. Plausi copies the ticked
 * entries and the chosen cost centre into the shared evaluation settings in Global.gAusw. FillGrid
 * reads the variant in gAusw to choose the list, so the variant must be set before FillGrid runs.
 * For payees it builds the list from the booking names. Otherwise it puts three pseudo entries
 * first, followed by the category tree flattened depth first. SetAuswahl or SetEmpfAuswahl then
 * restore earlier ticks from gAusw, and FillKostenstelle fills the cost centre box.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Wizard page of the selection: the categories (with the pseudo categories 0 income and -1 expenses
    /// without category, -2 transfers) or the payees to evaluate, and the cost centre.
    /// </summary>
    public partial class Auswahl : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        /// <summary>
        /// A flat list bound to the list box. Its entries are also linked as parent and children,
        /// so that ticks can be passed down the category tree.
        /// </summary>
        List<clsCheckView> mListe = new List<clsCheckView>();

        public Auswahl()
        {
            InitializeComponent();
        }

        bool IsEmpfaenger
        {
            // Only these two variants list payee names; every other variant lists categories.
            get { return Global.gAusw.Variante == Global.eVariante.EmpfängerVergleich || Global.gAusw.Variante == Global.eVariante.EmpfängerUmsätze; }
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            List<clsCheckView> l = mListe.Where(c => c.isChecked).ToList();
            if (l.Count == 0)
            {
                MessageBox.Show("Bitte wählen Sie mindestens einen Eintrag aus.", Global.WizardTitle);
                return false;
            }
            // The lists are replaced, so no earlier selection survives. Each category entry adds
            // to AuswahlIDs and OutlineLevel at the same index.
            Global.gAusw.AuswahlIDs = new List<int>();
            Global.gAusw.OutlineLevel = new List<int>();
            Global.gAusw.AuswahlEmpf = new List<string>();
            Global.gAusw.AuswahlEmpfUpper = new List<string>();
            foreach (clsCheckView c in l)
            {
                if (c.Empfaenger)
                {
                    Global.gAusw.AuswahlEmpf.Add(c.Name);
                    // The upper-case copy is kept at the same index as the name in AuswahlEmpf.
                    Global.gAusw.AuswahlEmpfUpper.Add(c.Name.ToUpper());
                }
                else
                {
                    Global.gAusw.AuswahlIDs.Add(c.dKat.ID);
                    Global.gAusw.OutlineLevel.Add(c.OutlineLevel);
                }
            }
            // A null selection counts as 0, the same value as "(alle)".
            Global.gAusw.Kostenstelle = cboKostenstelle.SelectedValue == null ? 0 : (int)cboKostenstelle.SelectedValue;
            return true;
        }

        /// <summary>Lists the categories in tree order, or the payee names of the bookings.</summary>
        public void FillGrid()
        {
            // gbLoad is switched off while the list is built and then set back to the value it had
            // before.
            bool bLoad = Global.gbLoad;
            Global.gbLoad = false;
            mListe = new List<clsCheckView>();
            if (IsEmpfaenger)
            {
                using (RecordSet rs = new RecordSet("SELECT DISTINCT Name FROM Umsätze ORDER BY Name", Global.gDB))
                    for (; !rs.EOF; rs.MoveNext())
                    {
                        // Tabs become spaces after DISTINCT has been applied, so two names that
                        // differ only by a tab both appear. Names that are blank after trimming
                        // are left out.
                        string s = rs.GetValue("Name").Replace("\t", " ");
                        if (s.Trim() != "") mListe.Add(new clsCheckView { Empfaenger = true, dKat = new KategorieDaten { Name = s } });
                    }
            }
            else
            {
                // The pseudo entries with IDs 0, -1 and -2 come first, at outline level 0, and
                // have no children.
                mListe.Add(new clsCheckView { dKat = new KategorieDaten { ID = 0, Name = Global.EIN_OHNE_KAT, Einnahme = true } });
                mListe.Add(new clsCheckView { dKat = new KategorieDaten { ID = -1, Name = Global.AUS_OHNE_KAT } });
                mListe.Add(new clsCheckView { dKat = new KategorieDaten { ID = -2, Name = "Umbuchung" } });
                AddKategorien(new MibelixKategorien(Global.gDB, false, false).Items, null, 0);
            }
            lstAuswahl.ItemsSource = mListe;
            Global.gbLoad = bLoad;
        }

        void AddKategorien(List<KategorieDaten> kats, clsCheckView parent, int iLevel)
        {
            foreach (KategorieDaten kd in kats)
            {
                clsCheckView c = new clsCheckView { dKat = kd, OutlineLevel = iLevel };
                mListe.Add(c);
                if (parent != null) parent.Children.Add(c);
                // The recursion adds each category right after its parent and before the parent's
                // next sibling. Example: A, A1, A2, B get levels 0, 1, 1, 0.
                AddKategorien(kd.Childs, c, iLevel + 1);
            }
        }

        /// <summary>Ticks the categories of Global.gAusw.AuswahlIDs.</summary>
        public void SetAuswahl()
        {
            // Payee entries are left untouched. Any category whose ID is not in AuswahlIDs is
            // unticked.
            foreach (clsCheckView c in mListe.Where(c => !c.Empfaenger)) c.isChecked = Global.gAusw.AuswahlIDs.Contains(c.dKat.ID);
            lstAuswahl.Items.Refresh();
        }

        /// <summary>Ticks the payees of Global.gAusw.AuswahlEmpf.</summary>
        public void SetEmpfAuswahl()
        {
            foreach (clsCheckView c in mListe.Where(c => c.Empfaenger)) c.isChecked = Global.gAusw.AuswahlEmpf.Contains(c.Name);
            lstAuswahl.Items.Refresh();
        }

        /// <summary>With "Unterkategorien" ticked a category passes its state on to its sub-categories.</summary>
        public void chkClick(clsCheckView c)
        {
            // Only direct children are set here. Grandchildren change only if this method is
            // called again for each child.
            foreach (clsCheckView k in c.Children) k.isChecked = c.isChecked;
        }

        /// <summary>Fills the cost centre box from table Kostenstellen; "(alle)" (0) selects no cost centre.</summary>
        public void FillKostenstelle()
        {
            List<clsKostenstellen> l = new List<clsKostenstellen> { new clsKostenstellen { ID = 0, Name = "(alle)" } };
            using (RecordSet rs = new RecordSet("SELECT * FROM Kostenstellen ORDER BY Name", Global.gDB))
                for (; !rs.EOF; rs.MoveNext())
                    l.Add(new clsKostenstellen { ID = rs.GetLong("ID"), Name = rs.GetValue("Name") });
            cboKostenstelle.ItemsSource = l;
            // A stored cost centre of 0 or below selects "(alle)".
            cboKostenstelle.SelectedValue = Global.gAusw.Kostenstelle > 0 ? Global.gAusw.Kostenstelle : 0;
        }

        void Alle(bool b)
        {
            // This ticks or unticks every entry, categories and payees alike. Refresh then redraws
            // the rows after the change made in code.
            foreach (clsCheckView c in mListe) c.isChecked = b;
            lstAuswahl.Items.Refresh();
        }

        private void btnAlle_Click(object sender, RoutedEventArgs e) { Alle(true); }
        private void btnKeine_Click(object sender, RoutedEventArgs e) { Alle(false); }
    }
}
