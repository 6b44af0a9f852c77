/*
 * Request and reply for setting a workpaper's analysis flag: the request passes ids and the flag
 * as strings, and the reply reports success, the workpaper id and a message.
 */
namespace BriroVan.Web.Interfaces
{
    public class SetIsTmAnalysisModel
    {
        public bool UpdatedSuccessfully { get; set; }

        public int WorkpaperId { get; set; }

        public string Message { get; set; }
    }

    public class SetIsTmAnalysisRequest
    {
        public string AssessmentId { get; set; }
        public string ProjectId { get; set; }
        public string ObjectId { get; set; }
        public string ObjectType { get; set; }
        public string AuthenticationId { get; set; }
        public string IsTMAnalytics { get; set; }
    }
}
