/*
 * Wizard page that passes its inner grdDaten grid to clsBausparDaten for filling. GetGrid returns
 * the outer grd, and OnLoad and Plausi always return true.
 */
namespace Mibelix.Banco.Exe.Tabs
{
    using System.Windows;
    using Wizard;

    /// <summary>
    /// Interaction logic for BausparKredit.xaml
    /// </summary>
    public partial class BausparKredit : MibelixWizardPage
    {
        public BausparKredit(clsBausparDaten daten)
        {
            InitializeComponent();
            daten.zeigeDetails(grdDaten);
        }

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
