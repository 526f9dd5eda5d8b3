/*
 * Chart container for monthly net income against net burden, with its title and diagram type fixed
 * in the constructor through the base class. createRandom adds count consecutive test years
 * starting at startYear, each carrying Nettoeinkommen from 100 to 499 and Nettobelastung from 100
 * to 1199. For example, startYear = 5 and count = 3 give years 5, 6 and 7.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Nettoeinkommen/Nettobelastung, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerNettoNetto : DataContainerBase, IDataContainerNettoNetto
    {
        public DataContainerNettoNetto() : base("Monatliches Nettoeinkommen/Nettobelastung", EnumDiagrammType.Nettoeinkommen2Nettobelastung)
        { }

        public void createRandom(int startYear, int count)
        {
            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Nettoeinkommen, rand.Next(100, 500));
                item.add(EnumDataContainerValues.Nettobelastung, rand.Next(100, 1200));
                addYear(item);
            }
        }
        /// <summary>
        /// Reads and replaces the base class field chartTitle directly.
        /// </summary>
        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
