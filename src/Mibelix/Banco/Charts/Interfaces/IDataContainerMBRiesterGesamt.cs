/*
 * Year-based dispatch interface with HasRiester and HasBaukindergeld flags; years are made with
 * createYear, filled and added through addYear, or generated by createRandom.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterGesamt
    {
        DataItemYear createYear(int year);

        void addYear(DataItemYear year);

        void createRandom(int startYear, int count);

        string ChartTitel { get; set; }

        bool HasRiester { get; set; }

        bool HasBaukindergeld { get; set; }
    }
}
