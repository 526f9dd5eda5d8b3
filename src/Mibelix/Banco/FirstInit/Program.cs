/*
 * Reads a BLZ value from the Setup section of BanCoInit.ini in the fixed data folder and, if it
 * passes validation, regenerates the Banco8.dat file there from it. ReadIni stores the accepted
 * value in a static field and then calls MakeVersion, which reads that field, so the order
 * matters. Each step and every rejection reason is written through Log. Exceptions are logged
 * rather than rethrown, so the program ends quietly either way.
 */
using System;
using Mibelix.Banco.Comm;
using Mibelix.Banco.Option;
using Mibelix.Banco.Procs;

namespace Mibelix.Banco.FirstInit
{
    static class Program
    {
        #region Variables
        private static string mBLZ = "";
        #endregion

        [STAThread]
        static void Main()
        {
            ReadIni();
        }

        private static void ReadIni()
        {
            try
            {
                string p;
                string d;

                string pData = MibelixOption.Paths.Root;
                string PathData = MibelixOption.Paths.FixData;

                // An empty line first separates this run from earlier ones in the appended log.
                Log.DoLog("");
                Log.DoLog("START - Main");

                p = PathData + "BanCoInit.ini";
                Log.DoLog("INI-Datei: " + p);
                if (System.IO.File.Exists(p))
                {
                    Log.DoLog("INI-Datei gefunden");
                    
                    d = clsINIFile.ReadIniValue(p, "Setup", "BLZ");
                    Log.DoLog("BLZ=" + d);
                    if (d.Length == 8)
                    {
                        if (MibelixProcs.IsNumeric(d))
                        {
                            // Accepts 1 to 99999998: "00000000" passes the length and numeric
                            // checks but fails here as zero, and "99999999" fails the strict upper
                            // bound.
                            if (MibelixProcs.StringToDouble(d) < 99999999 && MibelixProcs.StringToDouble(d) > 0)
                            {
                                mBLZ = d;
                                MakeVersion();
                            }
                            else
                                Log.DoLog("keine Anpassung");
                        }
                        else
                            Log.DoLog("nicht nummerisch");
                    }
                    else
                        Log.DoLog("nicht 8-stellig");
                }
                else
                    Log.DoLog("INI-Datei nicht vorhanden");
            }
            catch (Exception ex)
            {
                Log.DoLog(ex.ToString());
            }
        }

        private static void MakeVersion()
        {
            try
            {
                Log.DoLog("MakeVersion - Start");

                Log.DoLog("Lizenzdatei anpassen");
                GardaRia xy = new GardaRia(true);
                string xName = MibelixOption.Paths.FixData + "Banco8.dat";
                Log.DoLog("Lizenzdatei: " + xName);
                // Any existing file is deleted before NewFile writes the new one with the stored
                // BLZ.
                if (System.IO.File.Exists(xName))
                {
                    Log.DoLog("Alte Lizenzdatei löschen");
                    System.IO.File.Delete(xName);
                }
                Log.DoLog("Neue Lizenzdatei erzeugen");
                xy.NewFile(xName, mBLZ, "Beispiel GmbH, Musterstadt");
                xy = null;
            }
            catch (Exception ex)
            {
                Log.DoLog(ex.ToString());
            }
        }
    }
}
