// STAND-IN for Excel's workbook window, not a spreadsheet: the active sheet's cell texts in a grid, its
// pictures over it, and a button per sheet. The user types into cells, selects cells and pictures.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

namespace OfficeHost.Excel
{
    /// <summary>
    /// Shows the active sheet in a fixed grid of 40 rows by 12 columns (A to L), far fewer than an
    /// Excel sheet. Pictures are PictureBoxes laid over the grid, and each sheet has a toolbar
    /// button. Each change of the application posts one full redraw, and ObjectAt finds a visible
    /// picture before it looks for a cell.
    /// </summary>
    public class WorkbookView : UserControl
    {
        private const int Rows = 40;
        private const int Columns = 12;
        private readonly ToolStrip _sheets = new ToolStrip { Dock = DockStyle.Bottom };
        private readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AllowUserToResizeRows = false,
            SelectionMode = DataGridViewSelectionMode.CellSelect,
            MultiSelect = false,
            RowHeadersWidth = 50,
        };
        private Microsoft.Office.Interop.Excel.Application _application;
        private bool _showing;
        private bool _showPosted;

        public WorkbookView()
        {
            for (int column = 1; column <= Columns; column++)
            {
                _grid.Columns.Add(((char)('A' + column - 1)).ToString(), ((char)('A' + column - 1)).ToString());
                _grid.Columns[column - 1].Width = 64;
                _grid.Columns[column - 1].SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            _grid.Rows.Add(Rows);
            for (int row = 1; row <= Rows; row++)
            {
                _grid.Rows[row - 1].HeaderCell.Value = row.ToString();
                _grid.Rows[row - 1].Height = 20;
            }
            _grid.CellBeginEdit += (s, e) => _application.CellEditing = true;
            _grid.CellEndEdit += (s, e) => _application.CellEditing = false;
            _grid.CellValueChanged += (s, e) => { if (!_showing) Cell(e.RowIndex, e.ColumnIndex).Value = (string)_grid[e.ColumnIndex, e.RowIndex].Value; };
            _grid.CurrentCellChanged += (s, e) => { if (!_showing && Workbook != null && _grid.CurrentCell != null) Cell(_grid.CurrentCell.RowIndex, _grid.CurrentCell.ColumnIndex).Select(); };
            Controls.Add(_grid);
            Controls.Add(_sheets);
        }

        private Workbook Workbook => _application?.ActiveWorkbook;

        private Range Cell(int rowIndex, int columnIndex)
        {
            return Workbook.ActiveWorksheet.Cell(rowIndex + 1, columnIndex + 1);
        }

        internal void Show(Microsoft.Office.Interop.Excel.Application application)
        {
            _application = application;
            _application.Changed += (sender, e) =>
            {
                if (!IsHandleCreated || _showPosted) return;
                _showPosted = true;
                BeginInvoke(new MethodInvoker(ShowWorkbook));
            };
            ShowWorkbook();
        }

        /// <summary>
        /// Shows the active workbook as it is now.
        /// </summary>
        private void ShowWorkbook()
        {
            _showPosted = false;
            _showing = true;
            foreach (Control picture in _grid.Controls.OfType<PictureBox>().ToList())
            {
                _grid.Controls.Remove(picture);
                picture.Dispose();
            }
            _sheets.Items.Clear();
            _grid.Enabled = Workbook != null;
            Worksheet sheet = Workbook?.ActiveWorksheet;
            for (int row = 0; row < Rows; row++)
            {
                for (int column = 0; column < Columns; column++)
                {
                    if (!_grid.IsCurrentCellInEditMode || _grid.CurrentCell.RowIndex != row || _grid.CurrentCell.ColumnIndex != column)
                    {
                        _grid[column, row].Value = sheet == null ? "" : Cell(row, column).Value;
                    }
                }
            }
            if (sheet != null)
            {
                foreach (Worksheet other in Workbook.Worksheets)
                {
                    _sheets.Items.Add(new ToolStripButton(other.Name, null, (s, e) => other.Activate()) { Checked = other == sheet });
                }
                Range active = _application.ActiveCell;
                if (active.Row <= Rows && active.Column <= Columns) _grid.CurrentCell = _grid[active.Column - 1, active.Row - 1];
                foreach (Shape shape in sheet.Shapes)
                {
                    _grid.Controls.Add(NewPicture(shape));
                }
            }
            _showing = false;
        }

        /// <summary>
        /// A picture at its place over the grid (a point is shown as a pixel, 48 by 15 per cell).
        /// </summary>
        private PictureBox NewPicture(Shape shape)
        {
            Rectangle cell = _grid.GetCellDisplayRectangle(0, 0, false);
            // Left and Top are scaled to the grid's 64 by 20 pixel cells, but Width and Height are
            // used as pixels unscaled.
            var picture = new PictureBox
            {
                Tag = shape,
                Image = Image.FromStream(new MemoryStream(shape.Image)),
                SizeMode = PictureBoxSizeMode.StretchImage,
                Location = new Point(cell.Left + (int)(shape.Left * 64 / Range.ColumnWidth), cell.Top + (int)(shape.Top * 20 / Range.RowHeight)),
                Size = new Size((int)shape.Width, (int)shape.Height),
                Visible = shape.Visible == MsoTriState.msoTrue,
                BorderStyle = Workbook.Selection is Picture selected && selected.Name == shape.Name ? BorderStyle.FixedSingle : BorderStyle.None,
            };
            picture.Click += (s, e) => shape.Select();
            return picture;
        }

        /// <summary>
        /// The picture (a Shape) or the cell (a Range) at a point of the screen, or null.
        /// </summary>
        internal object ObjectAt(int x, int y)
        {
            if (InvokeRequired) return Invoke(new Func<int, int, object>(ObjectAt), x, y);
            Point point = _grid.PointToClient(new Point(x, y));
            Control picture = _grid.GetChildAtPoint(point);
            if (picture is PictureBox && picture.Visible) return picture.Tag;
            DataGridView.HitTestInfo hit = _grid.HitTest(point.X, point.Y);
            return Workbook == null || hit.Type != DataGridViewHitTestType.Cell ? null : Cell(hit.RowIndex, hit.ColumnIndex);
        }
    }
}
