using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace WorksheetModel
{
    /// <summary>
    /// One worksheet of a workbook under merge, with its counterpart in the other version and its
    /// state in the baseline (cache) copy, as paired by sheet label.
    /// </summary>
    internal sealed class SheetRef
    {
        private Excel.Worksheet worksheet;
        private readonly WorkbookHandle owner;
        private SheetRef counterpart, baseline;

        public SheetRef(Excel.Worksheet worksheet, WorkbookHandle owner)
        {
            this.worksheet = worksheet;
            this.owner = owner;
        }

        public Excel.Worksheet Worksheet { get { return worksheet; } }
        public Excel.Worksheet GetWorksheet() { return worksheet; }
        public void SetWorksheet(Excel.Worksheet value) { worksheet = value; }
        public string Name { get { return worksheet.Name; } }
        public string GetName() { return worksheet.Name; }
        public void Rename(string name) { WorksheetTools.WorksheetExtensions.SetUniqueSheetName(worksheet, name); }

        public SheetRef Counterpart { get { return counterpart; } }
        public SheetRef GetCounterpart() { return counterpart; }
        public void SetCounterpart(SheetRef value) { counterpart = value; }
        public void SetCacheRef(SheetRef value) { baseline = value; }
        public SheetRef GetBaseline() { return baseline; }
        /// <summary>The same sheet in the other version (where a cell of this sheet is shown to the user).</summary>
        public SheetRef GetLinkedSheet() { return counterpart ?? this; }
        public SheetRef GetSheet() { return counterpart; }

        /// <summary>Not in the baseline: added since the last sync.</summary>
        public bool IsNew() { return baseline == null; }
        /// <summary>In the baseline but gone from the other version.</summary>
        public bool IsDeleted() { return baseline != null && counterpart == null; }
        public bool IsHidden { get { return worksheet.Visible != Excel.XlSheetVisibility.xlSheetVisible; } }
        /// <summary>The add-in's own hidden sheets take no part in the merge.</summary>
        public bool IsIgnored() { return worksheet.Visible == Excel.XlSheetVisibility.xlSheetVeryHidden || worksheet.Name.StartsWith(WorkbookHandle.TempSheetPrefix); }
        public bool IsReadOnly() { return worksheet.Parent.ReadOnly; }

        public WorkbookHandle GetOwner() { return owner; }
        public WorkbookHandle GetSession() { return owner; }
        public WorkbookHandle GetWorkbook() { return owner; }
        public Excel.Range GetCell(int row, int column) { return (Excel.Range)worksheet.Cells[row, column]; }

        public bool IsExcludedFromMerge() { return IsIgnored(); }
        /// <summary>The row or column lies within the sheet's used area (a deleted one, at 0, too).</summary>
        public bool IsInUsedRange(IxriVia.Merge.Excel.DevData.RowReference reference)
        {
            Excel.Range used = worksheet.UsedRange;
            return reference.Index <= (reference.IsColumnRange ? used.Column + used.Columns.Count - 1 : used.Row + used.Rows.Count - 1);
        }
        public Excel.Worksheet GetExcelSheet() { return worksheet; }
        public SheetRef GetCounterpartSheet() { return counterpart; }
        public SheetRef GetBaselineSheet() { return baseline; }

        public override string ToString() { return owner + "/" + GetName(); }
    }
}

namespace WorkbookSessions
{
    /// <summary>What a sheet pass gave: the cells that got an id in it.</summary>
    internal sealed class SheetResult
    {
        public SheetResult(System.Collections.Generic.List<CellAddress> newCells) { NewCells = newCells; }
        public System.Collections.Generic.List<CellAddress> NewCells { get; private set; }
        public override string ToString() { return NewCells.Count + " new cells"; }
    }

    /// <summary>
    /// Tracks every cell of a workbook's sheets: cells not tracked yet get an id from the status
    /// provider (the ledger's per-user counter), then the tracking is written to the dev-data sheet.
    /// </summary>
    internal sealed class SheetCopier
    {
        private readonly WorkbookHandle handle;
        private readonly Identity.IStatusProvider statusProvider;
        private System.Collections.Generic.List<SheetRef> sheets;

        public SheetCopier(WorkbookHandle handle, Excel.Worksheet ledgerSheet, Identity.IStatusProvider statusProvider)
        {
            this.handle = handle;
            this.statusProvider = statusProvider;
            sheets = new System.Collections.Generic.List<SheetRef>();
            foreach (SheetRef sheet in handle.GetSheets()) if (sheet.GetName() != ledgerSheet.Name && !sheet.IsIgnored()) sheets.Add(sheet);
        }

        public SheetResult Execute()
        {
            CellCatalog catalog = handle.GetCatalog();
            catalog.Clear();
            catalog.Rebuild(false);
            int tracked = catalog.References.Count;
            catalog.IdSource = statusProvider;
            try { catalog.Rebuild(true); }
            finally { catalog.IdSource = null; }
            statusProvider.Refresh();
            handle.RefreshPane(false);
            var newCells = System.Linq.Enumerable.OfType<CellAddress>(System.Linq.Enumerable.Skip(catalog.References, tracked));
            return new SheetResult(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(newCells, c => sheets.Contains(c.GetSheet()))));
        }

        public System.Collections.Generic.List<SheetRef> GetSheets() { return sheets; }
    }
}
