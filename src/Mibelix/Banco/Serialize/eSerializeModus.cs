/*
 * Names which stored parts to serialize: current user, all users, or all.
 */
namespace Mibelix.Banco.Serialize
{
    public enum eSerializeModus
    {
        CurUser,
        AllUsers,
        All
    }
}
