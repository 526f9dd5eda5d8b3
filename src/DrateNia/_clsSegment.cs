/*
 * Declares a COM-imported interface for reading a segment's fields. Kennung is read and written as
 * a BSTR property, and element values are fetched either by position through the indexer or by
 * name through the get_ accessors. Every member is forwarded to the COM object by its DispId.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#nullable disable
namespace DrateNia;

#nullable enable

[Guid("D45FCBAE-B745-4106-BDF0-53D3F4B534B5")]
[TypeIdentifier]
[ComImport]
public interface _clsSegment
{
  [DispId(1073938432)]
  string Kennung { [MethodImpl(MethodImplOptions.InternalCall), DispId(1073938432)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(1073938432)] [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

  /// <summary>
  /// IndexerName makes this indexer appear to COM callers as the property Element; SubNr and
  /// ToSubNr are optional and OhneEntwertung defaults to false.
  /// </summary>
  [IndexerName("Element")]
  [DispId(1745027077)]
  string this[[In] int Nr, [In] [Optional] int SubNr, [In] [Optional] int ToSubNr, [In] bool OhneEntwertung = false] { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(1745027077)] [return: MarshalAs(UnmanagedType.BStr)] get; }

  [MethodImpl(MethodImplOptions.InternalCall)]
  [SpecialName]
  [DispId(1745027074)]
  [return: MarshalAs(UnmanagedType.BStr)]
  string get_Value(
    [In, Out, MarshalAs(UnmanagedType.BStr)] ref string ElementName,
    [In, Out] [Optional] [MarshalAs(UnmanagedType.BStr)] ref string SubElementName);

  /// <summary>
  /// Like get_Value, but it also takes the optional ElementNr and SubElementNr, which are passed by
  /// reference like the names.
  /// </summary>
  [MethodImpl(MethodImplOptions.InternalCall)]
  [SpecialName]
  [DispId(1745027073)]
  [return: MarshalAs(UnmanagedType.BStr)]
  string get_ValueMulti(
    [In, Out, MarshalAs(UnmanagedType.BStr)] ref string ElementName,
    [In, Out, Optional, MarshalAs(UnmanagedType.BStr)] ref string SubElementName,
    [In, Out] [Optional] ref int ElementNr,
    [In, Out] [Optional] ref int SubElementNr);

  [MethodImpl(MethodImplOptions.InternalCall)]
  [SpecialName]
  [DispId(1745027072)]
  [return: MarshalAs(UnmanagedType.BStr)]
  string get_ValueBinary(
    [In, Out, MarshalAs(UnmanagedType.BStr)] ref string ElementName,
    [In, Out] [Optional] [MarshalAs(UnmanagedType.BStr)] ref string SubElementName);
}
