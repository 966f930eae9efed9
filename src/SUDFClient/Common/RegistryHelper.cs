/*
 * Reads registry values from HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER and writes values under
 * HKEY_LOCAL_MACHINE\Software. Paths under Software get a Wow6432Node segment on systems detected
 * as 64-bit. Detection is done by checking the file system, not by asking the process. Every
 * method closes its key in a finally block and swallows exceptions. Readers return null on
 * failure; the writer returns false.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SUDFClient.Common
{
    internal class RegistryHelper
    {
        /// <summary>
        /// The result fills the {0} slot of the composed paths. On 64-bit, "Microsoft\Windows
        /// NT\CurrentVersion" becomes "Software\Wow6432Node\Microsoft\Windows NT\CurrentVersion".
        /// On 32-bit the slot is empty, giving "Software\\Microsoft\Windows NT\CurrentVersion".
        /// </summary>
        internal static string Set64BitPath()
        {
            if (!Is64BitSystem)
                return string.Empty;
            else
                return "Wow6432Node";
        }

        internal static bool Is64BitSystem
        {
            get
            {
                // The root of the system directory, such as "C:\", is joined with
                // "Windows\syswow64\notepad.exe". Only a folder literally named Windows at that
                // root is checked.
                string path = Path.GetPathRoot(Environment.SystemDirectory) + "Windows\\syswow64\\notepad.exe";
                return File.Exists(path);
            }
        }
        /// <summary>
        /// Get LM/Software registry value 
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        internal static Object GetLMSoftwareKeyValue(string keyPath, string keyName)
        {
            RegistryKey rk = null;
            try
            {
                String path = string.Format("Software\\{0}\\", Set64BitPath()) + keyPath;
                rk = Registry.LocalMachine.OpenSubKey(path);
                if (rk != null)
                {
                    // Passing null as the default makes a missing value name return null, the same
                    // as a missing key or an exception.
                    return rk.GetValue(keyName, null);
                }

            }
            catch (Exception)
            { }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
            return null;
        }
        /// <summary>
        /// Get LM registry value 
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        internal static Object GetLMKeyValue(string keyPath, string keyName)
        {
            RegistryKey rk = null;
            try
            {
                // Unlike GetLMSoftwareKeyValue, keyPath is opened exactly as given, with no
                // Software prefix or Wow6432Node segment.
                rk = Registry.LocalMachine.OpenSubKey(keyPath);
                if (rk != null)
                {
                    return rk.GetValue(keyName, null);
                }

            }
            catch (Exception)
            { }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
            return null;
        }
        /// <summary>
        /// Function to store KEY/VALUE in Software registry location in LocalMachine
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="keyName"></param>
        /// <param name="value"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        internal static bool SaveLMSoftwareKeyValue(string keyPath, string keyName, object value, RegistryValueKind kind = RegistryValueKind.String)
        {
            RegistryKey rk = null;
            try
            {
                string path = string.Format("Software\\{0}\\", Set64BitPath()) + keyPath;
                // The key is opened writable. If it is missing, CreateSubKey builds it along with
                // any missing parent keys. Lacking write access to HKEY_LOCAL_MACHINE raises an
                // exception, which becomes a false return.
                rk = Registry.LocalMachine.OpenSubKey(path, true);
                if (rk == null)
                {
                    rk = Registry.LocalMachine.CreateSubKey(path);
                }

                if (rk != null)
                {
                    rk.SetValue(keyName, value, kind);
                }
                // True is returned whenever no exception was thrown.
                return true;

            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
        }
        /// <summary>
        /// Function to get  value from registry HKEY_CURRENT_USER location
        /// </summary>
        /// <param name="keyPath"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        internal static Object GetCUKeyValue(string keyPath,  string keyName)
        {
            RegistryKey rk = null;
            try
            {
                // keyPath is used as a format string, so a {0} placeholder receives "Wow6432Node"
                // or an empty string. Any other brace in the path raises a FormatException, which
                // is caught and yields null.
                keyPath = string.Format(keyPath, Set64BitPath());
                rk = Registry.CurrentUser.OpenSubKey(keyPath);
                if (rk != null)
                {
                    return rk.GetValue(keyName, null);
                }

            }
            catch (Exception)
            { }
            finally
            {
                if (rk != null)
                    rk.Close();
            }
            return null;
        }

    }
}
