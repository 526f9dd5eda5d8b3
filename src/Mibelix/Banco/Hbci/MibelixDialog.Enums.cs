/*
 * Enumerates the connection states of a dialog and the kinds of dialog, with an explicit integer
 * value for each member.
 */
namespace Mibelix.Banco.Hbci
{
    public enum MibelixDialogStatus
    {
        Disconnect = 0,
        Connect = 1,
        Sent = 2,
        Error = 3,
        Success = 4,
        Ok = 5,
    }

    public enum MibelixDialogTyp
    {
        None = 0,
        Anonym = 1,
        Standard = 2,
        TAN = 3,
        Sync = 4,
    }
}
