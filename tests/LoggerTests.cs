/*
 * Checks the file logger in a separate application domain. A private bin folder gets copies of the
 * logger and test assemblies and a .dll.config choosing the file logger at Information level,
 * keeping 10 days and 2 files, while XDG_CONFIG_HOME sends the log folder into the test folder,
 * which is seeded with five old logs of set ages. LogWriter, created in that domain, writes one
 * line per level and returns the log path; after the domain unloads, the test checks which old
 * logs survived and what was written.
 */
using System;
using System.IO;
using System.Linq;
using BriroVan.LoggerAddInLite;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// LoggingFactory reads its settings from its own assembly's .dll.config once per process, so
    /// the logger runs in an application domain of its own, with its own copy and settings.
    /// </summary>
    public class LoggerTests : IDisposable
    {
        private readonly string _folder = TestPrograms.NewFolder();
        /// <summary>
        /// Kept so Dispose can restore it, since the variable is set for the whole process.
        /// </summary>
        private readonly string _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Deriving from MarshalByRefObject gives the test domain a proxy, so Write runs inside the
        /// logger's domain and reads that domain's copy and configuration.
        /// </summary>
        public class LogWriter : MarshalByRefObject
        {
            public string Write(string documentName)
            {
                LoggingImpl.LogDebug(documentName, "debug line");
                LoggingImpl.LogInformation(documentName, "information line");
                LoggingImpl.LogError(documentName, "error line");
                return LoggingImpl.GetLogPath();
            }
        }

        [Fact]
        public void FileLogger_WritesAtTheConfiguredLevelAndKeepsTheConfiguredFilesAndDays()
        {
            string bin = Path.Combine(_folder, "bin");
            Directory.CreateDirectory(bin);
            // The test assembly is loaded in the new domain to create LogWriter, so the xUnit
            // assemblies it references are copied too.
            foreach (string file in new[] { "BriroVan.LoggerAddInLite.dll", "BriroVan.Tests.dll", "xunit.core.dll", "xunit.abstractions.dll" })
            {
                File.Copy(Path.Combine(TestPrograms.BinFolder, file), Path.Combine(bin, file));
            }
            File.WriteAllText(Path.Combine(bin, "BriroVan.LoggerAddInLite.dll.config"),
                "<configuration><appSettings><add key=\"Logger\" value=\"File\" /><add key=\"LogLevel\" value=\"Information\" />" +
                "<add key=\"MaxDays\" value=\"10\" /><add key=\"MaxFiles\" value=\"2\" /></appSettings></configuration>");

            // ApplicationData is $XDG_CONFIG_HOME under Mono; the log folder is one name with backslashes there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            string logs = Path.Combine(_folder, @"BriroVan\Advanced Integration\Logs");
            Directory.CreateDirectory(logs);
            for (int i = 0; i < 5; i++)
            {
                string old = Path.Combine(logs, "old" + i + ".log");
                File.WriteAllText(old, "");
                // Files 0 and 1 are 20 days old, past MaxDays of 10; files 2, 3 and 4 are 2, 3 and
                // 4 days old, so old4 is the oldest of those left.
                File.SetLastWriteTime(old, DateTime.Now.AddDays(i < 2 ? -20 : -i));
            }

            AppDomain domain = AppDomain.CreateDomain("logger", null, new AppDomainSetup { ApplicationBase = bin });
            string logPath;
            try
            {
                var writer = (LogWriter)domain.CreateInstanceAndUnwrap("BriroVan.Tests", typeof(LogWriter).FullName);
                logPath = writer.Write("LoggerTest");
            }
            finally
            {
                // Unloading in finally releases the domain even when Write throws.
                AppDomain.Unload(domain);
            }

            // Two files were too old; of the three left, the oldest goes to keep two.
            Assert.Equal(new[] { "old2.log", "old3.log" }, Directory.GetFiles(logs, "old*.log").Select(Path.GetFileName).OrderBy(n => n));
            Assert.StartsWith(Path.Combine(logs, "LoggerTest_").Replace('\\', '/'), logPath.Replace('\\', '/'));
            string[] lines = File.ReadAllLines(logPath);
            // Two lines, not three: at Information level the debug line is not written.
            Assert.Equal(2, lines.Length);
            Assert.Contains("|Level:Information|Msg:information line", lines[0]);
            Assert.Contains("|Level:Error|Msg:error line", lines[1]);
        }
    }
}
