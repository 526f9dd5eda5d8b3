/*
 * Event payload that hands an exception to event subscribers through a settable property.
 */
using System;

namespace Mibelix.Banco.Hbci
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }
}
