using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Seite Benutzer: Liste der Benutzer aus Userdat8.udb (Sicherung aller Benutzer)
    /// </summary>
    public partial class Benutzer : MibelixWizardPage
    {
        public Benutzer() { InitializeComponent(); }

        public override bool OnLoad() { return true; }

        public override bool Plausi() { return grdBenutzer.Items.Count > 0; }
    }
}
