using System;
using System.IO;

namespace BriroVan.Web.Interfaces
{

    public class IntegrationHelper
    {
        public static bool IsUsingIntegrationAgent(string path)
        {
            // True only when the path lies under a BriroVan.Integration.Agent folder, with either
            // slash style, and its .json metadata file exists.
            return (!String.IsNullOrEmpty(path) && (path.IndexOf("\\BriroVan.Integration.Agent\\", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   path.IndexOf("/BriroVan.Integration.Agent/", StringComparison.OrdinalIgnoreCase) >= 0) && File.Exists(path + FileMetadataHelper.jsonext));
        }
    }
}
