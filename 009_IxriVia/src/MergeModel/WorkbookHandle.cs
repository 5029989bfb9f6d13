using System;
using System.Collections.Generic;
using System.Linq;
using CellReferences;
using IxriVia.Merge.Excel.DevData;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorkbookSessions
{
    /// <summary>
    /// A workbook taking part in a merge. Its cells, rows and columns are tracked by id through
    /// reference formulas on a very hidden dev-data sheet: Excel moves those references along when
    /// cells move, so the same id names the same cell in every saved version of the workbook.
    /// </summary>
    internal sealed class WorkbookHandle
    {
        public const string DevDataSheetName = "SolvaTraDevData";
        public const string TempSheetPrefix = "tmp_";

        private readonly string name;
        private readonly Excel.Workbook workbook;
        private readonly Dictionary<Excel.Worksheet, SheetRef> sheets = new Dictionary<Excel.Worksheet, SheetRef>();
        private readonly CellCatalog catalog;
        private bool suppressUI;
        private SheetRef tempSheet;
        private int nextTempRow = 1;

        public WorkbookHandle(string name, Excel.Workbook workbook)
        {
            this.name = name;
            this.workbook = workbook;
            catalog = new CellCatalog(this);
            Items = new SyncModel.SyncItemList(this);
        }

        /// <summary>The pivot tables of the workbook's sheets.</summary>
        public SyncModel.SyncItemList Items { get; private set; }

        public Excel.Workbook Workbook { get { return workbook; } }
        public Excel.Workbook GetWorkbook() { return workbook; }
        public Excel.Application GetApplication() { return workbook.Application; }
        public bool GetSuppressUI() { return suppressUI; }

        /// <summary>A handle without suppressed UI is the one shown to the user (the workbook under merge).</summary>
        public void SetSuppressUI(bool suppress)
        {
            suppressUI = suppress;
            if (!suppress) ExcelSession.SetCurrent(this);
        }

        /// <summary>The user's sheets (the add-in's dev-data and temp sheets left out), in tab order.</summary>
        public IEnumerable<SheetRef> GetSheets()
        {
            var list = new List<SheetRef>();
            foreach (Excel.Worksheet ws in workbook.Worksheets)
            {
                if (ws.Name == DevDataSheetName || ws.Name.StartsWith(TempSheetPrefix)) continue;
                SheetRef sheet;
                if (!sheets.TryGetValue(ws, out sheet)) sheets[ws] = sheet = new SheetRef(ws, this);
                list.Add(sheet);
            }
            return list;
        }

        public IEnumerable<SheetRef> GetSheetRefs() { return GetSheets(); }

        public SheetRef GetSheet(string sheetName) { return GetSheets().FirstOrDefault(s => s.GetName() == sheetName); }

        public CellCatalog GetCatalog() { return catalog; }
        public CellCatalog GetIndex() { return catalog; }
        public CellCatalog GetModel() { return catalog; }
        /// <summary>The index of tracked rows and columns (the catalog).</summary>
        public CellCatalog GetRowIndex() { return catalog; }
        /// <summary>The sheet by its key (its name).</summary>
        public SheetRef GetSheetByKey(string sheetKey) { return GetSheet(sheetKey); }

        public Excel.Range GetRange(string sheetName, int row, int column)
        {
            SheetRef sheet = GetSheet(sheetName);
            return sheet == null ? null : sheet.GetCell(row, column);
        }

        /// <summary>The live block from one cell to another.</summary>
        public CellSpan GetSpan(CellAddress topLeft, CellAddress bottomRight)
        {
            return new CellSpan(GetSheet(topLeft.GetSheetName()), topLeft.GetRow(), topLeft.GetColumn(),
                bottomRight.GetRow() - topLeft.GetRow() + 1, bottomRight.GetColumn() - topLeft.GetColumn() + 1);
        }

        /// <summary>A snapshot of the block from one cell to another, copied to this workbook's temp sheet.</summary>
        public CellSpan CaptureSpan(CellAddress topLeft, CellAddress bottomRight)
        {
            int rows = bottomRight.GetRow() - topLeft.GetRow() + 1, columns = bottomRight.GetColumn() - topLeft.GetColumn() + 1;
            var span = new CellSpan(GetTempSheet(), nextTempRow, 1, rows, columns);
            nextTempRow += rows;
            RangeCopying.RangeCopyExtensions.CopyFormulasAndFormats(topLeft.GetSheet().GetCell(topLeft.GetRow(), topLeft.GetColumn()).get_Resize(rows, columns), span.GetRange());
            return span;
        }

        /// <summary>The hidden sheet holding snapshots and shape copies; removed when the diff session ends.</summary>
        public SheetRef GetTempSheet()
        {
            if (tempSheet == null)
            {
                Excel.Worksheet ws = workbook.Worksheets.Add(workbook.Worksheets[1]);
                ws.Name = TempSheetPrefix + Guid.NewGuid().ToString("N").Substring(0, 12);
                ws.Visible = Excel.XlSheetVisibility.xlSheetHidden;
                tempSheet = new SheetRef(ws, this);
            }
            return tempSheet;
        }

        /// <summary>
        /// Brings the tracking up to date: every cell gets an id and the dev-data sheet is written
        /// again with a reference formula per tracked cell, row and column.
        /// </summary>
        public void RefreshPane(bool rebuild)
        {
            if (rebuild) catalog.Clear();
            Excel.Worksheet dev = GetDevDataSheet(true);
            dev.Cells.Clear();
            int row = 1;
            foreach (DevReference reference in catalog.GetReferences())
            {
                dev.Cells[row++, 1] = ReferenceParser.FormatReference(reference);
            }
        }

        internal Excel.Worksheet GetDevDataSheet(bool create)
        {
            foreach (Excel.Worksheet ws in workbook.Worksheets)
            {
                if (ws.Name == DevDataSheetName) return ws;
            }
            if (!create) return null;
            Excel.Worksheet sheet = workbook.Worksheets.Add(Type.Missing, workbook.Worksheets[workbook.Worksheets.Count]);
            sheet.Name = DevDataSheetName;
            sheet.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden;
            return sheet;
        }

        public override string ToString() { return name; }
    }

    /// <summary>The workbook shown to the user in the running merge.</summary>
    internal static class ExcelSession
    {
        private static WorkbookHandle current;
        internal static void SetCurrent(WorkbookHandle handle) { current = handle; }
        public static Excel.Workbook GetWorkbook() { return current.GetWorkbook(); }
        public static SheetRef GetTempSheet() { return current.GetTempSheet(); }
    }

    /// <summary>
    /// The tracked cells (and shapes) of one workbook by id and by position: read from the dev-data
    /// sheet, with the sheets' untracked cells added under new ids.
    /// </summary>
    internal sealed class CellCatalog
    {
        private readonly WorkbookHandle owner;
        private readonly Dictionary<string, object> byId = new Dictionary<string, object>();
        private readonly List<DevReference> references = new List<DevReference>();
        private readonly Dictionary<string, ShapeItems.ShapeItem> shapes = new Dictionary<string, ShapeItems.ShapeItem>();
        private bool trackedRead, untrackedRead;

        public CellCatalog(WorkbookHandle owner) { this.owner = owner; }

        /// <summary>Hands out the ids of newly tracked cells (none: GUIDs).</summary>
        public Identity.IStatusProvider IdSource { get; set; }

        /// <summary>Everything tracked so far, in the order it was found.</summary>
        internal List<DevReference> References { get { return references; } }

        public void Clear()
        {
            byId.Clear();
            references.Clear();
            shapes.Clear();
            trackedRead = untrackedRead = false;
        }

        /// <summary>false: reads the tracked references of the dev-data sheet; true: adds the cells not tracked yet.</summary>
        public void Rebuild(bool untracked)
        {
            var sheets = owner.GetSheets().ToList();
            if (!untracked)
            {
                trackedRead = true;
                Excel.Worksheet dev = owner.GetDevDataSheet(false);
                if (dev == null) return;
                for (int row = 1; ; row++)
                {
                    string formula = Convert.ToString(((Excel.Range)dev.Cells[row, 1]).Formula);
                    if (string.IsNullOrEmpty(formula)) break;
                    Add(ReferenceParser.ParseReference(formula, sheets));
                }
                return;
            }
            untrackedRead = true;
            foreach (SheetRef sheet in sheets)
            {
                foreach (Excel.Range cell in sheet.GetWorksheet().UsedRange)
                {
                    if (Convert.ToString(cell.Formula).Length == 0 && cell.Comment == null) continue;
                    if (FindAt(sheet.GetName(), cell.Row, cell.Column) == null)
                    {
                        Add(new CellAddress(IdSource != null ? IdSource.GetNewId(false) : Guid.NewGuid().ToString("N"), sheet, cell.Row, cell.Column));
                    }
                }
                // The used rows and columns are tracked too (for inserts, deletes and moves of whole rows and columns).
                Excel.Range used = sheet.GetWorksheet().UsedRange;
                for (int row = 1; row < used.Row + used.Rows.Count; row++) AddRowReference(sheet, row, false);
                for (int column = 1; column < used.Column + used.Columns.Count; column++) AddRowReference(sheet, column, true);
            }
        }

        private void AddRowReference(SheetRef sheet, int index, bool column)
        {
            if (FindRowAt(sheet.GetName(), index, column) == null)
            {
                Add(RowReference.Create(IdSource != null ? IdSource.GetNewId(!column) : Guid.NewGuid().ToString("N"), sheet, index, column));
                ((RowReference)references[references.Count - 1]).BindTags();
            }
        }

        // The row and column index, as the row sync job uses it.
        /// <summary>Every tracked row and column takes the cells now in it as its own (before rows move).</summary>
        public void BindAllRowTags() { foreach (RowReference row in GetRowReferences()) row.BindTags(); }
        /// <summary>Clears the moved and format marks of the rows (or columns) before they are compared again.</summary>
        public void ClearRowMarks(bool columns)
        {
            foreach (RowReference row in GetRowsOrColumns(columns)) { row.SetMoved(false); row.SetFormatDirty(false); }
        }
        /// <summary>The tracked columns (true) or rows (false).</summary>
        public IList<RowReference> GetRowsOrColumns(bool columns) { return GetRowReferences().Where(r => r.IsColumnRange == columns).ToList(); }
        public IList<RowReference> GetRows() { return GetRowsOrColumns(false); }
        public IList<RowReference> GetColumns() { return GetRowsOrColumns(true); }
        public T GetById<T>(string id) where T : class { return FindById<T>(id); }
        public void AddRow(RowReference reference) { AddReference(reference); }
        /// <summary>The live row (or column) at an index of a sheet.</summary>
        public RowReference FindRowAt(string sheetKey, int index, bool column)
        {
            return references.OfType<RowReference>().FirstOrDefault(r => !r.IsDeleted && r.IsColumnRange == column && r.Index == index && r.GetSheetKey() == sheetKey);
        }
        /// <summary>Writes the tracking to the dev-data sheet.</summary>
        public void WriteTracking() { owner.RefreshPane(false); }

        private void EnsureBuilt()
        {
            if (!trackedRead) Rebuild(false);
            if (!untrackedRead) Rebuild(true);
        }

        private void Add(DevReference reference)
        {
            string id = reference is CellAddress ? ((CellAddress)reference).GetId() : ((RowReference)reference).Uid;
            if (byId.ContainsKey(id)) return;
            byId[id] = reference;
            references.Add(reference);
        }

        internal IEnumerable<DevReference> GetReferences()
        {
            EnsureBuilt();
            return references.Where(r => !(r is CellAddress) || !((CellAddress)r).IsDeleted).ToList();
        }

        public IEnumerable<CellAddress> GetItems() { EnsureBuilt(); return references.OfType<CellAddress>().ToList(); }
        public IEnumerable<CellAddress> GetCellAddresses() { return GetItems(); }
        public IEnumerable<RowReference> GetRowReferences() { EnsureBuilt(); return references.OfType<RowReference>().ToList(); }

        public T FindById<T>(string id) where T : class
        {
            EnsureBuilt();
            object found;
            if (id != null && typeof(T) == typeof(ShapeItems.ShapeItem)) return GetShapeItems().FirstOrDefault(i => i.GetId() == id) as T;
            return id != null && byId.TryGetValue(id, out found) ? found as T : null;
        }

        public T Find<T>(string id) where T : class { return FindById<T>(id); }

        /// <summary>The shapes of the user's sheets, by sheet and shape name (the same item each time for the same shape).</summary>
        public IEnumerable<ShapeItems.ShapeItem> GetShapeItems()
        {
            var all = new List<ShapeItems.ShapeItem>();
            foreach (SheetRef sheet in owner.GetSheets())
            {
                foreach (Excel.Shape shape in sheet.GetWorksheet().Shapes)
                {
                    string id = sheet.GetName() + "!" + shape.Name;
                    ShapeItems.ShapeItem item;
                    if (!shapes.TryGetValue(id, out item) || item.GetShape() != shape) shapes[id] = item = new ShapeItems.ShapeItem(id, sheet, shape);
                    all.Add(item);
                }
            }
            return all;
        }

        public CellAddress FindAt(string sheetName, int row, int column)
        {
            return GetItems().FirstOrDefault(c => !c.IsDeleted && c.GetSheetName() == sheetName && c.GetRow() == row && c.GetColumn() == column);
        }

        public CellAddress FindCell(string sheetName, int row, int column) { return FindAt(sheetName, row, column); }

        /// <summary>Tracks a cell under the given id (the id of the other side's cell at the same place).</summary>
        public void AddWithId(CellAddress cell, string id)
        {
            if (byId.ContainsKey(id) && byId[id] != cell) throw new InvalidOperationException("Id " + id + " is already used in " + owner);
            byId.Remove(cell.GetId());
            cell.SetId(id);
            byId[id] = cell;
            if (!references.Contains(cell)) references.Add(cell);
        }

        internal void AddReference(DevReference reference) { EnsureBuilt(); Add(reference); }
    }
}
