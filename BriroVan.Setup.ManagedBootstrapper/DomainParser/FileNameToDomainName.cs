using System;

namespace BriroVan.Common.DomainParser
{
    /// <summary>
    /// Reads the server that the installer was downloaded from out of the installer's file name,
    /// and splits it into the parts that setup writes to the Internet Explorer zone map.
    ///
    /// File-name convention: the web application hands out the installer as
    /// "&lt;name&gt;_&lt;server address&gt;.exe". The server address is the scheme and host (and
    /// port) the user reaches the server by, percent-escaped so that it can stand in a file name,
    /// for example BriroVanSetup_https%3A%2F%2Faudit.example.com.exe or
    /// BriroVanSetup_http%3A%2F%2F10.1.2.3%3A8080.exe. Setup URL-decodes the path first, so the
    /// address reads back as https://audit.example.com after the last '_'.
    /// </summary>
    public class FileNameToDomainName
    {
        public bool IsDNSType { get; private set; }

        public bool IsIPType { get; private set; }

        /// <summary>
        /// The last two labels of a DNS name, for example example.com for eu.audit.example.com.
        /// </summary>
        public string ServerDomainAndSuffix { get; private set; }

        /// <summary>
        /// The labels before the domain, for example eu.audit; empty for example.com.
        /// </summary>
        public string ServerSubdomainName { get; private set; }

        public string IPAddress { get; private set; }

        /// <summary>
        /// True for a server reached over plain http, which needs both protocols trusted; a server
        /// reached over https gets https alone.
        /// </summary>
        public bool AllowBothProtocols { get; private set; }

        /// <summary>
        /// Returns the server address from a URL-decoded installer path: the text after the last
        /// '_', without the .exe extension.
        /// </summary>
        public static string GetServerNameFromFileName(string decodedExePath)
        {
            string serverName = decodedExePath.Substring(decodedExePath.LastIndexOf('_') + 1);
            return serverName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? serverName.Substring(0, serverName.Length - 4) : serverName;
        }

        /// <summary>
        /// Splits an http or https server address into a DNS domain or an IP address. Returns
        /// false, and sets nothing, for anything else.
        /// </summary>
        public bool ConvertFileNameToDomainName(string serverName)
        {
            Uri server;
            if (!Uri.TryCreate(serverName, UriKind.Absolute, out server) || (server.Scheme != Uri.UriSchemeHttp && server.Scheme != Uri.UriSchemeHttps))
            {
                return false;
            }
            if (server.HostNameType == UriHostNameType.Dns)
            {
                string[] labels = server.Host.Split('.');
                int subdomainLabels = Math.Max(labels.Length - 2, 0);
                ServerSubdomainName = string.Join(".", labels, 0, subdomainLabels);
                ServerDomainAndSuffix = string.Join(".", labels, subdomainLabels, labels.Length - subdomainLabels);
                IsDNSType = true;
            }
            else if (server.HostNameType == UriHostNameType.IPv4 || server.HostNameType == UriHostNameType.IPv6)
            {
                IPAddress = server.Host.Trim('[', ']');
                IsIPType = true;
            }
            else
            {
                return false;
            }
            AllowBothProtocols = server.Scheme == Uri.UriSchemeHttp;
            return true;
        }
    }
}
