namespace BriroVan.Web.Interfaces
{
    public enum FileEventStatus
    {
        /// <summary>
        /// Members are listed in the order an edit moves through. The two error states follow,
        /// outside that sequence; the agent's and add-ins' states come after them, so stored
        /// numbers keep their meaning.
        /// </summary>
        Started,
        Downloading,
        Downloaded,
        Editing,
        Saving,
        DoneEditing,
        Uploading,
        Uploaded,
        Complete,
        ErrorDownloading,
        ErrorUploading,
        ClearCheckoutRequest,
        Error,
        Closed,
        ShowingForm,
        FileSaved,
        FileSubmissionError,
        ServiceUnavailable
    }
}
