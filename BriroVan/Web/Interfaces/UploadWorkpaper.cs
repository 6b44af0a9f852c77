/*
 * Request and reply for uploading a workpaper: the request carries ids, title and analysis flag as
 * strings, and the reply reports success, the workpaper id and a message.
 */
namespace BriroVan.Web.Interfaces
{
    public class UploadWorkpaperModel
    {
        public bool UploadedSuccessfully { get; set; }

        public int WorkpaperId { get; set; }

        public string Message { get; set; }
    }

    public class UploadWorkpaperRequest
    {
        public string AssessmentId { get; set; }
        public string ProjectId { get; set; }
        public string ObjectId { get; set; }
        public string ObjectType { get; set; }
        public string AuthenticationId { get; set; }
        public string Title { get; set; }
        public string IsTMAnalytics { get; set; }
    }
}
