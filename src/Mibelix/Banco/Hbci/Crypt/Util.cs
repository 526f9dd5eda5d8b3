/*
 * Produces lowercase hexadecimal SHA-1 digests. A string is first encoded as UTF-8, then hashed,
 * and each byte of the 20-byte digest is written as two hex digits, giving a 40-character string.
 */
using System.Text;
using System.Security.Cryptography;

namespace Mibelix.Banco.Hbci.Crypt
{
    public class Util
    {
        public static string HexToString(byte[] buf)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buf)
            {
                // The "x2" format always writes two lowercase digits, so byte 0x0A becomes "0a"
                // and the output is twice as long as the input.
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        public static string Sha1HashHex(string pass)
        {
            byte[] bHash = Sha1HashBytes(pass);
            return HexToString(bHash);
        }

        public static byte[] Sha1HashBytes(string pass)
        {
            byte[] bData = System.Text.Encoding.UTF8.GetBytes(pass);
            return Sha1HashBytes(bData);
        }

        public static byte[] Sha1HashBytes(byte[] pass)
        {
            using (SHA1Managed sha1 = new SHA1Managed())
            {
                return sha1.ComputeHash(pass);
            }
        }
    }
}
