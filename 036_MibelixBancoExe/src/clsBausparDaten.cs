using Mibelix.Banco.Grids;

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
        /// Fills the grid in detail mode with one label and value row per field; Art and HasDetails
        /// are not shown.
        /// </summary>
        public void zeigeDetails(MibelixDataGrid grdDaten)
        {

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
