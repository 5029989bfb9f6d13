// Stand-in for the Excel object model (Microsoft.Office.Interop.Excel): an in-memory host with
// workbooks, worksheets, cells, ranges and pictures as data, opened from and saved to XML files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
    public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetHidden = 0, xlSheetVeryHidden = 2 }
    public enum XlFileFormat { xlWorkbookDefault = 51, xlOpenXMLWorkbook = 51, xlExcel8 = 56 }

    public class _Application : HostApplicationBase
    {
        public _Application() { Workbooks = new Workbooks(this); }
        public int Build { get; set; } = 4266;
        public Workbooks Workbooks { get; private set; }
        public Workbook ActiveWorkbook { get; internal set; }
        public object ActiveSheet { get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; } }
        public object Selection { get; internal set; }
        /// <summary>What the last Copy put on the clipboard (a range).</summary>
        public object Clipboard { get; internal set; }
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public string UserName { get; set; } = Environment.UserName;
        public string OrganizationName { get; set; } = string.Empty;
        public string OperatingSystem { get { return Environment.OSVersion.ToString(); } }
        protected override object ActiveDocumentObject { get { return ActiveWorkbook; } }
        protected override void WriteDocument(object document) { ((Workbook)document).Write(((Workbook)document).FullName); }
        /// <summary>A pasted picture: a picture shape on the active sheet at the active cell (the selection's first cell there, else A1).</summary>
        protected override void InsertPicture(object document, byte[] png)
        {
            var book = (Workbook)document;
            var sheet = book.ActiveSheet as Worksheet;
            if (sheet == null) return;
            var cell = Selection as Range;
            if (cell == null || cell.Worksheet != sheet) cell = new Range(sheet, 1, 1, 1, 1);
            // Excel's default cell is 48 points wide and 15 high; a picture's pixel is 0.75 point.
            using (var image = System.Drawing.Image.FromStream(new MemoryStream(png)))
                sheet.Shapes.Add(new Shape { Type = MsoShapeType.msoPicture, Picture = png, Left = (cell.Column - 1) * 48f, Top = (cell.Row - 1) * 15f,
                    Width = image.Width * 0.75f, Height = image.Height * 0.75f });
            book.Saved = false;
        }
        internal void Opened(Workbook workbook) { ActiveWorkbook = workbook; RaiseOpened(workbook); RaiseActivated(workbook); }
        internal bool Closing(Workbook workbook) { return EnableEvents && CancelClose(workbook); }
    }

    public class Application : _Application { }

    public class Workbooks : IEnumerable
    {
        private readonly _Application app;
        private readonly List<Workbook> books = new List<Workbook>();
        internal Workbooks(_Application app) { this.app = app; }
        public int Count { get { return books.Count; } }
        public Workbook this[object index]
        {
            get
            {
                // A name that matches no book throws InvalidOperationException here, and a bad
                // number ArgumentOutOfRangeException, where Excel raises a COMException.
                if (index is string) return books.First(b => string.Equals(b.Name, (string)index, StringComparison.OrdinalIgnoreCase));
                return books[Convert.ToInt32(index) - 1];
            }
        }
        public IEnumerator GetEnumerator() { return books.ToList().GetEnumerator(); }

        /// <summary>A new book with one sheet.</summary>
        public Workbook Add(object template = null)
        {
            // The template argument is ignored: the stub always starts a blank book with one
            // sheet, where Excel would base it on the given template.
            var book = new Workbook(app, "Book" + (books.Count + 1), string.Empty);
            book.Worksheets.Add();
            books.Add(book);
            app.Opened(book);
            return book;
        }

        public Workbook Open(string filename, object updateLinks = null, object readOnly = null, object format = null, object password = null,
            object writeResPassword = null, object ignoreReadOnlyRecommended = null, object origin = null, object delimiter = null,
            object editable = null, object notify = null, object converter = null, object addToMru = null, object local = null, object corruptLoad = null)
        {
            // Only the XML layout that Write produces can be read, and every argument but readOnly
            // is ignored; Excel parses real workbook files and honours these options.
            string full = Path.GetFullPath(filename);
            var book = new Workbook(app, Path.GetFileName(full), full);
            book.ReadOnly = readOnly is bool && (bool)readOnly;
            book.Read(full);
            books.Add(book);
            app.Opened(book);
            return book;
        }

        internal void Remove(Workbook book)
        {
            books.Remove(book);
            if (app.ActiveWorkbook == book) app.ActiveWorkbook = books.LastOrDefault();
        }
    }

    public class Window
    {
        public bool Visible { get; set; } = true;
    }

    public class Windows
    {
        private readonly Window window = new Window();
        public int Count { get { return 1; } }
        /// <summary>
        /// One shared window for any index; Excel keeps a window per view and rejects an index out
        /// of range.
        /// </summary>
        public Window this[object index] { get { return window; } }
    }

    public class _Workbook
    {
        internal _Workbook(_Application app, string name, string fullName)
        {
            Application = (Application)app;
            Name = name;
            FullName = string.IsNullOrEmpty(fullName) ? name : fullName;
            Worksheets = new Sheets((Workbook)this);
            Windows = new Windows();
        }
        public Application Application { get; private set; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string Path { get { return System.IO.Path.GetDirectoryName(FullName) ?? string.Empty; } }
        public XlFileFormat FileFormat { get; set; } = XlFileFormat.xlOpenXMLWorkbook;
        public bool ReadOnly { get; set; }
        public bool Saved { get; set; } = true;
        public Sheets Worksheets { get; private set; }
        public Sheets Sheets { get { return Worksheets; } }
        public Windows Windows { get; private set; }
        public object ActiveSheet { get; internal set; }

        public void Activate() { Application.ActiveWorkbook = (Workbook)this; Application.RaiseActivated(this); }

        public void Save() { Application.SaveDocument(this, false); }

        public void SaveAs(object filename, object fileFormat = null, object password = null, object writeResPassword = null,
            object readOnlyRecommended = null, object createBackup = null, XlSaveAsAccessMode accessMode = XlSaveAsAccessMode.xlNoChange,
            object conflictResolution = null, object addToMru = null, object textCodepage = null, object textVisualLayout = null, object local = null)
        {
            // fileFormat, passwords and access mode are ignored and the stub's XML is written, so
            // FileFormat keeps its old value, unlike Excel.
            FullName = System.IO.Path.GetFullPath((string)filename);
            Name = System.IO.Path.GetFileName(FullName);
            Write(FullName);
        }

        public void SaveCopyAs(object filename) { Write(System.IO.Path.GetFullPath((string)filename)); }

        public void Close(object saveChanges = null, object filename = null, object routeWorkbook = null)
        {
            if (Application.Closing((Workbook)this)) return;
            // Unless saveChanges is true, changes are dropped without a prompt; Excel asks when it
            // is omitted and DisplayAlerts is on.
            if (saveChanges is bool && (bool)saveChanges) Write(FullName);
            Application.Workbooks.Remove((Workbook)this);
        }

        internal void Write(string path)
        {
            var root = new XElement("workbook");
            foreach (Worksheet sheet in Worksheets)
            {
                root.Add(new XElement("sheet", new XAttribute("name", sheet.Name), new XAttribute("visible", (int)sheet.Visible),
                    sheet.CellData.OrderBy(c => c.Key.Item1).ThenBy(c => c.Key.Item2).Where(c => !c.Value.IsEmpty)
                        .Select(c => c.Value.ToXml(c.Key.Item1, c.Key.Item2)),
                    sheet.Shapes.Cast<Shape>().Where(p => p.Picture != null).Select(p => new XElement("picture", new XAttribute("name", p.Name),
                        new XAttribute("left", p.Left), new XAttribute("top", p.Top), new XAttribute("width", p.Width), new XAttribute("height", p.Height),
                        Convert.ToBase64String(p.Picture)))));
            }
            new XDocument(root).Save(path);
            Saved = true;
        }

        internal void Read(string path)
        {
            foreach (XElement s in XDocument.Load(path).Root.Elements("sheet"))
            {
                Worksheet sheet = Worksheets.Add(null, Worksheets.Count > 0 ? Worksheets[Worksheets.Count] : null);
                sheet.Name = (string)s.Attribute("name");
                sheet.Visible = (XlSheetVisibility)(int)s.Attribute("visible");
                foreach (XElement c in s.Elements("c"))
                {
                    sheet.CellData[Tuple.Create((int)c.Attribute("r"), (int)c.Attribute("col"))] = CellValue.FromXml(c);
                }
                foreach (XElement p in s.Elements("picture"))
                {
                    sheet.Shapes.Add(new Shape { Type = MsoShapeType.msoPicture, Name = (string)p.Attribute("name"), Left = (float)p.Attribute("left"),
                        Top = (float)p.Attribute("top"), Width = (float)p.Attribute("width"), Height = (float)p.Attribute("height"), Picture = Convert.FromBase64String(p.Value) });
                }
            }
            if (Worksheets.Count > 0) ActiveSheet = Worksheets[1];
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(_Application app, string name, string fullName) : base(app, name, fullName) { }
    }

    public partial class Sheets : IEnumerable
    {
        private readonly Workbook book;
        internal readonly List<Worksheet> List = new List<Worksheet>();
        internal Sheets(Workbook book) { this.book = book; }
        public int Count { get { return List.Count; } }
        public object this[object index]
        {
            get
            {
                if (index is string) return List.First(s => string.Equals(s.Name, (string)index, StringComparison.OrdinalIgnoreCase));
                return List[Convert.ToInt32(index) - 1];
            }
        }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }

        public Worksheet Add(object before = null, object after = null, object count = null, object type = null)
        {
            var sheet = new Worksheet(book, UniqueName("Sheet"));
            Insert(sheet, before, after);
            book.ActiveSheet = sheet;
            return sheet;
        }

        internal string UniqueName(string stem)
        {
            int n = 1;
            while (List.Any(s => string.Equals(s.Name, stem + n, StringComparison.OrdinalIgnoreCase))) n++;
            return stem + n;
        }

        internal void Insert(Worksheet sheet, object before, object after)
        {
            List.Remove(sheet);
            int at = List.Count;
            if (before is Worksheet) at = List.IndexOf((Worksheet)before);
            else if (after is Worksheet) at = List.IndexOf((Worksheet)after) + 1;
            List.Insert(Math.Max(0, at), sheet);
        }
    }

    /// <summary>One cell's content and format as data.</summary>
    public class CellValue
    {
        public string Formula = string.Empty;
        public string Comment;
        public Font Font = new Font();
        public bool IsEmpty { get { return Formula.Length == 0 && Comment == null; } }
        public CellValue Clone() { var c = (CellValue)MemberwiseClone(); c.Font = Font.Clone(); return c; }
        internal XElement ToXml(int row, int col)
        {
            // Only formula, comment and bold reach the file, so other font settings are lost on
            // save, unlike Excel.
            var x = new XElement("c", new XAttribute("r", row), new XAttribute("col", col), new XAttribute("f", Formula), new XAttribute("bold", Font.Bold));
            if (Comment != null) x.Add(new XAttribute("comment", Comment));
            return x;
        }
        internal static CellValue FromXml(XElement x)
        {
            var c = new CellValue { Formula = (string)x.Attribute("f") ?? string.Empty, Comment = (string)x.Attribute("comment") };
            c.Font.Bold = (bool?)x.Attribute("bold") ?? false;
            return c;
        }
    }

    public class Font
    {
        public object Bold { get; set; } = false;
        public object Italic { get; set; } = false;
        public object Name { get; set; } = "Calibri";
        public object Size { get; set; } = 11.0;
        public object Color { get; set; } = 0.0;
        public object ColorIndex { get; set; } = 1;
        public object FontStyle { get; set; } = "Regular";
        public object Underline { get; set; } = -4142;
        public object Strikethrough { get; set; } = false;
        public object Subscript { get; set; } = false;
        public object Superscript { get; set; } = false;
        public object OutlineFont { get; set; } = false;
        public object Shadow { get; set; } = false;
        public object Background { get; set; } = -4105;
        public Font Clone() { return (Font)MemberwiseClone(); }
    }

    public class Comment
    {
        private readonly Range cell;
        internal Comment(Range cell) { this.cell = cell; }
        public string Text(object text = null, object start = null, object overwrite = null)
        {
            if (text != null) cell.Data(true).Comment = (string)text;
            return cell.Data(false) == null ? null : cell.Data(false).Comment;
        }
        public void Delete() { cell.ClearComments(); }
    }

    public partial class _Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, CellValue> CellData = new Dictionary<Tuple<int, int>, CellValue>();
        private string name;
        internal _Worksheet(Workbook book, string name) { Parent = book; this.name = name; }
        public Workbook Parent { get; private set; }
        public Application Application { get { return Parent.Application; } }
        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(new[] { ':', '\\', '/', '?', '*', '[', ']' }) >= 0
                    || Parent.Worksheets.List.Any(s => s != this && string.Equals(s.Name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new System.Runtime.InteropServices.COMException("The sheet name is not valid: " + value, -2146827284);
                name = value;
            }
        }
        public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
        public int Index { get { return Parent.Worksheets.List.IndexOf((Worksheet)this) + 1; } }
        public Range Cells { get { return new Range((Worksheet)this, 1, 1, 1048576, 16384); } }
        public Range Rows { get { return Cells; } }
        public Range Columns { get { return Cells; } }
        /// <summary>
        /// cell2 is ignored; Excel returns the area from cell1 to cell2.
        /// </summary>
        public Range get_Range(object cell1, object cell2 = null) { return Range.FromAddress((Worksheet)this, (string)cell1); }
        public Range UsedRange
        {
            get
            {
                var used = CellData.Where(c => !c.Value.IsEmpty).Select(c => c.Key).ToList();
                if (used.Count == 0) return new Range((Worksheet)this, 1, 1, 1, 1);
                int r = used.Min(k => k.Item1), c0 = used.Min(k => k.Item2);
                return new Range((Worksheet)this, r, c0, used.Max(k => k.Item1) - r + 1, used.Max(k => k.Item2) - c0 + 1);
            }
        }
        public object Next { get { int i = Index; return i < Parent.Worksheets.Count ? Parent.Worksheets[i + 1] : null; } }
        public object Previous { get { int i = Index; return i > 1 ? Parent.Worksheets[i - 1] : null; } }
        public void Activate() { Parent.ActiveSheet = this; }
        public void Select(object replace = null) { Parent.ActiveSheet = this; }
        public void Delete()
        {
            // Nothing stops the last visible sheet from being removed; Excel refuses that.
            Parent.Worksheets.List.Remove((Worksheet)this);
            if (Parent.ActiveSheet == this) Parent.ActiveSheet = Parent.Worksheets.List.FirstOrDefault();
        }
        public void Move(object before = null, object after = null) { Parent.Worksheets.Insert((Worksheet)this, before, after); }
        /// <summary>Copies the sheet (cells and formats) before or after another sheet.</summary>
        public void Copy(object before = null, object after = null)
        {
            // With neither before nor after, the copy goes to the end of this workbook; Excel puts
            // it in a new workbook.
            Workbook target = before is Worksheet ? ((Worksheet)before).Parent : after is Worksheet ? ((Worksheet)after).Parent : Parent;
            string stem = name.Length > 26 ? name.Substring(0, 26) : name;
            // The suffix is the target's sheet count plus one, so copying Sheet1 in a three-sheet
            // book gives "Sheet1 (4)" where Excel gives "Sheet1 (2)".
            var copy = new Worksheet(target, target.Worksheets.List.Any(s => s.Name == name) ? stem + " (" + (target.Worksheets.Count + 1) + ")" : name);
            foreach (var c in CellData) copy.CellData[c.Key] = c.Value.Clone();
            foreach (Shape s in Shapes) copy.Shapes.Add((Shape)s.Clone());
            PivotTable.CopyWithin(Cells, copy.Cells);
            copy.Visible = Visible;
            target.Worksheets.Insert(copy, before, after);
            target.ActiveSheet = copy;
        }
        public void Paste(object destination = null, object link = null)
        {
            if (Application.Clipboard is Shape) { Shapes.Add((Shape)((Shape)Application.Clipboard).Clone()); return; }
            Range source = Application.Clipboard as Range;
            Range dest = destination as Range ?? Application.Selection as Range;
            if (source != null && dest != null) source.CopyTo(dest, true, true);
        }
    }

    public class Worksheet : _Worksheet
    {
        internal Worksheet(Workbook book, string name) : base(book, name) { }
    }

}
