// STAND-IN: not the product's web server. The hub methods the desktop client invokes, answered
// from the server's own state and routed to the sender's group.
using System;
using BriroVan.Models;
using BriroVan.Web.Interfaces;
using Newtonsoft.Json.Linq;

namespace BriroVan.StandIn
{
    internal class IntegrationHub
    {
        private readonly ServerState _state;
        private readonly SignalRServer _signalR;

        public IntegrationHub(ServerState state, SignalRServer signalR)
        {
            _state = state;
            _signalR = signalR;
        }

        /// <summary>
        /// Runs one invocation (method name in any case) under the state lock. The first argument
        /// of every document request is the document's group, which gets the answers.
        /// </summary>
        public JToken Invoke(SignalRConnection caller, string method, JArray a)
        {
            string group = a.Count > 0 ? a[0].Type == JTokenType.String ? (string)a[0] : null : null;
            int workpaperId = a.Count > 1 && a[1].Type != JTokenType.Array ? (int)a[1] : 0;
            HyperlinkData link;
            switch (method.ToLowerInvariant())
            {
                case "documentinitialize":
                    _signalR.Join(caller, a[3].Values<string>());
                    break;
                case "documentclosed":
                    _signalR.Join(caller, new[] { group }, false);
                    break;
                case "copy":
                    _state.Clipboard = a[2].ToObject<ClipboardData>();
                    Ack(group, "copyack", workpaperId);
                    break;
                case "paste":
                    ClipboardData copied = _state.Clipboard;
                    Ack(group, "pasteAck", workpaperId, copied != null);
                    if (copied != null)
                    {
                        link = _state.AddLink(workpaperId, copied.ObjectType, copied.ObjectId, a[2].ToObject<ClipboardData>().TemporaryBookmarkId);
                        _signalR.SendToGroup(group, "linkcreated", workpaperId, new[] { link });
                    }
                    break;
                case "addissue":
                case "addnote":
                    bool issue = method.Equals("addissue", StringComparison.OrdinalIgnoreCase);
                    Ack(group, issue ? "addissueack" : "addnoteack", workpaperId);
                    link = _state.AddLink(workpaperId, issue ? TmObjectType.Issue : TmObjectType.CoachingNote, 0, a[2].ToObject<ClipboardData>().TemporaryBookmarkId);
                    _signalR.SendToGroup(group, "linkcreated", workpaperId, new[] { link });
                    break;
                case "deletelink":
                    Ack(group, "deletelinkack", workpaperId, (string)a[2]);
                    DeleteLink(group, workpaperId, (string)a[2]);
                    break;
                case "checkoutdocument":
                    Ack(group, "checkoutdocumentack", workpaperId);
                    bool checkedOut = _state.CheckOut(workpaperId, out string failureMessage);
                    _signalR.SendToGroup(group, "checkedoutdocumentreturn", workpaperId, checkedOut, failureMessage);
                    break;
                case "checkindocument":
                    Ack(group, "checkindocumentack", workpaperId);
                    _state.Release(workpaperId, "hub", true, null);
                    break;
                case "relaynavigatelink":
                    _state.Navigations.Add(new JObject { ["Via"] = "hub", ["WorkpaperId"] = workpaperId, ["GroupId"] = group, ["BookmarkGuid"] = a[2] });
                    break;
                case "canpasteack":
                    // The browser's paste into the document goes ahead when the add-in allows it.
                    if ((bool)a[4])
                    {
                        var target = a[3].ToObject<ClipboardData>();
                        link = _state.AddLink(workpaperId, target.ObjectType, target.ObjectId, target.TemporaryBookmarkId);
                        _signalR.SendToGroup(group, "linkcreated", workpaperId, new[] { link });
                    }
                    break;
                case "candeleteack":
                    if ((bool)a[3])
                    {
                        DeleteLink(group, workpaperId, (string)a[2]);
                    }
                    break;
                case "workpaperheartbeat":
                case "documentisalive":
                case "copyack":
                case "navigatelinkack":
                case "linkcreatedack":
                case "checkedoutdocumentreturnack":
                case "setbrowserfocusack":
                case "setaddinfocusack":
                    // Seen and logged; nothing to answer.
                    break;
                default:
                    throw new InvalidOperationException("IntegrationHub has no method " + method);
            }
            return null;
        }

        private void Ack(string group, string ack, params object[] args)
        {
            if (string.Equals(_state.WithheldAck, ack, StringComparison.OrdinalIgnoreCase))
            {
                _state.WithheldAck = null;
                return;
            }
            _signalR.SendToGroup(group, ack, args);
        }

        private void DeleteLink(string group, int workpaperId, string bookmarkGuid)
        {
            if (_state.LinksOf(workpaperId).RemoveAll(l => string.Equals(l.Bookmark, bookmarkGuid, StringComparison.OrdinalIgnoreCase)) > 0)
            {
                _signalR.SendToGroup(group, "linkdeleted", workpaperId, bookmarkGuid);
            }
        }
    }
}
