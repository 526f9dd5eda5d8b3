/*
 * Chart container for the remaining debt at year end, with its title and diagram type fixed in the
 * constructor through the base class. createRandom adds count consecutive test years from
 * startYear, each holding only Restschuld drawn from 100 to 19999. For example, startYear = 1 and
 * count = 3 give years 1 to 3.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Restschuld, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerRestschuld : DataContainerBase, IDataContainerRestschuld
    {
        public DataContainerRestschuld() : base("Restschuld am Jahresende", EnumDiagrammType.Restschuld) { }

        public void createRandom(int startYear, int count)
        {
            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Restschuld, rand.Next(100, 20000));
                addYear(item);
            }
        }


        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



}
