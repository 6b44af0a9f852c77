/*
 * Checks that the stub starts the LinkProtocolHandler.exe of the highest-numbered version folder
 * that holds one, passing its own arguments unchanged, and that it prints a message when none
 * holds one. The version folders sit in the machine-wide integration folder, so Dispose removes
 * each folder named in Versions, with or without a handler, and then the per-test folder holding
 * the argument records.
 */
using System;
using System.IO;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// LinkProtocolHandler.Stub.exe hands its arguments to the newest LinkProtocolHandler.exe
    /// installed under CommonApplicationData/BriroVan/Integration (/usr/share under Mono).
    /// </summary>
    public class LinkProtocolHandlerStubTests : IDisposable
    {
        private static readonly string Integration = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroVan", "Integration");
        /// <summary>
        /// As versions, 99999 is highest and 9991 next; only indexes 0 to 2 get a handler, so 9991
        /// at index 2 is the one expected to start.
        /// </summary>
        private static readonly string[] Versions = { "9990.1", "9990.0.5", "9991", "99999" };
        private readonly string _folder = TestPrograms.NewFolder();
        private static string Stub => Path.Combine(TestPrograms.BinFolder, "LinkProtocolHandler.Stub.exe");

        public void Dispose()
        {
            foreach (string version in Versions)
            {
                if (Directory.Exists(Path.Combine(Integration, version)))
                {
                    Directory.Delete(Path.Combine(Integration, version), true);
                }
            }
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void StartsTheHighestVersionWithTheSameArguments()
        {
            string[] records = new string[Versions.Length];
            for (int i = 0; i < Versions.Length; i++)
            {
                string folder = Path.Combine(Integration, Versions[i]);
                Directory.CreateDirectory(folder);
                // Each version's recording program writes its arguments to its own record file, so
                // the file that appears shows which version ran.
                records[i] = Path.Combine(_folder, Versions[i] + ".args");
                // The highest folder holds no handler, so it is passed over.
                if (i < 3)
                {
                    TestPrograms.RecordingProgram(Path.Combine(folder, "LinkProtocolHandler.exe"), records[i]);
                }
            }
            // Mono splits a command line by shell rules, so backslashes and empty arguments are left out here.
            string[] arguments = { "brirovanlink:ofe|u|/a b/c.pdf", "say \"hi\"", "plain" };

            // One command line for the three expected arguments: the outer quotes keep the space
            // in the path together, and the escaped quotes come through as literal quotes in the
            // second argument.
            TestPrograms.Run(Stub, "\"brirovanlink:ofe|u|/a b/c.pdf\" \"say \\\"hi\\\"\" plain");

            // The handler runs as a separate process, so its record is polled for rather than read
            // at once.
            Assert.True(TestPrograms.WaitFor(() => File.Exists(records[2])));
            Assert.Equal(arguments, File.ReadAllLines(records[2]));
            Assert.False(File.Exists(records[0]) || File.Exists(records[1]));
        }

        [Fact]
        public void WithoutAnInstalledHandler_SaysSoOnTheConsole()
        {
            // The message can only appear if no version folder holds a handler, which relies on
            // the other test's Dispose having removed its folders.
            Assert.Empty(Directory.Exists(Integration) ? Directory.GetFiles(Integration, "LinkProtocolHandler.exe", SearchOption.AllDirectories) : new string[0]);

            string output = TestPrograms.Run(Stub, "brirovanlink:x");

            Assert.Contains("No version path found for LinkProtocolHandler.exe", output);
        }
    }
}
