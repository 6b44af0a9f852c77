using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;

namespace BriroVan.OI.OfficeCommon
{
    /// <summary>
    /// Shows the message the server sends about this add-in's version, such as a request to upgrade.
    /// </summary>
    public class VersionMessageHandler
    {
        public void HandleVersionMsg(string versionMsg)
        {
            MessageBox.Show(versionMsg, LocalizedResources.BriroVan, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
