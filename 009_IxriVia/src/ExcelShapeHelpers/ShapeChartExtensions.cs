/*
 * Compares two Excel shapes one group of properties at a time, including the chart inside a chart
 * shape. It also has small helpers to get a shape's chart, copy a shape to another sheet and list
 * a chart's series. AreShapesEqual runs the private comparers in a fixed order and returns false
 * at the first group that differs. Most comparers catch all exceptions and count an unreadable
 * group as equal, so true means no readable difference was found. Chart comparison needs the
 * Application because GetChart may fall back to selecting the shape, which changes the current
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using Bootstrap;
using StringResources;
using Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace ExcelShapeHelpers
{
	internal static class ShapeChartExtensions
	{
		/// <summary>
		/// Assigned once in the static constructor and used only by ChartsEqual to log chart
		/// properties that could not be read.
		/// </summary>
		private static readonly ILog Log;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Excel.Chart GetChart(this Excel.Shape shape, Excel.Application application)
		{
			// First reads a value from the shape through FormulaRepairer.GetPropertyValue, with a
			// name taken from the string resources; a failed read and a failed cast to Chart both
			// end up in the catch below.
			try
			{
				return (Excel.Chart)FormulaRepairer.GetPropertyValue(shape, ResourceStrings.ucqPVPIPs(71208), new object[0]);
			}
			catch
			{
				// Fallback: for a chart shape, selecting it should leave a ChartArea in
				// Application.Selection, and the ChartArea's Parent is the chart. This changes the
				// workbook's current selection, and an exception from Select itself leaves the
				// method.
				shape.Select(Type.Missing);
				Excel.ChartArea chartArea = application.Selection as Excel.ChartArea;
				if (chartArea != null)
				{
					return chartArea.Parent as Excel.Chart;
				}
			}
			// Reached when the selection is not a ChartArea, so callers must handle a null chart.
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool AreShapesEqual(this Excel.Shape first, Excel.Shape second, Excel.Application application)
		{
			// Checked first, before the null handling below, so application is required even when
			// both shapes are null.
			ArgChecker.AssertArgNotNull(application, ResourceStrings.ucqPVPIPs(71222));
			// Two null shapes are equal, and exactly one null shape is unequal.
			if (first == null)
			{
				return second == null;
			}
			if (second == null)
			{
				return false;
			}
			// ChartsEqual runs last, so shapes that already differ in an earlier group never reach
			// GetChart and its possible change of selection.
			if (!ShapeBasicsEqual(first, second))
			{
				return false;
			}
			if (!FillsEqual(first, second))
			{
				return false;
			}
			// ShadowsEqual has no catch, so an exception while reading Shadow reaches the caller
			// instead of counting as equal.
			if (!ShadowsEqual(first, second))
			{
				return false;
			}
			if (!TextEffectsEqual(first, second))
			{
				return false;
			}
			if (!TextFramesEqual(first, second))
			{
				return false;
			}
			if (!ThreeDFormatsEqual(first, second))
			{
				return false;
			}
			if (!CalloutsEqual(first, second))
			{
				return false;
			}
			if (!PictureFormatsEqual(first, second))
			{
				return false;
			}
			if (!ChartsEqual(first, second, application))
			{
				return false;
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Excel.Shape CopyShapeToSheet(this Excel.Shape shape, Excel.Worksheet sheet)
		{
			ArgChecker.AssertArgNotNull(shape, ResourceStrings.ucqPVPIPs(71248));
			ArgChecker.AssertArgNotNull(sheet, ResourceStrings.ucqPVPIPs(71262));
			// The copy goes through the clipboard and replaces whatever it held.
			shape.Copy();
			sheet.Paste(Type.Missing, Type.Missing);
			// The pasted shape is taken to be the one with the highest index in the 1-based Shapes
			// collection. Left and Top are then copied from the source, so the copy sits at the
			// same position on the new sheet.
			Excel.Shape pasted = sheet.Shapes.Item(sheet.Shapes.Count);
			pasted.Left = shape.Left;
			pasted.Top = shape.Top;
			return pasted;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ICollection<Excel.Series> GetSeries(this Excel.Chart chart)
		{
			ArgChecker.AssertArgNotNull(chart, ResourceStrings.ucqPVPIPs(71296));
			// Called without an index, SeriesCollection may return either one Series or a
			// SeriesCollection, so both kinds of result are handled.
			object obj = chart.SeriesCollection(Type.Missing);
			if (obj is Excel.Series)
			{
				// The one-element and empty results are fixed-size arrays, so Add on the returned
				// collection throws for them. The List built from a SeriesCollection accepts Add.
				return new Excel.Series[1]
				{
					(Excel.Series)obj
				};
			}
			Excel.SeriesCollection seriesCollection = obj as Excel.SeriesCollection;
			if (seriesCollection != null)
			{
				List<Excel.Series> list = new List<Excel.Series>();
				// For a chart with three series, this builds a List of three in collection order.
				foreach (Excel.Series item in seriesCollection)
				{
					list.Add(item);
				}
				return list;
			}
			// Any other result gives an empty collection, not null.
			return new Excel.Series[0];
		}

		/// <summary>
		/// Casts colour index, line style and weight to int and compares them. There is no catch
		/// here, so a failed read reaches the caller; in ChartsEqual that caller catches it and
		/// logs a warning.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool BordersEqual(Excel.Border first, Excel.Border second)
		{
			return (int)first.ColorIndex == (int)second.ColorIndex && (int)first.LineStyle == (int)second.LineStyle && (int)first.Weight == (int)second.Weight;
		}

		/// <summary>
		/// Compares ten Callout properties. If reading any of them throws, the empty catch swallows
		/// it and the callouts count as equal, so false means a difference that could be read.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool CalloutsEqual(Excel.Shape first, Excel.Shape second)
		{
			try
			{
				if (first.Callout.Accent != second.Callout.Accent || first.Callout.Angle != second.Callout.Angle || first.Callout.AutoAttach != second.Callout.AutoAttach || first.Callout.AutoLength != second.Callout.AutoLength || first.Callout.Border != second.Callout.Border || first.Callout.Drop != second.Callout.Drop || first.Callout.DropType != second.Callout.DropType || first.Callout.Gap != second.Callout.Gap || first.Callout.Length != second.Callout.Length || first.Callout.Type != second.Callout.Type)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Compares nine properties of a chart fill, with colours compared by RGB cast to int.
		/// Exceptions are not caught here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ChartFillsEqual(Excel.ChartFillFormat first, Excel.ChartFillFormat second)
		{
			return (int)first.BackColor.RGB == (int)second.BackColor.RGB && (int)first.ForeColor.RGB == (int)second.ForeColor.RGB && first.GradientColorType == second.GradientColorType && first.GradientStyle == second.GradientStyle && first.GradientVariant == second.GradientVariant && first.Pattern == second.Pattern && first.TextureType == second.TextureType && first.Type == second.Type && first.Visible == second.Visible;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ChartsEqual(Excel.Shape first, Excel.Shape second, Excel.Application application)
		{
			// Only the first shape's type decides whether charts are compared. ShapeBasicsEqual
			// has already compared the two types, unless it swallowed an error.
			if (first.Type != Office.MsoShapeType.msoChart)
			{
				return true;
			}
			Excel.Chart target;
			Excel.Chart target2;
			// If either chart cannot be obtained, the charts count as equal.
			try
			{
				target = first.GetChart(application);
				target2 = second.GetChart(application);
			}
			catch
			{
				return true;
			}
			// Each block below stands on its own: a difference returns false, while an exception
			// is logged with Log.Warn and the next block still runs. If GetChart returns null
			// without throwing, every block logs a warning and the method ends with true.
			try
			{
				if (target.BarShape != target2.BarShape || target.ChartType != target2.ChartType || target.SubType != target2.SubType)
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				Log.Warn(ResourceStrings.ucqPVPIPs(71310), ex);
			}
			try
			{
				if (!ChartGroupsEqual(target.Area3DGroup, target2.Area3DGroup))
				{
					return false;
				}
			}
			catch (Exception ex2)
			{
				Log.Warn(ResourceStrings.ucqPVPIPs(71368), ex2);
			}
			try
			{
				if (!ChartGroupsEqual(target.Bar3DGroup, target2.Bar3DGroup))
				{
					return false;
				}
			}
			catch (Exception ex3)
			{
				Log.Warn(ResourceStrings.ucqPVPIPs(71450), ex3);
			}
			try
			{
				if (!ChartTitlesEqual(target.ChartTitle, target2.ChartTitle))
				{
					return false;
				}
			}
			catch (Exception ex4)
			{
				Log.Warn(ResourceStrings.ucqPVPIPs(71530), ex4);
			}
			try
			{
				if (!LegendsEqual(target.Legend, target2.Legend))
				{
					return false;
				}
			}
			catch (Exception ex5)
			{
				Log.Warn(ResourceStrings.ucqPVPIPs(71610), ex5);
			}
			try
			{
				// Embedded-shape counts are compared in this block so the loop below can pair
				// shapes by index.
				if (target.DisplayBlanksAs != target2.DisplayBlanksAs || (int)target.Elevation != (int)target2.Elevation || target.HasLegend != target2.HasLegend || !BordersEqual(target.Walls.Border, target2.Walls.Border) || !ChartFillsEqual(target.Walls.Fill, target2.Walls.Fill) || target.Shapes.Count != target2.Shapes.Count || target.WallsAndGridlines2D != target2.WallsAndGridlines2D)
				{
					return false;
				}
			}
			catch (Exception ex6)
			{
				Log.Warn(ResourceStrings.ucqPVPIPs(71682), ex6);
			}
			try
			{
				// Pairs the chart's embedded shapes by their 1-based index and compares only their
				// basic properties. If the second chart has fewer shapes, Item throws and the loop
				// ends in the logged catch.
				for (int i = 1; i <= target.Shapes.Count; i++)
				{
					if (!ShapeBasicsEqual(target.Shapes.Item(i), target2.Shapes.Item(i)))
					{
						return false;
					}
				}
			}
			catch (Exception ex7)
			{
				Log.Warn(ResourceStrings.ucqPVPIPs(71744), ex7);
			}
			return true;
		}

		/// <summary>
		/// Compares border, fill, font, Left, Top and Width. Nothing is caught here, so errors
		/// reach the try block in ChartsEqual.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool LegendsEqual(Excel.Legend first, Excel.Legend second)
		{
			if (!BordersEqual(first.Border, second.Border) || !ChartFillsEqual(first.Fill, second.Fill) || !FontsEqual(first.Font, second.Font) || first.Left != second.Left || first.Top != second.Top || first.Width != second.Width)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares fill, font, border, interior, text, caption, position and shadow. The two
		/// alignments are cast to int before they are compared.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ChartTitlesEqual(Excel.ChartTitle first, Excel.ChartTitle second)
		{
			if (!ChartFillsEqual(first.Fill, second.Fill) || !FontsEqual(first.Font, second.Font) || !BordersEqual(first.Border, second.Border) || !InteriorsEqual(first.Interior, second.Interior) || first.Text != second.Text || first.Caption != second.Caption || (int)first.HorizontalAlignment != (int)second.HorizontalAlignment || first.Left != second.Left || first.Shadow != second.Shadow || first.Top != second.Top || (int)first.VerticalAlignment != (int)second.VerticalAlignment)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares the group's own settings and those of its up/down bars, drop lines, high-low
		/// lines, series lines and radar axis labels. SplitValue uses object.Equals, which handles
		/// nulls and compares boxed values by value rather than by reference.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ChartGroupsEqual(Excel.ChartGroup first, Excel.ChartGroup second)
		{
			if ((int)first.AxisGroup != (int)second.AxisGroup || (int)first.BubbleScale != (int)second.BubbleScale || (int)first.DoughnutHoleSize != (int)second.DoughnutHoleSize || !BordersEqual(first.DownBars.Border, second.DownBars.Border) || !ChartFillsEqual(first.DownBars.Fill, second.DownBars.Fill) || !InteriorsEqual(first.DownBars.Interior, second.DownBars.Interior) || !BordersEqual(first.DropLines.Border, second.DropLines.Border) || (int)first.FirstSliceAngle != (int)second.FirstSliceAngle || (int)first.GapWidth != (int)second.GapWidth || first.Has3DShading != second.Has3DShading || first.HasDropLines != second.HasDropLines || first.HasHiLoLines != second.HasHiLoLines || first.HasRadarAxisLabels != second.HasRadarAxisLabels || first.HasSeriesLines != second.HasSeriesLines || first.HasUpDownBars != second.HasUpDownBars || !BordersEqual(first.HiLoLines.Border, second.HiLoLines.Border) || (int)first.Overlap != (int)second.Overlap || first.RadarAxisLabels.Alignment != second.RadarAxisLabels.Alignment || (int)first.RadarAxisLabels.Depth != (int)second.RadarAxisLabels.Depth || !FontsEqual(first.RadarAxisLabels.Font, second.RadarAxisLabels.Font) || first.RadarAxisLabels.NumberFormat != second.RadarAxisLabels.NumberFormat || first.RadarAxisLabels.Offset != second.RadarAxisLabels.Offset || first.RadarAxisLabels.Orientation != second.RadarAxisLabels.Orientation || (int)first.SecondPlotSize != (int)second.SecondPlotSize || !BordersEqual(first.SeriesLines.Border, second.SeriesLines.Border) || first.ShowNegativeBubbles != second.ShowNegativeBubbles || first.SizeRepresents != second.SizeRepresents || first.SplitType != second.SplitType || !object.Equals(first.SplitValue, second.SplitValue) || first.SubType != second.SubType || first.Type != second.Type || !BordersEqual(first.UpBars.Border, second.UpBars.Border) || !ChartFillsEqual(first.UpBars.Fill, second.UpBars.Fill) || !InteriorsEqual(first.UpBars.Interior, second.UpBars.Interior) || first.VaryByCategories != second.VaryByCategories)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares fourteen properties of the shape's fill; an exception while reading counts as
		/// equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool FillsEqual(Excel.Shape first, Excel.Shape second)
		{
			try
			{
				if ((int)first.Fill.BackColor.RGB != (int)second.Fill.BackColor.RGB || (int)first.Fill.ForeColor.RGB != (int)second.Fill.ForeColor.RGB || first.Fill.GradientColorType != second.Fill.GradientColorType || first.Fill.GradientDegree != second.Fill.GradientDegree || first.Fill.GradientStyle != second.Fill.GradientStyle || first.Fill.GradientVariant != second.Fill.GradientVariant || first.Fill.Pattern != second.Fill.Pattern || first.Fill.PresetGradientType != second.Fill.PresetGradientType || first.Fill.PresetTexture != second.Fill.PresetTexture || first.Fill.TextureName != second.Fill.TextureName || first.Fill.TextureType != second.Fill.TextureType || first.Fill.Transparency != second.Fill.Transparency || first.Fill.Type != second.Fill.Type || first.Fill.Visible != second.Fill.Visible)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Casts each font property to the type it is expected to hold before comparing. The string
		/// comparisons are by value and treat two nulls as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool FontsEqual(Excel.Font first, Excel.Font second)
		{
			return (int)first.ColorIndex == (int)second.ColorIndex && (bool)first.Bold == (bool)second.Bold && !((string)first.FontStyle != (string)second.FontStyle) && (bool)first.Italic == (bool)second.Italic && (double)first.Size == (double)second.Size && !((string)first.Name != (string)second.Name);
		}

		/// <summary>
		/// Compares line colours by RGB, plus dash style and pattern. It is called from
		/// ShapeBasicsEqual, whose catch covers its failures.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool LinesEqual(Excel.LineFormat first, Excel.LineFormat second)
		{
			return (int)first.BackColor.RGB == (int)second.BackColor.RGB && first.DashStyle == second.DashStyle && (int)first.ForeColor.RGB == (int)second.ForeColor.RGB && first.Pattern == second.Pattern;
		}

		/// <summary>
		/// Compares colour index, pattern and pattern colour index as ints, without a catch.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool InteriorsEqual(Excel.Interior first, Excel.Interior second)
		{
			return (int)first.ColorIndex == (int)second.ColorIndex && (int)first.Pattern == (int)second.Pattern && (int)first.PatternColorIndex == (int)second.PatternColorIndex;
		}

		/// <summary>
		/// Compares position, size, type, alternative text, auto-shape type, flips, line,
		/// placement, rotation and visibility. It is used for top-level shapes and for shapes
		/// inside a chart; an exception counts as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ShapeBasicsEqual(Excel.Shape first, Excel.Shape second)
		{
			try
			{
				if (first.Left != second.Left || first.Top != second.Top || first.Height != second.Height || first.Width != second.Width || first.Type != second.Type || first.AlternativeText != second.AlternativeText || first.AutoShapeType != second.AutoShapeType || first.BlackWhiteMode != second.BlackWhiteMode || first.HorizontalFlip != second.HorizontalFlip || !LinesEqual(first.Line, second.Line) || first.Placement != second.Placement || first.Rotation != second.Rotation || first.VerticalFlip != second.VerticalFlip || first.Visible != second.Visible)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Compares brightness, contrast, colour type, crop edges and transparency of the picture
		/// format; an exception counts as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool PictureFormatsEqual(Excel.Shape first, Excel.Shape second)
		{
			try
			{
				if (first.PictureFormat.Brightness != second.PictureFormat.Brightness || first.PictureFormat.ColorType != second.PictureFormat.ColorType || first.PictureFormat.Contrast != second.PictureFormat.Contrast || first.PictureFormat.CropBottom != second.PictureFormat.CropBottom || first.PictureFormat.CropLeft != second.PictureFormat.CropLeft || first.PictureFormat.CropRight != second.PictureFormat.CropRight || first.PictureFormat.CropTop != second.PictureFormat.CropTop || first.PictureFormat.TransparencyColor != second.PictureFormat.TransparencyColor || first.PictureFormat.TransparentBackground != second.PictureFormat.TransparentBackground)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Compares seven shadow properties without a catch.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ShadowsEqual(Excel.Shape first, Excel.Shape second)
		{
			if ((int)first.Shadow.ForeColor.RGB != (int)second.Shadow.ForeColor.RGB || first.Shadow.Obscured != second.Shadow.Obscured || first.Shadow.OffsetX != second.Shadow.OffsetX || first.Shadow.OffsetY != second.Shadow.OffsetY || first.Shadow.Transparency != second.Shadow.Transparency || first.Shadow.Type != second.Shadow.Type || first.Shadow.Visible != second.Shadow.Visible)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares the text effect's text, font, alignment, spacing and preset settings; an
		/// exception counts as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TextEffectsEqual(Excel.Shape first, Excel.Shape second)
		{
			try
			{
				if (first.TextEffect.Alignment != second.TextEffect.Alignment || first.TextEffect.FontBold != second.TextEffect.FontBold || first.TextEffect.FontItalic != second.TextEffect.FontItalic || first.TextEffect.FontName != second.TextEffect.FontName || first.TextEffect.FontSize != second.TextEffect.FontSize || first.TextEffect.KernedPairs != second.TextEffect.KernedPairs || first.TextEffect.NormalizedHeight != second.TextEffect.NormalizedHeight || first.TextEffect.PresetShape != second.TextEffect.PresetShape || first.TextEffect.PresetTextEffect != second.TextEffect.PresetTextEffect || first.TextEffect.RotatedChars != second.TextEffect.RotatedChars || first.TextEffect.Text != second.TextEffect.Text || first.TextEffect.Tracking != second.TextEffect.Tracking)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Compares the text frame's margins, alignments and sizing; an exception counts as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool TextFramesEqual(Excel.Shape first, Excel.Shape second)
		{
			try
			{
				if (first.TextFrame.AutoMargins != second.TextFrame.AutoMargins || first.TextFrame.AutoSize != second.TextFrame.AutoSize || first.TextFrame.HorizontalAlignment != second.TextFrame.HorizontalAlignment || first.TextFrame.MarginBottom != second.TextFrame.MarginBottom || first.TextFrame.MarginLeft != second.TextFrame.MarginLeft || first.TextFrame.MarginRight != second.TextFrame.MarginRight || first.TextFrame.MarginTop != second.TextFrame.MarginTop || first.TextFrame.VerticalAlignment != second.TextFrame.VerticalAlignment)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Compares depth, extrusion, lighting, material, rotation and visibility of the 3-D
		/// format; an exception counts as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool ThreeDFormatsEqual(Excel.Shape first, Excel.Shape second)
		{
			try
			{
				if (first.ThreeD.Depth != second.ThreeD.Depth || (int)first.ThreeD.ExtrusionColor.RGB != (int)second.ThreeD.ExtrusionColor.RGB || first.ThreeD.ExtrusionColorType != second.ThreeD.ExtrusionColorType || first.ThreeD.Perspective != second.ThreeD.Perspective || first.ThreeD.PresetExtrusionDirection != second.ThreeD.PresetExtrusionDirection || first.ThreeD.PresetLightingDirection != second.ThreeD.PresetLightingDirection || first.ThreeD.PresetLightingSoftness != second.ThreeD.PresetLightingSoftness || first.ThreeD.PresetMaterial != second.ThreeD.PresetMaterial || first.ThreeD.PresetThreeDFormat != second.ThreeD.PresetThreeDFormat || first.ThreeD.RotationX != second.ThreeD.RotationX || first.ThreeD.RotationY != second.ThreeD.RotationY || first.ThreeD.Visible != second.ThreeD.Visible)
				{
					return false;
				}
			}
			catch
			{
			}
			return true;
		}

		/// <summary>
		/// Runs before the class is first used and calls Startup.Initialize before creating the
		/// logger. GetCurrentMethod().DeclaringType is this class, so the logger is named after it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static ShapeChartExtensions()
		{
			Startup.Initialize();
			Log =
			LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		}
	}
}
