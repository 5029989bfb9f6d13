/*
 * Writes a plain-text dump of a PowerPoint shape's properties into a StringBuilder, descending
 * into its 3-D format, text frame, text range, tags and table. Each section method takes a Func
 * that fetches its object and calls it inside try/catch. When that call throws or returns null,
 * the method writes nothing, so one unreadable object drops only its own section. Sections are
 * bracketed by a header line and a closing line built from the label passed in. Shapes and tables
 * recurse into each other: InsertShape calls AppendTable, which calls AppendCell for each cell,
 * which calls InsertShape again on the cell's shape.
 */
namespace IxriVia.Merge.PPT
{
    public partial class SlideInfo {
        /// <summary>
        /// Writes one shape's properties under the label in text, with each value read lazily
        /// inside a lambda handed to AppendValue or to a section helper. A chart shape gets only
        /// its AutoShapeType line and the closing WordOpenXML line, and every other shape gets the
        /// full list. It reads the instance field skipMediaSections, so it and the table methods
        /// that call back into it are instance methods, while the other helpers are static.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InsertShape(System.Text.StringBuilder builder, string text, System.Func<PowerPoint.Shape> getShape)
        {
            PowerPoint.Shape shape;
            try
            {
                // Fetching the shape has its own try, so a throwing getter ends the method with
                // nothing written at all.
                shape = getShape();
            }
            catch
            {
                return;
            }

            if (shape != null)
            {
                // Written before the chart check, so AutoShapeType appears for chart shapes as
                // well.
                AppendValue(builder, () => text + ".AutoShapeType = " + shape.AutoShapeType.ToString());
                // If HasChart cannot be read, TryEvaluateFlag returns false, so an unreadable flag
                // takes the same branch as a shape without a chart. The single line below is
                // written only for a chart shape, whose detailed properties are skipped.
                if (TryEvaluateFlag(() => shape.HasChart == Office.MsoTriState.msoTrue))
                {
                    builder.AppendLine(".Chart = Not Supported");
                }
                else
                {
                    AppendActionSettings(builder, "ActionSettings", () => shape.ActionSettings);
                    AppendAdjustments(builder, "Adjustments", () => shape.Adjustments);
                    AppendValue(builder, () => text + ".Callout = " + shape.Callout.Accent.ToString());
                    AppendAnimationSettings(builder, "Animation", () => shape.AnimationSettings);
                    AppendValue(builder, () => text + ".Analysis = " + shape.AnalysisStatus.ToString());
                    AppendCalloutFormat(builder, "CalloutFormat", () => shape.CalloutFormat);
                    AppendValue(builder, () => text + ".CanvasItems = " + shape.CanvasItems.Count.ToString());
                    // ConnectorFormat is read only for connectors, and as with HasChart an
                    // unreadable Connector flag counts as false.
                    if (TryEvaluateFlag(() => shape.Connector == Office.MsoTriState.msoTrue))
                    {
                        AppendConnectorFormat(builder, "ConnectorFormat", () => shape.ConnectorFormat);
                    }
                    AppendValue(builder, () => text + ".ControlInfo = " + shape.ControlInfo);
                    AppendFill(builder, "Fill", () => shape.Fill);
                    AppendGroupItems(builder, "GroupItems", () => shape.GroupItems);
                    AppendValue(builder, () => text + ".ControlType = " + shape.ControlType.ToString());
                    // HasTextFrame is printed whatever its value here, while the TextFrame section
                    // further down is written only when the flag reads as msoTrue.
                    AppendValue(builder, () => text + ".HasTextFrame = " + shape.HasTextFrame.ToString());
                    AppendValue(builder, () => text + ".HorizontalFlip = " + shape.HorizontalFlip.ToString());
                    AppendLineFormat(builder, "Line", () => shape.Line);
                    AppendLink(builder, "LinkFormat", () => shape.LinkFormat);
                    AppendValue(builder, () => text + ".Id = " + shape.Id.ToString());
                    AppendValue(builder, () => text + ".Left = " + shape.Left.ToString());
                    AppendValue(builder, () => text + ".LockAspectRatio = " + shape.LockAspectRatio.ToString());
                    AppendOleFormat(builder, "OLEFormat", () => shape.OLEFormat);
                    AppendPictureFormat(builder, "PictureFormat", () => shape.PictureFormat);
                    AppendValue(builder, () => text + ".Name = " + shape.Name);
                    AppendValue(builder, () => text + ".Parent = " + shape.Parent.Name);
                    AppendScript(builder, "Script", () => shape.Script);
                    AppendShadow(builder, "Shadow", () => shape.Shadow);
                    // When skipMediaSections is set, the Sound section is left out entirely.
                    if (!skipMediaSections)
                    {
                        AppendSound(builder, "Sound", () => shape.Sound);
                    }

                    // Because of the && order, HasTable is still read when skipMediaSections is
                    // set, but the table section is then skipped. AppendTable leads through
                    // AppendCell back into InsertShape for each cell's shape.
                    if (TryEvaluateFlag(() => shape.HasTable == Office.MsoTriState.msoTrue) && !skipMediaSections)
                    {
                        AppendTable(builder, "Table", () => shape.Table);
                    }

                    AppendTags(builder, "Tag", () => shape.Tags);
                    AppendTextEffect(builder, "TextEffect", () => shape.TextEffect);
                    if (TryEvaluateFlag(() => shape.HasTextFrame == Office.MsoTriState.msoTrue))
                    {
                        AppendTextFrame(builder, "TextFrame", () => shape.TextFrame);
                    }

                    InsertThreeDFormat(builder, "ThreeD", () => shape.ThreeD);
                    AppendValue(builder, () => text + ".Rotation = " + shape.Rotation.ToString());
                    AppendValue(builder, () => text + ".SoftEdge = " + shape.SoftEdge);
                    AppendValue(builder, () => text + ".Top = " + shape.Top.ToString());
                    AppendValue(builder, () => text + ".Type  = " + shape.Type.ToString());
                    AppendValue(builder, () => text + ".VerticalFlip = " + shape.VerticalFlip.ToString());
                    AppendValue(builder, () => text + ".Visible = " + shape.Visible.ToString());
                    AppendValue(builder, () => text + ".Width = " + shape.Width.ToString());
                }
                // This sits outside the chart branch, so the shape's WordOpenXML is written for
                // chart and non-chart shapes alike.
                AppendValue(builder, () => text + "ClosingXML = " + shape.WordOpenXML);
            }
        }

        /// <summary>
        /// Runs a yes/no test on a COM property and turns any exception into false. Callers
        /// therefore cannot tell a false flag from an unreadable one, and both cases skip the
        /// guarded section.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TryEvaluateFlag(System.Func<bool> isTrueFunc)
        {
            try
            {
                return isTrueFunc();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the shape's 3-D settings between a header line and a closing line, with each
        /// property prefixed by text. The extrusion colour is handed to AppendColorFormat under the
        /// fixed label ExtrusionColor instead of the text prefix.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void InsertThreeDFormat(System.Text.StringBuilder builder, string text, System.Func<PowerPoint.ThreeDFormat> getThreeDFormat)
        {
            PowerPoint.ThreeDFormat threeDFormat;
            try
            {
                threeDFormat = getThreeDFormat();
            }
            catch
            {
                return;
            }
            
            if (threeDFormat != null)
            {
                builder.AppendLine("ThreeDFormat of " + text);
                AppendValue(builder, () => text + ".Depth = " + threeDFormat.Depth.ToString());
                AppendValue(builder, () => text + ".ContourColor = " + threeDFormat.ContourColor);
                AppendColorFormat(builder, "ExtrusionColor", () => threeDFormat.ExtrusionColor);
                AppendValue(builder, () => text + ".ExtrusionColorType = " + threeDFormat.ExtrusionColorType.ToString());
                AppendValue(builder, () => text + ".Perspective = " + threeDFormat.Perspective.ToString());
                AppendValue(builder, () => text + ".Visible = " + threeDFormat.Visible.ToString());
                AppendValue(builder, () => text + ".PresetCamera = " + threeDFormat.PresetCamera.ToString());
                AppendValue(builder, () => text + ".PresetExtrusionDirection = " + threeDFormat.PresetExtrusionDirection.ToString());
                AppendValue(builder, () => text + ".PresetLightingDirection  = " + threeDFormat.PresetLightingDirection.ToString());
                AppendValue(builder, () => text + ".PresetMaterial  = " + threeDFormat.PresetMaterial.ToString());
                AppendValue(builder, () => text + ".PresetLightingSoftness  = " + threeDFormat.PresetLightingSoftness.ToString());
                builder.AppendLine("EndTextFrame of " + text);
            }
        }

        /// <summary>
        /// Writes a text frame's layout settings, then nests its ruler and text range through
        /// AppendRuler and AppendTextRange, then adds the frame's WordOpenXML and the closing line.
        /// The nested helpers are called with the fixed labels TextRuler and TextRange, not with
        /// this frame's label.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AppendTextFrame(System.Text.StringBuilder builder, string text, System.Func<PowerPoint.TextFrame> getTextFrame)
        {
            PowerPoint.TextFrame textFrame;
            try
            {
                textFrame = getTextFrame();
            }
            catch
            {
                return;
            }

            if (textFrame != null)
            {
                builder.AppendLine("TextFrame of " + text);
                AppendValue(builder, () => text + ".AutoSize = " + textFrame.AutoSize.ToString());
                AppendValue(builder, () => text + ".Vertical = " + textFrame.Vertical.ToString());
                AppendValue(builder, () => text + ".HorizontalAnchor = " + textFrame.HorizontalAnchor.ToString());
                AppendValue(builder, () => text + ".VerticalAnchor = " + textFrame.VerticalAnchor.ToString());
                AppendRuler(builder, "TextRuler", () => textFrame.Ruler);
                AppendTextRange(builder, "TextRange", () => textFrame.TextRange);
                AppendValue(builder, () => text + ".WordOpenXML = " + textFrame.WordOpenXML);
                builder.AppendLine("EndTextFrame of " + text);
            }
        }

        /// <summary>
        /// Writes a text range's formatting and its text, with font and paragraph details coming
        /// from WriteFontDetails and AppendParagraphFormat. ActionSettings is read through the same
        /// helper used for a whole shape. A range whose getter throws or returns null produces no
        /// lines.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AppendTextRange(System.Text.StringBuilder builder, string text, System.Func<PowerPoint.TextRange> getTextRange)
        {
            PowerPoint.TextRange textRange;
            try
            {
                textRange = getTextRange();
            }
            catch
            {
                return;
            }

            if (textRange != null)
            {
                builder.AppendLine("TextRange of " + text);
                AppendActionSettings(builder, "ActionSettings", () => textRange.ActionSettings);
                AppendValue(builder, () => text + ".Case  = " + textRange.Case.ToString());
                AppendValue(builder, () => text + ".HighlightColor = " + textRange.HighlightColor.ToString());
                AppendValue(builder, () => text + ".IndentLevel = " + textRange.IndentLevel.ToString());
                WriteFontDetails(builder, "Font", () => textRange.Font);
                AppendValue(builder, () => text + ".LanguageID = " + textRange.LanguageID.ToString());
                AppendValue(builder, () => text + ".LanguageIDOther = " + textRange.LanguageIDOther.ToString());
                AppendParagraphFormat(builder, "ParagraphFormat", () => textRange.ParagraphFormat);
                AppendValue(builder, () => text + ".RotatedChars  = " + textRange.RotatedChars.ToString());
                AppendValue(builder, () => text + ".Text = " + textRange.Text.ToString());
                builder.AppendLine("EndTextRange of " + text);
            }
        }

        /// <summary>
        /// Lists a tag collection as numbered name and value lines, using the 1-based indexes taken
        /// by Tags.Name and Tags.Value. For example, with Count 2 the loop writes Name (1), Value
        /// (1), Name (2), Value (2) under the label. With Count 0 only the header, count and end
        /// lines appear.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AppendTags(System.Text.StringBuilder builder, string text, System.Func<PowerPoint.Tags> getTags)
        {
            PowerPoint.Tags tags;
            try
            {
                tags = getTags();
            }
            catch
            {
                return;
            }

            if (tags != null)
            {
                builder.AppendLine("Tags of " + text);
                AppendValue(builder, () => text + ".Count  = " + tags.Count.ToString());
                for (int i = 1; i <= tags.Count; i++)
                {
                    AppendValue(builder, () => text + ".Name (" + i + ") = " + tags.Name(i));
                    AppendValue(builder, () => text + ".Value (" + i + ") = " + tags.Value(i));
                }
                builder.AppendLine("EndTags of " + text);
            }
        }

        /// <summary>
        /// Writes column widths, then row heights, then every cell in row-major order, and finally
        /// the table's WordOpenXML. Example: a 2 x 3 table yields cells labelled Row 1 Column 1
        /// through Row 1 Column 3, then Row 2 Column 1 through Row 2 Column 3.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AppendTable(System.Text.StringBuilder builder, string text, System.Func<PowerPoint.Table> getTable)
        {
            PowerPoint.Table table;
            try
            {
               table = getTable();
            }
            catch
            {
                return;
            }

            if (table != null)
            {
                builder.AppendLine("Table of " + text);
                AppendColumns(builder, () => table.Columns);
                AppendRows(builder, () => table.Rows);
                // One try guards the whole nested loop, and Rows.Count and Columns.Count are
                // re-read at every loop check. If one of those reads throws, the remaining cells
                // are skipped, yet the WordOpenXML and end lines below are still written.
                try
                {
                    for (int rowIndex = 1; rowIndex <= table.Rows.Count; rowIndex++)
                    {
                        for (int colIndex = 1; colIndex <= table.Columns.Count; colIndex++)
                        {
                            // The cell is fetched inside AppendCell's own try, so a single
                            // unreadable cell is skipped without ending the loop. The label
                            // carries the 1-based row and column.
                            AppendCell(builder, string.Format("Cell(Row {0} Column {1})", rowIndex, colIndex), () => table.Cell(rowIndex, colIndex));
                        }
                    }
                }
                catch { }
                AppendValue(builder, () => text + "ClosingXML = " + table.WordOpenXML);
                builder.AppendLine("EndTable of " + text);
            }
        }

        /// <summary>
        /// Writes a Columns: line, then one line per column giving its 1-based index and its width.
        /// The count is read once through ReadCount before the loop starts.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AppendColumns(System.Text.StringBuilder builder, System.Func<PowerPoint.Columns> getColumns)
        {
            PowerPoint.Columns columns;
            try
            {
                columns = getColumns();
            }
            catch
            {
                return;
            }

            if (columns != null)
            {
                AppendValue(builder, () => "Columns: ");
                var count = ReadCount(() => columns.Count);
                for (var i = 1; i <= count; i++)
                {
                    PowerPoint.Column column;
                    try
                    {
                        column = columns.Item(i);
                    }
                    catch
                    {
                        // A column whose Item lookup throws is skipped with continue, so the
                        // indexes in the output can have gaps. For example, the output shows 1 and
                        // 3 when column 2 fails.
                        continue;
                    }
                    AppendValue(builder, () => "------- Column Index: " + i + " ------- Width: " + column.Width.ToString());
                }
            }
        }

        /// <summary>
        /// Follows the same layout as AppendColumns for row heights, except that ReadCount sits in
        /// the loop condition, so the count is read again before every row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void AppendRows(System.Text.StringBuilder builder, System.Func<PowerPoint.Rows> getRows)
        {
            PowerPoint.Rows rows;
            try
            {
                rows = getRows();
            }
            catch
            {
                return;
            }

            if (rows != null)
            {
                AppendValue(builder, () => "Rows: ");
                for (var i = 1; i <= ReadCount(() => rows.Count); i++)
                {
                    PowerPoint.Row row;
                    try
                    {
                        row = rows.Item(i);
                    }
                    catch
                    {
                        // As with columns, a failing Item lookup drops only that row's line.
                        continue;
                    }
                    AppendValue(builder, () => "------- Row Index: " + i + " ------- Height: " + row.Height.ToString());
                }
            }
        }

        /// <summary>
        /// Writes one cell as its borders, its Column value and its contents, with a header and
        /// closing line around them. The contents come from handing cell.Shape back to InsertShape
        /// under the fixed label Shape, so each cell repeats the shape dump for its own shape.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AppendCell(System.Text.StringBuilder builder, string text, System.Func<PowerPoint.Cell> getCell)
        {
            PowerPoint.Cell cell;
            try
            {
                cell = getCell();
            }
            catch
            {
                return;
            }

            if (cell != null)
            {
                builder.AppendLine("Cell of " + text);
                AppendBorders(builder, "Borders", () => cell.Borders);
                AppendValue(builder, () => text + ".Column = " + cell.Column.ToString());
                InsertShape(builder, "Shape", () => cell.Shape);
                builder.AppendLine("EndCell of " + text);
            }
        }
    }
}
