using BriroVan.Models;

namespace BriroVan.Models
{
    /// <summary>
    /// Constant values that are derived from the UNC path for the WebDav server folder 
    /// so we can quickly access the values passed
    /// </summary>
    public enum WebDavOffsets
    {
        /// <summary>
        /// Each value is the index of one segment of the split folder path, and callers read
        /// segments by these numbers, so renumbering changes which segment each name picks up.
        /// Index 0 has no name here.
        /// </summary>
        Host = 1,
        WebDav = 2,
        AssessmentId = 3,
        ProjectId = 4,
        ObjectTypeId = 5,
        WorkpaperId = 6,
        /// <summary>
        /// The sign-on token travels as a path segment, so it sits between the ids and the link
        /// guid and shifts every later offset if moved.
        /// </summary>
        SSOToken = 7,
        LinkGuidToSelect = 8,
        /// <summary>
        /// DocumentName is the last index. Any segment added after it needs the next number, 10.
        /// </summary>
        DocumentName = 9
    }
}

namespace BriroVan.Web.Interfaces
{
    /// <summary>
    /// Describes the data of the host agnostic file transfer required to edit a document in BriroVan
    /// </summary>
    public interface IHyperlinkObject
    {
        /// <summary>
        /// Assessment associated with the document
        /// </summary>
        int AssessmentId { get; set; }

        /// <summary>
        /// Project associated with the document
        /// </summary>
        int ProjectId { get; set; }

        /// <summary>
        /// Workpaper to associate the document with
        /// </summary>
        int WorkpaperId { get; set; }

        /// <summary>
        /// Specific BriroVan object type to associate the file with
        /// </summary>
        /// <value><see cref="TmObjectType"/></value>
        TmObjectType ObjectType { get; set; }

        /// <summary>
        /// User may or may not have the document in a state that is locked. If the workpaper requires it.
        /// Will be passed with the document regardless for web so that the backend dotnet service can verify
        /// the state
        /// </summary>
        string WorkflowState { get; set; }
        /// <summary>
        /// Id of the object you are attempting to link to.
        /// </summary>
        string LinkId { get; set; }
        /// <summary>
        /// Pretty much the text displayed on the link created.
        /// </summary>
        string LinkLabel { get; set; }
        /// <summary>
        /// BriroVan generated guid of the link to enable use of certain context menu actions.
        /// </summary>
        string LinkGuid { get; set; }

        /// <summary>
        /// BriroVan generated id of the object you're linking to.
        /// </summary>
        int LinkTargetId { get; set; }
    }

    /// <summary>
    /// Describes a link from a source object to a target object.
    /// </summary>
    public interface IHyperlinkCreateRequest
    {
        int AssessmentId { get; set; }
        int ProjectId { get; set; }
        int SourceId { get; set; }
        TmObjectType SourceObjectType { get; set; }
        int TargetId { get; set; }
        TmObjectType TargetObjectType { get; set; }
        /// <summary>
        /// The target has its own assessment and project, so a link can point outside the source's
        /// AssessmentId and ProjectId.
        /// </summary>
        int TargetAssessmentId { get; set; }
        int TargetProjectId { get; set; }
    }
}
