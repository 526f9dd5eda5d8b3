// Stand-in for wintrust.dll's WinVerifyTrust (Authenticode check, Windows only), used by 020 clsCheckSignature
// where the DLL does not exist: it refuses every file (TRUST_E_NOSIGNATURE), so no downloaded installer is started.
using System;

namespace Mibelix.Banco.Update
{
    static class WinTrust
    {
        public const int TRUST_E_NOSIGNATURE = unchecked((int)0x800B0100);

        public static int WinVerifyTrust(IntPtr hwnd, Guid pgActionID, IntPtr pWVTData)
        {
            return TRUST_E_NOSIGNATURE;
        }
    }
}
