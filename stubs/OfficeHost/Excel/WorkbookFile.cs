// STAND-IN for Excel's file format, not a real one: a workbook's sheets (cell texts, pictures with their
// image, hyperlinks), its names and its active sheet, as JSON. An empty file is a new workbook.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;

namespace OfficeHost.Excel
{
    /// <summary>
    /// Reads and writes the workbook as indented UTF-8 JSON, where Excel uses its own binary or
    /// XML-package formats. Read rebuilds sheets, cell texts, pictures, hyperlinks and defined
    /// names, activates the stored sheet and marks the workbook saved. Write collects the same
    /// parts. Empty content gives a workbook with a single sheet, Sheet1.
    /// </summary>
    public static class WorkbookFile
    {
        public static Workbook Read(Application application, string fullName, string path, string name, byte[] content, bool readOnly)
        {
            var workbook = new Workbook(application, fullName, path, name, readOnly);
            WorkbookData data = content.Length == 0
                ? new WorkbookData { Sheets = { new SheetData { Name = "Sheet1" } } }
                : JsonConvert.DeserializeObject<WorkbookData>(Encoding.UTF8.GetString(content));
            foreach (SheetData sheetData in data.Sheets)
            {
                Worksheet sheet = workbook.AddSheet(sheetData.Name);
                sheet.ProtectContents = sheetData.Protected;
                foreach (KeyValuePair<string, string> value in sheetData.Cells)
                {
                    sheet.SetValue(value.Key, value.Value);
                }
                foreach (PictureData picture in sheetData.Pictures)
                {
                    Shape shape = sheet.Shapes.Add(picture.Name, Convert.FromBase64String(picture.Image), picture.Left, picture.Top, picture.Width, picture.Height);
                    shape.AlternativeText = picture.AlternativeText;
                    shape.Visible = picture.Visible ? MsoTriState.msoTrue : MsoTriState.msoFalse;
                    shape.Placement = picture.Placement;
                }
                foreach (HyperlinkData link in sheetData.Hyperlinks)
                {
                    object anchor = link.Picture != null ? (object)sheet.Shapes.Item(link.Picture) : sheet.Cell(link.Cell);
                    sheet.Hyperlinks.Add(anchor, link.Address, link.SubAddress, link.ScreenTip, link.TextToDisplay);
                }
            }
            foreach (NameData definedName in data.Names)
            {
                Worksheet sheet = workbook.Worksheets.List.Items.First(s => s.Name == definedName.Sheet);
                workbook.Names.Add(definedName.Name, sheet.Cell(definedName.Cell));
            }
            workbook.Worksheets.List.Items.FirstOrDefault(s => s.Name == data.ActiveSheet)?.Activate();
            workbook.Saved = true;
            return workbook;
        }

        public static byte[] Write(Workbook workbook)
        {
            var data = new WorkbookData { ActiveSheet = workbook.ActiveWorksheet.Name };
            foreach (Worksheet sheet in workbook.Worksheets)
            {
                data.Sheets.Add(new SheetData
                {
                    Name = sheet.Name,
                    Protected = sheet.ProtectContents,
                    Cells = sheet.Values,
                    Pictures = sheet.Shapes.List.Items.Select(s => new PictureData
                    {
                        Name = s.Name, Left = s.Left, Top = s.Top, Width = s.Width, Height = s.Height, AlternativeText = s.AlternativeText,
                        Visible = s.Visible == MsoTriState.msoTrue, Placement = s.Placement, Image = Convert.ToBase64String(s.Image),
                    }).ToList(),
                    Hyperlinks = sheet.HyperlinkList.Items.Select(h => new HyperlinkData
                    {
                        Picture = h.Shape?.Name, Cell = h.Cell?.Address, Address = h.Address, SubAddress = h.SubAddress, ScreenTip = h.ScreenTip, TextToDisplay = h.TextToDisplay,
                    }).ToList(),
                });
            }
            foreach (DefinedName name in workbook.Names.List.Items)
            {
                data.Names.Add(new NameData { Name = name.Name, Sheet = name.RefersToRange.Worksheet.Name, Cell = name.RefersToRange.Address });
            }
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        public class WorkbookData
        {
            public string ActiveSheet;
            public List<SheetData> Sheets = new List<SheetData>();
            public List<NameData> Names = new List<NameData>();
        }

        public class SheetData
        {
            public string Name;
            public bool Protected;
            public Dictionary<string, string> Cells = new Dictionary<string, string>();
            public List<PictureData> Pictures = new List<PictureData>();
            public List<HyperlinkData> Hyperlinks = new List<HyperlinkData>();
        }

        public class PictureData
        {
            public string Name;
            public float Left, Top, Width, Height;
            public string AlternativeText;
            public bool Visible = true;
            public XlPlacement Placement = XlPlacement.xlMoveAndSize;

            /// <summary>
            /// The image file's bytes, in base64.
            /// </summary>
            public string Image;
        }

        /// <summary>
        /// On a picture (by its name) or on a cell (by its address, e.g. "A1").
        /// </summary>
        public class HyperlinkData
        {
            public string Picture;
            public string Cell;
            public string Address;
            public string SubAddress;
            public string ScreenTip;
            public string TextToDisplay;
        }

        public class NameData
        {
            public string Name;
            public string Sheet;
            public string Cell;
        }
    }
}
