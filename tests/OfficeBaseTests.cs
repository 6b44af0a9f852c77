/*
 * Tests two OnAction rules with a Document subclass that counts IsHyperlinkSelected calls and
 * supplies an uninitialized BriroVanIntegration; each run of the delete-link action shows as one
 * count.
 */
using System.IO;
using System.Windows.Forms;
using BriroVan.OfficeCommon.Resources.Resources;
using BriroVan.OI.OfficeCommon;
using BriroVan.ServerCommunication;
using Xunit;

namespace BriroVan.Tests
{
    /// <summary>
    /// The ribbon rules of the Office add-ins' base class that sit in front of every job.
    /// </summary>
    public class OfficeBaseTests
    {
        private class Document : OfficeBaseClass
        {
            public int SelectionReads;

            public Document() : base("guid", "book.xlsx", Path.GetTempPath())
            {
                TmServerIntegration = new BriroVanIntegration();
            }

            public override string IsHyperlinkSelected()
            {
                SelectionReads++;
                return string.Empty;
            }
        }

        [Fact]
        public void OnAction_DropsASecondPressOfTheSameButtonWithinHalfASecond()
        {
            var document = new Document();

            document.OnAction("DeleteLinkBtn");
            // The second press follows at once, well inside half a second, so the count stays at
            // 1.
            document.OnAction("DeleteLinkBtn");

            Assert.Equal(1, document.SelectionReads);
        }

        [Fact]
        public void AnEditWhileNotCheckedOut_AsksToCheckOutOnce_AndIgnoresEditsWhileTheCheckOutIsPending()
        {
            var document = new Document { CheckInOutBtnsVisible = true };

            using (var boxes = MessageBoxes.Answer(DialogResult.Yes))
            {
                document.OnAction("AddIssueBtn");
                document.OnAction("AddNoteBtn");
                // All three are edits; the second and third come while the first one's check-out,
                // answered Yes, is still pending, so only one box appears.
                document.OnAction("paste2WayLinkBtn");

                Assert.Equal(new[] { LocalizedResources.MessageBoxCheckOutDocument }, boxes.Texts);
            }
        }
    }
}
