using Microsoft.Office.Interop.Word;
using BriroVan.OI.OfficeCommon;

namespace BriroVan.OI.WordAddIn
{
    /// <summary>
    /// The bookmark and link look-ups that WordClass does on its document.
    /// </summary>
    internal class WordClassHelpers
    {
        /// <summary>
        /// Adds the temporary bookmark "TMP" + id at the selection and returns the id, which goes to
        /// the server with the copy, paste, issue or note and comes back as the new link's location.
        /// </summary>
        public string CreateBookmark(Document document)
        {
            string id = OfficeBaseClass.GetBookmarkName();
            object range = document.Application.Selection.Range;
            document.Bookmarks.Add(OfficeBaseClass.TMTempBookmarkPrefix + id, ref range);
            return id;
        }

        /// <summary>
        /// Selects the link whose address is url, or whose address holds linkGuid, ignoring case.
        /// </summary>
        public bool SelectHyperlinkBookmark(Document document, string url, string linkGuid)
        {
            foreach (Hyperlink hyperlink in document.Hyperlinks)
            {
                if (string.Equals(hyperlink.Address, url, System.StringComparison.OrdinalIgnoreCase)
                    || string.Equals(OfficeBaseClass.GetGuidFromLinkAddress(document.Name, hyperlink.Address), linkGuid, System.StringComparison.OrdinalIgnoreCase))
                {
                    hyperlink.Range.Select();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The picture whose link holds linkGuid, or null.
        /// </summary>
        public void GetHyperlinkInlineImage(Document document, string linkGuid, out InlineShape inlineShape)
        {
            inlineShape = null;
            for (int i = 1; i <= document.InlineShapes.Count && inlineShape == null; i++)
            {
                Hyperlink hyperlink = document.InlineShapes[i].Hyperlink;
                if (hyperlink != null && string.Equals(OfficeBaseClass.GetGuidFromLinkAddress(document.Name, hyperlink.Address), linkGuid, System.StringComparison.OrdinalIgnoreCase))
                {
                    inlineShape = document.InlineShapes[i];
                }
            }
        }

        /// <summary>
        /// True for a document in an older Word's file format.
        /// </summary>
        public static bool IsOpenInCompatibiltyMode(Document document)
        {
            return document.CompatibilityMode < (int)WdCompatibilityMode.wdWord2013;
        }
    }
}
