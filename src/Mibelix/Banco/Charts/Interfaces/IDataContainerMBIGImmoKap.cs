/*
 * Piece-based dispatch interface: createPiece makes a piece for one EnumDataContainerValues key
 * and addPiece stores it; HasRiester and HasBaukindergeld flags sit beside the title.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBIGImmoKap
    {
        DataItemPiece createPiece(EnumDataContainerValues type);

        void addPiece(DataItemPiece dc);

        void createRandom();

        string ChartTitel { get; set; }

        bool HasRiester { get; set; }

        bool HasBaukindergeld { get; set; }
    }
}
