/*
 * Chart container for the object value at year end, with its title and diagram type fixed in the
 * constructor through the base class. createRandom adds count consecutive test years starting at
 * startYear, each holding only Objektwert drawn from 100 to 1999999. For example, startYear = 3
 * and count = 2 give years 3 and 4.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Objektwert, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerObjektwert : DataContainerBase, IDataContainerObjektwert
    {
        public DataContainerObjektwert() : base("Objektwert am Jahresende", EnumDiagrammType.Objektwert)
        { }

        public void createRandom(int startYear, int count)
        {

            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Objektwert, rand.Next(100, 2000000));
                addYear(item);
            }
        }


        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
