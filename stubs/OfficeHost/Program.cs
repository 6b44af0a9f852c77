// STAND-IN for an Office application, not a real one: starts the host with one application's part.
using System;
using System.Linq;
using System.Windows.Forms;
using OfficeHost.Excel;
using OfficeHost.Word;

namespace OfficeHost
{
    internal static class Program
    {
        /// <summary>
        /// OfficeHost.exe excel|word &lt;add-in assembly&gt; [/r] [document]: loads the add-in, then opens the
        /// document (a file or a webdav address; /r read-only).
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            IHostedApplication application = args.Length < 2 ? null : NewApplication(args[0]);
            if (application == null)
            {
                Console.Error.WriteLine("Usage: OfficeHost.exe excel|word <add-in assembly> [/r] [document]");
                return 2;
            }
            bool readOnly = args.Skip(2).Contains("/r", StringComparer.OrdinalIgnoreCase);
            string document = args.Skip(2).FirstOrDefault(a => !string.Equals(a, "/r", StringComparison.OrdinalIgnoreCase));

            System.Windows.Forms.Application.EnableVisualStyles();
            var window = new HostWindow(application, args[1]);
            if (document != null)
            {
                window.Load += (sender, e) => application.Open(document, readOnly);
            }
            System.Windows.Forms.Application.Run(window);
            return 0;
        }

        private static IHostedApplication NewApplication(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "excel":
                    return new ExcelHost();
                case "word":
                    return new WordHost();
                default:
                    return null;
            }
        }
    }
}
