/*
 * Sets up the COM-visible entry object of the NetApi. Its constructor creates the process-wide
 * Global objects for error, accounts, online, transactions and user. It then finds the
 * installation folder in the registry and makes it the current directory. The AssemblyResolve
 * handler uses the same folder to load dependent DLLs the runtime cannot find by itself. The
 * public properties only hand out the Global objects, and the finalizer clears them again.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Mibelix.Banco;
using Microsoft.Win32;
using System.Reflection;
using Mibelix.Banco.Db;
using Mibelix.Banco.Option;
using Mibelix.Banco.Send;
using Mibelix.Banco.Secure;
using Mibelix.Banco.Procs;
using System.IO;
using System.Windows;

namespace Mibelix.Banco.NetApi
{
    [ProgId("Mibelix.Banco.NetApi")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F85BA116-DD0C-4564-B5C5-50D72E75A7CF")]
    public class MibelixApi : IMibelixApiHelper
    {

        /// <summary>
        /// Installation folder with a trailing backslash, or empty when neither registry value is
        /// set; the resolve handler appends DLL file names directly to it.
        /// </summary>
        private string BanCoPfad = "";

        public MibelixApi()
        {
            // Registered on the whole AppDomain, so it also serves loads started by other code in
            // the process; this class never removes it.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            // Every construction replaces the shared Global objects, so a logged-in user or last
            // error from an earlier instance is not carried over.
            Global.Error = new clsError();
            Global.Konten = new clsKonten();
            Global.Online = new clsOnline();
            Global.Umsatz = new clsUmsatz();
            Global.User = new clsUser();

            ReadBanCoPfad();
            // If neither registry value gave a path, BanCoPfad is still empty here,
            // Directory.SetCurrentDirectory throws ArgumentException and the constructor fails.
            Directory.SetCurrentDirectory(BanCoPfad);

            string s = Assembly.GetExecutingAssembly().FullName;
        }

        /// <summary>
        /// An already loaded assembly with the same full name is reused and resource satellite
        /// requests are declined. Otherwise the file is loaded from BanCoPfad, and returning null
        /// lets the original load failure surface.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name != null)
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == args.Name);
                if (assembly != null)
                    return assembly;
                if (args.Name.Contains("resources"))
                    return null;

                // Keeps the simple name before the first comma, so "Foo.Bar, Culture=neutral, ..."
                // becomes "Foo.Bar.dll".
                var assemblyName = args.Name.Split(',')[0] + ".dll".ToLower();
                if (args.Name.StartsWith( "MibelixSerializ" ))
                {
                    // For names starting with MibelixSerializ, everything from the first dot
                    // onward is cut, so "MibelixSerializ.X, ..." maps to "MibelixSerializ.dll".
                    assemblyName = args.Name.Split('.')[0] + ".dll".ToLower();
                }

                if (!string.IsNullOrEmpty( BanCoPfad ))
                {
                    string path = BanCoPfad + assemblyName;
                    // Load errors such as a missing file become null, so the resolve event itself
                    // does not throw.
                    try
                    {
                        return Assembly.LoadFrom(path);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// An empty Root value or the marker "USB" switches to the USB value. Either path gets a
        /// trailing backslash, so C:\BanCo becomes C:\BanCo\. If both values are empty, BanCoPfad
        /// keeps its previous value.
        /// </summary>
        private void ReadBanCoPfad()
        {
            var regPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8\Path", "Root", "");
            if (!string.IsNullOrEmpty(regPath)  &&  regPath != "USB")
            {
                if (!regPath.EndsWith(@"\"))
                {
                    regPath += @"\";
                }
                BanCoPfad = regPath;
            }
            else
            {
                var usbPath = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MIBELIX AG\MIBELIX-BanCo8\Path", "USB", "");
                if (!string.IsNullOrEmpty(usbPath))
                {
                    if (!usbPath.EndsWith(@"\"))
                    {
                        usbPath += @"\";
                    }
                    BanCoPfad = usbPath;
                }
            }
        }

        /// <summary>
        /// Runs when this instance is collected and sets the shared Global objects to null, which
        /// also affects other instances and callers still using them.
        /// </summary>
        ~MibelixApi()
        {
            Global.Error = null;
            Global.Konten = null;
            Global.Online = null;
            Global.Umsatz = null;
            Global.User = null;
        }


        /// <summary>
        /// These properties expose the process-wide Global objects. Creating a second MibelixApi
        /// replaces them for all callers.
        /// </summary>
        public clsError Error { get => Global.Error;  }
        public clsKonten Konten { get => Global.Konten; }
        public clsOnline Online { get => Global.Online; }
        public clsUmsatz Umsatz { get => Global.Umsatz; }
        public clsUser User { get => Global.User; }

        public string Version
        {
            get
            {
                // Any failure while reading the file's version resource returns the fixed German
                // error text instead of throwing.
                try
                {
                    var dll = Assembly.GetExecutingAssembly();
                    System.Diagnostics.FileVersionInfo fvi =
                              System.Diagnostics.FileVersionInfo.GetVersionInfo(dll.Location);
                    return fvi.ProductVersion;
                }
                catch (Exception)
                {
                    return "Fehler beim Auslesen";
                }
            }
        }

        /// <summary>
        /// Year, then month and day padded to two digits, so month 3 day 7 ends in "0307". The
        /// result has eight characters for years from 1000 on.
        /// </summary>
        public static string ConvDate2Hbci(DateTime DatIn)
        {
            try
            {
                return (DatIn.Year.ToString() + DatIn.Month.ToString().PadLeft(2, '0') + DatIn.Day.ToString().PadLeft(2, '0'));
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Every call waits 100 ms. An invalid key waits another 500 ms and records KeyInvalid,
        /// which throws instead of returning false when Error.RaiseError is set.
        /// </summary>
        public bool SetLicenseKey(string Key)
        {
            System.Threading.Thread.Sleep(100);
            if (clsCheckSum.CheckKey(Key))
            {
                return true;
            }
            else
            {
                System.Threading.Thread.Sleep(500);
                Global.Error.SetLastError(ErrCodes.KeyInvalid, "");
                return false;
            }
        }

        /// <summary>
        /// Maps the case-sensitive names used by COM callers to licensed features; any other name,
        /// null included, returns false.
        /// </summary>
        public bool IsAllowed(string funct)
        {
            switch (funct)
            {
                case "Ausland":
                    return Global.IsAllowed(enFunctions.Ausland);
                case "Saldo":
                    return Global.IsAllowed(enFunctions.OnlineSaldo);
                case "Umsatz":
                    return Global.IsAllowed(enFunctions.OnlineUms);
                case "Ueb":
                    return Global.IsAllowed(enFunctions.Ueberweisung);
                case "BasisLas":
                    return Global.IsAllowed(enFunctions.BasisLas);
                case "Cor1Las":
                    return Global.IsAllowed(enFunctions.Cor1Las);
                case "FirmenLas":
                    return Global.IsAllowed(enFunctions.FirmenLas);
                case "SammelLas":
                    return Global.IsAllowed(enFunctions.SammelLastschrift);
                case "SammelUeb":
                    return Global.IsAllowed(enFunctions.SammelUeberweisung);
                default:
                    return false;
            }
        }
    }
}
