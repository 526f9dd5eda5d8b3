/*
 * Holds the yearly data for the chart of total burden and Zulagen. createRandom adds one year item
 * per year with a Gesamtbelastung and a Zulagen value and then sets both flags. HasRiester and
 * HasBaukindergeld drive HasZulagen and the suffix of the legend text, and both are worked out
 * again on every read.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerMBRiesterGesamt : DataContainerBase, IDataContainerMBRiesterGesamt
    {
        #region Constructors

        public DataContainerMBRiesterGesamt() : base("Ihre jährliche Gesamtbelastung und Ihre Zulagen", EnumDiagrammType.ModulBRiester2Gesamtbelastung)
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

        #endregion

        #region Methods

        /// <summary>
        /// Both flags give the combined Wohnriester/Baukindergeld suffix, a single flag gives its
        /// own name, and neither flag returns the base text unchanged.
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

        /// <summary>
        /// The private setter ignores its value, so the property is always HasBaukindergeld ||
        /// HasRiester.
        /// </summary>
        public bool HasZulagen
        {
            get
            {
                return HasBaukindergeld || HasRiester;
            }
            private set { }
        }

        public void createRandom(int startYear, int count)
        {
            var r = new System.Random();
            for (var actYear = startYear; actYear < (startYear + count); actYear++)
            {
                var dy = createYear(actYear);
                dy.add(EnumDataContainerValues.Gesamtbelastung, r.Next(100, 20000));
                dy.add(EnumDataContainerValues.Zulagen, r.Next(100, 20000));
                addYear(dy);
            }
            // The flags are set after the loop, but since the legend text and HasZulagen are
            // computed on each read, only their state at read time matters; after createRandom
            // both are true.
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
