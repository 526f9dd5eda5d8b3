/*
 * Event payload that carries a byte buffer and a length as public fields.
 */
namespace Mibelix.Banco.Hbci.Network
{
    using System;

    public class SocketEventArgs : EventArgs
    {
        public byte[] Buffer;
        public int Length;
    }
}
