/*
 * Lists chart styles numbered 0 to 29 without gaps, and Nothing comes last at 29. The explicit
 * numbers fix each member's integer value, so reordering members does not change them.
 */
namespace Mibelix.Banco.Charts.Enums
{
    public enum EnumChartStyles
    {
        /// <summary>
        /// The Saeule and Balken groups each run through eight combinations: 2D or 3D, with or
        /// without Zylinder, and with or without Gestapelt.
        /// </summary>
        Saeule2D = 0,
        Saeule2DGestapelt = 1,
        Saeule3D = 2,
        Saeule3DGestapelt = 3,
        Saeule2DZylinder = 4,
        Saeule2DZylinderGestapelt = 5,
        Saeule3DZylinder = 6,
        Saeule3DZylinderGestapelt = 7,
        Balken2D = 8,
        Balken2DGestapelt = 9,
        Balken3D = 10,
        Balken3DGestapelt = 11,
        Balken2DZylinder = 12,
        Balken2DZylinderGestapelt = 13,
        Balken3DZylinder = 14,
        Balken3DZylinderGestapelt = 15,
        Linie2D = 16,
        Linie2DWelle = 17,
        Linie2DTreppe = 18,
        Linie3D = 19,
        Linie3DWelle = 20,
        Linie3DTreppe = 21,
        Flaeche2D = 22,
        Flaeche2DGestapelt = 23,
        Flaeche2DWelle = 24,
        Flaeche3D = 25,
        Flaeche3DGestapelt = 26,
        Flaeche3DWelle = 27,
        TorteExplodierenderKreis = 28,
        Nothing = 29
    }
}
