/*
 * Reports the operating system's architecture, product name, marketing version name and release
 * label. Each property reads the Win32_OperatingSystem WMI class or the CurrentVersion registry
 * values through RegistryHelper.GetLMSoftwareKeyValue. Nothing is cached, so every read runs a
 * fresh query. OSProductName's WMI fallback also reads OSVersionName, which starts a second query.
 * Missing or unrecognised data yields an empty string rather than null.
 */
using System;
using System.Linq;
using System.Management;

namespace IXVEVO.SUDFClient.Common
{
    internal class OSInformation
    {
        /// <summary>
        /// Get System Architecture using WMI querry
        /// </summary>
        /// <returns></returns>
        internal static String Architecture
        {
            get
            {
                // select only column ( select * from [TABLE]) is not working on windows 7 , so changing the query
                // First() throws if the query returns no rows; only a null property value is
                // handled below.
                object res;
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection objects = searcher.Get())
                    res = objects.OfType<ManagementObject>().Select(x => x.GetPropertyValue("OSArchitecture")).First();
                if (res != null)
                {
                    String str = res.ToString();
                    // "32" is tested first, so a value such as "64-bit" only reaches the second
                    // test and returns "64".
                    if (str.Contains("32"))
                        return "32";
                    else if (str.Contains("64"))
                        return "64";
                    else return String.Empty;
                }
                else
                    return String.Empty;

            }
        }

        internal static String OSProductName
        {
            get
            {
                object regValue = RegistryHelper.GetLMSoftwareKeyValue(@"Microsoft\Windows NT\CurrentVersion", "ProductName");
                string res = regValue != null ? regValue.ToString() : String.Empty;
                // The registry value wins whenever it is present and not empty. Only then is WMI
                // queried.
                if (!String.IsNullOrEmpty(res))
                    return res;
                else
                {
                    object caption;
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                    using (ManagementObjectCollection objects = searcher.Get())
                        caption = objects.OfType<ManagementObject>().Select(x => x.GetPropertyValue("Caption")).First();
                    // The caption is lowercased before the "microsoft" prefix and the version name
                    // are removed, so the result is lowercase. For example, "Microsoft Windows 10
                    // Pro" becomes " windows 10 pro", then "  pro", and Trim leaves "pro".
                    if (caption != null)
                        return caption.ToString().ToLower().Replace("microsoft", String.Empty).Replace(OSVersionName.ToLower(), String.Empty).Trim();
                    else
                        return String.Empty;
                }
            }
        }
        internal static String OSVersionName
        {
            get
            {
                String str = String.Empty;

                object version;
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection objects = searcher.Get())
                    version = objects.OfType<ManagementObject>().Select(x => x.GetPropertyValue("Version")).First();

                // These values are used whenever WMI returns no Version or it fails to parse.
                int intMajor = Environment.OSVersion.Version.Major;
                int intMinor = Environment.OSVersion.Version.Minor;
                int intBuild = Environment.OSVersion.Version.Build;

                try
                {
                    if (version != null)
                    {
                        // For example, "10.0.22621" gives major 10, minor 0, build 22621, which
                        // maps to "Windows 11". If the string has fewer than three parts, the
                        // exception is raised after the earlier parts are already assigned. The
                        // remaining parts keep their Environment values.
                        string[] versions = version.ToString().Split('.');
                        intMajor = Convert.ToInt32(versions[0]);
                        intMinor = Convert.ToInt32(versions[1]);
                        intBuild = Convert.ToInt32(versions[2]);
                    }
                }
                catch (Exception)
                {

                }


                // Any major version not matched below falls to the final else and is reported as
                // "Windows 11". This includes major 6 with a minor above 3.
                if (intMajor < 6) str = "Windows XP";
                else if (intMajor == 6 && intMinor == 0) str = "Windows Vista";
                else if (intMajor == 6 && intMinor == 1) str = "Windows 7";
                else if (intMajor == 6 && intMinor == 2) str = "Windows 8";
                else if (intMajor == 6 && intMinor == 3) str = "Windows 8.1";
                else if (intMajor == 10) 
                {  
                    str = "Windows 10";
                    if (intBuild >= 22000)
                    {
                        str = "Windows 11";
                    }
                }
                else
                    str = "Windows 11";
                return str;
            }
        }

        /// <summary>
        /// Get OS Release
        /// </summary>
        internal static String ReleaseID
        {
            get
            {
                object regValue = RegistryHelper.GetLMSoftwareKeyValue(@"Microsoft\Windows NT\CurrentVersion", "DisplayVersion");
                if (regValue != null)
                {
                    string res = regValue.ToString();
                    // The comparison ignores case, so any form of "20H2" skips DisplayVersion and
                    // falls through to ReleaseId.
                    if (String.Compare(res, "20h2", true) != 0)
                    {
                        return res;
                    }    
                }
                object releaseId = RegistryHelper.GetLMSoftwareKeyValue(@"Microsoft\Windows NT\CurrentVersion", "ReleaseId");
                if (releaseId != null)
                {
                    return releaseId.ToString();
                }
                return "";
            }
        }
    }
}
