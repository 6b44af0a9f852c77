using System.Net;
using BriroVan.Common.DomainParser;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The setup bootstrapper reads the server from the installer's URL-decoded file name
    /// (MainViewModel.InstallExecute) and writes a DNS domain or an IP address to the zone map.
    /// </summary>
    public class SetupTests
    {
        private static FileNameToDomainName Convert(string installerPath, out bool converted)
        {
            FileNameToDomainName parser = new FileNameToDomainName();
            converted = parser.ConvertFileNameToDomainName(FileNameToDomainName.GetServerNameFromFileName(WebUtility.UrlDecode(installerPath)));
            return parser;
        }

        [Fact]
        public void HttpsDnsNameSplitsIntoSubdomainAndDomainForHttpsOnly()
        {
            FileNameToDomainName parser = Convert(@"C:\Users\a_b\Downloads\BriroVanSetup_https%3A%2F%2Feu.Audit.example.com.EXE", out bool converted);
            Assert.True(converted);
            Assert.True(parser.IsDNSType);
            Assert.False(parser.IsIPType);
            Assert.Equal("example.com", parser.ServerDomainAndSuffix);
            Assert.Equal("eu.audit", parser.ServerSubdomainName);
            Assert.False(parser.AllowBothProtocols);
        }

        [Fact]
        public void HttpIpAddressWithPortAllowsBothProtocols()
        {
            FileNameToDomainName parser = Convert(@"C:\Downloads\BriroVanSetup_http%3A%2F%2F10.1.2.3%3A8080.exe", out bool converted);
            Assert.True(converted);
            Assert.True(parser.IsIPType);
            Assert.False(parser.IsDNSType);
            Assert.Equal("10.1.2.3", parser.IPAddress);
            Assert.True(parser.AllowBothProtocols);
        }

        [Fact]
        public void NameWithoutAServerAddressIsNeither()
        {
            // Without a scheme there is no server address: a bare host, or no server at all.
            foreach (string path in new[] { @"C:\Downloads\BriroVanSetup_audit.example.com.exe", @"C:\Down_loads\BriroVanSetup.exe" })
            {
                FileNameToDomainName parser = Convert(path, out bool converted);
                Assert.False(converted);
                Assert.False(parser.IsDNSType || parser.IsIPType);
            }
        }
    }
}
