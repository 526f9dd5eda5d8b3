/*
 * Declares a COM-imported interface whose two methods are dispatched by DispId to the COM object.
 * Every argument is an in/out reference, so the callee may change KontoID, Waehrung, id, edit,
 * mt502 or the Db object, which it receives as IDispatch. WriteToDatabase returns an int and
 * WriteOrderToDatabase returns a bool.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#nullable disable
namespace RenneDor;

#nullable enable

[Guid("3FDE255C-5115-43CE-BD8E-D51C2E53CDE1")]
[DefaultMember("Item")]
[TypeIdentifier]
[ComImport]
public interface _clsDepot
{
  [MethodImpl(MethodImplOptions.InternalCall)]
  [DispId(1610809350)]
  int WriteToDatabase(
    [In, Out] ref int KontoID,
    [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Db);

  [MethodImpl(MethodImplOptions.InternalCall)]
  [DispId(1610809355)]
  bool WriteOrderToDatabase(
    [In, Out] ref int KontoID,
    [In, Out, MarshalAs(UnmanagedType.BStr)] ref string Waehrung,
    [In, Out] ref int id,
    [In, Out] ref bool edit,
    [In, Out, MarshalAs(UnmanagedType.BStr)] ref string mt502,
    [In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object Db);
}
