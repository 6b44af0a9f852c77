/*
 * Describes what was cut or copied for a later paste: the object's ids and type, a temporary
 * bookmark id, and optional point-to-point source and target details, each with a bookmark GUID,
 * column id, editor content and object id and type.
 */
using BriroVan.Models;


namespace BriroVan.Web.Interfaces
{
    public class ClipboardData
    {
        public int AssessmentId { get; set; }
        public int ProjectId { get; set; }
        public int ObjectId { get; set; }
        public TmObjectType ObjectType { get; set; }
        public string TemporaryBookmarkId { get; set; }
        /// <summary>
        /// Both point-to-point parts are null unless set, as no constructor creates them.
        /// </summary>
        public PointToPointSource PointToPointSource { get; set; }
        public PointToPointTarget PointToPointTarget { get; set; }
    }

    public class PointToPointTarget
    {
        public string BookmarkGuid { get; set; }
        public string EditorContent { get; set; }
        public string ColumnId { get; set; }
        public int ObjectId { get; set; }
        public TmObjectType ObjectType { get; set; }
    }

    public class PointToPointSource
    {
        public int AssessmentId { get; set; }
        public string BookmarkGuid { get; set; }
        public string ColumnId { get; set; }
        public string EditorContent { get; set; }
        public int ObjectId { get; set; }
        public TmObjectType ObjectType { get; set; }
        public int ProjectId { get; set; }
    }
}
