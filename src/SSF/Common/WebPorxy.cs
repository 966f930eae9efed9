/*
 * Finds the proxy server set in the Internet options of the user who owns a particular running
 * process. It picks a process by name and resolves that process's user SID. It then opens that
 * user's Internet Settings under HKEY_USERS and returns ProxyServer only when ProxyEnable is 1.
 * Every other outcome, including a thrown exception, returns an empty string.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Provide method to get proxy for current user
    /// </summary>
    public class WebPorxy
    {
        /// <summary>
        /// Get the Internet options proxy setting for current user.
        /// </summary>
        /// <returns></returns>
        public static string GetIEProxyForCurrentUser()
        {
            string proxyString = string.Empty;
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]Start get proxy.", DebugLog.IndentType.None); 
                }
                // The names are tried in a fixed order, and the first name with any running
                // instance wins; only the first process of that name is used.
                Process[] processes = Process.GetProcessesByName("HPSF");
                if (processes.Length == 0)
                {
                    processes = Process.GetProcessesByName("WWAHost");
                    if (processes.Length == 0)
                    {
                        processes = Process.GetProcessesByName("backgroundTaskHost");
                    }
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Info]After get processes.", DebugLog.IndentType.None); 
                }
                if (processes.Length != 0)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("[Info]HPSA process exist.", DebugLog.IndentType.None); 
                    }
                    // The SID selects that user's hive under HKEY_USERS, the same data
                    // HKEY_CURRENT_USER shows for that user; a null or empty SID leaves the result
                    // empty.
                    string strSid = ProcessAPI.GetSidFromPid(processes[0].Id);
                    if (!string.IsNullOrEmpty(strSid))
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("[Info]HPSA process dis="+ strSid, DebugLog.IndentType.None); 
                        }
                        string subkeyName = strSid + "\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
                        using (RegistryKey hkcuSubkey = Registry.Users.OpenSubKey(subkeyName))
                        if (hkcuSubkey != null)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("[Info]Internet Settings is not null.", DebugLog.IndentType.None); 
                            }
                            // A missing ProxyEnable reads as "0", and any value other than "1"
                            // leaves the proxy empty.
                            string proxyEnable = hkcuSubkey.GetValue("ProxyEnable", "0").ToString();
                            if (proxyEnable == "1")
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("[Info]proxyEnable=1.", DebugLog.IndentType.None); 
                                }
                                // The ProxyServer text is returned as stored, without parsing; a
                                // missing value gives an empty string.
                                proxyString = hkcuSubkey.GetValue("ProxyServer", "").ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception proxyEx)
            {
                // Any exception is swallowed here, and the method goes on to return whatever
                // proxyString held, normally empty.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("[Exception]Exception in GetIEProxyForCurrentUser: " + proxyEx.Message, DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("[Info]proxyString= " + proxyString, DebugLog.IndentType.None);
            }
            return proxyString;
        }

    }
}
