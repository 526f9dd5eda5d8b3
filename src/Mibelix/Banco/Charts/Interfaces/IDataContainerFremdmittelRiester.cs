/*
 * Same year-based shape as the Fremdmittel container, plus HasRiester and HasBaukindergeld flags;
 * callers create each year with createYear and add it with addYear, or use createRandom.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerFremdmittelRiester
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(int startYear, int count);

        string Fremdmittel { get; set; }

        string ChartTitel { get; set; }

        bool HasRiester { get; set; }

        bool HasBaukindergeld { get; set; }
    }
}
