// Stand-in for the worksheet and range objects of Microsoft.Office.Interop.Excel (the Excel PIA): a
// sheet's cell texts, pictures and hyperlinks in memory. Cells are 48 points wide and 15 high.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Shapes = new Shapes(this);
            ActiveCell = Cell(1, 1);
        }

        internal Workbook Workbook { get; private set; }
        internal readonly ItemList<Hyperlink> HyperlinkList = new ItemList<Hyperlink>();
        internal Range ActiveCell { get; set; }

        /// <summary>
        /// A protected sheet takes no new pictures or hyperlinks.
        /// </summary>
        internal bool ProtectContents { get; set; }

        public string Name { get; private set; }
        public Shapes Shapes { get; private set; }
        public Hyperlinks Hyperlinks => new Hyperlinks(this, null);

        public void Activate()
        {
            Workbook.Activate(this);
        }

        internal Range Cell(int row, int column)
        {
            return new Range(this, new Area(row, column, 1, 1));
        }

        /// <summary>
        /// A cell by its address, e.g. "B3".
        /// </summary>
        internal Range Cell(string address)
        {
            string letters = new string(address.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant();
            int column = letters.Aggregate(0, (number, letter) => number * 26 + letter - 'A' + 1);
            return Cell(int.Parse(address.Substring(letters.Length)), column);
        }

        /// <summary>
        /// The cell at a point of the sheet, in points from its top left corner.
        /// </summary>
        internal Range CellAt(double left, double top)
        {
            return Cell((int)(top / Range.RowHeight) + 1, (int)(left / Range.ColumnWidth) + 1);
        }

        internal Dictionary<string, string> Values
        {
            get { lock (_values) return new Dictionary<string, string>(_values); }
        }

        internal string GetValue(string address)
        {
            lock (_values) return _values.TryGetValue(address, out string value) ? value : "";
        }

        internal void SetValue(string address, string value)
        {
            lock (_values)
            {
                if (string.IsNullOrEmpty(value)) _values.Remove(address);
                else _values[address] = value;
            }
            Workbook.Touch();
        }
    }

    internal struct Area
    {
        public Area(int row, int column, int rows, int columns)
        {
            Row = row;
            Column = column;
            Rows = rows;
            Columns = columns;
        }

        public int Row, Column, Rows, Columns;
    }

    public class Range : IEnumerable
    {
        /// <summary>
        /// In this stub every column has this one width and every row the height below, unlike
        /// Excel, where each column and row can be resized. So Top and Left follow from the address
        /// alone: cell B3 gives Left (2 - 1) * 48 = 48 and Top (3 - 1) * 15 = 30.
        /// </summary>
        internal const double ColumnWidth = 48;
        internal const double RowHeight = 15;
        private readonly Area[] _areas;

        internal Range(Worksheet worksheet, params Area[] areas)
        {
            Worksheet = worksheet;
            _areas = areas;
        }

        public Worksheet Worksheet { get; private set; }
        public dynamic Parent => Worksheet;
        public Range Cells => this;
        public Areas Areas => new Areas(_areas.Select(a => new Range(Worksheet, a)).ToList());
        public int Count => _areas.Sum(a => a.Rows * a.Columns);
        public dynamic Top => (_areas[0].Row - 1) * RowHeight;
        public dynamic Left => (_areas[0].Column - 1) * ColumnWidth;

        /// <summary>
        /// The hyperlinks of the cells in this range.
        /// </summary>
        public Hyperlinks Hyperlinks => new Hyperlinks(Worksheet, link => link.Cell != null && Contains(link.Cell));

        public dynamic Select()
        {
            Worksheet.Workbook.Select(this);
            return true;
        }

        /// <summary>
        /// Puts the text on the clipboard into every cell.
        /// </summary>
        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone, object SkipBlanks = null, object Transpose = null)
        {
            // This stub ignores the Paste, Operation, SkipBlanks and Transpose arguments, unlike
            // Excel, which applies them. Here the clipboard's plain text is written into each cell
            // of every area.
            string text = Clipboard.GetText();
            foreach (Range cell in this)
            {
                cell.Value = text;
            }
            return true;
        }

        /// <summary>
        /// Enumerates the cells, area by area, row by row.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _areas.SelectMany(a => Enumerable.Range(a.Row, a.Rows).SelectMany(r => Enumerable.Range(a.Column, a.Columns).Select(c => Worksheet.Cell(r, c)))).GetEnumerator();
        }

        internal int Row => _areas[0].Row;
        internal int Column => _areas[0].Column;

        /// <summary>
        /// A cell of the first area, counted from 1.
        /// </summary>
        internal Range Cell(int row, int column)
        {
            return Worksheet.Cell(Row + row - 1, Column + column - 1);
        }

        /// <summary>
        /// The first cell's address, e.g. "B3".
        /// </summary>
        internal string Address
        {
            get
            {
                string letters = "";
                for (int column = Column; column > 0; column = (column - 1) / 26)
                {
                    letters = (char)('A' + (column - 1) % 26) + letters;
                }
                return letters + Row;
            }
        }

        internal string Value
        {
            get { return Worksheet.GetValue(Address); }
            set { Worksheet.SetValue(Address, value); }
        }

        internal bool Contains(Range cell)
        {
            return cell.Worksheet == Worksheet && _areas.Any(a => cell.Row >= a.Row && cell.Row < a.Row + a.Rows && cell.Column >= a.Column && cell.Column < a.Column + a.Columns);
        }
    }

    public class Areas : IEnumerable
    {
        private readonly List<Range> _areas;

        internal Areas(List<Range> areas)
        {
            _areas = areas;
        }

        public IEnumerator GetEnumerator()
        {
            return _areas.GetEnumerator();
        }
    }
}
