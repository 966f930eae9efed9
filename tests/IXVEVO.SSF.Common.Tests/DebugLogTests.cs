using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.SSF.Common;
using Xunit;

namespace IXVEVO.SSF.Common.Tests
{
    public class DebugLogTests
    {
        [Fact]
        public void MessagesLoggedFromManyThreadsAreEachWrittenOnce()
        {
            // The key path and folder are set first, so Init needs no Windows system directory.
            DebugLog.DebugFlagRegKeyPath = @"Software\IXVEVO.SSF.Common.Tests";
            // A fresh folder per run means the log file holds only this run's lines.
            DebugLog.LogFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            DebugLog.IsDebug = true;
            DebugLog.Init("debug", true);
            var expected = Enumerable.Range(0, 8000).Select(i => "concurrent message " + i).ToList();
            try
            {
                // Eight threads write 8000 messages, so lost or doubled lines show up in the
                // count.
                Parallel.ForEach(expected, new ParallelOptions { MaxDegreeOfParallelism = 8 }, message => DebugLog.LogDebugMessage(message));
            }
            finally
            {
                // Debug logging is switched off even on failure, so later tests don't write to
                // this log.
                DebugLog.IsDebug = false;
            }

            string[] written = new string[0];
            // Lines can reach the file after LogDebugMessage returns, so the file is polled every
            // 100 ms for up to 20 s.
            for (int waited = 0; waited < 20000 && written.Length < expected.Count; waited += 100)
            {
                Thread.Sleep(100);
                // ReadWrite sharing lets the file open while the logger still holds it.
                using (var reader = new StreamReader(new FileStream(DebugLog.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    written = reader.ReadToEnd().Split('\n').Where(l => l.Contains("concurrent message ")).ToArray();
                }
            }
            // Lines are sorted because threads interleave. Text before "concurrent" and any \r
            // from CRLF endings is cut away.
            Assert.Equal(expected.OrderBy(m => m), written.Select(l => l.Substring(l.IndexOf("concurrent")).TrimEnd('\r')).OrderBy(m => m));
            File.Delete(DebugLog.LogFile);
            Directory.Delete(DebugLog.LogFolder, true);
        }
    }
}
