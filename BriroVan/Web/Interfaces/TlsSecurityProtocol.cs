/*
 * Enables newer TLS versions for outgoing connections.
 */
using System.Net;
namespace BriroVan.Web.Interfaces
{
    /// <summary>
    /// Set TLS 1.1, TLS 1.2
    /// </summary>
    public class TlsSecurityProtocol
    {
        public static void TlsInitialize()
        {
            // Bitwise OR adds both versions and keeps protocols already enabled, process-wide.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
