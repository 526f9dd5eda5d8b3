/*
 * Declares a COM-imported interface with no logic of its own: each call is dispatched to the
 * underlying COM object by the DispId shown, and strings are marshalled as BSTRs. GetValue picks a
 * setting through an enBPDValues member, and the TAN procedure members return clsTANVerfahren
 * objects by Index or by Number, with TANVerfahrenCount giving their count.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#nullable disable
namespace DrateNia;

#nullable enable

[Guid("C848ACB2-CCE0-4907-8FD5-412BA55B0662")]
[TypeIdentifier]
[ComImport]
public interface _clsBPD
{
  [MethodImpl(MethodImplOptions.InternalCall)]
  [DispId(1610809348)]
  [return: MarshalAs(UnmanagedType.BStr)]
  string GetValue(
    [In, Out] ref enBPDValues Value,
    [In] [Optional] [DefaultParameterValue("")] [MarshalAs(UnmanagedType.BStr)] string BLZ,
    [In] [Optional] [DefaultParameterValue(0)] int HBCIVersion,
    [In] [Out] [Optional] [MarshalAs(UnmanagedType.BStr)] ref string Kennung);

  [MethodImpl(MethodImplOptions.InternalCall)]
  [DispId(1610809351)]
  bool GVAllowed([In, Out, MarshalAs(UnmanagedType.BStr)] ref string GV);

  [MethodImpl(MethodImplOptions.InternalCall)]
  [DispId(1610809361)]
  [return: MarshalAs(UnmanagedType.Interface)]
  clsTANVerfahren TANVerfahren([In] int Index);

  [MethodImpl(MethodImplOptions.InternalCall)]
  [DispId(1610809362)]
  int TANVerfahrenCount();

  [MethodImpl(MethodImplOptions.InternalCall)]
  [DispId(1610809363)]
  [return: MarshalAs(UnmanagedType.Interface)]
  clsTANVerfahren TANVerfByNumber([In, MarshalAs(UnmanagedType.BStr)] string Number);
}
