/*
 * Dispatch interface for a container of named data series: a series is made with or without an int
 * colour, then passed to addDataSeria.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBanco
    {
        string ChartTitle { get; set; }

        DataItemBancoSeria createDataSeria(string name, int color);

        DataItemBancoSeria createDataSeriaWithoutColor(string name);

        void addDataSeria(DataItemBancoSeria seria);
    }
}
