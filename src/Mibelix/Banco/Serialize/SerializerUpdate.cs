/*
 * Applies upgrades to loaded user, all-users and colour objects by stored version number; ref
 * parameters let a step replace them.
 */
namespace Mibelix.Banco.Serialize
{
    public static class SerializerUpdate
    {
        // swich the version nr
        public static void UpdateSerializer(ref AllUsers mibelixAllUsers, ref CurrentUser mibelixCurUser, ref MibelixColors mibelixColors)
        {
            // Only 800 is handled; any other number leaves all three objects as they are.
            switch (mibelixCurUser.Version.Nummer)
            {
                case 800:
                    Update_800(ref mibelixAllUsers, ref mibelixCurUser, ref mibelixColors);
                    break;

            }
        }


        private static void Update_800(ref AllUsers mibelixAllUsers, ref CurrentUser mibelixCurUser, ref MibelixColors mibelixColors)
        {
            
        }
    }
}
