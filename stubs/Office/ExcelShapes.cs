// Stand-in for the Excel object model's drawing layer (Microsoft.Office.Interop.Excel): shapes,
// charts (series, groups, titles, legends) and pivot tables of a worksheet, held as data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>Format data: a copy copies the nested formats too.</summary>
    public abstract class FormatData
    {
        internal FormatData Clone()
        {
            var copy = (FormatData)MemberwiseClone();
            foreach (FieldInfo f in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (f.GetValue(this) is FormatData) f.SetValue(copy, ((FormatData)f.GetValue(this)).Clone());
                else if (f.GetValue(this) is Font) f.SetValue(copy, ((Font)f.GetValue(this)).Clone());
                else if (f.GetValue(this) is List<Series>) f.SetValue(copy, ((List<Series>)f.GetValue(this)).Select(x => (Series)x.Clone()).ToList());
            }
            return copy;
        }
    }

    public class ColorFormat : FormatData { public int RGB { get; set; } }
    public class Border : FormatData { public int ColorIndex { get; set; } = -4105; public int LineStyle { get; set; } = 1; public int Weight { get; set; } = 2; }
    public class Interior : FormatData { public int ColorIndex { get; set; } = -4142; public int Pattern { get; set; } = 1; public int PatternColorIndex { get; set; } = -4105; }

    public class LineFormat : FormatData
    {
        public ColorFormat BackColor { get; set; } = new ColorFormat();
        public ColorFormat ForeColor { get; set; } = new ColorFormat();
        public int DashStyle { get; set; } = 1;
        public int Pattern { get; set; }
    }

    public class ChartFillFormat : FormatData
    {
        public ColorFormat BackColor { get; set; } = new ColorFormat();
        public ColorFormat ForeColor { get; set; } = new ColorFormat();
        public int GradientColorType { get; set; }
        public int GradientStyle { get; set; }
        public int GradientVariant { get; set; }
        public int Pattern { get; set; }
        public int TextureType { get; set; }
        public int Type { get; set; } = 1;
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
    }

    public class FillFormat : ChartFillFormat
    {
        public float GradientDegree { get; set; }
        public int PresetGradientType { get; set; }
        public int PresetTexture { get; set; }
        public string TextureName { get; set; } = string.Empty;
        public float Transparency { get; set; }
    }

    public class ShadowFormat : FormatData
    {
        public ColorFormat ForeColor { get; set; } = new ColorFormat();
        public MsoTriState Obscured { get; set; }
        public float OffsetX { get; set; }
        public float OffsetY { get; set; }
        public float Transparency { get; set; }
        public int Type { get; set; }
        public MsoTriState Visible { get; set; }
    }

    public class TextEffectFormat : FormatData
    {
        public int Alignment { get; set; }
        public MsoTriState FontBold { get; set; }
        public MsoTriState FontItalic { get; set; }
        public string FontName { get; set; } = string.Empty;
        public float FontSize { get; set; }
        public MsoTriState KernedPairs { get; set; }
        public MsoTriState NormalizedHeight { get; set; }
        public int PresetShape { get; set; }
        public int PresetTextEffect { get; set; }
        public MsoTriState RotatedChars { get; set; }
        public string Text { get; set; } = string.Empty;
        public float Tracking { get; set; }
    }

    public class TextFrame : FormatData
    {
        public bool AutoMargins { get; set; } = true;
        public bool AutoSize { get; set; }
        public int HorizontalAlignment { get; set; } = -4131;
        public int VerticalAlignment { get; set; } = -4160;
        public float MarginBottom { get; set; }
        public float MarginLeft { get; set; }
        public float MarginRight { get; set; }
        public float MarginTop { get; set; }
    }

    public class ThreeDFormat : FormatData
    {
        public float Depth { get; set; }
        public ColorFormat ExtrusionColor { get; set; } = new ColorFormat();
        public int ExtrusionColorType { get; set; }
        public MsoTriState Perspective { get; set; }
        public int PresetExtrusionDirection { get; set; }
        public int PresetLightingDirection { get; set; }
        public int PresetLightingSoftness { get; set; }
        public int PresetMaterial { get; set; }
        public int PresetThreeDFormat { get; set; }
        public float RotationX { get; set; }
        public float RotationY { get; set; }
        public MsoTriState Visible { get; set; }
    }

    public class CalloutFormat : FormatData
    {
        public MsoTriState Accent { get; set; }
        public int Angle { get; set; }
        public MsoTriState AutoAttach { get; set; }
        public MsoTriState AutoLength { get; set; }
        public MsoTriState Border { get; set; }
        public float Drop { get; set; }
        public int DropType { get; set; }
        public float Gap { get; set; }
        public float Length { get; set; }
        public int Type { get; set; }
    }

    public class PictureFormat : FormatData
    {
        public float Brightness { get; set; } = 0.5f;
        public int ColorType { get; set; } = 1;
        public float Contrast { get; set; } = 0.5f;
        public float CropBottom { get; set; }
        public float CropLeft { get; set; }
        public float CropRight { get; set; }
        public float CropTop { get; set; }
        public int TransparencyColor { get; set; }
        public MsoTriState TransparentBackground { get; set; }
    }

    /// <summary>A drawing object on a worksheet (or inside a chart); a chart shape carries its chart.</summary>
    public class Shape : FormatData
    {
        internal Shapes Owner;
        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Height { get; set; } = 100;
        public float Width { get; set; } = 100;
        public MsoShapeType Type { get; set; } = MsoShapeType.msoAutoShape;
        public string AlternativeText { get; set; } = string.Empty;
        public int AutoShapeType { get; set; } = 1;
        public int BlackWhiteMode { get; set; } = 1;
        public MsoTriState HorizontalFlip { get; set; }
        public MsoTriState VerticalFlip { get; set; }
        public int Placement { get; set; } = 2;
        public float Rotation { get; set; }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;
        public LineFormat Line { get; set; } = new LineFormat();
        public FillFormat Fill { get; set; } = new FillFormat();
        public ShadowFormat Shadow { get; set; } = new ShadowFormat();
        public TextEffectFormat TextEffect { get; set; } = new TextEffectFormat();
        public TextFrame TextFrame { get; set; } = new TextFrame();
        public ThreeDFormat ThreeD { get; set; } = new ThreeDFormat();
        public CalloutFormat Callout { get; set; } = new CalloutFormat();
        public PictureFormat PictureFormat { get; set; } = new PictureFormat();
        public Chart Chart { get; set; }
        /// <summary>A picture shape's image (PNG).</summary>
        internal byte[] Picture;

        /// <summary>Selecting a chart shape selects its chart area.</summary>
        public void Select(object replace = null) { if (Owner.Sheet != null) Owner.Sheet.Application.Selection = Chart != null ? (object)Chart.ChartArea : this; }
        public void Copy() { Owner.Sheet.Application.Clipboard = Clone(); }
        public void Delete() { Owner.List.Remove(this); }
    }

    public class Shapes : IEnumerable
    {
        internal readonly _Worksheet Sheet;
        internal readonly List<Shape> List = new List<Shape>();
        internal Shapes(_Worksheet sheet) { Sheet = sheet; }
        public int Count { get { return List.Count; } }
        public Shape Item(object index) { return index is string ? List.First(s => s.Name == (string)index) : List[Convert.ToInt32(index) - 1]; }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }

        /// <summary>Adds a shape (a copy keeps its name unless that name is taken).</summary>
        public Shape Add(Shape shape)
        {
            // Excel's Shapes has no Add that takes a ready-made shape; it creates shapes from a
            // type and a size.
            shape.Owner = this;
            if (shape.Name == null || List.Any(s => s.Name == shape.Name)) shape.Name = (shape.Chart != null ? "Chart " : "Shape ") + (List.Count + 1);
            List.Add(shape);
            return shape;
        }

        /// <summary>A new chart shape (as Excel's ChartObjects.Add).</summary>
        public Shape AddChart(float left, float top, float width, float height)
        {
            // Excel's Shapes.AddChart takes the chart type as its first argument; here there is no
            // type, and the new chart keeps its default type.
            var shape = new Shape { Type = MsoShapeType.msoChart, Left = left, Top = top, Width = width, Height = height };
            shape.Chart = new Chart();
            return Add(shape);
        }
    }

    public class ChartArea { public object Parent { get; internal set; } }

    public class Series : FormatData { public string Formula { get; set; } = string.Empty; }

    public class SeriesCollection : FormatData, IEnumerable
    {
        internal readonly List<Series> List = new List<Series>();
        public int Count { get { return List.Count; } }
        public Series NewSeries() { var s = new Series(); List.Add(s); return s; }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }
    }

    public class Walls : FormatData { public Border Border { get; set; } = new Border(); public ChartFillFormat Fill { get; set; } = new ChartFillFormat(); }
    public class Bars : Walls { public Interior Interior { get; set; } = new Interior(); }
    public class ChartLines : FormatData { public Border Border { get; set; } = new Border(); }

    public class TickLabels : FormatData
    {
        public int Alignment { get; set; }
        public int Depth { get; set; }
        public Font Font { get; set; } = new Font();
        public string NumberFormat { get; set; } = "General";
        public int Offset { get; set; } = 100;
        public int Orientation { get; set; }
    }

    public class ChartGroup : FormatData
    {
        public int AxisGroup { get; set; } = 1;
        public int BubbleScale { get; set; } = 100;
        public int DoughnutHoleSize { get; set; } = 50;
        public Bars DownBars { get; set; } = new Bars();
        public Bars UpBars { get; set; } = new Bars();
        public ChartLines DropLines { get; set; } = new ChartLines();
        public ChartLines HiLoLines { get; set; } = new ChartLines();
        public ChartLines SeriesLines { get; set; } = new ChartLines();
        public int FirstSliceAngle { get; set; }
        public int GapWidth { get; set; } = 150;
        public bool Has3DShading { get; set; }
        public bool HasDropLines { get; set; }
        public bool HasHiLoLines { get; set; }
        public bool HasRadarAxisLabels { get; set; }
        public bool HasSeriesLines { get; set; }
        public bool HasUpDownBars { get; set; }
        public int Overlap { get; set; }
        public TickLabels RadarAxisLabels { get; set; } = new TickLabels();
        public int SecondPlotSize { get; set; } = 75;
        public bool ShowNegativeBubbles { get; set; }
        public int SizeRepresents { get; set; } = 1;
        public int SplitType { get; set; }
        public object SplitValue { get; set; }
        public int SubType { get; set; }
        public int Type { get; set; }
        public bool VaryByCategories { get; set; }
    }

    public class ChartTitle : FormatData
    {
        public ChartFillFormat Fill { get; set; } = new ChartFillFormat();
        public Font Font { get; set; } = new Font();
        public Border Border { get; set; } = new Border();
        public Interior Interior { get; set; } = new Interior();
        public string Text { get; set; } = string.Empty;
        public string Caption { get { return Text; } set { Text = value; } }
        public int HorizontalAlignment { get; set; } = -4108;
        public int VerticalAlignment { get; set; } = -4108;
        public double Left { get; set; }
        public double Top { get; set; }
        public bool Shadow { get; set; }
    }

    public class Legend : FormatData
    {
        public Border Border { get; set; } = new Border();
        public ChartFillFormat Fill { get; set; } = new ChartFillFormat();
        public Font Font { get; set; } = new Font();
        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }
    }

    public class Chart : FormatData
    {
        private SeriesCollection series = new SeriesCollection();
        /// <summary>
        /// Shapes inside a chart have no sheet, so Select on them changes nothing here, while Excel
        /// selects them; the replace argument of Select is ignored, while Excel adds to the
        /// selection when it is false.
        /// </summary>
        private readonly Shapes shapes = new Shapes(null);
        public ChartArea ChartArea { get { return new ChartArea { Parent = this }; } }
        public int BarShape { get; set; }
        public int ChartType { get; set; } = 51;
        public int SubType { get; set; } = 1;
        public ChartGroup Area3DGroup { get; set; } = new ChartGroup();
        public ChartGroup Bar3DGroup { get; set; } = new ChartGroup();
        public ChartTitle ChartTitle { get; set; } = new ChartTitle();
        public Legend Legend { get; set; } = new Legend();
        public int DisplayBlanksAs { get; set; } = 1;
        public int Elevation { get; set; } = 15;
        public bool HasLegend { get; set; } = true;
        public Walls Walls { get; set; } = new Walls();
        public Shapes Shapes { get { return shapes; } }
        public bool WallsAndGridlines2D { get; set; }
        /// <summary>Without an index: the whole series collection; with one: that series.</summary>
        public object SeriesCollection(object index = null)
        {
            // A series name is not accepted here, while Excel's SeriesCollection also looks series
            // up by name.
            return index == null || index is Missing ? (object)series : series.List[Convert.ToInt32(index) - 1];
        }
    }

    /// <summary>The chart shapes of a sheet seen as chart objects.</summary>
    public class ChartObject
    {
        internal ChartObject(Shape shape) { Shape = shape; }
        public Shape Shape { get; private set; }
        public Chart Chart { get { return Shape.Chart; } }
        public string Name { get { return Shape.Name; } }
    }

    public class ChartObjects : IEnumerable
    {
        private readonly Shapes shapes;
        internal ChartObjects(Shapes shapes) { this.shapes = shapes; }
        public int Count { get { return shapes.List.Count(s => s.Chart != null); } }
        public IEnumerator GetEnumerator() { return shapes.List.Where(s => s.Chart != null).Select(s => new ChartObject(s)).ToList().GetEnumerator(); }
    }

    public class PivotFormula { public string Value { get; set; } = string.Empty; }

    public class PivotField
    {
        public int AutoShowCount { get; set; }
        public string AutoShowField { get; set; } = string.Empty;
        public int AutoShowRange { get; set; } = 1;
        public int AutoShowType { get; set; } = -4142;
        public string AutoSortField { get; set; } = string.Empty;
        public int AutoSortOrder { get; set; } = -4142;
        public string Caption { get; set; } = string.Empty;
        public int DataType { get; set; } = -4158;
        public bool LayoutBlankLine { get; set; }
        public string SourceName { get; set; } = string.Empty;
        public string SubtotalName { get; set; } = string.Empty;
    }

    public class PivotFields : IEnumerable
    {
        internal readonly List<PivotField> List = new List<PivotField>();
        public int Count { get { return List.Count; } }
        public object Item(object index) { return index is string ? List.First(f => f.SourceName == (string)index) : List[Convert.ToInt32(index) - 1]; }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }
    }

    /// <summary>A pivot table: its source, its fields and formulas and where it sits on its sheet.</summary>
    public class PivotTable
    {
        private readonly PivotFields fields = new PivotFields();
        internal PivotTable(Worksheet sheet, string name, object sourceData, int row, int column, int rows, int columns)
        {
            Name = name;
            SourceData = sourceData;
            TableRange2 = new Range(sheet, row, column, rows, columns);
            PivotFormulas = new List<PivotFormula>();
        }
        public string Name { get; set; }
        public object SourceData { get; set; }
        /// <summary>The table with its page fields.</summary>
        public Range TableRange2 { get; private set; }
        /// <summary>The table without its page fields (this stand-in keeps none).</summary>
        public Range TableRange1 { get { return TableRange2; } }
        public List<PivotFormula> PivotFormulas { get; private set; }
        public object PivotFields(object index = null) { return index == null || index is Missing ? (object)fields : fields.Item(index); }
        public PivotField AddField(string sourceName) { var f = new PivotField { SourceName = sourceName, Caption = sourceName }; fields.List.Add(f); return f; }

        internal PivotTable CopyTo(Worksheet sheet, int row, int column)
        {
            var copy = new PivotTable(sheet, Name, SourceData, row, column, TableRange2.RowCount, TableRange2.ColumnCount);
            foreach (PivotField f in fields.List) copy.fields.List.Add((PivotField)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(f, null));
            foreach (PivotFormula f in PivotFormulas) copy.PivotFormulas.Add(new PivotFormula { Value = f.Value });
            return copy;
        }

        /// <summary>Copying a range copies the pivot tables that lie inside it (replacing those at the target place).</summary>
        internal static void CopyWithin(Range source, Range dest)
        {
            foreach (PivotTable table in source.Worksheet.PivotTableList.List.ToList())
            {
                Range r = table.TableRange2;
                if (r.Row < source.Row || r.Column < source.Column || r.Row + r.RowCount > source.Row + source.RowCount || r.Column + r.ColumnCount > source.Column + source.ColumnCount) continue;
                PivotTables target = dest.Worksheet.PivotTableList;
                target.List.RemoveAll(t => t.Name == table.Name);
                target.List.Add(table.CopyTo(dest.Worksheet, dest.Row + r.Row - source.Row, dest.Column + r.Column - source.Column));
            }
        }
    }

    public class PivotTables : IEnumerable
    {
        internal readonly Worksheet Sheet;
        internal readonly List<PivotTable> List = new List<PivotTable>();
        internal PivotTables(Worksheet sheet) { Sheet = sheet; }
        public int Count { get { return List.Count; } }
        /// <summary>
        /// The signature differs from Excel, which builds a pivot table from a pivot cache and
        /// destination; here the caller gives a name, a source and a fixed size.
        /// </summary>
        public PivotTable Add(string name, object sourceData, Range destination, int rows, int columns)
        {
            var table = new PivotTable(Sheet, name, sourceData, destination.Row, destination.Column, rows, columns);
            List.Add(table);
            return table;
        }
        public IEnumerator GetEnumerator() { return List.ToList().GetEnumerator(); }
    }

    public partial class _Worksheet
    {
        private Shapes shapes;
        private PivotTables pivotTables;
        public Shapes Shapes { get { return shapes ?? (shapes = new Shapes(this)); } }
        internal PivotTables PivotTableList { get { return pivotTables ?? (pivotTables = new PivotTables((Worksheet)this)); } }
        /// <summary>Without an index: all chart objects; with one: that chart object.</summary>
        public object ChartObjects(object index = null)
        {
            var all = new ChartObjects(Shapes);
            // A chart name is not accepted here, while Excel's ChartObjects also looks objects up
            // by name.
            return index == null || index is Missing ? (object)all : all.Cast<ChartObject>().ElementAt(Convert.ToInt32(index) - 1);
        }
        /// <summary>Without an index: all pivot tables; with one: that table (by number or name).</summary>
        public object PivotTables(object index = null)
        {
            if (index == null || index is Missing) return PivotTableList;
            // An unknown name throws InvalidOperationException here; Excel raises a COMException,
            // and Shapes.Item by name behaves the same way in this stub.
            return index is string ? PivotTableList.List.First(t => t.Name == (string)index) : PivotTableList.List[Convert.ToInt32(index) - 1];
        }
    }

    public partial class Sheets
    {
        /// <summary>Copies every sheet, in order, before or after a sheet.</summary>
        public void Copy(object before = null, object after = null)
        {
            foreach (Worksheet sheet in List.ToList())
            {
                sheet.Copy(before, after);
                if (after is Worksheet) after = ((Worksheet)after).Parent.ActiveSheet;
            }
        }
    }
}
