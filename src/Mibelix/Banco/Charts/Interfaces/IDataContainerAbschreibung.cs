/*
 * Dispatch interface that DataContainerAbschreibung implements; callers fill a year from
 * createYear and hand it to addYear, while createRandom generates test years.
 */
using Mibelix.Banco.Charts.Classes;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerAbschreibung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(int startYear, int count);

        string ChartTitel { get; set; }
    }
}
