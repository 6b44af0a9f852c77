/*
 * Carries the reply and request of an integration details call: the reply holds realm and user
 * ids, version results, checkout state, captions and tooltips, button visibility flags, hyperlink
 * lists and cookies, while the request passes every id as a string.
 */
using System.Collections.Generic;

namespace BriroVan.Web.Interfaces
{
    public class IntegrationDetailsModel
    {
        public int RealmId { get; set; }
        public int UserId { get; set; }
        public string AntiForgeryToken { get; set; }
        public bool VersionAccepted { get; set; }
        public string VersionMessage { get; set; }
        public string HostVersion { get; set; }
        public bool IHaveDocCheckedOut { get; set; }
        public bool IsSampleDocument { get; set; }
        public string UpdateToServerVersion { get; set; }
        public bool ServerSendsSaveAck { get; set; }
        public string IssueCaption { get; set; }
        public string IssueToolTip { get; set; }
        public string CoachingNoteCaption { get; set; }
        public string CoachingNoteTooltip { get; set; }
        public bool AddIssueBtnVisible { get; set; }
        public bool AddNoteBtnVisible { get; set; }
        public bool HyperlinkBtnsVisible { get; set; }
        public bool CheckInOutBtnsVisible { get; set; }
        public bool CheckInBtnVisible { get; set; }
        public bool CheckOutBtnVisible { get; set; }
        public bool CanCheckIn { get; set; }
        public bool ModifiedSinceCheckOut { get; set; }
        public bool AddIssueBtnEnabled { get; set; }
        /// <summary>
        /// Holds both hyperlink kinds side by side, HyperlinkData entries and AmHyperlinkData
        /// entries.
        /// </summary>
        public List<HyperlinkData> Hyperlinks { get; set; }
        public List<AmHyperlinkData> AmHyperlinks { get; set; }

        /// <summary>
        /// Starts all three lists empty rather than null, so callers can add at once; Cookies is
        /// set here though declared further down.
        /// </summary>
        public IntegrationDetailsModel() {
            Hyperlinks = new List<HyperlinkData>();
            AmHyperlinks = new List<AmHyperlinkData>();
            Cookies = new List<string>();
        }
		public string WorkpaperTitle { get; set; }
		public bool IsTMAnalysis { get; set; }
        public int MaxFileSize { get; set; }
        public List<string> Cookies { get; set; }
    }

    public class IntegrationDetailsRequest
    {
        /// <summary>
        /// Kept as strings, so the receiver must parse them; nothing here checks that they are
        /// numeric.
        /// </summary>
        public string AssessmentId { get; set; }
        public string ProjectId { get; set; }
        public string ObjectId { get; set; }
        public string ObjectType { get; set; }
        public string AuthenticationId { get; set; }
        public string Version { get; set; }
    }
}
