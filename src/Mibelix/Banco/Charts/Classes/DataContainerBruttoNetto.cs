/*
 * Holds the data for the monthly Brutto-/Nettobelastung chart. The constructor fixes the title and
 * diagram type in the base class. createRandom fills one year item per year with a Bruttobelastung
 * and a Nettobelastung value and hands each item to the base class through addYear.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerBruttoNetto : DataContainerBase, IDataContainerBruttoNetto
    {
        #region Constructors

        public DataContainerBruttoNetto() : base("Monatliche Brutto-/Nettobelastung", EnumDiagrammType.BruttoBelastung2Nettobelastung)
        {

        }

        #endregion

        #region Methods

        public void createRandom(int startYear, int count)
        {
            var r = new System.Random();
            // Covers startYear up to startYear + count - 1, e.g. 2020 and 3 give 2020, 2021 and
            // 2022; a count of zero or less adds no year.
            for (var actYear = startYear; actYear < (startYear + count); actYear++)
            {
                var dy = createYear(actYear);
                // Random.Next excludes its upper bound, so each value lies between 100 and
                // 1999999.
                dy.add(EnumDataContainerValues.Bruttobelastung, r.Next(100, 2000000));
                dy.add(EnumDataContainerValues.Nettobelastung, r.Next(100, 2000000));
                addYear(dy);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads and writes the inherited chartTitle field directly.
        /// </summary>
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
