/*
 * Holds the yearly data for the chart of remaining debt and expected Immobilienwert. The
 * constructor fixes the title and diagram type in the base class. createRandom adds one year item
 * per year with a Restschuld and an Immobilienwert value, and ChartTitel reads and writes the
 * inherited title field.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerMBRestschuldImmo : DataContainerBase, IDataContainerMBRestschuldImmo
    {
        #region Constructors

        public DataContainerMBRestschuldImmo() : base("Ihre Restschuld am Jahresende und Ihr voraussichtlicher Immobilienwert", EnumDiagrammType.ModulBRestschuld2Immowert)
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
                // The two values are drawn separately between 100 and 19999, so the demo data
                // gives no fixed relation between debt and property value.
                dy.add(EnumDataContainerValues.Restschuld, r.Next(100, 20000));
                dy.add(EnumDataContainerValues.Immobilienwert, r.Next(100, 20000));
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
