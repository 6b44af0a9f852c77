using System;
using System.Diagnostics;
using System.IO;


namespace BriroVan.Web.Interfaces
{
    public class UpdateAddInZipHelper
    {
        public const string AddInUpdatePrefix = "BriroVan_Integration.";

        /// <summary>
        /// Wildcard form of the prefix, used for file or folder lookups.
        /// </summary>
        public const string AddInUpdateName = "BriroVan_Integration.*";

        /// <summary>
        /// Searches all .zip files in a directory and returns the path to the .zip file containing the highest version
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns>Path of zip file with highest version</returns>
        public static string GetZipFileHighestVersion(string rootPath)
        {
            // An empty string, not null, means no usable package was found or the search failed.
            string result = "";
            try
            {
                // Only the top folder is searched, never subfolders.
                string[] zipFiles = Directory.GetFiles(rootPath, "*.zip", SearchOption.TopDirectoryOnly);
                if (zipFiles.Length > 0)
                {
                    Version highestVersion = null;
                    Version proposedVersion = null;
                    int highestIndex = 0;
                    for (int i = 0; i < zipFiles.Length; i++)
                    {
                        // A file whose name does not parse as a version yields null and is never
                        // chosen.
                        proposedVersion = GetZipAddInVersion(zipFiles[i]);
                        // The comparison is strictly greater, so with equal versions the first
                        // file in listing order wins.
                        if (IsProposedVersionHigher(highestVersion, proposedVersion))
                        {
                            highestVersion = proposedVersion;
                            highestIndex = i;
                        }
                    }
                    if (highestVersion != null)
                    {
                        result = zipFiles[highestIndex];
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as a missing folder are only traced, and the caller gets an empty
                // string.
                Trace.WriteLine(ex.Message);
            }
            return result;

        }

        /// <summary>
        /// A null proposal never wins, and any non-null proposal beats a null current version.
        /// </summary>
        public static bool IsProposedVersionHigher(Version currentVersion, Version proposedVersion)
        {
            if (proposedVersion == null)
            {
                return false;
            }

            if (currentVersion == null)
            {
                return true;
            }

            return proposedVersion > currentVersion;
        }

        /// <summary>
        /// Gets the version number present in the .zip file
        /// </summary>
        /// <param name="zipPathFilename"></param>
        /// <returns></returns>
        public static Version GetZipAddInVersion(string zipPathFilename)
        {
            Version version = null;
            try
            {
                string versionString = Path.GetFileNameWithoutExtension(zipPathFilename);
                versionString = versionString.Replace(AddInUpdatePrefix, "");
                if (!String.IsNullOrWhiteSpace(versionString))
                {
                    // Version needs two to four numeric parts; anything else throws, and the
                    // method returns null.
                    version = new Version(versionString);
                }
            }
            catch (Exception)
            {
            }

            return version;
        }

        /// <summary>
        /// Gets the target extraction path for a zip file.
        /// </summary>
        /// <returns>Path for extraction</returns>
        public static string GetTargetDirectoryAutoUpdate()
        {
            // Machine-wide folder, e.g. C:\ProgramData\BriroVan\Integration on a default Windows
            // install. GetVersionNumberFromRegistryPath looks for this same tail.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BriroVan", "Integration");
        }

        /// <summary>
        /// Gets the version number based on the server uri path
        /// </summary>
        /// <param name="uriPath"></param>
        /// <returns></returns>
        public static Version GetVersionNumberFromUriPath(string uriPath)
        {
            Version version = null;
            try
            {
                int index = uriPath.LastIndexOf(AddInUpdatePrefix) + AddInUpdatePrefix.Length;
                string versionAndAfter = uriPath.Remove(0, index);
                versionAndAfter = versionAndAfter.Split(new char[] { '/' })[0];
                if (!String.IsNullOrWhiteSpace(versionAndAfter))
                {
                    version = new Version(versionAndAfter);
                }
            }
            catch (Exception)
            {
            }
            return version;
        }

        /// <summary>
        /// Gets the version number from a path string based on BriroVan/Integration folder.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Version GetVersionNumberFromRegistryPath(string path)
        {
            Version version = null;
            try
            {
                string lookupString = "BriroVan\\Integration\\";
                // A match at position 0 is treated as not found, so something must come before
                // "BriroVan\Integration\".
                int index = path.LastIndexOf(lookupString) > 0 ? path.LastIndexOf(lookupString) + lookupString.Length : -1;
                if (index > 0)
                {
                    string versionString = path.Remove(0, index);
                    // Prepare to supply to GetZipFileHighestVersion -> GetZipAddInVersion
                    //  needs to look like "7.0.0.61"
                    //  get rid of any subfolders after version number
                    int i = versionString.IndexOf("\\");
                    if (i >= 0)
                        versionString = versionString.Remove(i, versionString.Length-i);
                    // Parse errors are swallowed, so a folder name that is not a version returns
                    // null.
                    version = new Version(versionString);
                }
            }
            catch (Exception)
            {
            }
            return version;
        }
    }
}
