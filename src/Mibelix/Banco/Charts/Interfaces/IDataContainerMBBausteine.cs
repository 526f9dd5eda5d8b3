/*
 * Dispatch interface for a container of text-labelled pieces: createBaustein makes one,
 * addBaustein stores it, and createRandom(count) produces test pieces.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBBausteine
    {
        DataItemPiece createBaustein(string text);

        void addBaustein(DataItemPiece dc);

        void createRandom(int count);

        string ChartTitel { get; set; }
    }
}
