/*
 * Palette choices that SeriesHandler maps to a colour and a grey-scale partner.
 */
namespace Mibelix.Banco.Charts.Enums
{
    public enum EnumSeriesColors
    {
        Orange = 0,
        Green = 1,
        Red = 2,
        Blue = 3,
        Purple = 4,
        Gray = 5,
        Yellow = 6
    }
}
