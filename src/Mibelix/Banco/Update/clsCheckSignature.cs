/*
 * Decides whether a downloaded file may be run. The file must exist, pass Windows Authenticode
 * verification through WinVerifyTrust, and carry a signer certificate whose subject and issuer
 * match fixed names. Check warns the user in a message box on every failed check except a missing
 * file, and it returns false when any step throws.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Mibelix.Banco.Update
{
    static class clsCheckSignature
    {
        private static readonly Guid ActionGenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        private static bool HasValidAuthenticode(string file)
        {
            int p = IntPtr.Size;
            // Builds a WINTRUST_DATA block by hand. cbStruct sits at 0, dwUIChoice at 3p and
            // dwUnionChoice at 3p+8, and the file-info pointer sits at 3p+12 rounded up to a
            // pointer boundary. For p = 8 this gives oFile 40, oState 48, oHandle 56 and size 88;
            // for p = 4 it gives 24, 28, 32 and 52.
            int oFile = (3 * p + 12 + p - 1) / p * p;
            int oState = oFile + p;
            int oHandle = (oState + 4 + p - 1) / p * p;
            int size = oHandle + 3 * p + 8;

            IntPtr path = Marshal.StringToHGlobalUni(file);
            // fileInfo holds four pointer-sized slots: its own size at 0 and the path pointer at
            // p, with the rest left zero.
            IntPtr fileInfo = Marshal.AllocHGlobal(4 * p);
            IntPtr data = Marshal.AllocHGlobal(size);
            try
            {
                // Zero-filling first leaves every field not written below at zero, including the
                // revocation flags and the state action.
                for (int i = 0; i < 4 * p; i++) Marshal.WriteByte(fileInfo, i, 0);
                for (int i = 0; i < size; i++) Marshal.WriteByte(data, i, 0);
                Marshal.WriteInt32(fileInfo, 0, 4 * p);
                Marshal.WriteIntPtr(fileInfo, p, path);
                Marshal.WriteInt32(data, 0, size);
                Marshal.WriteInt32(data, 3 * p, 2);      // WTD_UI_NONE
                Marshal.WriteInt32(data, 3 * p + 8, 1);  // WTD_CHOICE_FILE
                Marshal.WriteIntPtr(data, oFile, fileInfo);
                // A window handle of -1 asks for no UI interaction, and only a return of 0 counts
                // as valid.
                // Without wintrust.dll (not Windows) the stand-in answers: no valid signature.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT) return WinTrust.WinVerifyTrust(new IntPtr(-1), ActionGenericVerifyV2, data) == 0;
                return WinVerifyTrust(new IntPtr(-1), ActionGenericVerifyV2, data) == 0;
            }
            finally
            {
                // The three buffers are freed whatever WinVerifyTrust returns or throws; none of
                // them is kept after the call.
                Marshal.FreeHGlobal(data);
                Marshal.FreeHGlobal(fileInfo);
                Marshal.FreeHGlobal(path);
            }
        }

        public static bool Check(string file)
        {
            ProcessStartInfo info = new ProcessStartInfo(file);
            info.UseShellExecute = true;
            info.Verb = "runas";

            // A missing file returns false without showing any message.
            if (!System.IO.File.Exists(file)) return false;


            try
            {
                // For a signed executable this yields the signer's certificate, whose subject and
                // issuer are matched below.
                X509Certificate cert = X509Certificate.CreateFromCertFile(file);
                string subject = cert.Subject;
                string issuer = cert.Issuer;
                string keyAlgorithm = cert.GetKeyAlgorithm();

                // All three conditions must hold: Authenticode passes, the subject contains the
                // fixed name string, and the issuer names one of the two accepted certificate
                // authorities.
                if (HasValidAuthenticode(file) && subject.Contains("CN=Beispiel GmbH, O=Beispiel GmbH, L=Musterstadt")  && (issuer.Contains("CN=thawte SHA256 Code Signing") || issuer.Contains("CN=DigiCert")))
                {
                    return true;

                }
                else
                {
                    // The subject that was found is appended so the user can see which signer the
                    // file actually carries.
                    MessageBox.Show("Die Datei\n" + file + "\nhat keine gültige Signatur der Beispiel GmbH!" + System.Environment.NewLine + subject
                        , "Warnung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

            }
            catch (System.Exception er)
            {
                MessageBox.Show("Fehler bei Signatur-Prüfung der Datei\n" + file + "\n\n" + er.ToString()
                        , "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return false;

            }

        }
    }
}
