// Stand-in for the bookmarks, hyperlinks, inline pictures and story collections of
// Microsoft.Office.Interop.Word, over a stand-in Document's text (see Document.cs). A collection is
// read from a range; enumerating it enumerates a copy, so items may be deleted meanwhile, as with COM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public class Bookmarks : IEnumerable
    {
        private readonly Document _document;
        private readonly int _start, _end;

        internal Bookmarks(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        /// <summary>
        /// Adds the bookmark over Range (a Range), or moves the one of that name there.
        /// </summary>
        public Bookmark Add(string Name, ref object Range)
        {
            var range = (Range)Range;
            _document.BookmarkList.RemoveAll(b => b.Name == Name);
            var bookmark = new Bookmark(_document, Name, range.Start, range.End);
            _document.BookmarkList.Add(bookmark);
            _document.OnChanged();
            return bookmark;
        }

        public IEnumerator GetEnumerator()
        {
            return _document.BookmarkList.Where(b => b.Span.Start >= _start && b.Span.End <= _end).ToList().GetEnumerator();
        }
    }

    public class Bookmark
    {
        private readonly Document _document;
        internal readonly Span Span;

        internal Bookmark(Document document, string name, int start, int end)
        {
            _document = document;
            Name = name;
            Span = new Span { Start = start, End = end };
        }

        public string Name { get; private set; }

        public Range Range
        {
            get { return new Range(_document, Span.Start, Span.End); }
        }

        public void Select()
        {
            Range.Select();
        }

        public void Delete()
        {
            _document.BookmarkList.Remove(this);
            _document.OnChanged();
        }
    }

    public class Hyperlinks : IEnumerable
    {
        private readonly Document _document;
        private readonly int _start, _end;

        internal Hyperlinks(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        private List<Hyperlink> Links
        {
            get { return _document.HyperlinkList.Where(h => h.Span.Start >= _start && h.Span.End <= _end).OrderBy(h => h.Span.Start).ToList(); }
        }

        public int Count
        {
            get { return Links.Count; }
        }

        /// <summary>
        /// Anchor is a picture (the link is on it) or a Range, whose text becomes TextToDisplay (or
        /// the address, when the range is empty). Anything else is a type mismatch, as in Word.
        /// </summary>
        public Hyperlink Add(object Anchor, object Address = null, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null, object Target = null)
        {
            Hyperlink link;
            if (Anchor is InlineShape shape)
            {
                link = new Hyperlink(_document, shape.Position, shape.Position + 1);
            }
            else if (Anchor is Range range)
            {
                string text = Document.Given(TextToDisplay) ? Convert.ToString(TextToDisplay) : range.Start == range.End ? Convert.ToString(Address) : null;
                if (text != null) range.Text = text;
                link = new Hyperlink(_document, range.Start, range.End);
            }
            else
            {
                throw new COMException("Type mismatch.", unchecked((int)0x80020005));
            }
            link.Address = Document.Given(Address) ? Convert.ToString(Address) : "";
            link.SubAddress = Document.Given(SubAddress) ? Convert.ToString(SubAddress) : "";
            link.ScreenTip = Document.Given(ScreenTip) ? Convert.ToString(ScreenTip) : "";
            _document.HyperlinkList.RemoveAll(h => h.Span.Start == link.Span.Start && h.Span.End == link.Span.End);
            _document.HyperlinkList.Add(link);
            _document.OnChanged();
            return link;
        }

        public IEnumerator GetEnumerator()
        {
            return Links.GetEnumerator();
        }
    }

    public class Hyperlink
    {
        private readonly Document _document;
        internal readonly Span Span;
        private string _address;

        internal Hyperlink(Document document, int start, int end)
        {
            _document = document;
            Span = new Span { Start = start, End = end };
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; _document.OnChanged(); }
        }

        public string SubAddress { get; set; }
        public string ScreenTip { get; set; }

        public Range Range
        {
            get { return new Range(_document, Span.Start, Span.End); }
        }

        /// <summary>
        /// The floating shape the link is on: the stand-in's pictures are all inline, so none.
        /// </summary>
        public Shape Shape
        {
            get { return null; }
        }
    }

    public class InlineShapes
    {
        private readonly Document _document;
        private readonly int _start, _end;

        internal InlineShapes(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        internal List<InlineShape> Shapes
        {
            get { return _document.Pictures.Skip(_document.Marks(0, _start)).Take(_document.Marks(_start, _end)).ToList(); }
        }

        public int Count
        {
            get { return Shapes.Count; }
        }

        /// <summary>
        /// From 1, as in COM.
        /// </summary>
        public InlineShape this[int Index]
        {
            get { return Shapes[Index - 1]; }
        }

        /// <summary>
        /// Inserts the picture file in place of Range (at the start of the document when not given);
        /// its content is kept in the document.
        /// </summary>
        public InlineShape AddPicture(string FileName, object LinkToFile = null, object SaveWithDocument = null, object Range = null)
        {
            var shape = new InlineShape(_document, File.ReadAllBytes(FileName));
            var range = Range as Range ?? new Range(_document, 0, 0);
            _document.Replace(range.Start, range.End, Document.PictureMark.ToString(), shape);
            return shape;
        }
    }

    public class InlineShape
    {
        private readonly Document _document;
        internal readonly byte[] Picture;
        internal bool Hidden;

        internal InlineShape(Document document, byte[] picture)
        {
            _document = document;
            Picture = picture;
        }

        /// <summary>
        /// Its character's position; a picture that has been deleted has none, and throws.
        /// </summary>
        internal int Position
        {
            get
            {
                int index = _document.Pictures.IndexOf(this);
                if (index < 0) throw new COMException("The object has been deleted.", unchecked((int)0x800A16BF));
                int position = -1;
                for (int i = 0; i <= index; i++) position = _document.Chars.ToString().IndexOf(Document.PictureMark, position + 1);
                return position;
            }
        }

        public string AlternativeText { get; set; }
        public FillFormat Fill { get; } = new FillFormat();
        public PictureFormat PictureFormat { get; } = new PictureFormat();

        public Hyperlink Hyperlink
        {
            get { return _document.HyperlinkList.FirstOrDefault(h => h.Span.Start == Position && h.Span.End == Position + 1); }
        }

        public Range Range
        {
            get { return new Range(_document, Position, Position + 1); }
        }

        public void Select()
        {
            Range.Select();
        }
    }

    public class FillFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
    }

    public class PictureFormat
    {
        public MsoTriState TransparentBackground { get; set; } = MsoTriState.msoFalse;
        public int TransparencyColor { get; set; }
    }

    /// <summary>
    /// A floating shape. The stand-in's pictures are all inline, so there are none.
    /// </summary>
    public class Shape
    {
        private Shape()
        {
        }

        public string AlternativeText { get; set; }
        public Range Anchor { get; private set; }

        public void Select(object Replace = null)
        {
            Anchor.Select();
        }
    }

    /// <summary>
    /// The comments, endnotes and footnotes stories: the stand-in's documents have none.
    /// </summary>
    public class Comments : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return Enumerable.Empty<Comment>().GetEnumerator();
        }
    }

    public class Comment
    {
        private Comment()
        {
        }

        public Range Range { get; private set; }

        public void Edit()
        {
            Range.Select();
        }
    }

    public class Endnotes : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return Enumerable.Empty<Endnote>().GetEnumerator();
        }
    }

    public class Endnote
    {
        private Endnote()
        {
        }

        public Range Range { get; private set; }
    }

    public class Footnotes : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return Enumerable.Empty<Footnote>().GetEnumerator();
        }
    }

    public class Footnote
    {
        private Footnote()
        {
        }

        public Range Range { get; private set; }
    }
}
