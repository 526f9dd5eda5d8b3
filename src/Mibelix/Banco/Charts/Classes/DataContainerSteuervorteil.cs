/*
 * Chart container for the yearly tax advantage, with its title and diagram type fixed in the
 * constructor through the base class. createRandom adds count consecutive test years from
 * startYear, each holding only Steuervorteil drawn from 100 to 199. Each call appends more years,
 * and a count of zero or less appends none.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// Container für Steuervorteil, liefert einzelne Char.DataPoints zurück
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DataContainerSteuervorteil : DataContainerBase, IDataContainerSteuervorteil
    {
        public DataContainerSteuervorteil() : base("Jährlicher Steuervorteil", EnumDiagrammType.Steuervorteil)
        { }


        public void createRandom(int startYear, int count)
        {
            Random rand = new Random();

            for (int j = startYear; j < startYear + count; j++)
            {
                DataItemYear item = createYear(j);
                item.add(EnumDataContainerValues.Steuervorteil, rand.Next(100, 200));
                addYear(item);
            }
        }
        public String ChartTitel { get { return this.chartTitle; } set { chartTitle = value; } }
    }



  }
