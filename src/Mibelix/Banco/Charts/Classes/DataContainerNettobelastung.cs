/*
 * Chart container for the single series of monthly net burden, with its title and diagram type
 * fixed in the constructor through the base class. createRandom adds count consecutive test years
 * from startYear, each holding only Nettobelastung drawn from 100 to 199999. For example,
 * startYear = 1 and count = 2 give years 1 and 2.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Nettobelastung, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerNettobelastung : DataContainerBase, IDataContainerNettobelastung
    {

        public DataContainerNettobelastung() : base("Monatliche Nettobelastung", EnumDiagrammType.Nettobelastung)
        { }

        public void createRandom(int startYear, int count)
        {

            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Nettobelastung, rand.Next(100, 200000));
                addYear(item);
            }
        }


        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
