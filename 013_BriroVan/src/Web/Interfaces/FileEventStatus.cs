namespace BriroVan.Web.Interfaces
{
    public enum FileEventStatus
    {
        /// <summary>
        /// Members are listed in the order an edit moves through. The two error states come last
        /// and are outside that sequence.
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
        ErrorUploading
    }
}
