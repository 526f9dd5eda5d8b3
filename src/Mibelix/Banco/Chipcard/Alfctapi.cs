/*
 * Binds a card-terminal driver library at run time and wraps its CT_init, CT_data and CT_close
 * entry points for the rest of the program. LoadCTAPITreiber must run first: it fills the static
 * delegate fields and hDLL and prepares Global.gSession with terminal and port number 1. Init_CT
 * then opens the terminal, Transmit sends one command and keeps the reply in
 * LetzteAntwort.mibelixApdu, and FreeCTAPITreiber closes the terminal, releases the library and
 * resets shared state. All state is static, so one driver and one terminal session exist at a
 * time.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Mibelix.Banco.Chipcard
{
    public static class Alfctapi
    {
        public delegate int CT_init(ushort ctn,
                                            ushort pn);

        /// <summary>
        /// dad and sad are passed by reference so the driver can write them back, and lr carries
        /// the buffer size in and the reply length out.
        /// </summary>
        public delegate sbyte CT_data(ushort ctn,
                                             ref byte dad,
                                             ref byte sad,
                                             ushort lc,
                                             byte[] cmd,
                                             ref ushort lr,
                                             byte[] rsp);

        public delegate sbyte CT_close(ushort ctn);

        public static CT_init pCT_Init;
        public static CT_close pCT_Close;
        public static CT_data pCT_Data;

        [DllImport("kernel32", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string libraryName);

        [DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hwnd, string procedureName);

        [DllImport("kernel32", EntryPoint = "FreeLibrary")]
        public static extern bool FreeLibrary(IntPtr hwnd);

        /// <summary>
        /// Handle from LoadLibrary, zero after a failed load, or -1 when CTAPITreiber.Laden
        /// accepted the driver; FreeCTAPITreiber checks for -1 before calling FreeLibrary.
        /// </summary>
        public static IntPtr hDLL{ get; set; }

        public static bool LoadCTAPITreiber(String sDriver)
        {
            // sWhere names the current step so the catch block can log where an exception
            // occurred, e.g. "Catch: pCT_Close".
            var sWhere = "Start";
            try
            {
                Global.WriteLog("LoadCTAPITreiber", "Load", sDriver, true);
                // LoadLibrary returns 0 on failure; the handle is kept so FreeCTAPITreiber can
                // release the same library.
                // A driver that no native load serves here (no kernel32, no vendor DLL) may be the managed
                // stand-in of stubs/CardReader: it hands over its functions itself (hDLL -1).
                hDLL = CTAPITreiber.Laden(sDriver) ? (IntPtr)(-1) : LoadLibrary(sDriver); //Loads the DLL file
                if (hDLL != IntPtr.Zero)
                {
                    sWhere = "pCT_Init";
                    // With hDLL at -1 the export lookups are skipped and the three delegate fields
                    // are used as they stand.
                    if (hDLL != (IntPtr)(-1)) {
                    var IpFuncInit = GetProcAddress(hDLL, "CT_init");
                    // GetDelegateForFunctionPointer throws on a zero pointer, so a missing export
                    // ends in the catch block with sWhere naming the step.
                    pCT_Init = (CT_init)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer((IntPtr)IpFuncInit, typeof(CT_init));
                    if (pCT_Init == null)
                    {
                        Global.WriteLog("LoadCTAPITreiber", "pCT_Init", "Not Found", true); return false;
                    }
                    sWhere = "pCT_Close";
                    var IpFuncClose = GetProcAddress(hDLL, "CT_close");
                    pCT_Close = (CT_close)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer((IntPtr)IpFuncClose, typeof(CT_close));
                    if (pCT_Close == null)
                    {
                        Global.WriteLog("LoadCTAPITreiber", "pCT_Close", "Not Found", true); return false;
                    }
                    sWhere = "pCT_Data";
                    var IpFuncData = GetProcAddress(hDLL, "CT_data");
                    pCT_Data = (CT_data)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer((IntPtr)IpFuncData, typeof(CT_data));
                    if (pCT_Data == null)
                    {
                        Global.WriteLog("LoadCTAPITreiber", "pCT_Data", "Not Found", true); return false;
                    }
                    }
                    sWhere = "Session";
                    // An existing session is kept and only ctn and com are overwritten; Init_CT
                    // later passes both to CT_init.
                    if (Global.gSession == null)
                        Global.gSession = new MibelixSession();
                    Global.gSession.ctn = 1;
                    Global.gSession.com = 1;
                    Global.WriteLog("LoadCTAPITreiber", "End", "OK", true);
                }
                else
                {
                    Global.WriteLog("LoadCTAPITreiber", "hDLL", "Not Found", true); return false;

                }
            }
            catch (Exception e)
            {
                Global.WriteLog("LoadCTAPITreiber", "Catch: " + sWhere, e.Message, true); return false;

            }
            return true;

        }

        /// <summary>
        /// The terminal is closed through the driver before the library is freed, since pCT_Close
        /// would otherwise point into unloaded code.
        /// </summary>
        public static void FreeCTAPITreiber()
        {
            Close_CT();
            if (hDLL != (IntPtr)(-1)) FreeLibrary(hDLL);
            Globals.ResetGlobals();
        }


        /// <summary>
        /// Needs a loaded driver and a session; any exception, such as a null delegate, yields
        /// false. Only return code 0 marks the terminal open, which Close_CT later checks.
        /// </summary>
        public static bool Init_CT()
        {

            try
            {
                var rc = pCT_Init((ushort)Global.gSession.ctn, (ushort)Global.gSession.com);
                if (rc == 0)
                {
                    Global.gSession.IsCT_Open = true;
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns 1 when there is no session or CT_close returned 0, resetting globals in the
        /// latter case; returns 0 when the close fails, the terminal was not open, or an exception
        /// occurred.
        /// </summary>
        public static int Close_CT()
        {
            try
            {
                if (Global.gSession == null)
                    return 1;
                else if (Global.gSession.IsCT_Open)
                {
                    if (pCT_Close((ushort)Global.gSession.ctn) == 0)
                    {
                        Globals.ResetGlobals();
                        return 1;
                    }
                    else
                        return 0;
                }
            }
            catch { }
            return 0;

        }

        public static bool Transmit(byte dad, byte sad, byte[] Command, bool bCheckResponse = true, bool bVerbose = true)
        {
            // Replies longer than 512 bytes cannot be received; uiRespLen starts at 512 and holds
            // the actual reply length after pCT_Data.
            byte[] baRecieveBuff = new byte[512];
            ushort uiCmdLen = (ushort)Command.Length;
            ushort uiRespLen = (ushort)baRecieveBuff.Length;

            System.Text.StringBuilder strBuf = new StringBuilder();
            //Send request to CardTerminal

            //lr is used both for input and output. For input specify the size of responsebuffer. On exit lr will contain length of response.
            var rc = pCT_Data((ushort)Global.gSession.ctn, ref dad, ref sad, uiCmdLen, Command, ref uiRespLen, baRecieveBuff);
            if (rc != 0)
            {
                if (bVerbose)
                {
                    // The error text is looked up only when verbose, so a silent failure leaves
                    // the error fields as they were.
                    MibelixError.RetrieveCTAPIErrorText(rc);
                    foreach (byte b in Command)
                    {
                        // Each command byte becomes two hex digits plus a space, e.g. bytes 0x00
                        // 0xA4 log as "00 A4 ".
                        strBuf.Append(b.ToString("X2"));
                        strBuf.Append(" ");
                    }
                    Global.WriteLog("CT-API Transmit", "rc != OK", strBuf.ToString(), true);
                }
                return false;
            }
            else
            {
                // Only the bytes the driver reported are copied, e.g. a 2-byte status reply gives
                // a 2-byte array.
                byte[] baTemp = new byte[(int)uiRespLen];
                Array.Copy(baRecieveBuff, baTemp, (int)uiRespLen);
                // Every successful pCT_Data call replaces the stored reply, even when the status
                // check below fails.
                LetzteAntwort.mibelixApdu = new MIBELIXResponse(baTemp);
                if (bCheckResponse && !MibelixError.CheckResponse(LetzteAntwort.mibelixApdu))
                {
                    //SW1 SW2 <> 9000
                    if (bVerbose)
                    {
                        foreach (byte b in Command)
                        {
                            strBuf.Append(b.ToString("X2"));
                            strBuf.Append(" ");
                        }
                        strBuf.Append(" < response = ");
                        strBuf.Append(LetzteAntwort.mibelixApdu.SW1.ToString("X2"));
                        strBuf.Append(" ");
                        strBuf.Append(LetzteAntwort.mibelixApdu.SW2.ToString("X2"));
                        Global.WriteLog("CT-API Transmit", "Bad response", strBuf.ToString(), true);
                    }
                    return false;
                }
                // The error fields are cleared only when both the driver call and the status check
                // succeed.
                MibelixError.giErrorcode = 0;
                MibelixError.gsErrorText = "";
                return true;
            }
        }
    }
}
