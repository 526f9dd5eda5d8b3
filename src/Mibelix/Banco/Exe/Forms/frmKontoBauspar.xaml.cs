/*
 * Shows building-savings data of the active account in tabs. An overview tab comes from
 * Tabs.BausparUebersicht, and there is one tab per contract parsed from Konten.KontoInfos, with
 * the page type chosen by contract kind. Refresh fetches the overview again and reloads only the
 * overview page, while contract tabs keep the data read at construction. Closing the window also
 * closes the overview page.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe.Forms
{
    /// <summary>Zeigt den Bausparvertrag des aktiven Kontos; Refresh holt die Übersicht neu von der Bank.</summary>
    public partial class frmKontoBauspar : MibelixFormBase
    {
        private Tabs.BausparUebersicht mUebersicht;

        public frmKontoBauspar()
        {
            InitializeComponent();
            tbUnten.Add("Aktualisieren", "refresh");
            tbUnten.Add("Schließen", "cancel");
            // BausparForm links the overview page back to this window.
            mUebersicht = new Tabs.BausparUebersicht { BausparForm = this };
            mUebersicht.OnLoad();
            tabs.Items.Add(new System.Windows.Controls.TabItem { Header = "Übersicht", Content = mUebersicht.GetGridChild() });
            // je Vertrag des Kontos (Konten.KontoInfos) seine Seite
            using (RecordSet rs = new RecordSet("SELECT KontoInfos FROM Konten WHERE ID = @p0", User.Db, User.AktivKontoId))
                foreach (clsBausparDaten d in clsBausparDaten.Lese(rs.EOF ? "" : rs.GetValue("KontoInfos")))
                {
                    // Credit and loan contracts get their own page types, and every other kind
                    // uses the savings page. When no account row is found, Lese receives an empty
                    // string.
                    Wizard.MibelixWizardPage seite = d.Art == clsBausparDaten.eArt.Kredit ? new Tabs.BausparKredit(d)
                        : d.Art == clsBausparDaten.eArt.Darlehen ? new Tabs.BausparDarlehen(d) : (Wizard.MibelixWizardPage)new Tabs.BausparSpar(d);
                    tabs.Items.Add(new System.Windows.Controls.TabItem { Header = d.Tarifname, Content = seite.GetGridChild() });
                }
        }

        public void Refresh()
        {
            // Without an active account nothing is fetched, and the overview reloads only when the
            // fetch returns true.
            if (User.AktivKonto != null && clsGVs.BausparHoleUebersicht(User.AktivKontoId, User.AktivKonto.BankID))
                mUebersicht.OnLoad();
        }

        private void tbUnten_Click(string key)
        {
            if (key == "refresh") Refresh();
            else Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The overview page is closed after the window's own close handling.
            mUebersicht.Close();
        }
    }
}
