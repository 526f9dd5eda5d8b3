/*
 * Image file formats that saveToFile and saveToFileWithDPI take.
 */
namespace Mibelix.Banco.Charts.Enums
{
    public enum EnumImageFormats
    {
        Bmp = 0,
        Jpeg = 1,
        Png = 2,
        Gif = 3
    };
}
