/*
 * Declares the COM dispatch surface of a chart control. The fixed GUID and a DispId on every
 * member let late-bound COM clients call by number, and each property accessor repeats its
 * property's DispId. Members cover chart look, data display from a DataContainerBanco, clipboard
 * and file export, and printing.
 */
using Mibelix.Banco.Charts.Classes;
using Mibelix.Banco.Charts.Enums;
using System;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Controls
{
    /// <summary>
    /// COM clients identify the interface by this GUID, so changing it stops existing registered
    /// clients from finding it.
    /// </summary>
    [Guid("C716C90A-35DD-41BC-BEE9-9818FC283668")]
    [ComVisible(true)]
    public interface _UCBanco7Chart
    {
        /// <summary>
        /// DispIds run 1 to 24 with no repeats; a new member needs an unused number, and
        /// renumbering changes which member existing late-bound callers invoke.
        /// </summary>
        [DispId(1)]
        void addTestData();

        [DispId(2)]
        int BackgroundColorAreaAsRgb { [DispId(2)] get; [DispId(2)] set; }
        [DispId(3)]
        int ColorAreaLinesAsRgb { [DispId(3)] get; [DispId(3)] set; }

        [DispId(4)]
        int ColorAxisLinesAsRgb { [DispId(4)] get; [DispId(4)] set; }

        [DispId(5)]
        String[] getAvailableChartTypes();

        [DispId(6)]
        int ChartTypeAsInt { [DispId(6)] get; [DispId(6)] set; }

        [DispId(7)]
        bool ShowLegend { [DispId(7)] get; [DispId(7)] set; }

        [DispId(8)]
        bool ShowLabels { [DispId(8)] get; [DispId(8)] set; }

        [DispId(9)]
        bool ShowPercent { [DispId(9)] get; [DispId(9)] set; }

        [DispId(10)]
        bool BlackAndWhite { [DispId(10)] get; [DispId(10)] set; }

        [DispId(11)]
        void showData(DataContainerBanco dc);

        [DispId(12)]
        void saveToClipboard();

        /// <summary>
        /// Returns a bool; the DPI variant below also takes horizontal and vertical resolution.
        /// </summary>
        [DispId(13)]
        bool saveToFile(string filename, EnumImageFormats imgFormat);

        [DispId(14)]
        bool saveToFileWithDPI(string filename, EnumImageFormats imgFormat, int dpiX, int dpiY);

        [DispId(15)]
        void printDirect();

        [DispId(16)]
        void printWithPreview();

        [DispId(17)]
        EnumAxisYFormat AxisYFormat { [DispId(17)] get; [DispId(17)] set; }

        [DispId(18)]
        int AxisXInterval { [DispId(18)] get; [DispId(18)] set; }

        [DispId(19)]
        string AxisXCustomLabel { [DispId(19)] get; [DispId(19)] set; }

        [DispId(20)]
        string ChartTitle4Print { [DispId(20)] get; [DispId(20)] set; }

        [DispId(21)]
        string PrintPreviewIconFromFile { [DispId(21)] get; [DispId(21)] set; }

        [DispId(22)]
        int ChartWidth { [DispId(22)] get; [DispId(22)] set; }

        [DispId(23)]
        String Currency { [DispId(23)] get; [DispId(23)] set; }

        [DispId(24)]
        bool WithoutGradient { [DispId(24)] get; [DispId(24)] set; }
    }
}
