// Stand-in for the enumerations of Microsoft.Office.Interop.Word (the Word object model) that the
// Word add-in and the host program use.
namespace Microsoft.Office.Interop.Word
{
    public enum WdCollapseDirection
    {
        wdCollapseEnd = 0,
        wdCollapseStart = 1
    }

    /// <summary>
    /// What Range.Information and Selection.Information report.
    /// </summary>
    public enum WdInformation
    {
        wdWithInTable = 12,
        wdStartOfRangeRowNumber = 13,
        wdEndOfRangeRowNumber = 14,
        wdStartOfRangeColumnNumber = 16,
        wdEndOfRangeColumnNumber = 17,
        wdInCommentPane = 26
    }

    public enum WdOLEPlacement
    {
        wdInLine = 0
    }

    public enum WdProtectionType
    {
        wdNoProtection = -1,
        wdAllowOnlyReading = 3
    }

    public enum WdUnderline
    {
        wdUnderlineNone = 0
    }

    public enum WdViewType
    {
        wdPrintView = 3,
        wdReadingView = 7
    }

    public enum WdWindowState
    {
        wdWindowStateNormal = 0,
        wdWindowStateMinimize = 2
    }

    /// <summary>
    /// Document.Close's SaveChanges.
    /// </summary>
    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0,
        wdSaveChanges = -1,
        wdPromptToSaveChanges = -2
    }

    /// <summary>
    /// Document.CompatibilityMode: the Word version whose file format the document is in.
    /// </summary>
    public enum WdCompatibilityMode
    {
        wdWord2003 = 11,
        wdWord2013 = 15
    }
}
