/*
 * Supplies the Abschreibung diagram container: the constructor fixes the base title and diagram
 * type, and createRandom fills the base with generated years for testing.
 */
using Mibelix.Banco.Charts.Enums;
using Mibelix.Banco.Charts.Interfaces;
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    [ClassInterface(ClassInterfaceType.None)]
    public class DataContainerAbschreibung : DataContainerBase, IDataContainerAbschreibung
    {
        public DataContainerAbschreibung() : base("Jährliche Abschreibung", EnumDiagrammType.Abschreibung)
        {
        }

        /// <summary>
        /// Builds count years starting at startYear, for example 2020 and 3 giving 2020, 2021 and
        /// 2022; a count of zero or less adds nothing. Each year gets one Abschreibung value from
        /// Random.Next(0, 7000), so 0 to 6999.
        /// </summary>
        public void createRandom(int startYear, int count)
        {
            Random r = new Random();
            for (int year = startYear; year < (startYear + count); year++)
            {
                // Each year is created, filled, then handed to addYear, the same order outside
                // callers follow.
                DataItemYear dcY = createYear(year);
                dcY.add(EnumDataContainerValues.Abschreibung, r.Next(0, 7000));
                addYear(dcY);
            }
        }

        /// <summary>
        /// Reads and writes the base class's chartTitle field directly, so it overrides the title
        /// passed to the base constructor.
        /// </summary>
        public string ChartTitel { get { return chartTitle; } set { chartTitle = value; } }
    }
}
