namespace IWshRuntimeLibrary
{
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Local COM interop type of the Windows Script Host shell, written like IWshShortcut. Member
    /// order must match the COM interface's vtable and DispIds.
    /// </summary>
    [TypeIdentifier, ComImport, Guid("F935DC21-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShell
    {
        /// <summary>
        /// Fills the vtable slots of SpecialFolders, Environment, Run and Popup.
        /// </summary>
        [SpecialName]
        void _VtblGap1_4();
        [DispId(0x3ea), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }
}
