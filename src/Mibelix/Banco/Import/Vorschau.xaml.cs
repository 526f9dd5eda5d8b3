/*
 * Shows the records left by the Import parsers in a five-column grid, one row each whose ID equals
 * the record's list position, and afterwards keeps only the checked ones. ShowPreview picks
 * headers and source list from gImport and sets Optionen flags for payments and transactions.
 * Plausi collects the unchecked IDs and filters the same lists by index, which relies on both
 * walking them in the same order. Payee, mandate, category, OPOS and depot imports are written to
 * the database here with gResult = 1; payments and transactions are only filtered.
 */
using System.Collections.Generic;
using System.Linq;
using Mibelix.Banco.Procs;
using Mibelix.Banco.Wizard;

namespace Mibelix.Banco.Import
{
    /// <summary>
    /// Seite Vorschau: die eingelesenen Zeilen; abgewählte werden nicht übernommen.
    /// Wo Vorschau die letzte Seite vor Info ist (Empfänger, Mandate, Kategorien, OPOS, Depot), wird hier übernommen.
    /// </summary>
    public partial class Vorschau : MibelixWizardPage
    {
        public Vorschau()
        {
            InitializeComponent();
        }

        public override bool OnLoad() { return true; }

        public void ShowPreview()
        {
            // Clearing and restarting i at 0 keeps IDs equal to list positions for Plausi.
            grdVorschau.Items.Clear();
            int i = 0;
            switch (Global.gImport)
            {
                case Global.eImport.Empfänger:
                case Global.eImport.Mandat:
                    Spalten("Name", "IBAN", "BIC", "Verwendungszweck", Global.gImport == Global.eImport.Mandat ? "Mandat" : "Betrag");
                    // Mandat is passed to FuelleEmpf as Empfaenger, so both share this branch; the
                    // fifth column shows the reference or the amount.
                    foreach (Empfaenger e in Global.gImport == Global.eImport.Mandat ? Global.gMandat.Cast<Empfaenger>() : Global.gEmpf)
                        grdVorschau.Items.Add(new clsVorschau { ID = i++, isChecked = true, Spalte1 = e.Name1, Spalte2 = e.IBAN, Spalte3 = e.BIC, Spalte4 = e.VWZ.GetAll(" "), Spalte5 = Global.gImport == Global.eImport.Mandat ? e.Mandatsref : e.Betrag, isIBANOK = e.IBANOK, isBICOK = e.BICOK, isMandatOK = e.MandatOK });
                    break;
                case Global.eImport.Kategorien:
                    Spalten("Kategorie", "Einnahme", "", "", "");
                    // Only two columns carry values; the other headers are set empty.
                    foreach (var k in Global.gKategorie) grdVorschau.Items.Add(new clsVorschau { ID = i++, isChecked = true, Spalte1 = k.Name, Spalte2 = k.Einnahme ? "ja" : "" });
                    break;
                case Global.eImport.OPOS:
                    Spalten("Fällig", "Beleg", "Name", "Verwendungszweck", "Betrag");
                    foreach (var o in Global.gOPOS) grdVorschau.Items.Add(new clsVorschau { ID = i++, isChecked = true, Spalte1 = MibelixProcs.ConvHbci2DateString(o.Faellig), Spalte2 = o.BelegNr, Spalte3 = o.Name, Spalte4 = o.VWZ.GetAll(" "), Spalte5 = o.Betrag });
                    break;
                case Global.eImport.Depot:
                case Global.eImport.DepotUms:
                    Spalten("WKN", "ISIN", "Wertpapier", "Anzahl", "Kurs");
                    foreach (var d in Global.gDepot) grdVorschau.Items.Add(new clsVorschau { ID = i++, isChecked = true, Spalte1 = d.WKN, Spalte2 = d.ISIN, Spalte3 = d.WPName, Spalte4 = d.Anzahl, Spalte5 = d.Kurs });
                    break;
                case Global.eImport.Zahlung:
                    Spalten("Ausführung", "IBAN", "Name", "Verwendungszweck", "Betrag");
                    // Transfers from list 0 come before debits from list 1, the order Plausi
                    // relies on when counting z across both.
                    foreach (var a in Global.gAuftraege.Where(t => t != null).SelectMany(t => t))
                        grdVorschau.Items.Add(new clsVorschau { ID = i++, isChecked = true, Spalte1 = MibelixProcs.ConvHbci2DateString(a.AusfDatum), Spalte2 = a.GegenKonto.IBAN, Spalte3 = a.Empfaenger, Spalte4 = a.Verwendungszweck, Spalte5 = a.Betrag.Wert });
                    // Typ becomes 1 as soon as any debit exists.
                    Global.gOptions.ZuAuftraege = Global.gOptions.GutLast = Global.gOptions.Sammel = true;
                    Global.gOptions.Typ = Global.gAuftraege[1].Count > 0 ? 1 : 0;
                    break;
                default:
                    Spalten("Buchung", "Wertstellung", "Name", "Verwendungszweck", "Betrag");
                    foreach (var u in Global.gUms)
                        grdVorschau.Items.Add(new clsVorschau { ID = i++, isChecked = true, Spalte1 = MibelixProcs.ConvHbci2DateString(u.Buchungsdatum), Spalte2 = MibelixProcs.ConvHbci2DateString(u.Wertstellungsdatum), Spalte3 = u.Name.AsString, Spalte4 = u.VWZ.GetAll(" "), Spalte5 = u.Betrag.Wert });
                    // ohne laufenden Saldo kann auf der Seite Optionen ein Anfangssaldo erfasst werden
                    Global.gOptions.Saldo = Global.gUms.All(u => string.IsNullOrEmpty(u.SchlussSaldo.Wert));
                    // Profil follows whether the columns had to be mapped by hand.
                    Global.gOptions.Profil = Import.Zuordnung;
                    break;
            }
            // The count comes from the grid; the hint is added whenever a parser logged something.
            lbl.Content = grdVorschau.Items.Count + " Zeilen gelesen" + (Global.gsLog != "" ? " (Hinweise siehe Protokoll)" : "");
        }

        /// <summary>
        /// Expects five headers, one for each column; every call passes five.
        /// </summary>
        private void Spalten(params string[] s)
        {
            var c = new[] { col1, col2, col3, col4, col5 };
            for (int i = 0; i < c.Length; i++) c[i].Header = s[i];
        }

        /// <summary>
        /// Abgewählte Zeilen entfernen; bei den Importen ohne Seite Optionen übernehmen
        /// </summary>
        public override bool Plausi()
        {
            // IDs of the unchecked rows, each equal to the index of its record.
            var aus = new HashSet<int>(grdVorschau.Items.Cast<clsVorschau>().Where(c => !c.isChecked).Select(c => c.ID));
            System.Func<int, bool> behalten = n => !aus.Contains(n);
            switch (Global.gImport)
            {
                case Global.eImport.Empfänger:
                    // Where with index keeps entry n when row n stayed checked, e.g. unchecking
                    // row 2 of 5 keeps entries 0, 1, 3 and 4.
                    Global.gEmpf = Global.gEmpf.Where((e, n) => behalten(n)).ToList();
                    WriteToDB.WriteEmpfToDB(Global.gEmpf);
                    break;
                case Global.eImport.Mandat:
                    Global.gMandat = Global.gMandat.Where((e, n) => behalten(n)).ToList();
                    WriteToDB.WriteEmpfToDB(Global.gMandat);
                    break;
                case Global.eImport.Kategorien:
                    Global.gKategorie = Global.gKategorie.Where((e, n) => behalten(n)).ToList();
                    WriteToDB.WriteKategorienToDB();
                    break;
                case Global.eImport.OPOS:
                    Global.gOPOS = Global.gOPOS.Where((e, n) => behalten(n)).ToList();
                    WriteToDB.WriteOPOSToDB();
                    break;
                case Global.eImport.Depot:
                case Global.eImport.DepotUms:
                    Global.gDepot = Global.gDepot.Where((e, n) => behalten(n)).ToList();
                    WriteToDB.WriteDepotToDB(Global.gImport == Global.eImport.DepotUms);
                    break;
                case Global.eImport.Zahlung:
                    int z = 0;
                    // z runs across both lists in preview order, e.g. with 2 transfers and 3
                    // debits the first debit has ID 2; ToList evaluates the predicate once per
                    // order, so z advances exactly once each.
                    for (int t = 0; t < Global.gAuftraege.Length; t++)
                        if (Global.gAuftraege[t] != null) Global.gAuftraege[t] = Global.gAuftraege[t].Where(a => behalten(z++)).ToList();
                    // Payments return without writing to the database or setting gResult.
                    return true;
                default:
                    Global.gUms = Global.gUms.Where((u, n) => behalten(n)).ToList();
                    // Transactions continue only while at least one row remains; nothing is
                    // written here.
                    return Global.gUms.Count > 0;
            }
            Global.gResult = 1;
            return true;
        }
    }
}
