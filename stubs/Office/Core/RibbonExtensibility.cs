// Stand-in for IRibbonExtensibility of Microsoft.Office.Core (office.dll): the add-in's ribbon object,
// which the host asks for its customUI XML and whose callbacks it calls by the names in that XML.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// The customUI XML for a ribbon of the host, e.g. "Microsoft.Excel.Workbook".
        /// </summary>
        string GetCustomUI(string RibbonID);
    }
}
