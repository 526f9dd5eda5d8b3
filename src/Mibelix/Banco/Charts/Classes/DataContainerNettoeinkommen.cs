/*
 * Chart container for the single series of monthly net income, with its title and diagram type
 * fixed in the constructor through the base class. createRandom adds count consecutive test years
 * from startYear, each holding only Nettoeinkommen from 100 to 4999. A count of zero or less
 * leaves the container unchanged.
 */
using System;
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Nettoeinkommen, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerNettoeinkommen : DataContainerBase, IDataContainerNettoeinkommen
    {
        public DataContainerNettoeinkommen():base("Monatliches Nettoeinkommen", EnumDiagrammType.Nettoeinkommen)
        {}


        public void createRandom(int startYear, int count)
        {
            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Nettoeinkommen, rand.Next(100, 5000));
                addYear(item);
            }
        }


        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
