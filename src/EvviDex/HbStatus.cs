/*
 * Embedded COM enum of send states with contiguous explicit values, from HbUnsend = 0 to HbSuccess
 * = 4.
 */
using System;
using System.Runtime.InteropServices;

#nullable disable
namespace EvviDex;

#nullable enable

[Guid("5C16F43A-8612-45A0-BD08-9190FD2FB345")]
[TypeIdentifier("f743fff1-320d-48fa-8692-5a21f6cdcf75", "EvviDex.HbStatus")]
public enum HbStatus
{
  HbUnsend = 0,
  HbSent = 1,
  HbWarning = 2,
  HbError = 3,
  HbSuccess = 4,
}
