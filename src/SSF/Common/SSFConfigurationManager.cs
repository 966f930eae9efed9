/*
 * Loads the appSettings of a companion assembly's config file once, before the type is first used,
 * and serves them through a static collection. The static constructor builds the single shared
 * instance. That instance's constructor finds the assembly beside the executing one, opens its
 * configuration, and copies each key and value. If the file is absent or cannot be parsed, the
 * collection is empty rather than null, so looking up any key returns null.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// A unified place to retrieve config settings if possible.
    /// </summary>
    public class SsfConfigurationManager
    {
        private static readonly SsfConfigurationManager Instance;
        private const string AssemblyWithConfig = "IXVEVO.SSF.WebService.dll";
        private readonly NameValueCollection _loadedSettings;

        static SsfConfigurationManager()
        {
            Instance = new SsfConfigurationManager();
        }

        public SsfConfigurationManager()
        {
            // CodeBase is a URI, so it goes through Uri.LocalPath to become a file path; a null
            // directory falls back to an empty string, which leaves just the bare file name.
            string pathToAssemblyConfig = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath) ?? "", AssemblyWithConfig);
            if (File.Exists(pathToAssemblyConfig))
            {
                try
                {
                    // OpenExeConfiguration is given the assembly path and reads the config file
                    // named after it with .config appended; only its appSettings are kept.
                    KeyValueConfigurationCollection appSettingsCollection = ConfigurationManager.OpenExeConfiguration(pathToAssemblyConfig).AppSettings.Settings;
                    _loadedSettings = new NameValueCollection();
                    foreach (string key in appSettingsCollection.AllKeys)
                    {
                        _loadedSettings.Add(key, appSettingsCollection[key].Value);
                    }
                }
                catch (ConfigurationErrorsException configErrorEx)
                {
                    // Only ConfigurationErrorsException is handled here; any other exception
                    // escapes the constructor and, through the static constructor, the type's
                    // initialization.
                    DebugLog.LogDebugMessage(
                        string.Format(
                            "Error loading SSF WebService configuration file: {0}", 
                            configErrorEx.Message),
                        DebugLog.IndentType.None);

                    // initialize a blank values to return if we cannot load the AssemblyWithConfig app.config
                    _loadedSettings = new NameValueCollection();
                }
            }
            else
            {
                DebugLog.LogDebugMessage("Unable to find SSF WebService assembly to load config.", DebugLog.IndentType.None);

                // initialize a blank values to return if we cannot find the AssemblyWithConfig app.config
                _loadedSettings = new NameValueCollection();
            }
        }

        public static NameValueCollection AppSettings
        {
            // Every call returns the same collection object, so a change one caller makes to it is
            // seen by all later readers.
            get { return Instance._loadedSettings; }
        }
    }
}
