/*
 * Chart container for monthly net income, gross burden and net burden, with its title and diagram
 * type fixed in the constructor through the base class. createRandom builds count consecutive
 * years from startYear, so startYear = 10 and count = 2 give 10 and 11. Each year gets
 * Nettoeinkommen from 100 to 499 and both burdens from 100 to 1199, then goes to addYear.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Netto/Brutto/Netto, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerNettoBruttoNetto : DataContainerBase, IDataContainerNettoBruttoNetto
    {
        public DataContainerNettoBruttoNetto() : base("Monatliches Nettoeinkommen/Bruttobelastung/Nettobelastung", EnumDiagrammType.Nettoeinkommen2BruttoBelastung2Nettobelastung)
        { }


        /// <summary>
        /// Each year is filled before addYear is called; a count of zero or less adds nothing.
        /// </summary>
        public void createRandom(int startYear, int count)
        {
            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Nettoeinkommen, rand.Next(100, 500));
                item.add(EnumDataContainerValues.Bruttobelastung, rand.Next(100, 1200));
                item.add(EnumDataContainerValues.Nettobelastung, rand.Next(100, 1200));
                addYear(item);
            }
        }

        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
