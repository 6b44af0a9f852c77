// STAND-IN: not the product's web server. A small replacement that keeps real state in memory
// (documents on disk) so that the desktop parts can be run and tested on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriroVan.Models;
using BriroVan.Web.Interfaces;
using Newtonsoft.Json.Linq;

namespace BriroVan.StandIn
{
    /// <summary>
    /// What the server knows and has seen. Every member is used under Lock.
    /// </summary>
    internal class ServerState
    {
        public readonly object Lock = new object();
        public readonly string DocumentsFolder;

        /// <summary>The IntegrationDetailsModel settings; the control endpoint merges into them.</summary>
        public readonly JObject Details = JObject.FromObject(new
        {
            RealmId = 1,
            UserId = 2,
            VersionMessage = "",
            IssueCaption = "Issue",
            CoachingNoteCaption = "Coaching Note",
            AddIssueBtnVisible = true,
            AddIssueBtnEnabled = true,
            AddNoteBtnVisible = true,
            HyperlinkBtnsVisible = true,
            CheckInOutBtnsVisible = false,
            ServerSendsSaveAck = false,
            IsSampleDocument = false,
            UpdateToServerVersion = (string)null,
        });

        /// <summary>Session id to its anti-forgery token.</summary>
        public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public readonly Dictionary<int, List<HyperlinkData>> Links = new Dictionary<int, List<HyperlinkData>>();
        public readonly Dictionary<int, string> CheckedOutBy = new Dictionary<int, string>();
        public readonly HashSet<int> ModifiedSinceCheckOut = new HashSet<int>();
        public readonly Dictionary<string, List<JObject>> Versions = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
        public readonly List<JObject> Navigations = new List<JObject>();
        public readonly List<JObject> CheckIns = new List<JObject>();
        public readonly List<JObject> Invocations = new List<JObject>();
        public readonly List<JObject> Requests = new List<JObject>();
        public ClipboardData Clipboard;
        public byte[] UpdateZip;
        public int? NextPutStatus;
        public string WithheldAck;
        private int _lastObjectId = 1000;

        public ServerState(string documentsFolder)
        {
            DocumentsFolder = Path.GetFullPath(documentsFolder);
            Directory.CreateDirectory(DocumentsFolder);
        }

        public string Me => "User " + Details["UserId"];

        public string GroupId(int workpaperId) => Details["RealmId"] + "-" + Details["UserId"] + "-" + workpaperId;

        public List<HyperlinkData> LinksOf(int workpaperId)
        {
            if (!Links.TryGetValue(workpaperId, out List<HyperlinkData> links))
            {
                Links[workpaperId] = links = new List<HyperlinkData>();
            }
            return links;
        }

        /// <summary>
        /// A new link in the workpaper to a target object, with a new bookmark GUID; a target id
        /// of 0 creates a new object of that type (a new issue or note).
        /// </summary>
        public HyperlinkData AddLink(int workpaperId, TmObjectType targetType, int targetId, string temporaryBookmarkId)
        {
            var link = new HyperlinkData
            {
                Id = ++_lastObjectId,
                TargetId = targetId == 0 ? ++_lastObjectId : targetId,
                TargetObjectType = targetType,
                WorkflowStateIcon = targetId == 0 ? "icoNotStarted" : "icoInProgress",
                Bookmark = Guid.NewGuid().ToString(),
                TemporaryBookmarkId = temporaryBookmarkId,
                IsVisible = true,
                DocumentExt = "",
            };
            string caption = targetType == TmObjectType.Issue ? (string)Details["IssueCaption"]
                : targetType == TmObjectType.CoachingNote ? (string)Details["CoachingNoteCaption"] : targetType.ToString();
            link.Label = caption + " " + link.TargetId;
            LinksOf(workpaperId).Add(link);
            return link;
        }

        /// <summary>Checks the workpaper out to this user unless someone else holds it.</summary>
        public bool CheckOut(int workpaperId, out string failureMessage)
        {
            failureMessage = "";
            if (CheckedOutBy.TryGetValue(workpaperId, out string holder) && holder != Me)
            {
                failureMessage = "The workpaper is checked out by " + holder;
                return false;
            }
            if (holder == null)
            {
                ModifiedSinceCheckOut.Remove(workpaperId);
            }
            CheckedOutBy[workpaperId] = Me;
            return true;
        }

        /// <summary>Releases this user's check-out, and records a check-in when it is one.</summary>
        public void Release(int workpaperId, string via, bool checkIn, string comment)
        {
            if (CheckedOutBy.TryGetValue(workpaperId, out string holder) && holder == Me)
            {
                CheckedOutBy.Remove(workpaperId);
            }
            if (checkIn)
            {
                CheckIns.Add(new JObject { ["WorkpaperId"] = workpaperId, ["Via"] = via, ["Comment"] = comment, ["Time"] = DateTime.UtcNow });
            }
        }

        public IntegrationDetailsModel IntegrationDetails(int workpaperId, string antiForgeryToken)
        {
            IntegrationDetailsModel model = Details.ToObject<IntegrationDetailsModel>();
            bool mine = CheckedOutBy.TryGetValue(workpaperId, out string holder) && holder == Me;
            model.AntiForgeryToken = antiForgeryToken;
            model.VersionAccepted = true;
            model.IHaveDocCheckedOut = mine;
            model.CanCheckIn = mine;
            model.CheckInBtnVisible = model.CheckInOutBtnsVisible && mine;
            model.CheckOutBtnVisible = model.CheckInOutBtnsVisible && !mine;
            model.ModifiedSinceCheckOut = mine && ModifiedSinceCheckOut.Contains(workpaperId);
            model.Hyperlinks = LinksOf(workpaperId).ToList();
            return model;
        }

        /// <summary>
        /// Where a document lives: {folder}/{A}/{P}/{OT}/{WP}/{name}; its versions are kept in
        /// versions/{n}/ beside it.
        /// </summary>
        public string DocumentFile(string key) => Path.Combine(DocumentsFolder, key.Replace('/', Path.DirectorySeparatorChar));

        public void StoreVersion(string key, byte[] content, JObject upload)
        {
            if (!Versions.TryGetValue(key, out List<JObject> versions))
            {
                Versions[key] = versions = new List<JObject>();
            }
            string file = DocumentFile(key);
            string copy = Path.Combine(Path.GetDirectoryName(file), "versions", (versions.Count + 1).ToString(), Path.GetFileName(file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.WriteAllBytes(copy, content);
            File.Copy(copy, file, true);
            upload["Version"] = versions.Count + 1;
            upload["Size"] = content.Length;
            upload["File"] = copy;
            upload["Time"] = DateTime.UtcNow;
            versions.Add(upload);
        }

        /// <summary>Everything the server has seen, for the control endpoint.</summary>
        public JObject Report()
        {
            var documents = new JObject();
            foreach (string file in Directory.GetFiles(DocumentsFolder, "*", SearchOption.AllDirectories))
            {
                string key = file.Substring(DocumentsFolder.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                if (key.Split('/').Length == 5)
                {
                    documents[key] = new JObject
                    {
                        ["File"] = file,
                        ["Size"] = new FileInfo(file).Length,
                        ["Versions"] = new JArray(Versions.TryGetValue(key, out List<JObject> versions) ? versions : new List<JObject>()),
                    };
                }
            }
            return new JObject
            {
                ["Details"] = Details.DeepClone(),
                ["Documents"] = documents,
                ["Links"] = JObject.FromObject(Links),
                ["CheckedOutBy"] = JObject.FromObject(CheckedOutBy),
                ["CheckIns"] = new JArray(CheckIns),
                ["Clipboard"] = Clipboard == null ? null : JObject.FromObject(Clipboard),
                ["Navigations"] = new JArray(Navigations),
                ["Invocations"] = new JArray(Invocations),
                ["Requests"] = new JArray(Requests),
            };
        }
    }
}
