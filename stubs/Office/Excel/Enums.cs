// Stand-in for the enumerations of Microsoft.Office.Interop.Excel (the Excel PIA) that the add-in uses.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// 0 means no copy or cut marquee.
    /// </summary>
    public enum XlCutCopyMode
    {
        xlCopy = 1,
        xlCut = 2
    }

    public enum XlPasteType
    {
        xlPasteAll = -4104
    }

    public enum XlPasteSpecialOperation
    {
        xlPasteSpecialOperationNone = -4142
    }

    /// <summary>
    /// How a picture follows the cells under it.
    /// </summary>
    public enum XlPlacement
    {
        xlMoveAndSize = 1,
        xlMove = 2
    }

    public enum XlWindowState
    {
        xlMinimized = -4140,
        xlNormal = -4143
    }
}
