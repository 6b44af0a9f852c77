/*
 * Holds one hyperlink's data as plain settable properties: an integer id, a label, a bookmark, two
 * GUID strings, and paired source and target locations.
 */
namespace BriroVan.Web.Interfaces
{
    public class AmHyperlinkData
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public string Bookmark { get; set; }
        public string AMTMGUID { get; set; }
        public string OriginalTMGUID { get; set; }
        public string SourceLocation { get; set; }        
        public string TargetLocation { get; set; }
        public string SisterSourceLocation { get; set; }
        public string SisterTargetLocation { get; set; }
    }
}
