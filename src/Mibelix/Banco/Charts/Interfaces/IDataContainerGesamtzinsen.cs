/*
 * Year-based dispatch interface: years from createYear are filled and added with addYear;
 * createRandom takes a start year and a count.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerGesamtzinsen
    {
        DataItemYear createYear(int year);

        void addYear(DataItemYear year);

        void createRandom(int startYear, int count);

        string ChartTitel { get; set; }
    }
}
