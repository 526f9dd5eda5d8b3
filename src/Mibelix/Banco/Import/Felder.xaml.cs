using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Seite Felder: Zuordnung der CSV-Spalten zu den Feldern von Hand (wenn die Kopfzeile nicht erkannt wurde)
    /// </summary>
    public partial class Felder : MibelixWizardPage
    {
        // Feld der Seite → Name in Import.xml (der erste Name dort steht für die Spalte)
        private static readonly string[][] mFelder =
        {
            new[] { "Buchungsdatum", "BuchDat" }, new[] { "Wertstellung", "WertDat" }, new[] { "Betrag", "Betrag" },
            new[] { "Soll", "Soll" }, new[] { "Haben", "Haben" }, new[] { "Soll/Haben", "Soll_Haben" }, new[] { "Währung", "Waeh" },
            new[] { "Name", "Name1" }, new[] { "Name 2", "Name2" }, new[] { "Verwendungszweck", "VWZ" }, new[] { "Buchungstext", "BuchText" },
            new[] { "Saldo", "SaldoNach" }, new[] { "IBAN / Konto", "IBAN" }, new[] { "BIC / BLZ", "BIC" }, new[] { "Kategorie", "Kategorie" },
            new[] { "Mandatsreferenz", "Mandat" }, new[] { "Unterschrift Mandat", "DateOfSig" }, new[] { "Fällig", "Faellig" },
            new[] { "Datum", "Datum" }, new[] { "WKN", "WKN" }, new[] { "ISIN", "ISIN" }, new[] { "Wertpapier", "Wpname" },
            new[] { "Anzahl", "Anzahl" }, new[] { "Kurs", "KursPreis" }, new[] { "Ordernummer", "OrderNr" }, new[] { "Notiz", "Notiz" }
        };

        public Felder()
        {
            InitializeComponent();
        }

        public override bool OnLoad() { return true; }

        /// <summary>
        /// Felder, Spalten der Datei (mit erster Zeile) und die schon erkannte Zuordnung anzeigen
        /// </summary>
        public void ShowFields()
        {
            grdBanCo.Items.Clear(); grdIn.Items.Clear(); grdZuord.Items.Clear();
            foreach (var f in mFelder) grdBanCo.Items.Add(new clsVorschau { Spalte1 = f[0], Spalte2 = f[1] });
            string[] erste = Import.gZeilen.Count > 0 ? Import.gZeilen[0] : new string[0];
            // An empty file shows no sample values. A first row shorter than the header leaves the
            // missing cells blank.
            for (int i = 0; i < Import.gKopf.Length; i++)
                grdIn.Items.Add(new clsVorschau { ID = i, Spalte1 = Import.gKopf[i], Spalte2 = i < erste.Length ? erste[i] : "" });
        }

        private void grdIn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var feld = grdBanCo.SelectedItem as clsVorschau;
            var spalte = grdIn.SelectedItem as clsVorschau;
            if (feld == null || spalte == null) return;
            // A field can hold only one column, so any earlier mapping of the same field is
            // removed first. ToList copies the matches so that removing them does not change the
            // collection while it is enumerated. One column may still be mapped to several fields.
            foreach (clsVorschau z in grdZuord.Items.Cast<clsVorschau>().Where(z => z.Spalte1 == feld.Spalte1).ToList()) grdZuord.Items.Remove(z);
            grdZuord.Items.Add(new clsVorschau { ID = spalte.ID, Spalte1 = feld.Spalte1, Spalte2 = spalte.Spalte1, Spalte3 = feld.Spalte2 });
        }

        private void grdZuord_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (grdZuord.SelectedItem != null) grdZuord.Items.Remove(grdZuord.SelectedItem);
        }

        /// <summary>
        /// Kopfzeile mit den Namen der zugeordneten Felder neu zuordnen und die Datei damit einlesen
        /// </summary>
        public override bool Plausi()
        {
            // There is one slot per file column, indexed by the column ID stored in the mapping.
            // When several fields share a column, the row added last wins. Unmapped slots stay
            // null and are turned into "" below.
            string[] kopf = new string[Import.gKopf.Length];
            foreach (clsVorschau z in grdZuord.Items)
                kopf[z.ID] = Global.ReadNodeInnerText(z.Spalte3).Split('|')[0];
            Import.FelderZuordnen(kopf.Select(k => k ?? "").ToArray());
            // The switch is off only around this read and is set back to true when Einlesen
            // returns.
            Import.mbAllocateFields = false;
            bool bRet = Einlesen();
            Import.mbAllocateFields = true;
            // The page is accepted, and the preview shown, only when the parse succeeded and
            // Import.Zuordnung is false.
            if (bRet && !Import.Zuordnung) Global.gfrmImport.v.ShowPreview();
            return bRet && !Import.Zuordnung;
        }

        private static bool Einlesen()
        {
            switch (Global.gImport)
            {
                case Global.eImport.Empfänger: return Import.ParseEmpf(Global.gDateiname);
                case Global.eImport.Mandat: return Import.ParseMandat(Global.gDateiname);
                case Global.eImport.Kategorien: return Import.ParseKategorie(Global.gDateiname);
                case Global.eImport.OPOS: return Import.ParseOPOS(Global.gDateiname);
                case Global.eImport.Depot: return Import.ParseDepot(Global.gDateiname);
                case Global.eImport.DepotUms: return Import.ParseDepotUms(Global.gDateiname);
                case Global.eImport.Zahlung: return Import.ParseZahlung(Global.gDateiname);
                // Every other import kind, including Umsätze, Screenscraping and TAN, is read as a
                // transaction file.
                default: return Import.ParseUms(Global.gDateiname);
            }
        }

        /// <summary>
        /// Zuordnung als Profil "&lt;AppData&gt;&lt;Name&gt;.imp" (je Zeile Feld=Spalte) speichern
        /// </summary>
        public void SaveProfile(string sProfil)
        {
            var l = new List<string>();
            // Each mapping is one line in the form node=header, for example "BuchDat=Datum". An
            // existing profile with the same name is overwritten.
            foreach (clsVorschau z in grdZuord.Items) l.Add(z.Spalte3 + "=" + z.Spalte2);
            File.WriteAllLines(Path.Combine(Global.gsPathAppData, sProfil + ".imp"), l);
        }
    }
}
