/*
 * Year-based dispatch interface that also holds EndeZibiJahr and EndeZibiMonat as separate ints
 * beside the title; years go through createYear, then addYear.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRestschuldZibi
    {
        DataItemYear createYear(int year);

        void addYear(DataItemYear year);

        void createRandom(int startYear, int count);

        int EndeZibiJahr { get; set; }

        int EndeZibiMonat { get; set; }

        string ChartTitel { get; set; }
    }
}
