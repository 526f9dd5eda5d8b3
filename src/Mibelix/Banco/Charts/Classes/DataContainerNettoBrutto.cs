/*
 * Chart container for monthly net income against gross burden, with its title and diagram type
 * fixed in the constructor through the base class. createRandom fills it with test years: for
 * startYear = 10 and count = 3 it builds years 10, 11 and 12. Each year gets Nettoeinkommen from
 * 100 to 499 and Bruttobelastung from 100 to 1199 and is passed to addYear. A count of zero or
 * less adds nothing.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Netto/Brutto, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerNettoBrutto : DataContainerBase, IDataContainerNettoBrutto
    {
        public DataContainerNettoBrutto() : base("Monatliches Nettoeinkommen/Bruttobelastung", EnumDiagrammType.Nettoeinkommen2Bruttobelastung)
        { }


        public void createRandom(int startYear, int count)
        {
            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Nettoeinkommen, rand.Next(100, 500));
                item.add(EnumDataContainerValues.Bruttobelastung, rand.Next(100, 1200));
                addYear(item);
            }
        }


        /// <summary>
        /// Reads and replaces the base class field chartTitle directly.
        /// </summary>
        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
