/*
 * Piece-based dispatch interface whose pieces are created from a text label rather than an enum
 * key, with HasRiester and HasBaukindergeld flags and an argument-free createRandom.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterAufwand
    {
        DataItemPiece createPiece(string text);

        void addPiece(DataItemPiece dc);

        void createRandom();

        string ChartTitel { get; set; }

        bool HasRiester { get; set; }

        bool HasBaukindergeld { get; set; }
    }
}
