/*
 * Looks in CommonApplicationData\BriroVan\Integration for subfolders that are named as versions
 * and hold the requested file. It returns the full path to that file in the folder with the
 * highest version, or an empty string. One-part names such as "7" count as 7.0. Any exception,
 * such as a missing Integration folder, is swallowed and leaves the result empty.
 */
using System;
using System.IO;

namespace BriroVan
{
   /// <summary>
   /// Helper class to help find a correct version of the executable; must work with .NET 4.6
   /// </summary>
   public static class VersionPathHelper
   {
      /// <summary>
      /// Gets the latest app data version path.
      /// </summary>
      /// <param name="filepath">The filepath.</param>
      /// <returns></returns>
      public static string GetLatestAppDataVersionPath(string filepath)
      {
         string result = string.Empty;

         try
         {
            // Version() is 0.0 with no build or revision, so any real parsed version compares
            // above it.
            Version version, highestVersion = new Version();

            string highestVersionPath = string.Empty;

            // Only the file name is kept; any directory part of the argument is ignored.
            string fileName = Path.GetFileName(filepath);
            string integrationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroVan", "Integration");
            if (!string.IsNullOrEmpty(integrationPath))
            {
               foreach (string versionPath in Directory.GetDirectories(integrationPath))
               {
                  string versionFilePath = Path.Combine(versionPath, fileName);
                  if (File.Exists(versionFilePath))
                  {
                     string directoryName = new DirectoryInfo(versionPath).Name;

                     if (Version.TryParse(directoryName, out version))
                     {
                        // The comparison is strict, so when two folders map to the same version,
                        // such as "2" and "2.0", the one enumerated first wins.
                        if (version > highestVersion)
                        {
                           highestVersion = version;
                           highestVersionPath = versionPath;
                        }
                     }
                     else
                     {
                        //One part Version is not supported by Version class, but is supported by BriroVan versioning.
                        int versionMajorPart = 0;
                        if (int.TryParse(directoryName, out versionMajorPart))
                        {
                           version = new Version(versionMajorPart, 0);
                           if (version > highestVersion)
                           {
                              highestVersion = version;
                              highestVersionPath = versionPath;
                           }
                        }
                     }
                  }
               }
               if (highestVersion > new Version("0.0.0.0"))
               {
                  result = Path.Combine(highestVersionPath, fileName);
               }
            }
         }
         catch { }

         return result;
      }
   }
}
