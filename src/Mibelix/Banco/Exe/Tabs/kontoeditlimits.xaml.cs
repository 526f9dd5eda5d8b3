/*
 * Wizard page with no behaviour beyond its markup. GetGrid hands out the root grd, OnLoad and
 * Plausi return true unconditionally, and the two public date strings start empty.
 */
namespace Mibelix.Banco.Exe.Tabs
{
    using System.Windows;
    using Wizard;
    using Mibelix.Banco.Controls;
    using Mibelix.Banco.DockControls;
    using Mibelix.Banco.WpfControls;
    using Mibelix.Banco.Procs;

    /// <summary>
    /// Interaction logic for KontoEditLimits.xaml
    /// </summary>
    public partial class KontoEditLimits : MibelixWizardPage
    {
        public KontoEditLimits()
        {
            InitializeComponent();
        }

        public string AuszugDatum = "";
        public string DatumAuszugNext = "";

        public System.Windows.Controls.Grid GetGrid()
        {
            return this.grd;
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            return true;
        }
    }
}
