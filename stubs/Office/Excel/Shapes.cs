// Stand-in for the picture and hyperlink objects of Microsoft.Office.Interop.Excel (the Excel PIA): a
// sheet's pictures (their image kept as the file's bytes) and its hyperlinks, on cells or pictures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Shapes : IEnumerable
    {
        private readonly Worksheet _sheet;
        internal readonly ItemList<Shape> List = new ItemList<Shape>();

        internal Shapes(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public int Count => List.Items.Count;

        /// <summary>
        /// Only pictures saved with the document: the file is read at once.
        /// </summary>
        public Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            if (_sheet.ProtectContents) throw new COMException("The sheet is protected.", -2146827284);
            int number = List.Items.Select(s => int.TryParse(s.Name.Substring(s.Name.LastIndexOf(' ') + 1), out int n) ? n : 0).DefaultIfEmpty().Max() + 1;
            return Add("Picture " + number, File.ReadAllBytes(Filename), Left, Top, Width, Height);
        }

        /// <summary>
        /// Index is a position from 1 or a shape's name.
        /// </summary>
        public Shape Item(object Index)
        {
            return Index is string name ? List.Items.First(s => s.Name == name) : List.At(Index);
        }

        public IEnumerator GetEnumerator()
        {
            return List.Items.GetEnumerator();
        }

        internal Shape Add(string name, byte[] image, float left, float top, float width, float height)
        {
            var shape = new Shape(_sheet, name, image, left, top, width, height);
            List.Add(shape);
            _sheet.Workbook.Touch();
            return shape;
        }
    }

    public class Shape
    {
        private MsoTriState _visible = MsoTriState.msoTrue;
        private string _alternativeText = "";

        internal Shape(Worksheet sheet, string name, byte[] image, float left, float top, float width, float height)
        {
            Sheet = sheet;
            Name = name;
            Image = image;
            Left = left;
            Top = top;
            Width = OriginalWidth = width;
            Height = OriginalHeight = height;
            Fill = new FillFormat();
            PictureFormat = new PictureFormat();
        }

        internal Worksheet Sheet { get; private set; }
        internal byte[] Image { get; private set; }
        internal float Width { get; set; }
        internal float Height { get; set; }
        internal float OriginalWidth { get; private set; }
        internal float OriginalHeight { get; private set; }

        public string Name { get; private set; }
        public float Left { get; private set; }
        public float Top { get; private set; }
        public MsoShapeType Type => MsoShapeType.msoPicture;
        public FillFormat Fill { get; private set; }
        public PictureFormat PictureFormat { get; private set; }
        public XlPlacement Placement { get; set; } = XlPlacement.xlMoveAndSize;

        public string AlternativeText
        {
            get { return _alternativeText; }
            set { _alternativeText = value; Sheet.Workbook.Touch(); }
        }

        public MsoTriState Visible
        {
            get { return _visible; }
            set { _visible = value; Sheet.Workbook.Touch(); }
        }

        /// <summary>
        /// The hyperlink on this picture, or null.
        /// </summary>
        public Hyperlink Hyperlink => Sheet.HyperlinkList.Items.FirstOrDefault(h => h.Shape == this);

        /// <summary>
        /// The cell under the picture's top left corner.
        /// </summary>
        public Range TopLeftCell => Sheet.CellAt(Left, Top);

        public void ScaleHeight(float Factor, MsoTriState RelativeToOriginalSize, object Scale = null)
        {
            Height = (RelativeToOriginalSize == MsoTriState.msoTrue ? OriginalHeight : Height) * Factor;
        }

        public void ScaleWidth(float Factor, MsoTriState RelativeToOriginalSize, object Scale = null)
        {
            Width = (RelativeToOriginalSize == MsoTriState.msoTrue ? OriginalWidth : Width) * Factor;
        }

        /// <summary>
        /// Selects the picture: the application's Selection is then a Picture.
        /// </summary>
        public void Select(object Replace = null)
        {
            Sheet.Workbook.Select(new Picture(this));
        }

        /// <summary>
        /// Deletes the picture with its hyperlink.
        /// </summary>
        public void Delete()
        {
            Hyperlink?.Delete();
            Sheet.Shapes.List.Remove(this);
            if (Sheet.Workbook.Selection is Picture picture && picture.Shape == this)
            {
                Sheet.Workbook.Select(TopLeftCell);
            }
            Sheet.Workbook.Touch();
        }
    }

    /// <summary>
    /// A selected picture, as Excel's Selection gives it.
    /// </summary>
    public class Picture
    {
        internal Picture(Shape shape)
        {
            Shape = shape;
        }

        internal Shape Shape { get; private set; }

        public string Name => Shape.Name;
        public ShapeRange ShapeRange => new ShapeRange(Shape);
    }

    public class ShapeRange
    {
        private readonly Shape _shape;

        internal ShapeRange(Shape shape)
        {
            _shape = shape;
        }

        public int Count => 1;
        public MsoShapeType Type => _shape.Type;

        public Shape Item(object Index)
        {
            return Index is string name && name == _shape.Name || !(Index is string) && Convert.ToInt32(Index) == 1 ? _shape : throw new COMException("The index is out of range.", unchecked((int)0x8002000B));
        }
    }

    public class FillFormat
    {
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
    }

    public class PictureFormat
    {
        public int TransparencyColor { get; set; }
        public MsoTriState TransparentBackground { get; set; } = MsoTriState.msoFalse;
    }

    /// <summary>
    /// The hyperlinks of a sheet, or of some of its cells.
    /// </summary>
    public class Hyperlinks : IEnumerable
    {
        private readonly Worksheet _sheet;
        private readonly Func<Hyperlink, bool> _filter;

        internal Hyperlinks(Worksheet sheet, Func<Hyperlink, bool> filter)
        {
            _sheet = sheet;
            _filter = filter ?? (link => true);
        }

        private List<Hyperlink> Items => _sheet.HyperlinkList.Items.Where(_filter).ToList();

        public int Count => Items.Count;

        public Hyperlink this[object Index] => ItemList<Hyperlink>.At(Items, Index);

        /// <summary>
        /// Anchor is a picture (a Shape) or a cell (a Range); a hyperlink it had is replaced.
        /// Arguments left out are null or Type.Missing.
        /// </summary>
        public dynamic Add(object Anchor, string Address, object SubAddress = null, object ScreenTip = null, object TextToDisplay = null)
        {
            if (_sheet.ProtectContents) throw new COMException("The sheet is protected.", -2146827284);
            var shape = Anchor as Shape;
            Range cell = (Anchor as Range)?.Cell(1, 1);
            _sheet.HyperlinkList.Items.FirstOrDefault(h => shape != null ? h.Shape == shape : h.Cell != null && h.Cell.Contains(cell))?.Delete();
            var link = new Hyperlink(_sheet, shape, cell, Address, Given(SubAddress), Given(ScreenTip), Given(TextToDisplay));
            _sheet.HyperlinkList.Add(link);
            _sheet.Workbook.Touch();
            return link;
        }

        /// <summary>
        /// By position, as a COM collection's enumerator: a link deleted during a foreach moves the
        /// next one into its place, which the foreach then skips; links added come at the end.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int index = 0; index < Count; index++)
            {
                yield return Items[index];
            }
        }

        private static string Given(object argument)
        {
            return argument == null || argument is Missing ? null : argument.ToString();
        }
    }

    public class Hyperlink
    {
        private readonly Worksheet _sheet;
        private string _address;
        private string _subAddress;

        internal Hyperlink(Worksheet sheet, Shape shape, Range cell, string address, string subAddress, string screenTip, string textToDisplay)
        {
            _sheet = sheet;
            Shape = shape;
            Cell = cell;
            _address = address;
            _subAddress = subAddress ?? "";
            ScreenTip = screenTip;
            TextToDisplay = textToDisplay;
        }

        internal Range Cell { get; private set; }
        internal string ScreenTip { get; private set; }
        internal string TextToDisplay { get; private set; }

        /// <summary>
        /// The picture it is on, or null for a hyperlink on a cell.
        /// </summary>
        public Shape Shape { get; private set; }

        /// <summary>
        /// The text shown, which for a picture's hyperlink is its address.
        /// </summary>
        public string Name => TextToDisplay ?? _address;

        public string Address
        {
            get { return _address; }
            set { _address = value; _sheet.Workbook.Touch(); }
        }

        public string SubAddress
        {
            get { return _subAddress; }
            set { _subAddress = value; _sheet.Workbook.Touch(); }
        }

        internal void Delete()
        {
            _sheet.HyperlinkList.Remove(this);
            _sheet.Workbook.Touch();
        }
    }
}
