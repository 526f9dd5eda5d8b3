/*
 * Year-based dispatch interface carrying a Darlehensbezeichnung string and HasRiester and
 * HasBaukindergeld flags beside the title; each year is created with createYear and added with
 * addYear, or test years come from createRandom.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Interfaces
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDataContainerMBRiesterLaufzeit
    {
        DataItemYear createYear(int year);

        void addYear(DataItemYear year);

        void createRandom(int startYear, int count);

        string Darlehensbezeichnung { get; set; }

        string ChartTitel { get; set; }

        bool HasRiester { get; set; }

        bool HasBaukindergeld { get; set; }
    }
}
