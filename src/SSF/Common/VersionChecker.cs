/*
 * Reads an installed product version in one of two ways, returning "0.0" whenever it cannot be
 * found. One overload reads the Version value from a fixed registry key under HKEY_LOCAL_MACHINE.
 * The other asks Windows Installer for the first product related to an upgrade code, then for that
 * product's VersionString. Both catch every exception, log it only in debug mode, and return
 * "0.0".
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Provide method to get Native SSF version in registry or Native SSF version
    /// </summary>
    public static class VersionChecker
    {
        /// <summary>
        /// Native Windows Installer calls; the code below treats a return of 0 as success and
        /// anything else as failure.
        /// </summary>
        [DllImport("msi.dll")]
        private static extern uint MsiEnumRelatedProducts(string lpUpgradeCode, uint dwReserved, uint lProductIndex, StringBuilder lpProductBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Int32 MsiGetProductInfo(string productCode, string property, StringBuilder valueBuf, ref Int32 cchValueBuf);

        /// <summary>
        /// Fixed once at type initialization: if SysWow64\notepad.exe exists on the system drive,
        /// the key is read under Wow6432Node, the 32-bit registry view on 64-bit Windows.
        /// </summary>
        private static string versionPathKey = string.Format(@"Software\{0}Velvito-Calmelix\HPSSF", File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\SysWow64\notepad.exe") ? "Wow6432Node\\" : string.Empty);


        /// <summary>
        /// Get current products version in registry key "Velvito-Calmelix\\HPSSF"
        /// </summary>
        /// <returns></returns>
        public static string GetInstallerVersion()
        {
            try
            {
                string version = "0.0";

                using (RegistryKey versionKey = Registry.LocalMachine.OpenSubKey(versionPathKey))
                if (versionKey != null)
                {
                    // If the key has no Version value, GetValue returns null and ToString throws;
                    // the catch below turns that into "0.0".
                    version = versionKey.GetValue("Version").ToString();
                }
                return version;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("An error occured when trying to get version information: {0}", ex.Message), DebugLog.IndentType.None);
                }
                return "0.0";
            }
        }

        /// <summary>
        /// Get the SSF version by the given UpgradeCode Guid.
        /// </summary>
        /// <param name="UpgradeCode"></param>
        /// <returns></returns>
        public static string GetInstallerVersion(string UpgradeCode)
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("GetInstallerVersion " + UpgradeCode, DebugLog.IndentType.None);
                }
                StringBuilder productSb = new StringBuilder();
                StringBuilder sbVersionString = new StringBuilder();
                // Both buffers get at least 256 characters; the version buffer's capacity is
                // passed by reference to MsiGetProductInfo as its size.
                productSb.EnsureCapacity(256);
                sbVersionString.EnsureCapacity(256);
                int sbVersionStringSize = sbVersionString.Capacity;
                // Normalizes to a braced GUID string, e.g. " abc-123 " becomes "{abc-123}"; braces
                // already present are kept.
                UpgradeCode = UpgradeCode.Trim();
                if (!UpgradeCode.StartsWith("{"))
                {
                    UpgradeCode = "{" + UpgradeCode;
                }
                if (!UpgradeCode.EndsWith("}"))
                {
                    UpgradeCode += "}";
                }
                // Index 0 asks for the first related product only, and its product code is written
                // into productSb.
                uint uRet = MsiEnumRelatedProducts(UpgradeCode, 0, 0, productSb);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("MsiEnumRelatedProducts= " + uRet, DebugLog.IndentType.None);
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("productCode= " + productSb, DebugLog.IndentType.None);
                }
                // If the enumeration fails, the || short-circuits and MsiGetProductInfo is never
                // called; either failure yields "0.0".
                if (uRet != 0 || MsiGetProductInfo(productSb.ToString(), "VersionString", sbVersionString, ref sbVersionStringSize) != 0)
                {
                    return "0.0";
                }
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("VersionString= " + sbVersionString, DebugLog.IndentType.None);
                }
                return sbVersionString.ToString();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Format("An error occured when trying to get version information: {0}", ex.Message), DebugLog.IndentType.None);
                }
                return "0.0";
            }
        }
    }
}
