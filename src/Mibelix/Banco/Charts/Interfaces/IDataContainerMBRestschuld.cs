/*
 * Year-based dispatch interface with a title; years are created with createYear, filled and added
 * with addYear, or produced by createRandom.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuld
    {
        DataItemYear createYear(int year);

        void addYear(DataItemYear year);

        void createRandom(int startYear, int count);

        string ChartTitel { get; set; }
    }
}
