// STAND-IN for an Office application's file handling, not a real one: reads and writes a document's
// bytes, in a file or at a webdav address (GET and PUT, with the cookies of the server's sign-in).
using System;
using System.IO;
using System.Net;

namespace OfficeHost
{
    public class DocumentStore
    {
        private readonly CookieContainer _cookies = new CookieContainer();

        public static bool IsWebAddress(string path)
        {
            return path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The document's name and its folder: a webdav address's folder is the address up to its
        /// last '/', its name the last segment, unescaped; a file path splits at '/' or '\\'.
        /// </summary>
        public static string SplitPath(string path, out string folder)
        {
            bool web = IsWebAddress(path);
            int last = path.LastIndexOfAny(web ? new[] { '/' } : new[] { '/', '\\' });
            folder = path.Substring(0, Math.Max(last, 0));
            return web ? Uri.UnescapeDataString(path.Substring(last + 1)) : path.Substring(last + 1);
        }

        /// <summary>
        /// A missing file or document reads as empty, a new document.
        /// </summary>
        public byte[] Read(string path)
        {
            if (!IsWebAddress(path))
            {
                return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            }
            try
            {
                using (HttpWebResponse response = Send("GET", path, null))
                using (var content = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(content);
                    return content.ToArray();
                }
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return new byte[0];
            }
        }

        public void Write(string path, byte[] content)
        {
            if (!IsWebAddress(path))
            {
                File.WriteAllBytes(path, content);
                return;
            }
            Send("PUT", path, content).Dispose();
        }

        public bool IsReadOnly(string path)
        {
            return !IsWebAddress(path) && File.Exists(path) && new FileInfo(path).IsReadOnly;
        }

        private HttpWebResponse Send(string method, string address, byte[] content)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = method;
            request.Proxy = null;
            request.CookieContainer = _cookies;
            // The application's own transfers, apart from the add-in's connections to the same
            // server (2 at most, one of them held by its long poll).
            request.ConnectionGroupName = "OfficeHost";
            if (content != null)
            {
                request.ContentType = "application/octet-stream";
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(content, 0, content.Length);
                }
            }
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
