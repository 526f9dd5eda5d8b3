/*
 * Declares a COM interface imported with ComImport, so calls go to an existing COM object and each
 * member is bound by its DispId. Each string crosses as a BSTR. The Set methods each take a
 * request id by reference and return an int. The Result methods take an id by value and return a
 * bool.
 */
namespace EvviDex
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid must equal the interface's IID in the COM server, or casting a COM object to this
    /// interface fails.
    /// </summary>
    [ComImport, Guid("CA663DB3-7B4D-4FB4-B006-7647424E81A5")]
    public interface _clsDepot
    {
        /// <summary>
        /// Getter and setter share one DispId, as a COM property get/put pair does, and the string
        /// is marshaled as a BSTR both ways.
        /// </summary>
        [DispId(0x40030001)]
        string AuftragsID { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40030001)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40030001)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x40030002)]
        string Ordernummer { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40030002)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40030002)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x40030003)]
        int Status { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40030003)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x40030003)] [param: In] set; }

        /// <summary>
        /// Read-only, and the result is marshaled as a COM interface pointer typed from the
        /// RenneDor namespace.
        /// </summary>
        [DispId(0x68030001)]
        RenneDor.clsAuftragsDaten Daten { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x68030001)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x68030000)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x68030000)] get; }

        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030004)]
        bool ResultWPD([In] int id);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030005)]
        bool ResultWPO([In] int id);
        /// <summary>
        /// Because RequestId and the strings are by reference and In/Out, the callee can write new
        /// values back into the caller's variables; UnterKonto is marked optional.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030007)]
        int SetWPD(ref int RequestId, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string KontoNummer, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string BLZ, [In, Out, Optional, DefaultParameterValue(""), MarshalAs(UnmanagedType.BStr)] ref string UnterKonto);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030008)]
        int SetWPO(ref int RequestId, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string MT502);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x60030009)]
        int SetWPK(ref int RequestId, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string WKN);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000A)]
        int SetWPR(ref int RequestId, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string SuchText);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000B)]
        int SetWPS(ref int RequestId);
        /// <summary>
        /// Art alone is passed by value and in only, while RequestId and WKN can be written back.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000C)]
        int SetWSD(ref int RequestId, [In] int Art, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string WKN);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000D)]
        int SetOAN(ref int RequestId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x6003000E)]
        int SetWSO(ref int RequestId);
    }
}
