/*
 * Shapes hyperlink data: HyperlinkData describes one link to a target object and can hold bookmark
 * models keyed by string, each pairing a source object, bookmark and field with an optional
 * target.
 */
using BriroVan.Models;
using System.Collections.Generic;

namespace BriroVan.Web.Interfaces
{
    public class HyperlinkBookmarkModel
    {
        public int Id { get; set; }
        public int SourceId { get; set; }
        public TmObjectType SourceObjectType { get; set; }
        public string SourceBookmark { get; set; }
        public string SourceField { get; set; }
        /// <summary>
        /// Nullable, so a bookmark model can have no target object.
        /// </summary>
        public int? TargetId { get; set; }
        public TmObjectType? TargetObjectType { get; set; }
        public string TargetBookmark { get; set; }
        public string TargetField { get; set; }
        public bool Visible { get; set; }
    }

    public class HyperlinkData
    {
        public const string TMLinkPrefix = "brirovanlink://";

        public int Id { get; set; }
        public int TargetId { get; set; }
        public TmObjectType TargetObjectType { get; set; }
        public string WorkflowStateIcon { get; set; }
        public string Label { get; set; }
        public string Bookmark { get; set; }
        public string NewBookmark { get; set; }
        public string DocumentExt { get; set; }
        public string TemporaryBookmarkId { get; set; }
        public bool IsVisible { get; set; }
        public string PointToPointCss { get; set; }
        /// <summary>
        /// Null until assigned; no constructor creates it.
        /// </summary>
        public Dictionary<string, HyperlinkBookmarkModel> LinkCollection { get; set; }
    }
}
