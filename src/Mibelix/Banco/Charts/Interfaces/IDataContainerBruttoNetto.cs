/*
 * Dispatch interface for a year-based container: each year comes from createYear, is filled and
 * added with addYear; createRandom fills test years.
 */
using Mibelix.Banco.Charts.Classes;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBruttoNetto
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(int startYear, int count);

        string ChartTitel { get; set; }
    }
}
