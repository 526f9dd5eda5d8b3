/*
 * Page shell for a WPF page: the constructor attaches the dock to the spDock panel and adds one
 * bottom-toolbar entry whose caption and key are both empty. Loading the page and changing the
 * account both route to ZeigeDaten, which has an empty body, so neither event changes what is
 * shown. PageClosing returns true, so this page never blocks closing.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Banco.Option;
using Mibelix.Banco.Db;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Chipcard;
using System.Windows.Ink;
using Mibelix.Banco.Print;
using Mibelix.Banco.Import;
using System.Net.Mail;
using Mibelix.Banco.Backup;
using Mibelix.Banco.Export;
using Mibelix.Banco.Charts;
using Mibelix.Banco.Update;
using Mibelix.Banco.Login;
using DockControlElements = Mibelix.Banco.DockControls.DockControlElements;

namespace Mibelix.Banco.Exe.Pages
{
    /// <summary>
    /// Interaction logic for page.xaml
    /// </summary>
    public partial class page : MibelixPageBase
    {
        public page()
        {
            InitializeComponent();
            // The dock is bound to its panel before the toolbar is filled.
            this.dock.Init(this.spDock);
            tbUnten.Add("", "");
        }

        private void MibelixPage_Loaded(object sender, RoutedEventArgs e)
        {
            ZeigeDaten();
        }

        public override void Aktualisiere()
        {
        }

        public override void Drucken()
        {
            DruckOptionen opt = clsDruck.WähleDruckBereich(DruckModus.Buchungstag);
        }

        public override void KontoChanged()
        {
            ZeigeDaten();
        }

        public override bool PageClosing()
        {
            return true;
        }

        public override void RefreshLayout()
        {
        }

        private void ZeigeDaten()
        {
        }

        private void tbUnten_Click(string key)
        {
        }
    }
}
