/*
 * Enums for querying token elevation, using the Win32 numbering for these values.
 */
using Caliburn.Micro;
using System.Security.Principal;
using TeltaDex.Interface;

namespace TeltaDex
{
    enum TokenInformationClass
    {
        TokenElevationType = 18
    }

    enum TokenElevationType //用來表示 Token(權限)屬於哪一種類別
    {
        Default = 1,
        /// <summary>
        /// Full and Limited follow Default, taking the values 2 and 3.
        /// </summary>
        Full,
        Limited
    }
}
