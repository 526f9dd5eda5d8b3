/*
 * Declares the COM dispatch interfaces for the chart data items and data containers. Each is
 * marked InterfaceIsIDispatch, so COM clients call it only by name at run time through IDispatch,
 * with no vtable layout to keep stable. The empty bodies mean the member list lives entirely on
 * the implementing classes. Adding members here would change what dispatch clients can see.
 */
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    // COM dispatch interfaces of the data items and containers; the program reaches their members
    // through the classes, so the interfaces name no members of their own.
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataItemPiece { }
    /// <summary>
    /// Items: piece, variant, year and the year's extra info.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataItemVariante { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataItemYear { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataItemYearZusatzinfos { }
    /// <summary>
    /// Containers follow, one per diagram kind.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerMBRiesterZinsTilgungGesamtbelastung { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerMBRiesterZinsTilgung { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerMBVVNettobelastung { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerMBVVBarwerte { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerMBVVObjektAusEin { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerMBVVObjektNetto { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerNettoBrutto { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerNettoBruttoNetto { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerNettoNetto { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerNettobelastung { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerNettoeinkommen { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerObjektwert { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerRestschuld { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerSteuervorteil { }
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IDataContainerZusatzinfos { }
    /// <summary>
    /// Remote configuration, not a chart container.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)] public interface IRemoteConfig { }
}
