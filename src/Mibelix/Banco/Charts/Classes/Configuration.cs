/*
 * Plain settings holders for charts. Config carries display flags and a currency code, and
 * RemoteConfig adds output size, resolution, image format and background colour on top of them. No
 * logic runs here; values are only stored and read back through the properties.
 */
using Mibelix.Banco.Charts.Interfaces;
using System.Runtime.InteropServices;

namespace Mibelix.Banco.Charts.Classes
{
    /// <summary>
    /// With ClassInterfaceType.None no class interface is generated, so COM callers reach these
    /// members only through IConfig or IRemoteConfig.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class Config : IConfig
    {
        public bool IsEigennutzung { get; set; }
        public bool OnlyBlackAndWhite { get; set; }
        public bool ShowValuesInGraph { get; set; }
        public bool WithoutFirstYear { get; set; }
        public bool HasModulB { get; set; }
        public bool HasModulZ { get; set; }
        public bool HasModulV { get; set; }
        public bool IsDemo { get; set; }
        public string Currency { get; set; }
        public bool WithoutGradient { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    public class RemoteConfig : Config, IRemoteConfig
    {
        public int DpiX { get; set; }
        public int DpiY { get; set; }
        public int ChartWidth { get; set; }
        public int ChartHeight { get; set; }
        public Enums.EnumImageFormats imgFormat { get; set; }
        public int BackgroundColor { get; set; }
        public int BackgroundColorAsInt { get; set; }
    }
}
