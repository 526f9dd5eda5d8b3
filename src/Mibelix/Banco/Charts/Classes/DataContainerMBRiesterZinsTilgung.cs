/*
 * Holds the yearly data for the chart of Zins- and Tilgungsanteil together with the Zulagen.
 * createRandom adds one year item per year with a Zulagen, a Zinsen and a Tilgung value and then
 * sets both flags. HasRiester and HasBaukindergeld decide HasZulagen and the legend suffix, and
 * both are worked out again on each read.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerMBRiesterZinsTilgung : DataContainerBase, IDataContainerMBRiesterZinsTilgung
    {
        #region Constructors

        public DataContainerMBRiesterZinsTilgung() : base("Ihr jährlicher Zins-/Tilgungsanteil und Ihre Zulagen", EnumDiagrammType.ModulBRiester2Zins2Tilgung)
        {

        }

        #endregion

        #region Properties

        public bool HasRiester
        {
            get;
            set;
        }

        public bool HasBaukindergeld
        {
            get;
            set;
        }

        /// <summary>
        /// The private setter drops its value, so the result always follows the two flags and is
        /// true when at least one of them is set.
        /// </summary>
        public bool HasZulagen
        {
            get
            {
                return HasBaukindergeld || HasRiester;
            }
            private set { }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Both flags give the combined Wohnriester/Baukindergeld suffix, a single flag gives its
        /// own name, and with neither flag set only the base text is returned.
        /// </summary>
        public string composeZulagenChartLegende()
        {
            string titel = "Zulagen ";
            if (HasRiester && HasBaukindergeld)
            {
                titel += " (Wohnriester/Baukindergeld)";
            }
            else if (HasRiester)
            {
                titel += " (Wohnriester)";
            }
            else if (HasBaukindergeld)
            {
                titel += " (Baukindergeld)";
            }
            return titel;
        }

        public void createRandom(int startYear, int count)
        {
            var r = new System.Random();
            for (var actYear = startYear; actYear < (startYear + count); actYear++)
            {
                var dy = createYear(actYear);
                // All three values are drawn separately between 100 and 499999, one set per year
                // from startYear to startYear + count - 1.
                dy.add(EnumDataContainerValues.Zulagen, r.Next(100, 500000));
                dy.add(EnumDataContainerValues.Zinsen, r.Next(100, 500000));
                dy.add(EnumDataContainerValues.Tilgung, r.Next(100, 500000));
                addYear(dy);
            }
            // Set after the loop, which is fine because the legend and HasZulagen are only
            // computed when read; afterwards both flags are true.
            HasBaukindergeld = true;
            HasRiester = true;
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
