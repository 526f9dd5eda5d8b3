/*
 * Holds one contract parsed from an account's KontoInfos text and writes its fields as label and
 * value rows into a details grid.
 */
using System;
using System.Collections.Generic;
using Mibelix.Banco.Grids;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.Exe
{
    public class clsBausparDaten
    {
        public enum eArt { Spar=1, Kredit, Darlehen }

        public eArt Art;
        public string Vertragsinhaber;
        public string Tarifname;
        public string Bausparsumme;
        public string Kontosumme;
        public string Kontostand;
        public bool HasDetails;
        public bool HasUmsaetze;

        /// <summary>
        /// Die Verträge aus Konten.KontoInfos: je Vertrag eine mit Tab beendete Zeile
        /// HK~NameVN~TN~BS~KSoll~KB~N~J (Art, Vertragsinhaber … Kontostand, Details, Umsätze).
        /// </summary>
        public static List<clsBausparDaten> Lese(string KontoInfos)
        {
            List<clsBausparDaten> liste = new List<clsBausparDaten>();
            // Null input gives an empty list, and empty entries between tabs are skipped.
            foreach (string zeile in (KontoInfos ?? "").Split(new[] { '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = zeile.Split('~');
                // Lines with fewer than eight fields are dropped without notice, and any extra
                // fields are ignored.
                if (f.Length < 8) continue;
                // The first field is cast to eArt, e.g. "2" gives Kredit; both flags are true only
                // for exactly "J".
                liste.Add(new clsBausparDaten { Art = (eArt)MibelixProcs.StringToInt(f[0]), Vertragsinhaber = f[1], Tarifname = f[2], Bausparsumme = f[3],
                    Kontosumme = f[4], Kontostand = f[5], HasDetails = f[6] == "J", HasUmsaetze = f[7] == "J" });
            }
            return liste;
        }

        public void zeigeDetails(MibelixDataGrid grdDaten)
        {

            // The grid is switched to details mode and cleared before rows are added, and
            // SetItemSource binds the rows at the end. HasDetails is not shown in the grid.
            grdDaten.Init(MibelixGridBase.eModus.Details);
            grdDaten.Clear();
            clsGrid.AddGridRow(grdDaten, "Vertragsinhaber", Vertragsinhaber);
            clsGrid.AddGridRow(grdDaten, "Tarifname", Tarifname);
            clsGrid.AddGridRow(grdDaten, "Bausparsumme", Bausparsumme);
            clsGrid.AddGridRow(grdDaten, "Kontosumme", Kontosumme);
            clsGrid.AddGridRow(grdDaten, "Kontostand", Kontostand);
            if (HasUmsaetze)
                clsGrid.AddGridRow(grdDaten, "Umsätze vorhanden", "ja");
            else
                clsGrid.AddGridRow(grdDaten, "Umsätze vorhanden", "nein");
            grdDaten.SetItemSource(false);
        }
    }
}
