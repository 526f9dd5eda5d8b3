/*
 * Declares COM interop types: an interface with one method that passes a BSTR text by reference,
 * and an enum of numbered disk formats.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EvviDex
{
    /// <summary>
    /// With ComImport and TypeIdentifier, the runtime treats this as the same type as any
    /// definition with this GUID.
    /// </summary>
    [ComImport]
    [Guid("EF2F1698-C5A0-4C38-B800-22DDA646B38C")]
    [TypeIdentifier]
    public interface _Fehler
    {
        /// <summary>
        /// This method has no body; calls go to the COM object, and the ref Text may come back
        /// changed.
        /// </summary>
        [DispId(1610809346)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Show([In, Out, Optional, MarshalAs(UnmanagedType.BStr)] ref string Text);
    }

    [Guid("AFA5B432-DA3F-4687-9221-39CA6FF8615D")]
    [TypeIdentifier("f743fff1-320d-48fa-8692-5a21f6cdcf75", "EvviDex.mibelixDiskFormat")]
    public enum mibelixDiskFormat
    {
        /// <summary>
        /// Values cross the COM boundary as plain integers, so their numbers must not change.
        /// </summary>
        HbDFormatUnknown = 0,
        HbDFormatMibelix = 1,
        HbDFormatDataDesign = 2,
        HbDFormatSIZ = 3,
        HbDFormatMibelix_RDH_2 = 4,
        HbDFormatSIZ_RDH_2 = 5,
        HbDFormatSIZ_RDH_10 = 6,
        HbDFormatMibelix_RDH_10 = 7,
        HbDFormatMibelix_RAH_10 = 8,
    }
}
