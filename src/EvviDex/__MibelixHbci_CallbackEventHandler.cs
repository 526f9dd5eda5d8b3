/*
 * Callback delegate passing two integers and BSTR text by reference.
 */
namespace EvviDex
{
    using System.Runtime.InteropServices;

    public delegate void __MibelixHbci_CallbackEventHandler(ref int Art, ref int iVal, [MarshalAs(UnmanagedType.BStr)] ref string Text);
}
