/*
 * Holds yearly chart data for the spending on Tilgung. The constructor fixes the title and diagram
 * type in the base class. createRandom adds one year item per year with a single Tilgung value,
 * and ChartTitel reads and writes the inherited title field.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerGesamttilgung : DataContainerBase, IDataContainerGesamttilgung
    {
        #region Constructors

        public DataContainerGesamttilgung() : base("Jährliche Ausgaben für Tilgung", EnumDiagrammType.Gesamttilgung)
        {

        }

        #endregion

        #region Methods

        public void createRandom(int startYear, int count)
        {
            var r = new System.Random();
            for (var actYear = startYear; actYear < (startYear + count); actYear++)
            {
                var dy = createYear(actYear);
                // Values lie between 100 and 19999 because the upper bound of Random.Next is
                // exclusive; with count 0 or less no year is added.
                dy.add(EnumDataContainerValues.Tilgung, r.Next(100, 20000));
                addYear(dy);
            }
        }

        #endregion

        #region Properties

        public string ChartTitel
        {
            get
            {
                return chartTitle;
            }

            set
            {
                chartTitle = value;
            }
        }

        #endregion
    }
}
