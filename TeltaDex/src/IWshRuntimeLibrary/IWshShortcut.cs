/*
 * Declares a COM interop view of the shell shortcut object. It exposes the full name, icon
 * location, target path and working directory as BSTR-marshaled properties, plus Save, each bound
 * to its dispatch ID. The _VtblGap methods reserve the vtable slots of members this interface
 * leaves out, so each declared member stays at its correct position.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// TypeIdentifier together with the Guid lets this local declaration stand for the COM
    /// interface with the same identity.
    /// </summary>
    [TypeIdentifier, ComImport, DefaultMember("FullName"), Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        [SpecialName]
        void _VtblGap1_6();
        [DispId(0x3eb)]
        string IconLocation { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3eb)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3eb)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        [SpecialName]
        void _VtblGap2_1();
        [DispId(0x3ed)]
        string TargetPath { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ed)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        [SpecialName]
        void _VtblGap3_2();
        [DispId(0x3ef)]
        string WorkingDirectory { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ef)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3ef)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        [SpecialName]
        void _VtblGap4_1();
        [DispId(0x7d1), MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}
