/*
 * Holds the yearly chart data of one Fremdmittel entry. Each instance gets its own Guid when
 * constructed. Setting Fremdmittel stores the name and also passes it to setChartTitle in the base
 * class. createRandom fills consecutive years with a Zinsen and a Tilgung value.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerFremdmittel : DataContainerBase, IDataContainerFremdmittel
    {
        #region Members

        private string _fremdmittel = "";

        #endregion

        #region Constructors

        public DataContainerFremdmittel() : base("", EnumDiagrammType.Fremdmittel)
        {
            // A new Guid for each instance lets several containers of type Fremdmittel be told
            // apart, as DataContainerCollection.get(type, id) does.
            ID = Guid.NewGuid();
        }

        #endregion

        public string Fremdmittel
        {
            get
            {
                return _fremdmittel;
            }

            set
            {
                // The stored name and the title change together on every assignment, because the
                // setter forwards the name to setChartTitle.
                _fremdmittel = value;
                setChartTitle(_fremdmittel);
            }
        }

        /// <summary>
        /// The setter is public, so a caller can replace the generated Guid, and lookups by ID then
        /// match the new value.
        /// </summary>
        public Guid ID
        {
            get;
            set;
        }

        #region Methods

        public void createRandom(int startYear, int count)
        {
            var r = new System.Random();
            for (var actYear = startYear; actYear < (startYear + count); actYear++)
            {
                var dy = createYear(actYear);
                // Both values lie between 100 and 499999, one pair per year from startYear to
                // startYear + count - 1.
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
