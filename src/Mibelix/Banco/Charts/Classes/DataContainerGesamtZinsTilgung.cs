/*
 * Holds the data for the yearly chart of Gesamtbelastung, Zinsanteil and Tilgungsanteil. The
 * constructor sets the title and diagram type in the base class. createRandom builds one year item
 * per year with three values and passes it to addYear. ChartTitel exposes the inherited title
 * field.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerGesamtZinsTilgung : DataContainerBase, IDataContainerGesamtZinsTilgung
    {
        #region Constructors

        public DataContainerGesamtZinsTilgung() : base("Jährliche Gesamtbelastung/Zinsanteil/Tilgungsanteil", EnumDiagrammType.Gesamtbelastung2Zins2Tilgung)
        {

        }

        #endregion

        #region Methods

        public void createRandom(int startYear, int count)
        {
            var r = new System.Random();
            // Years run from startYear to startYear + count - 1; a count of zero or less adds
            // nothing.
            for (var actYear = startYear; actYear < (startYear + count); actYear++)
            {
                var dy = createYear(actYear);
                // Each of the three values is drawn on its own between 100 and 499999, so
                // Gesamtbelastung is not the sum of Zinsen and Tilgung here.
                dy.add(EnumDataContainerValues.Gesamtbelastung, r.Next(100, 500000));
                dy.add(EnumDataContainerValues.Zinsen, r.Next(100, 500000));
                dy.add(EnumDataContainerValues.Tilgung, r.Next(100, 500000));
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
