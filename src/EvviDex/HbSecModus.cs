/*
 * Embedded COM enum of security modes with explicit values. The numbering is not contiguous: 12 to
 * 19, 23 to 29, 31 to 39 and 41 to 99 are unused.
 */
using System;
using System.Runtime.InteropServices;

#nullable disable
namespace EvviDex;

#nullable enable

[TypeIdentifier("f743fff1-320d-48fa-8692-5a21f6cdcf75", "EvviDex.HbSecModus")]
[Guid("63AF07A2-8411-488B-9432-FE6929C4FF5B")]
public enum HbSecModus
{
  HB_RDH = 0,
  HB_DDV = 1,
  HB_HBCI_PIN_TAN = 2,
  HB_FINTS_PIN_TAN = 3,
  HB_BTX_PIN_TAN = 4,
  HB_RDH_3 = 5,
  HB_RDH_5 = 6,
  HB_RDH_2 = 7,
  HB_RDH_7 = 8,
  HB_RDH_9 = 9,
  HB_OFFLINE = 10, // 0x0000000A
  HB_RDH_10 = 11, // 0x0000000B
  HB_RAH_7 = 20, // 0x00000014
  HB_RAH_9 = 21, // 0x00000015
  HB_RAH_10 = 22, // 0x00000016
  HB_EBICS = 30, // 0x0000001E
  HB_PAYPAL = 40, // 0x00000028
  HB_SSC_DKB = 100, // 0x00000064
}
