/*
 * Values are implicit, 0 to 2 in declaration order, so reordering the members changes their
 * numbers.
 */
using System;
using System.Runtime.InteropServices;

#nullable disable
namespace EvviDex;

#nullable enable

[Guid("F497F772-EF03-4985-A4E6-C98B30D702CD")]
[TypeIdentifier("f743fff1-320d-48fa-8692-5a21f6cdcf75", "EvviDex.HbMedium")]
public enum HbMedium
{
  HB_CHIP,
  HB_DISK,
  HB_NONE,
}
