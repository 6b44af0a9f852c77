// STAND-IN for Word's file format, not a real one: a document's text (a picture is the character
// \u0001 in it), its pictures with their image, its bookmarks and hyperlinks by character position and
// its protection, as JSON. An empty file is a new document; a file that is not JSON opens as its text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Word;
using Newtonsoft.Json;

namespace OfficeHost.Word
{
    public static class DocumentFile
    {
        public static Document Read(Application application, string fullName, string path, string name, byte[] content, bool readOnly)
        {
            var document = new Document(application, fullName, path, name, readOnly);
            string text = Encoding.UTF8.GetString(content);
            DocumentData data = text.StartsWith("{")
                ? JsonConvert.DeserializeObject<DocumentData>(text)
                : new DocumentData { Text = text.Replace(Document.PictureMark.ToString(), "") };
            document.Chars.Append(data.Text);
            document.Pictures.AddRange(data.Pictures.Select(p => new InlineShape(document, Convert.FromBase64String(p.Image)) { AlternativeText = p.AlternativeText, Hidden = p.Hidden }));
            document.BookmarkList.AddRange(data.Bookmarks.Select(b => new Bookmark(document, b.Name, b.Start, b.End)));
            document.HyperlinkList.AddRange(data.Hyperlinks.Select(h => new Hyperlink(document, h.Start, h.End) { Address = h.Address, SubAddress = h.SubAddress, ScreenTip = h.ScreenTip }));
            document.ProtectionType = data.Protection;
            document.Password = data.Password;
            document.Saved = true;
            return document;
        }

        public static byte[] Write(Document document)
        {
            DocumentData data;
            lock (document.Chars)
            {
                data = new DocumentData
                {
                    Text = document.Chars.ToString(),
                    Pictures = document.Pictures.Select(p => new PictureData { AlternativeText = p.AlternativeText, Hidden = p.Hidden, Image = Convert.ToBase64String(p.Picture) }).ToList(),
                    Bookmarks = document.BookmarkList.Select(b => new BookmarkData { Name = b.Name, Start = b.Span.Start, End = b.Span.End }).ToList(),
                    Hyperlinks = document.HyperlinkList.Select(h => new HyperlinkData { Start = h.Span.Start, End = h.Span.End, Address = h.Address, SubAddress = h.SubAddress, ScreenTip = h.ScreenTip }).ToList(),
                    Protection = document.ProtectionType,
                    Password = document.Password,
                };
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        public class DocumentData
        {
            public string Text = "";
            public List<PictureData> Pictures = new List<PictureData>();
            public List<BookmarkData> Bookmarks = new List<BookmarkData>();
            public List<HyperlinkData> Hyperlinks = new List<HyperlinkData>();
            public WdProtectionType Protection = WdProtectionType.wdNoProtection;
            public string Password = "";
        }

        /// <summary>
        /// The pictures in the order of their characters in the text.
        /// </summary>
        public class PictureData
        {
            public string AlternativeText;
            public bool Hidden;

            /// <summary>
            /// The image file's bytes, in base64.
            /// </summary>
            public string Image;
        }

        public class BookmarkData
        {
            public string Name;
            public int Start, End;
        }

        /// <summary>
        /// Over the characters from Start to End; a link on a picture is over its one character.
        /// </summary>
        public class HyperlinkData
        {
            public int Start, End;
            public string Address;
            public string SubAddress;
            public string ScreenTip;
        }
    }
}
