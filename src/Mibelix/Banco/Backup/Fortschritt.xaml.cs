/*
 * Wizard page with the backup log: ShowProgress appends a line and scrolls to it,
 * Global.ShowProgress reaches it through the window's f field, and Plausi never blocks.
 */
using System;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Backup
{
    /// <summary>
    /// Seite Fortschritt: Protokoll der Sicherung
    /// </summary>
    public partial class Fortschritt : MibelixWizardPage
    {
        public Fortschritt() { InitializeComponent(); }

        public override bool OnLoad() { return true; }

        public override bool Plausi() { return true; }

        public void ShowProgress(string sText)
        {
            txt.AppendText(sText + Environment.NewLine);
            txt.ScrollToEnd();
        }
    }
}
