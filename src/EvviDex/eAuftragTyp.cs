/*
 * Enumeration with explicit values 0 to 5 and 0x63, whose numbers cross COM unchanged.
 */
namespace EvviDex
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("5C5F53B3-003C-4EA9-891A-F03B19350379")]
    public enum eAuftragTyp
    {
        aufAbhol = 2,
        aufAdmin = 5,
        aufDlgIE = 0,
        aufHKTAN = 3,
        aufSkipTAN = 0x63,
        aufTANP1 = 4,
        aufTrans = 1
    }
}
