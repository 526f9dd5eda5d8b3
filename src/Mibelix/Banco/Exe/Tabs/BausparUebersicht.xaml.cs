/*
 * Wizard page that fills its grid with the contract number, name and owner of User.AktivKonto when
 * it is constructed. It also offers a hyperlink that asks an externally assigned BausparForm to
 * refresh.
 */
namespace Mibelix.Banco.Exe.Tabs
{
    using System.Windows;
    using Wizard;
    using Grids;
    using Exe.Forms;
    using Mibelix.Banco.Procs;

    /// <summary>
    /// Interaction logic for BausparUebersicht.xaml
    /// </summary>
    public partial class BausparUebersicht : MibelixWizardPage
    {
        public BausparUebersicht()
        {
            InitializeComponent();
            this.zeigeUebersicht();
        }

        /// <summary>
        /// Null until a caller assigns it.
        /// </summary>
        public frmKontoBauspar BausparForm;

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

        private void zeigeUebersicht()
        {
            KontoDaten daten = User.AktivKonto;

            // Init and Clear run before any rows are added. Without an active account the grid is
            // still initialized, left empty and bound through SetItemSource.
            this.grdDaten.Init(MibelixGridBase.eModus.KontoBauspar);
            this.grdDaten.Clear();

            if (daten != null)
            {
                grdDaten.AddGridRow("Vertragsnummer", daten.KontoNummer);
                grdDaten.AddGridRow("Kontoname", daten.KontoName);
                grdDaten.AddGridRow("Konto-Inhaber", daten.Inhaber);
            }

            this.grdDaten.SetItemSource(false);
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // While BausparForm is unassigned, the click does nothing.
            if (BausparForm != null)
            {
                BausparForm.Refresh();
            }
        }
    }
}
