/*
 * Dispatch interface whose callers get an item from createExtraData and store it with
 * addExtraData.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerExtraData
    {
        DataItemExtra createExtraData();

        void addExtraData(DataItemExtra obj);
    }
}
