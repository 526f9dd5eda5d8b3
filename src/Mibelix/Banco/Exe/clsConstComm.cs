using Mibelix.Banco.Comm;

namespace Mibelix.Banco.Exe
{
    /// <summary>
    /// Schwellen des Registrierungsstatus (Global.Comm.User.State).
    /// </summary>
    public static class clsConstComm
    {
        public static class clsState
        {
            /// <summary>Ab hier hat sich der Benutzer beim Server angemeldet (Test oder mehr).</summary>
            public const gardaRiaState LOGIN = gardaRiaState.TestStarted;
        }
    }
}
