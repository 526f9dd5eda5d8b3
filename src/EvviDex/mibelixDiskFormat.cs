/*
 * Enumeration with a Guid for COM type libraries. Members are listed out of numeric order, so only
 * the assigned values 0 to 8 matter.
 */
namespace EvviDex
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("AFA5B432-DA3F-4687-9221-39CA6FF8615D")]
    public enum mibelixDiskFormat
    {
        HbDFormatMibelix = 1,
        HbDFormatMibelix_RAH_10 = 8,
        HbDFormatMibelix_RDH_10 = 7,
        HbDFormatMibelix_RDH_2 = 4,
        HbDFormatDataDesign = 2,
        HbDFormatSIZ = 3,
        HbDFormatSIZ_RDH_10 = 6,
        HbDFormatSIZ_RDH_2 = 5,
        HbDFormatUnknown = 0
    }
}
