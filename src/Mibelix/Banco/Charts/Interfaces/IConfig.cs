/*
 * Declares dispatch interfaces for COM callers. IConfig mirrors Config's settings.
 * IDataContainerBruttobelastung describes a year-based container: a caller gets a year from
 * createYear, fills it, then passes it to addYear, as DataContainerAbschreibung.createRandom does.
 */
using Mibelix.Banco.Charts.Classes;
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    /// <summary>
    /// InterfaceIsIDispatch exposes the members only through IDispatch, so COM clients bind by name
    /// or DispId at run time.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IConfig
    {
        bool IsEigennutzung { get; set; }
        bool OnlyBlackAndWhite { get; set; }
        bool ShowValuesInGraph { get; set; }
        bool WithoutFirstYear { get; set; }
        bool HasModulB { get; set; }
        bool IsDemo { get; set; }
        bool HasModulV { get; set; }
        bool HasModulZ { get; set; }
        String Currency { get; set; }
        bool WithoutGradient { get; set; }
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerBruttobelastung
    {
        DataItemYear createYear(int year);
        void addYear(DataItemYear year);
        void createRandom(int startYear, int count);

        string ChartTitel { get; set; }
    }
}
