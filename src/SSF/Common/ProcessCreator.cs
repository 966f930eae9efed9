/*
 * Declares Win32 interop types for access tokens, security attributes, process and thread handles
 * and process startup settings, with field order laid out as the native structures expect. Only
 * enums and plain structs are declared, with no methods, and the native calls that would fill or
 * read them are declared elsewhere. Struct fields keep C#'s default sequential layout, so
 * reordering or removing any field changes what native code reads.
 */
using System;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Numbering starts at 1, so TokenImpersonation is 2.
    /// </summary>
    internal enum TOKEN_TYPE
    {
        TokenPrimary = 1,
        TokenImpersonation
    }

    internal struct SECURITY_ATTRIBUTES
    {
        public uint nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    internal struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }

    /// <summary>
    /// Numbering starts at 0, so SecurityDelegation is 3.
    /// </summary>
    internal enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation,
    }

    public struct SID_AND_ATTRIBUTES
    {
        internal IntPtr Sid;
        internal int Attributes;
    }

    public struct TOKEN_USER
    {
        public SID_AND_ATTRIBUTES User;
    }

    /// <summary>
    /// Per the Win32 convention, cb must be set to the size of this struct before it is passed to
    /// native code.
    /// </summary>
    public struct STARTUPINFO
    {
        public uint cb;
        public string lpReserved;
        public string lpDesktop;
        public string lpTitle;
        public uint dwX;
        public uint dwY;
        public uint dwXSize;
        public uint dwYSize;
        public uint dwXCountChars;
        public uint dwYCountChars;
        public uint dwFillAttribute;
        public uint dwFlags;
        public short wShowWindow;
        public short cbReserved2;
        IntPtr lpReserved2;
        IntPtr hStdInput;
        IntPtr hStdOutput;
        IntPtr hStdError;
    }

    /// <summary>
    /// Numbering starts at 1 and each later member adds one, so TokenSessionId is 12.
    /// </summary>
    internal enum TOKEN_INFORMATION_CLASS
    {
        TokenUser = 1,
        TokenGroups,
        TokenPrivileges,
        TokenOwner,
        TokenPrimaryGroup,
        TokenDefaultDacl,
        TokenSource,
        TokenType,
        TokenImpersonationLevel,
        TokenStatistics,
        TokenRestrictedSids,
        TokenSessionId
    }
}
