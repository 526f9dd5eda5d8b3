/*
 * Wizard page whose constructor lets clsBausparDaten fill the inner grdDaten grid. GetGrid exposes
 * the outer grd, and OnLoad and Plausi both return true unconditionally.
 */
namespace Mibelix.Banco.Exe.Tabs
{
    using System.Windows;
    using Wizard;

    /// <summary>
    /// Interaction logic for BausparDarlehen.xaml
    /// </summary>
    public partial class BausparDarlehen : MibelixWizardPage
    {
        MibelixWizard Wizard;

        public BausparDarlehen(clsBausparDaten daten)
        {
            InitializeComponent();
            // The data object is dereferenced here, so it must not be null.
            daten.zeigeDetails(grdDaten);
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
