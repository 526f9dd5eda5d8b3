/*
 * Marks data as percentage or currency, as setDataType takes it.
 */
namespace Mibelix.Banco.Charts.Enums
{
    public enum EnumDataType
    {
        Percent = 0,
        Currency = 1
    }
}
