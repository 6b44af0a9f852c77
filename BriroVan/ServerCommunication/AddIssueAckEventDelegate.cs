/*
 * Callback signature for an add-issue acknowledgement, carrying the workpaper's id.
 */
namespace BriroVan.ServerCommunication
{
    public delegate void AddIssueAckReceivedEventDelegate(int workpaperId);
}
