// Stand-in for the ribbon interfaces of Microsoft.Office.Core (office.dll). The host (Office, or the
// host program here) implements them and hands them to the add-in's ribbon callbacks.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// The loaded ribbon, handed to the customUI onLoad callback.
    /// </summary>
    public interface IRibbonUI
    {
        /// <summary>
        /// Asks the host to call every control's get* callbacks again.
        /// </summary>
        void Invalidate();

        /// <summary>
        /// Asks the host to call the get* callbacks of one control again.
        /// </summary>
        void InvalidateControl(string ControlID);
    }

    /// <summary>
    /// The control whose callback runs.
    /// </summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }
}
