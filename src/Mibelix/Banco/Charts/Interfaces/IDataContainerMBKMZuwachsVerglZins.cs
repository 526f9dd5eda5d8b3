/*
 * Member for member the same as IDataContainerMBIGZuwachsVerglZins: pieces keyed by
 * EnumDataContainerValues, setDataType choosing Percent or Currency, and a title.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBKMZuwachsVerglZins
    {
        DataItemPiece createPiece(EnumDataContainerValues type);

        void addPiece(DataItemPiece dc);

        void createRandom();

        void setDataType(EnumDataType type);

        string ChartTitel { get; set; }
    }
}
