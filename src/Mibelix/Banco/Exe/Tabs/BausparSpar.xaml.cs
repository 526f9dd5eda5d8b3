/*
 * Wizard page that has clsBausparDaten fill grdDaten at construction and hands out grd through
 * GetGrid. OnLoad and Plausi return true without checks.
 */
namespace Mibelix.Banco.Exe.Tabs
{
    using System.Windows;
    using Wizard;

    /// <summary>
    /// Interaction logic for BausparSpar.xaml
    /// </summary>
    public partial class BausparSpar : MibelixWizardPage
    {
        public BausparSpar(clsBausparDaten daten)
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
