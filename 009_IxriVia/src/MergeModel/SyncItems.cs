using System.Collections.Generic;
using System.Linq;
using ExcelShapeHelpers;
using PivotTableExtensions;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace ShapeItems
{
    /// <summary>A shape of a sheet under merge, known by id (sheet name and shape name) across the versions.</summary>
    internal sealed class ShapeItem
    {
        private readonly string id;
        private readonly SheetRef sheet;
        private Excel.Shape shape;
        private bool modified;

        public ShapeItem(string id, SheetRef sheet, Excel.Shape shape)
        {
            this.id = id;
            this.sheet = sheet;
            this.shape = shape;
        }

        public string GetId() { return id; }
        public string GetKey() { return id; }
        public SheetRef GetSheet() { return sheet; }
        public Excel.Shape GetShape() { return shape; }
        public Office.MsoShapeType GetShapeType() { return shape.Type; }
        /// <summary>Where the shape sits (left, top).</summary>
        public float[] GetAnchor() { return new[] { shape.Left, shape.Top }; }
        public bool HasChart() { return shape.Type == Office.MsoShapeType.msoChart; }
        public Excel.Chart GetChart() { return shape.GetChart(sheet.GetOwner().GetApplication()); }
        public bool IsSameAs(ShapeItem other) { return shape.AreShapesEqual(other.shape, sheet.GetOwner().GetApplication()); }
        public void SetModified(bool value) { modified = value; }
        /// <summary>Changed on this side too (marked while its own plan was built).</summary>
        public bool HasConflict() { return modified; }

        public void UpdateFrom(ShapeItem other, float[] anchor, bool fromOtherWorkbook) { ReplaceWith(other, anchor, fromOtherWorkbook); }

        /// <summary>
        /// Puts a copy of the other shape in this one's place (at the anchor, else where the other
        /// sits); a chart copied from the other workbook gets its series formulas pointed here.
        /// </summary>
        public void ReplaceWith(ShapeItem other, float[] anchor, bool fromOtherWorkbook)
        {
            Excel.Shape copy = other.shape.CopyShapeToSheet(sheet.GetWorksheet());
            shape.Delete();
            copy.Name = shape.Name;
            if (anchor != null) { copy.Left = anchor[0]; copy.Top = anchor[1]; }
            shape = copy;
            if (fromOtherWorkbook && HasChart()) Reflection.FormulaRepairer.FixChartFormulas(GetChart(), sheet.GetOwner(), other.sheet.GetOwner());
        }

        public override string ToString() { return id; }
    }
}

namespace SyncPlans
{
    /// <summary>The shape changes of one workbook against the baseline.</summary>
    internal sealed class SyncPlan
    {
        private readonly List<ShapeItems.ShapeItem> created = new List<ShapeItems.ShapeItem>(), modified = new List<ShapeItems.ShapeItem>();
        private readonly List<string> deleted = new List<string>();
        public IList<ShapeItems.ShapeItem> GetCreated() { return created; }
        public IList<ShapeItems.ShapeItem> GetModified() { return modified; }
        public IList<string> GetDeleted() { return deleted; }
        public override string ToString() { return string.Format("{0} created, {1} modified, {2} deleted", created.Count, modified.Count, deleted.Count); }
    }
}

namespace SyncPlanning
{
    /// <summary>The pivot table changes of one workbook against the baseline.</summary>
    internal sealed class SyncPlan
    {
        public readonly IList<SyncModel.SyncItem> Added = new List<SyncModel.SyncItem>(), Changed = new List<SyncModel.SyncItem>();
        public readonly IList<string> Removed = new List<string>();
        public override string ToString() { return string.Format("{0} added, {1} changed, {2} removed", Added.Count, Changed.Count, Removed.Count); }
    }
}

namespace SyncModel
{
    /// <summary>A pivot table of a sheet under merge, known by name across the versions.</summary>
    internal sealed class SyncItem
    {
        public SyncItem(SheetRef sheet, Excel.PivotTable pivotTable) { Sheet = sheet; PivotTable = pivotTable; }
        public SheetRef Sheet { get; private set; }
        public Excel.PivotTable PivotTable { get; private set; }
        public string Name { get { return PivotTable.Name; } }
        /// <summary>Changed on this side too: left as it is.</summary>
        public bool IsLocked { get; private set; }
        public void MarkChanged(bool value) { IsLocked = value; }
        public bool IsEqualTo(SyncItem other) { return PivotTable.IsSamePivotTable(other.PivotTable); }

        /// <summary>Replaces this pivot table by a copy of the other one; one from the other workbook gets its source pointed here.</summary>
        public void Update(SyncItem other, object anchor, bool fromOtherWorkbook)
        {
            PivotTable.ClearPivotTable();
            PivotTable = other.PivotTable.CopyPivotToSheet(Sheet.GetWorksheet());
            if (fromOtherWorkbook) Reflection.FormulaRepairer.FixPivotSourceData(PivotTable, Sheet.GetOwner(), other.Sheet.GetOwner());
        }
    }

    /// <summary>The pivot tables of a workbook's sheets.</summary>
    internal sealed class SyncItemList
    {
        private readonly WorkbookHandle owner;
        private readonly Dictionary<Excel.PivotTable, SyncItem> items = new Dictionary<Excel.PivotTable, SyncItem>();
        public SyncItemList(WorkbookHandle owner) { this.owner = owner; }
        public IEnumerable<SyncItem> GetAll()
        {
            var all = new List<SyncItem>();
            foreach (SheetRef sheet in owner.GetSheets())
            {
                foreach (Excel.PivotTable pivot in (Excel.PivotTables)sheet.GetWorksheet().PivotTables())
                {
                    SyncItem item;
                    if (!items.TryGetValue(pivot, out item)) items[pivot] = item = new SyncItem(sheet, pivot);
                    all.Add(item);
                }
            }
            return all;
        }
        public T Find<T>(string name) where T : class { return GetAll().FirstOrDefault(i => i.Name == name) as T; }
    }
}
