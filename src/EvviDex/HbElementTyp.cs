/*
 * Embedded COM enum of element kinds with explicit values that have gaps: 0 to 5 form one group,
 * then come 100, 101, 110, 111, 120, 130, 131, 140 and 150. An integer that falls in a gap has no
 * name here.
 */
using System;
using System.Runtime.InteropServices;

#nullable disable
namespace EvviDex;

#nullable enable

[Guid("B5F618C5-C86B-4E70-935C-4BFEC3B3FEA7")]
[TypeIdentifier("f743fff1-320d-48fa-8692-5a21f6cdcf75", "EvviDex.HbElementTyp")]
public enum HbElementTyp
{
  HbElementUnbekannt = 0,
  HbElementKIKBank = 1,
  HbElementKundenID = 2,
  HbElementKundenSystemID = 3,
  HbElementBenutzerkennung = 4,
  HbElementPIN = 5,
  HbElementKonto = 100,
  HbElementBLZ = 101,
  HbElementEmpfKonto = 110,
  HbElementEmpfBLZ = 111,
  HbElementEmpfName = 120,
  HbElementBetrag = 130,
  HbElementWaehrung = 131,
  HbElementTextSchl = 140,
  HbElementVWZ = 150,
}
