// Stand-in for the ranges and the selection of Microsoft.Office.Interop.Word: spans of a stand-in
// Document's text (see Document.cs), with the members the Word add-in uses.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Character positions of a span that follows the document's edits.
    /// </summary>
    internal class Span
    {
        public int Start, End;
        public bool Gone;
    }

    /// <summary>
    /// A range is a span taken when it is read; it does not follow later edits.
    /// </summary>
    public class Range
    {
        internal readonly Document Document;

        internal Range(Document document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
        }

        public int Start { get; private set; }
        public int End { get; private set; }

        /// <summary>
        /// A picture shows as PictureMark; setting the text replaces the range's pictures too.
        /// </summary>
        public string Text
        {
            get { return Document.Chars.ToString(Start, End - Start); }
            set
            {
                string text = value.Replace(Document.PictureMark.ToString(), "");
                Document.Replace(Start, End, text);
                End = Start + text.Length;
            }
        }

        public Bookmarks Bookmarks
        {
            get { return new Bookmarks(Document, Start, End); }
        }

        public Hyperlinks Hyperlinks
        {
            get { return new Hyperlinks(Document, Start, End); }
        }

        public InlineShapes InlineShapes
        {
            get { return new InlineShapes(Document, Start, End); }
        }

        public Font Font
        {
            get { return new Font(Document, Start, End); }
        }

        public RangeInformation Information
        {
            get { return new RangeInformation(); }
        }

        public void Collapse(object Direction = null)
        {
            if (Document.Given(Direction) && (WdCollapseDirection)Direction == WdCollapseDirection.wdCollapseEnd) Start = End;
            else End = Start;
        }

        public void Select()
        {
            Document.Selection.Span.Start = Start;
            Document.Selection.Span.End = End;
            Document.Application.OnChanged();
        }

        /// <summary>
        /// Pastes the text that Selection.Copy took, in place of the range.
        /// </summary>
        public void PasteSpecial(object IconIndex = null, object Link = null, object Placement = null, object DisplayAsIcon = null, object DataType = null, object IconFileName = null, object IconLabel = null)
        {
            Text = Document.Application.Clipboard ?? "";
        }
    }

    /// <summary>
    /// The insertion point or the selected span of a document's window; it follows edits.
    /// </summary>
    public class Selection
    {
        private readonly Document _document;
        internal readonly Span Span = new Span();

        internal Selection(Document document)
        {
            _document = document;
        }

        public int Start
        {
            get { return Span.Start; }
        }

        public int End
        {
            get { return Span.End; }
        }

        public Range Range
        {
            get { return new Range(_document, Span.Start, Span.End); }
        }

        public RangeInformation Information
        {
            get { return new RangeInformation(); }
        }

        /// <summary>
        /// The stand-in's documents hold no tables.
        /// </summary>
        public Tables Tables { get; } = new Tables();

        public Paragraphs Paragraphs
        {
            get { return new Paragraphs(_document); }
        }

        public void Collapse(object Direction = null)
        {
            Range range = Range;
            range.Collapse(Direction);
            range.Select();
        }

        /// <summary>
        /// Deletes the selected span, or the character after the insertion point; returns how many
        /// characters went.
        /// </summary>
        public int Delete(object Unit = null, object Count = null)
        {
            int end = Span.Start == Span.End ? Math.Min(Span.End + 1, _document.Chars.Length) : Span.End;
            _document.Replace(Span.Start, end, "");
            return end - Span.Start;
        }

        /// <summary>
        /// Types text in place of the selection and leaves the insertion point after it.
        /// </summary>
        public void TypeText(string Text)
        {
            _document.Replace(Span.Start, Span.End, Text.Replace(Document.PictureMark.ToString(), ""));
            Span.Start = Span.End;
        }

        public void Copy()
        {
            _document.Application.Clipboard = Range.Text.Replace(Document.PictureMark.ToString(), "");
        }

        public void Paste()
        {
            TypeText(_document.Application.Clipboard ?? "");
        }

        public void PasteSpecial(object IconIndex = null, object Link = null, object Placement = null, object DisplayAsIcon = null, object DataType = null, object IconFileName = null, object IconLabel = null)
        {
            Paste();
        }
    }

    /// <summary>
    /// What Information[WdInformation] reports (a parameterized COM property): the stand-in's text
    /// is never in a table or a comment, and row and column numbers are -1 outside a table, as in Word.
    /// </summary>
    public class RangeInformation
    {
        public dynamic this[WdInformation Type]
        {
            get { return Type == WdInformation.wdWithInTable || Type == WdInformation.wdInCommentPane ? (object)false : -1; }
        }
    }

    /// <summary>
    /// The font of a range. Only Hidden is kept, on the range's pictures; the rest is the default.
    /// </summary>
    public class Font
    {
        private readonly Document _document;
        private readonly int _start, _end;

        internal Font(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        /// <summary>
        /// True is -1, as in COM.
        /// </summary>
        public int Hidden
        {
            get { return new InlineShapes(_document, _start, _end).Shapes.Any(s => s.Hidden) ? -1 : 0; }
            set
            {
                foreach (InlineShape shape in new InlineShapes(_document, _start, _end).Shapes) shape.Hidden = value != 0;
                _document.OnChanged();
            }
        }

        public int Bold
        {
            get { return 0; }
        }

        public int Italic
        {
            get { return 0; }
        }

        public string Name
        {
            get { return "Calibri"; }
        }

        public float Size
        {
            get { return 11; }
        }

        public WdUnderline Underline
        {
            get { return WdUnderline.wdUnderlineNone; }
        }
    }

    public class Paragraphs
    {
        private readonly Document _document;

        internal Paragraphs(Document document)
        {
            _document = document;
        }

        /// <summary>
        /// Adds a paragraph mark before Range (at the end of the document when not given).
        /// </summary>
        public object Add(object Range = null)
        {
            int at = Range is Range range ? range.Start : _document.Chars.Length;
            _document.Replace(at, at, "\r");
            return new Range(_document, at, at + 1);
        }
    }

    public class Tables
    {
        public Table this[int Index]
        {
            get { throw new COMException("The requested member of the collection does not exist.", unchecked((int)0x800A1735)); }
        }
    }

    public class Table
    {
        private Table()
        {
        }

        public Cell Cell(int Row, int Column)
        {
            throw new COMException("The requested member of the collection does not exist.", unchecked((int)0x800A1735));
        }
    }

    public class Cell
    {
        private Cell()
        {
        }

        public Range Range { get; private set; }
    }
}
