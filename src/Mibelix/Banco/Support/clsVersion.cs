using System;
using Microsoft.Win32;

namespace Mibelix.Banco.Support
{
    /// <summary>
    /// Betriebssystem für den Support-Bericht: Name (Windows: ProductName aus der Registry), Service Pack, Version.
    /// </summary>
    static class clsVersion
    {
        public static string Name
        {
            get
            {
                try
                {
                    object o = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null);
                    if (o != null) return o.ToString();
                }
                catch { }
                // Used when ProductName is absent or the registry read throws. The result is the
                // platform enum name, e.g. "Win32NT".
                return Environment.OSVersion.Platform.ToString();
            }
        }

        public static string ServicePack { get { return Environment.OSVersion.ServicePack; } }

        public static string VersionString { get { return Environment.OSVersion.Version.ToString(); } }
    }
}
