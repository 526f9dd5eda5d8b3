using Mibelix.Banco.Grids;

namespace Mibelix.Banco.Procs
{
    public partial class MibelixKategorien
    {
        /// <summary>
        /// Shows the categories in the grid for a choice; "(Umbuchung)" only when MitUmbuchung is set.
        /// </summary>
        public void Show(MibelixHierarchieGrid Grid, bool MitUmbuchung, bool Expand)
        {
            MibelixKategorien l = new MibelixKategorien();
            foreach (KategorieDaten k in Items)
                if (MitUmbuchung || k.ID != ID_UMBUCHUNG) l.Add(k);
            Grid.Init(l, MibelixGridBase.eKategorieModus.Auswahl, Expand);
        }
    }
}
