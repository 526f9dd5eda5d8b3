/*
 * Dispatch interface for a year-based container that carries a Fremdmittel string beside its
 * title; years come from createYear and go in through addYear.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerFremdmittel
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(int startYear, int count);

        string Fremdmittel { get; set; }

        string ChartTitel { get; set; }
    }
}
