/*
 * A wizard page that lists the accounts from Global.gKonten with tick boxes. Plausi writes the
 * ticked accounts into Global.gAusw. FillKontoGrid builds the rows with every account ticked, and
 * SetKonten can then restore an earlier choice from gAusw. For the balance variant, depot accounts
 * are left out of the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Auswertung
{
    /// <summary>
    /// Wizard page of the accounts. All accounts ticked gives KontoID -1, one account its ID, several 0;
    /// the ticked accounts go to Global.gAusw.Konten.
    /// </summary>
    public partial class Konto : Mibelix.Banco.Wizard.MibelixWizardPage
    {
        public class KontoZeile
        {
            public bool Auswahl { get; set; }
            public KontoDaten Daten;
            public string Kontoname { get { return Daten.KontoName; } }
            public string Saldo { get { return MibelixProcs.FormatBetragOut(Daten.Saldo); } }
        }

        List<KontoZeile> mZeilen = new List<KontoZeile>();

        public Konto()
        {
            InitializeComponent();
        }

        public override bool OnLoad()
        {
            return true;
        }

        public override bool Plausi()
        {
            List<KontoZeile> l = mZeilen.Where(z => z.Auswahl).ToList();
            if (l.Count == 0)
            {
                MessageBox.Show("Bitte wählen Sie mindestens ein Konto aus.", Global.WizardTitle);
                return false;
            }
            Global.gAusw.KontenClear();
            foreach (KontoZeile z in l)
                Global.gAusw.KontoSet(new clsKonto { KontoID = z.Daten.KontoID, Kontoname = z.Daten.KontoName, Saldo = z.Daten.Saldo, Waehrung = z.Daten.KontoWährung });
            // Example: with 4 accounts listed, ticking all 4 gives -1, ticking 1 gives that
            // account's ID, and ticking 2 or 3 gives 0. The count is compared with the listed
            // rows, so in the balance variant "all" means all non-depot accounts.
            Global.gAusw.KontoID = l.Count == mZeilen.Count ? -1 : l.Count == 1 ? l[0].Daten.KontoID : 0;
            // The currency is taken from the first ticked account in list order.
            Global.gAusw.Waehrung = l[0].Daten.KontoWährung;
            Global.GetKontoNamen();
            return true;
        }

        /// <summary>Lists the accounts (for the balance variant without depots), all ticked.</summary>
        public void FillKontoGrid()
        {
            mZeilen = Global.gKonten.Items
                .Where(kd => Global.gAusw.Variante != Global.eVariante.Kontostand || kd.KontoTyp != mibelixKontoTyp.mibelixKonto_Depot)
                .Select(kd => new KontoZeile { Auswahl = true, Daten = kd }).ToList();
            grdKonten.ItemsSource = mZeilen;
        }

        /// <summary>Ticks the accounts of Global.gAusw.Konten (all for KontoID -1).</summary>
        public void SetKonten()
        {
            // With KontoID -1 every row is ticked. Otherwise a row is ticked if it matches KontoID
            // or any entry in Konten, and unticked if it matches neither.
            foreach (KontoZeile z in mZeilen)
                z.Auswahl = Global.gAusw.KontoID == -1 || Global.gAusw.KontoID == z.Daten.KontoID || Global.gAusw.Konten.Any(k => k.KontoID == z.Daten.KontoID);
            grdKonten.Items.Refresh();
        }
    }
}
