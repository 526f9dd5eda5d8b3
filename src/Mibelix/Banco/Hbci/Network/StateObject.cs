/*
 * Bundles an HttpWebRequest with the byte array to be posted through it.
 */
namespace Mibelix.Banco.Hbci.Network
{
    using System.Net;

    public class StateObject
    {
        public HttpWebRequest HttpWebRequest
        {
            get;
            set;
        }

        public byte[] PostData
        {
            set;
            get;
        }
    }
}
