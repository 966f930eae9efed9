using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Skips the runtime's per-call permission stack walk for the native calls below. The public
    /// members carry a LinkDemand for ControlThread instead.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class ProcessAPI
    {

        /// <summary>
        /// Returns an NTSTATUS value, and zero means success. The callers below test for zero, not
        /// for a bool.
        /// </summary>
        [DllImport("NTDLL.DLL", SetLastError = true)]
        private static extern int NtQueryInformationProcess(IntPtr hProcess, PROCESSINFOCLASS pic, ref ProcessBasicInformation pbi, int cb, out int pSize);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr hExistingToken, uint dwDesiredAccess, ref SECURITY_ATTRIBUTES lpThreadAttributes, int ImpersonationLevel, int dwTokenType, ref IntPtr phNewToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, uint DesiredAccess, ref IntPtr TokenHandle);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(ref IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern bool GetTokenInformation(IntPtr hToken, TOKEN_INFORMATION_CLASS tokenInfoClass, IntPtr TokenInformation, int tokeInfoLength, ref int reqLength);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        private static extern bool ConvertSidToStringSid(IntPtr pSID, [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

        [DllImport("kernel32.dll")]
        private static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll")]
        private static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        /// <summary>
        /// SW_SHOW only takes effect because STARTF_USESHOWWINDOW is also set in dwFlags.
        /// </summary>
        private const short SW_SHOW = 5;
        private const uint TOKEN_QUERY = 0x0008;
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_ASSIGN_PRIMARY = 0x0001;
        private const int GENERIC_ALL_ACCESS = 0x10000000;
        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const int STARTF_FORCEONFEEDBACK = 0x00000040;
        /// <summary>
        /// Required because CreateEnvironmentBlock builds a Unicode block. Without this flag,
        /// CreateProcessAsUser would read the block as ANSI.
        /// </summary>
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        private static bool LaunchProcessAsUser(string cmdLine, IntPtr token, IntPtr envBlock)
        {
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
            SECURITY_ATTRIBUTES saProcess = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES saThread = new SECURITY_ATTRIBUTES();
            saProcess.nLength = (uint)Marshal.SizeOf(saProcess);
            saThread.nLength = (uint)Marshal.SizeOf(saThread);

            STARTUPINFO si = new STARTUPINFO();
            si.cb = (uint)Marshal.SizeOf(si);
            // Targets the interactive window station and its default desktop, so the window
            // appears to the signed-in user rather than on the service's desktop.
            si.lpDesktop = "WinSta0\\Default";
            // FORCEONFEEDBACK shows the busy cursor while the new process starts up.
            si.dwFlags = STARTF_USESHOWWINDOW | STARTF_FORCEONFEEDBACK;
            si.wShowWindow = SW_SHOW;
            // Start the process on the user's session.
            bool result = CreateProcessAsUser(
                token,                          // client's access token
                 null,                         // file to execute
                 cmdLine,                      // command line
                 ref saProcess,                // pointer to process SECURITY_ATTRIBUTES
                 ref saThread,                 // pointer to thread SECURITY_ATTRIBUTES
                 false,                        // handles are not inheritable
                 CREATE_UNICODE_ENVIRONMENT,   // creation flags
                 envBlock,                     // pointer to new environment block 
                 null,                         // name of current directory 
                 ref si,                       // pointer to STARTUPINFO structure
                out pi                        // receives information about new process
            );

            if (!result)
            {
                // Read straight after the failed call, before any other P/Invoke can overwrite the
                // last error.
                int error = Marshal.GetLastWin32Error();
                string
                    message = String.Format("CreateProcessAsUser Error: {0}", error);
            }
            else
            {
                CloseHandle(pi.hProcess);
                CloseHandle(pi.hThread);
            }

            return result;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        private static IntPtr GetPrimaryToken(int processId)
        {
            IntPtr token = IntPtr.Zero;
            IntPtr primaryToken = IntPtr.Zero;
            Process p = null;
            try
            {
                // Throws ArgumentException when the process has exited or never existed. The
                // exception is rethrown unchanged.
                p = Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                string.Format("ProcessID {0} Not Available", processId);

                throw;
            }
            // Open the access token associated with the calling process.
            if (OpenProcessToken(p.Handle, TOKEN_DUPLICATE, ref token))
            {
                SECURITY_ATTRIBUTES sa = new SECURITY_ATTRIBUTES();
                sa.nLength = (uint)Marshal.SizeOf(sa);
                // The 1, 1 arguments are SecurityIdentification and TokenPrimary. The new token
                // gets TOKEN_QUERY for GetSidFromPid and TOKEN_ASSIGN_PRIMARY for
                // CreateProcessAsUser.
                bool result = DuplicateTokenEx(token, TOKEN_QUERY | TOKEN_DUPLICATE | TOKEN_ASSIGN_PRIMARY, ref sa, 1, 1, ref primaryToken);

                // Close the access token handle returned by OpenProcessToken.
                CloseHandle(token);

                if (!result)
                {
                    int error = Marshal.GetLastWin32Error();
                    string message = String.Format("DuplicateTokenEx Error: {0}", error);
                }
            }
            else
            {
                int error = Marshal.GetLastWin32Error();
                string message = String.Format("OpenProcessToken Error: {0}", error);
            }

            return primaryToken;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        private static IntPtr GetEnvironmentBlock(IntPtr token)
        {
            IntPtr envBlock = IntPtr.Zero;
            bool result = CreateEnvironmentBlock(ref envBlock, token, false);
            if (!result)
            {
                int error = Marshal.GetLastWin32Error();
                string message = String.Format("CreateEnvironmentBlock Error: {0}", error);
            }
            return envBlock;
        }

        /// <summary>
        /// Executes the program in the user session ID
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static bool Launch(string appCmdLine, int processId)
        {
            // To launch the process we need a process in the user session
            // that has the rights to invoke the underlying CreateProcessAsUser
            // Winlogon should normally work for this.

            bool ret = false;
            // IDs 0 and 1 are not accepted; for them the method returns false without touching any
            // token.
            if (processId > 1)
            {
                // May throw ArgumentException when processId no longer exists, and the exception
                // leaves Launch.
                IntPtr primaryToken = GetPrimaryToken(processId);
                if (primaryToken != IntPtr.Zero)
                {
                    // A zero block is still passed on. With a null environment,
                    // CreateProcessAsUser gives the child the environment of the calling process.
                    IntPtr envBlock = GetEnvironmentBlock(primaryToken);
                    // Launch the process in the client's logon session.
                    ret = LaunchProcessAsUser(appCmdLine, primaryToken, envBlock);

                    // Clean up resources.
                    if (envBlock != IntPtr.Zero)
                        DestroyEnvironmentBlock(envBlock);

                    CloseHandle(primaryToken);
                }
            }
            return ret;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static string GetProcessNameById(int pid)
        {
            try
            {
                Process p = Process.GetProcessById(pid);
                return null == p ? string.Empty : p.ProcessName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static Process GetProcessByFileName(string fileName)
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process proc in processes)
            {
                try
                {
                    if (proc.MainModule.FileName == fileName)
                        return proc;
                }
                catch { }
            }

            return null;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static int GetExplorerPID(int forChildPid = 0)
        {
            int explorerPid = 0;
            Process[] processes = Process.GetProcessesByName("explorer");
            foreach (Process p in processes)
            {
                // Return if not needed for child pid
                if (forChildPid == 0)
                {
                    explorerPid = p.Id;
                    break;
                }
                // GetSidFromPid throws ArgumentException if forChildPid has already exited.
                var ownerSid = GetSidFromPid(forChildPid);
                if (GetSidFromPid(p.Id) == ownerSid)
                {
                    explorerPid = p.Id;
                    break;
                }
            }

            return explorerPid;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static int GetProcessesCountByNameForUserSID(string ProcessName, string OwnerSID)
        {
            int count = 0;

            try
            {
                Process[] processes = Process.GetProcessesByName(ProcessName);
                foreach (Process p in processes)
                {
                    if (GetSidFromPid(p.Id) == OwnerSID)
                    {
                        count++;
                    }
                }
            }
            catch
            {
            }

            return count;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static string GetSidFromPid(int pid)
        {
            // token -> user sid
            IntPtr token = GetPrimaryToken(pid);
            string sid = string.Empty;
            // 256 bytes holds the TOKEN_USER header plus the largest possible SID of 68 bytes. If
            // the call still fails, sid stays empty.
            IntPtr localStorePointer = Marshal.AllocHGlobal(256);
            try
            {
                int length = 256;
                // length passes in the buffer size and receives the length that was needed.
                if (GetTokenInformation(token, TOKEN_INFORMATION_CLASS.TokenUser, localStorePointer, length, ref length))
                    ConvertSidToStringSid(((TOKEN_USER)Marshal.PtrToStructure(localStorePointer, typeof(TOKEN_USER))).User.Sid, ref sid);
            }
            catch (Exception)
            {
            }
            finally
            {
                Marshal.FreeHGlobal(localStorePointer);
                // token is zero when duplication failed. GetTokenInformation then fails and s
                // stays empty.
                if (token != IntPtr.Zero)
                    CloseHandle(token);
            }
            return sid;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static Process GetParentProcess(Process p)
        {
            // Uses only the handle query, with no snapshot fallback. p.Handle throws when the
            // process cannot be opened.
            return GetParentProcess(p.Handle);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static Process GetParentProcess(int pid)
        {
            Process process = Process.GetProcessById(pid);
            if (process == null)
                return null;
            Process parentProc = GetParentProcess(process.Handle);
            // Falls back to the snapshot walk when the handle query fails or the parent has
            // exited.
            return parentProc ?? GetParentProcessAlternate(pid);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        private static Process GetParentProcessAlternate(int pid)
        {
            IntPtr snapshot = IntPtr.Zero;
            try
            {
                snapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
                if (snapshot == IntPtr.Zero)
                    return null;

                var pe = new PROCESSENTRY32();
                // dwSize must be set before Process32First, or the call fails.
                pe.dwSize = pe.Size;

                if (!Process32First(snapshot, ref pe))
                    return null;
                int parentPid = 0;
                // Stops at the first entry for pid with a non-zero parent ID. A parent ID of 0
                // scans to the end and yields null.
                do
                {
                    if (pid == pe.th32ProcessID)
                        parentPid = (int)pe.th32ParentProcessID;
                } while (parentPid == 0 && Process32Next(snapshot, ref pe));

                // Throws if the parent has exited; the exception is caught and null is returned.
                if (parentPid > 0)
                    return Process.GetProcessById(parentPid);
            }
            catch { }
            finally
            {
                if (snapshot != IntPtr.Zero)
                    CloseHandle(snapshot);
            }
            return null;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static Process GetParent(this Process process)
        {
            if (process == null)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("GetParentProcess: Current Process is null", DebugLog.IndentType.None);
                return null;
            }

            Process parentProc = null;
            try
            {
                parentProc = GetParentProcess(process.Handle);
            }
            catch { }
            return parentProc == null ? GetParentProcessAlternate(process.Id) : parentProc;
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static Process GetParentProcess(IntPtr handle)
        {
            ProcessBasicInformation pbi = new ProcessBasicInformation();
            int returnLength;
            if (NtQueryInformationProcess(handle, PROCESSINFOCLASS.ProcessBasicInformation, ref pbi, pbi.Size, out returnLength) == 0)
            {
                try
                {
                    return Process.GetProcessById((int)pbi.InheritedFromUniqueProcessId.ToUInt32());
                }
                catch { }
            }
            return null;
        }

        public static string GetParentProcessName(int pId)
        {
            Process parentProc = GetParentProcess(pId);
            // Can still return null if the parent exits between the two lookups.
            return parentProc == null ? string.Empty : GetProcessNameById(parentProc.Id);
        }

        /// <summary>
        /// Defaults to the current process. Uses the handle query only.
        /// </summary>
        public static string GetParentProcessName(Process p = null)
        {
            Process parentProc = GetParentProcess(p == null ? Process.GetCurrentProcess() : p);
            return parentProc == null ? string.Empty : GetProcessNameById(parentProc.Id);
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.ControlThread)]
        public static List<Process> GetChildren(Process parent)
        {
            var children = new List<Process>();
            foreach (var p in Process.GetProcesses())
            {
                ProcessBasicInformation pbi = new ProcessBasicInformation();
                try
                {
                    int returnLength;
                    var result = NtQueryInformationProcess(p.Handle, PROCESSINFOCLASS.ProcessBasicInformation, ref pbi, pbi.Size, out returnLength);
                    if (result == 0)
                    {
                        if ((int)pbi.InheritedFromUniqueProcessId == parent.Id)
                        {
                            children.Add(p);
                        }
                    }
                }
                catch { }
            }
            return children;
        }

        /// <summary>
        /// Makes the snapshot include every process in the system.
        /// </summary>
        private static uint TH32CS_SNAPPROCESS = 0x00000002;

        /// <summary>
        /// Follows the NT PROCESSINFOCLASS numbering. Only ProcessBasicInformation (0) is passed
        /// here.
        /// </summary>
        private enum PROCESSINFOCLASS
        {
            ProcessBasicInformation = 0x0,
            ProcessQuotaLimits = 0x1,
            ProcessIoCounters = 0x2,
            ProcessVmCounters = 0x3,
            ProcessTimes = 0x4,
            ProcessBasePriority = 0x5,
            ProcessRaisePriority = 0x6,
            ProcessDebugPort = 0x7,
            ProcessExceptionPort = 0x8,
            ProcessAccessToken = 0x9,
            ProcessLdtInformation = 0x0A,
            ProcessLdtSize = 0x0B,
            ProcessDefaultHardErrorMode = 0x0C,
            ProcessIoPortHandlers = 0x0D,
            ProcessPooledUsageAndLimits = 0x0E,
            ProcessWorkingSetWatch = 0x0F,
            ProcessUserModeIOPL = 0x10,
            ProcessEnableAlignmentFaultFixup = 0x11,
            ProcessPriorityClass = 0x12,
            ProcessWx86Information = 0x13,
            ProcessHandleCount = 0x14,
            ProcessAffinityMask = 0x15,
            ProcessPriorityBoost = 0x16,
            ProcessDeviceMap = 0x17,
            ProcessSessionInformation = 0x18,
            ProcessForegroundInformation = 0x19,
            ProcessWow64Information = 0x1A,
            ProcessImageFileName = 0x1B,
            ProcessLUIDDeviceMapsEnabled = 0x1C,
            ProcessBreakOnTermination = 0x1D,
            ProcessDebugObjectHandle = 0x1E,
            ProcessDebugFlags = 0x1F,
            ProcessHandleTracing = 0x20,
            ProcessIoPriority = 0x21,
            ProcessExecuteFlags = 0x22,
            ProcessResourceManagement = 0x23,
            ProcessCookie = 0x24,
            ProcessImageInformation = 0x25,
            ProcessCycleTime = 0x26,
            ProcessPagePriority = 0x27,
            ProcessInstrumentationCallback = 0x28,
            ProcessThreadStackAllocation = 0x29,
            ProcessWorkingSetWatchEx = 0x2A,
            ProcessImageFileNameWin32 = 0x2B,
            ProcessImageFileMapping = 0x2C,
            ProcessAffinityUpdateMode = 0x2D,
            ProcessMemoryAllocationMode = 0x2E,
            ProcessGroupInformation = 0x2F,
            ProcessTokenVirtualizationEnabled = 0x30,
            ProcessConsoleHostProcess = 0x31,
            ProcessWindowInformation = 0x32,
            ProcessHandleInformation = 0x33,
            ProcessMitigationPolicy = 0x34,
            ProcessDynamicFunctionTableInformation = 0x35,
            ProcessHandleCheckingMode = 0x36,
            ProcessKeepAliveCount = 0x37,
            ProcessRevokeFileHandles = 0x38,
            MaxProcessInfoClass = 0x39
        };

        /// <summary>
        /// Six pointer-sized fields, so the layout follows the process bitness: 24 bytes in 32-bit
        /// and 48 bytes in 64-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ProcessBasicInformation
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public UIntPtr UniqueProcessId;
            public UIntPtr InheritedFromUniqueProcessId;

            public int Size
            {
                get { return Marshal.SizeOf(typeof(ProcessBasicInformation)); }
            }
        };

        /// <summary>
        /// Default ANSI marshalling makes szExeFile 260 one-byte chars, matching the ANSI
        /// Process32First. dwSize must equal Size.
        /// </summary>
        public struct PROCESSENTRY32
        {
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            internal IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;

            public uint Size
            {
                get { return (uint)Marshal.SizeOf(typeof(PROCESSENTRY32)); }
            }
        }
    }
}
