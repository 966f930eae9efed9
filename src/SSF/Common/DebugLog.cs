using System;
using System.IO;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Win32;
using System.Windows.Forms;

namespace IXVEVO.SSF.Common
{
    /// <summary>
    /// Provides a method to log debug statements to the specified log file.
    /// </summary>
    public class DebugLog
    {
        public enum IndentType
        {
            None,
            Indent,
            Outdent
        }
        /// <summary>
        /// Writing this field directly skips the registry update done by the IsDebug setter.
        /// </summary>
        public static bool m_IsDebug = false;
        
        private static string m_LogFolder = string.Empty;
        private static int m_IndentCount = 0;
        private static string m_IndentStr = string.Empty;
        private static volatile bool m_FlushEntered = false;
        private static RegistryKey m_DebugFlagRegkey = null;
        private static string m_DebugFlagRegKeyPath = string.Empty;
        private static string m_logFileFullName = null;
        private static ObservableCollection<string> m_Messages;
        private static readonly object m_Lock = new object();

        /// <summary>
        /// Contains the HKLM registry subkey path that holds the debug flag to determine whether or not to enable logging.
        /// </summary>
        public static string DebugFlagRegKeyPath
        {
            get
            {
                return m_DebugFlagRegKeyPath;
            }
            set
            {
                m_DebugFlagRegKeyPath = value;
            }
        }

        /// <summary>
        /// Directory path where to save debug.log.
        /// </summary>
        public static string LogFolder
        {
            get
            {
                return m_LogFolder;
            }
            set
            {
                m_LogFolder = value;
            }
        }

        /// <summary>
        /// Returns the full path of the Log file being written to.
        /// </summary>
        public static string LogFile
        {
            get
            {
                return m_logFileFullName;
            }
        }
        /// <summary>
        /// Gets the debug flag based on the HKLM registry debug subkey value.
        /// Sets the debug flag to determine whether or not to enable logging. Also, it updates
        /// the debug flag HKLM registry subkey.
        /// </summary>
        public static bool IsDebug
        {
            get
            {
                return m_IsDebug;
            }
            set
            {
                m_IsDebug = value;
                // The flag is persisted as "True"/"False". If the key was opened read-only, the
                // write fails and is ignored, so the flag holds only in memory.
                if (m_DebugFlagRegkey != null)
                {
                    try
                    {
                        m_DebugFlagRegkey.SetValue("debug", m_IsDebug.ToString());
                        m_DebugFlagRegkey.Flush();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the DebugLog object.
        /// </summary>
        /// <param name="logFileName">A string containing the name of the log file. Include the file extension.</param>
        public static void Init(string logFileName, bool clearLog = false)
        {
            Init(string.Empty, string.Empty, logFileName, clearLog);
        }

        public static void LogWithProductInfo(string entryAssemblyName, string executingAssemblyName, string productVersion, bool isBegin = true)
        {
            string processName = isBegin ? "Begin" : "End";
            string addLine = isBegin ? "" : Environment.NewLine;
            LogDebugMessage($"===== {processName}: [Entry assembly: {entryAssemblyName}]; [Executing assembly: {executingAssemblyName}, Ver {productVersion}] ====={addLine}");
        }
        /// <summary>
        /// Initializes the DebugLog object.
        /// </summary>
        /// <param name="debugFlagRegKeyPath">A string containing a registry HKLM subkey path (no leading backslash) that holds the debug flag to determine whether or not logging is enabled/disabled.</param>
        /// <param name="logFolder">A string containing the directory path where to save the debug log.</param>
        /// <param name="logFileName">A string containing the name of the log file. Include the file extension.</param>
        public static void Init(string debugFlagRegKeyPath, string logFolder, string logFileName, bool clearLog = false)
        {
            // Check to make sure init is only called once.
            if (m_DebugFlagRegKeyPath == string.Empty)
            {
                // The system is treated as 64-bit when a SysWOW64 copy of notepad exists, which
                // selects the Wow6432Node path.
                bool is64bit = File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"windows\syswow64\notepad.exe");
                m_DebugFlagRegKeyPath = @"Software\" + (is64bit ? @"Wow6432Node\" : string.Empty) + @"MellaDor\HPSATest";
            }
            // The passed path and folder are overwritten by the stored values, so caller-supplied
            // arguments here have no effect.
            debugFlagRegKeyPath = m_DebugFlagRegKeyPath;
            if (m_LogFolder == string.Empty)
            {
                m_LogFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\MellaDor\IXVEVO Support Framework\Debug";
            }
            logFolder = m_LogFolder;
            try
            {
                m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, true);
            }
            catch (Exception)
            {
                // In low privilege (Access is denied), it will get exception. try to get it as readonly key again. If this works we can still get the current status.
                // If it fails again, then an exception will be thrown. In that cases, just leave it alone.
                try
                {
                    m_DebugFlagRegkey = Registry.LocalMachine.OpenSubKey(debugFlagRegKeyPath, false);
                }
                catch (Exception)
                {
                }
            }

            if (m_DebugFlagRegkey != null)
            {
                // Convert.ToBoolean accepts only "True"/"False" (any case); any other stored value
                // throws out of Init.
                m_IsDebug = Convert.ToBoolean(m_DebugFlagRegkey.GetValue("debug", "False"));
            }

            // ".log" is always appended to logFileName.
            m_logFileFullName = logFolder + "\\" + logFileName + ".log";

            if (m_IsDebug)
            {
                try
                {
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }
                }
                catch (Exception)
                {
                    // Returning here leaves m_Messages unset while m_IsDebug stays true, so later
                    // messages fail to queue; the failure is swallowed.
                    return;
                }
            }

            if (clearLog && File.Exists(m_logFileFullName))
            {
                try
                {
                    File.Delete(m_logFileFullName);
                }
                catch (Exception)
                {
                }
            }

            if (m_IsDebug)
            {
                m_Messages = new ObservableCollection<string>();
                m_Messages.CollectionChanged += new NotifyCollectionChangedEventHandler(m_Messages_CollectionChanged);
                LogDebugMessage(null);
                FlushNoWait();
            }
        }

        static void m_Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each queued message starts a thread to write it out. If a flush is already running,
            // that thread returns at once.
            new Thread(FlushNoWait).Start();
        }

        private static void FlushNoWait()
        {
            Flush(false);
        }

        public static void Flush(bool waitForFlush = true)
        {
            if (m_FlushEntered)
            {
                int iWaitTime = 0;
                // A waiting caller polls every 5 ms while pumping UI messages, and gives up
                // waiting after 5000 ms.
                if (waitForFlush)
                {
                    while (m_FlushEntered)
                    {
                        Thread.Sleep(5);
                        Application.DoEvents();
                        iWaitTime += 5;
                        if (iWaitTime >= 5000)
                        {
                            break; // if flush is waiting for 5 seconds, something wrong, let it flush
                        }
                    }
                }
                else
                {
                    return;
                }
            }
            lock (m_Lock)
            {
                if (m_FlushEntered)
                {
                    return;
                }
                m_FlushEntered = true;
            }
            bool written = false;
            try
            {
                using (StreamWriter writer = new StreamWriter(m_logFileFullName, true))
                {
                    // The count is re-read after each write, so messages added during the flush
                    // are written in the same pass.
                    int msgCnt = m_Messages.Count;// guard against long running loop if many threads outputting at the same time
                    while (msgCnt > 0)
                    {
                        string msg;
                        lock (m_Lock)
                        {
                            msg = m_Messages[0];
                            m_Messages.RemoveAt(0);
                        }
                        writer.WriteLine(msg);
                        msgCnt = m_Messages.Count;
                    }
                    writer.Flush();
                    writer.Close();
                }
                written = true;
            }
            catch (Exception) // ignore any error writing to log file due to insufficient privilege
            {
            }
            // The flag is cleared even after a write error, so later flushes are not blocked.
            m_FlushEntered = false;
            // A message added after the last count found this flush running, so its own thread returned at once.
            if (written && m_Messages.Count > 0)
            {
                FlushNoWait();
            }
        }


        /// <summary>
        /// Writes a string to the log file.
        /// </summary>
        /// <param name="logMessage">A string containing the message to be written to the log.</param>
        /// <param name="indent">Determines whether to add or remove white space before the message.</param>
        public static void LogDebugMessage(string logMessage, IndentType indent = IndentType.None)
        {
            if (!m_IsDebug)
                return;
            if (indent == IndentType.Indent)
            {
                // An indent applies from the next message on; an outdent applies to this message.
                // For example, Indent then Outdent with counts 0→2→0 prints the first message at 0
                // spaces and the second at 0.
                m_IndentCount += 2;
            }
            else if (indent == IndentType.Outdent)
            {
                m_IndentCount -= 2;
                if (m_IndentCount < 0)
                {
                    m_IndentCount = 0;
                }
                m_IndentStr = m_IndentCount > 0 ? string.Empty.PadRight(m_IndentCount) : string.Empty;
            }
            try
            {
                if (logMessage != null)
                    lock (m_Lock)
                        m_Messages.Add((DateTime.Now.ToString() + ": " + m_IndentStr + logMessage));
            }
            catch { }

            if (indent == IndentType.Indent)
            {
                m_IndentStr = string.Empty.PadRight(m_IndentCount);
            }
        }
    }
}
