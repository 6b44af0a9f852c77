/*
 * Finds the newest installed LinkProtocolHandler.exe through VersionPathHelper and starts it with
 * this process's own arguments, quoted again so that the usual Windows command-line parsing gives
 * the child the same strings. If no version is found, a message goes to both the trace output and
 * the console. Exceptions are only traced, and the stub never waits for the child process.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace BriroVan.LinkProtocolHandler.Stub
{
   class ProgramLinkProtocolStub
   {
      static void Main(string[] args)
      {
         try
         {
            Trace.WriteLine("BriroVan.LinkProtocolHanlder.Stub - Begin");

            //Try finding the latest version link protocol handler.
            string linkProtocolHandler = VersionPathHelper.GetLatestAppDataVersionPath("LinkProtocolHandler.exe");
            if (string.IsNullOrEmpty(linkProtocolHandler))
            {
               string noLatestVersionMessage = "BriroVan.LinkProtocolHanlder.Stub - No version path found for LinkProtocolHandler.exe";
               Trace.WriteLine(noLatestVersionMessage);
               Console.WriteLine(noLatestVersionMessage);
            }
            else
            {
               // Each argument is quoted on its own and then joined with single spaces.
               string arguments = string.Join(" ", Array.ConvertAll(args, QuoteArgument));

               Trace.WriteLine("BriroVan.LinkProtocolHanlder.Stub - Launch " + linkProtocolHandler + " " + arguments);

               ProcessStartInfo processInfo = new ProcessStartInfo { FileName = linkProtocolHandler, Arguments = arguments, UseShellExecute = false };

               // The started process is not awaited, and its exit code is not passed back.
               Process.Start(processInfo);
            }
         }
         catch (Exception ex)
         {
            // The exception is written to the trace output and not rethrown, so Main still returns
            // normally.
            Trace.WriteLine("BriroVan.LinkProtocolHanlder.Stub - caught an exception: " + ex.Message);
         }
         finally
         {
            Trace.WriteLine("BriroVan.LinkProtocolHanlder.Stub - End");
         }
      }

      /// <summary>
      /// Quotes an argument so that it is passed on to the launched process unchanged.
      /// </summary>
      private static string QuoteArgument(string argument)
      {
         if (argument == null)
         {
            // A null argument becomes an empty quoted pair, so later arguments keep their
            // positions.
            return "\"\"";
         }
         // An empty string fails the length check and is quoted below, which yields "".
         if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
         {
            return argument;
         }

         StringBuilder quoted = new StringBuilder("\"");
         int backslashes = 0;
         foreach (char c in argument)
         {
            if (c == '\\')
            {
               backslashes++;
               continue;
            }
            // Backslashes are counted until a non-backslash character. Before a quote they are
            // doubled, plus one more to escape the quote: a\"b becomes "a\\\"b". Before any other
            // character they stay as they are.
            quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
            quoted.Append(c);
            backslashes = 0;
         }
         // Trailing backslashes are doubled so the closing quote is not escaped: C:\dir\ becomes
         // "C:\dir\\".
         quoted.Append('\\', backslashes * 2).Append('"');
         return quoted.ToString();
      }
   }
}
