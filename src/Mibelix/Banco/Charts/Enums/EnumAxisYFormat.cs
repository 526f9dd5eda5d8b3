/*
 * Selects whether the Y axis shows currency or percentage values.
 */
namespace Mibelix.Banco.Charts.Enums
{
    public enum EnumAxisYFormat
    {
        Currency = 0,
        Percent = 1
    }
}
