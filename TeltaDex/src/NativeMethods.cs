/*
 * Declares the Win32 calls for checking a process token: open the token with OpenProcessToken,
 * read its elevation type with GetTokenInformation, then release the handle with CloseHandle.
 * SetLastError lets callers read the Win32 error code after any call returns false.
 */
using System;
using System.Runtime.InteropServices;

namespace TeltaDex
{
    /// <summary>
    /// Windows token queries used to tell whether a companion process runs elevated.
    /// </summary>
    static class NativeMethods
    {
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool GetTokenInformation(IntPtr tokenHandle, TokenInformationClass tokenInformationClass,
            out TokenElevationType tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
