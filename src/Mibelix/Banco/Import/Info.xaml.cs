using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Seite Info: Ergebnis und Protokoll des Imports; "Neuer Import" beginnt wieder auf der Startseite
    /// </summary>
    public partial class Info : MibelixWizardPage
    {
        public Info()
        {
            InitializeComponent();
        }

        public override bool OnLoad()
        {
            txtInfo.Text = Global.gsInfo;
            txtLog.Text = Global.gsLog;
            return true;
        }

        public override bool Plausi()
        {
            Global.gsInfo = "";
            Global.gsLog = "";
            Global.gfrmImport.wiz.ShowPage(0);
            return false;
        }
    }
}
