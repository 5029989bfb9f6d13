/*
 * Writes a readable text dump of PowerPoint shape-format objects into a shared StringBuilder, one
 * bracketed section per object. Each method follows the same pattern. It calls a getter delegate
 * inside a catch-all and writes nothing if the getter throws or returns null. Otherwise it writes
 * a resource-string header plus the caption, one entry per property through AppendValue or
 * AppendColor, and a footer carrying the same caption. Sections nest: borders contain line-format
 * sections, OLE formats contain an object-verbs section, and group items pass each member to
 * AppendShape. Collection counts go through ReadCount, so an unreadable count turns a loop into no
 * iterations.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;


namespace IxriVia.Merge.PPT
{
	public partial class SlideInfo
    {
	   /// <summary>
	   /// Writes the borders section: the header, the parent's string form, then eight line-format
	   /// subsections in a fixed order (bottom, diagonal down, diagonal up, inside horizontal,
	   /// inside vertical, left, right, top), then the footer.
	   /// </summary>
	   [MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendBorders(StringBuilder builder, string caption, Func<PowerPoint.Borders> getBorders)
	   {
		   PowerPoint.Borders borders;
		   try
			{
				// The getter runs here rather than at the call site, so an exception raised while
				// fetching the borders object is caught below instead of escaping to the caller.
				borders = getBorders();
			}
			catch
			{
				// A failed fetch leaves the builder untouched, with no header and no footer; a
				// null result below has the same effect.
				return;
			}

			if (borders != null)
			{
				// The caption goes on both the header and the footer line, so a reader can pair
				// them when one section is nested inside another.
				builder.AppendLine(StringResources.ResourceStrings.GetString(94584) + caption);
				AppendValue(builder, () => borders.Parent.ToString());
				// Each border is written as a full line-format section, with the resource string
				// (for Right and Top, the border type's name) as its caption. The lambda defers the
				// Item call so a failure on one border type skips only that border.
				AppendLineFormat(builder, StringResources.ResourceStrings.GetString(94600), () => borders.Item(PowerPoint.PpBorderType.ppBorderBottom));
				AppendLineFormat(builder, StringResources.ResourceStrings.GetString(94650), () => borders.Item(PowerPoint.PpBorderType.ppBorderDiagonalDown));
				AppendLineFormat(builder, StringResources.ResourceStrings.GetString(94712), () => borders.Item(PowerPoint.PpBorderType.ppBorderDiagonalUp));
				AppendLineFormat(builder, StringResources.ResourceStrings.GetString(94770), () => borders.Item(PowerPoint.PpBorderType.ppBorderInsideHorizontal));
				AppendLineFormat(builder, StringResources.ResourceStrings.GetString(94816), () => borders.Item(PowerPoint.PpBorderType.ppBorderInsideVertical));
				AppendLineFormat(builder, StringResources.ResourceStrings.GetString(94864), () => borders.Item(PowerPoint.PpBorderType.ppBorderLeft));
				AppendLineFormat(builder, PowerPoint.PpBorderType.ppBorderRight.ToString(), () => borders.Item(PowerPoint.PpBorderType.ppBorderRight));
				AppendLineFormat(builder, PowerPoint.PpBorderType.ppBorderTop.ToString(), () => borders.Item(PowerPoint.PpBorderType.ppBorderTop));
				builder.AppendLine(StringResources.ResourceStrings.GetString(94908) + caption);
			}
		}

		/// <summary>
		/// Dumps a text-effect format as thirteen entries between header and footer, in the order
		/// shown; FontName and Text are already strings and are passed without ToString.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendTextEffect(StringBuilder builder, string caption, Func<PowerPoint.TextEffectFormat> getTextEffectFormat)
	   {
		   PowerPoint.TextEffectFormat textEffect;
		   try
			{
				textEffect = getTextEffectFormat();
			}
			catch
			{
				return;
			}

			if (textEffect != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(94920) + caption);
				AppendValue(builder, () => textEffect.Alignment.ToString());
				AppendValue(builder, () => textEffect.FontBold.ToString());
				AppendValue(builder, () => textEffect.FontItalic.ToString());
				AppendValue(builder, () => textEffect.FontName);
				AppendValue(builder, () => textEffect.FontSize.ToString());
				AppendValue(builder, () => textEffect.KernedPairs.ToString());
				AppendValue(builder, () => textEffect.NormalizedHeight.ToString());
				AppendValue(builder, () => textEffect.PresetShape.ToString());
				AppendValue(builder, () => textEffect.PresetTextEffect.ToString());
				AppendValue(builder, () => textEffect.RotatedChars.ToString());
				AppendValue(builder, () => textEffect.Text);
				AppendValue(builder, () => textEffect.Tracking.ToString());
				AppendValue(builder, () => textEffect.Parent.ToString());
				builder.AppendLine(StringResources.ResourceStrings.GetString(94936) + caption);
			}
		}

		/// <summary>
		/// Dumps a shadow format; the foreground colour goes through AppendColor with its own
		/// resource caption, while the other seven properties are written as ToString values.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendShadow(StringBuilder builder, string caption, Func<PowerPoint.ShadowFormat> getShadow)
	   {
		   PowerPoint.ShadowFormat shadow;
		   try
			{
				shadow = getShadow();
			}
			catch
			{
				return;
			}

			if (shadow != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(94948) + caption);
				AppendValue(builder, () => shadow.Blur.ToString());
				AppendColor(builder, StringResources.ResourceStrings.GetString(94964), () => shadow.ForeColor);
				AppendValue(builder, () => shadow.Obscured.ToString());
				AppendValue(builder, () => shadow.OffsetX.ToString());
				AppendValue(builder, () => shadow.OffsetY.ToString());
				AppendValue(builder, () => shadow.Size.ToString());
				AppendValue(builder, () => shadow.Transparency.ToString());
				AppendValue(builder, () => shadow.Type.ToString());
				builder.AppendLine(StringResources.ResourceStrings.GetString(95000) + caption);
			}
		}

		/// <summary>
		/// Dumps a sound format with just two entries, the source's full name and the sound type.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendSound(StringBuilder builder, string caption, Func<PowerPoint.SoundFormat> getSoundFormat)
	   {
		   PowerPoint.SoundFormat soundFormat;
		   try
			{
				soundFormat = getSoundFormat();
			}
			catch
			{
				return;
			}

			if (soundFormat != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95012) + caption);
				AppendValue(builder, () => soundFormat.SourceFullName);
				AppendValue(builder, () => soundFormat.Type.ToString());
				builder.AppendLine(StringResources.ResourceStrings.GetString(95028) + caption);
			}
		}

		/// <summary>
		/// Dumps an Office script object: Extended, Id and ScriptText are written as returned,
		/// while Language, Location and Shape are converted with ToString.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendScript(StringBuilder builder, string caption, Func<Office.Script> getScript)
	   {
		   Office.Script script;
		   try
			{
				script = getScript();
			}
			catch
			{
				return;
			}

			if (script != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95040) + caption);
				AppendValue(builder, () => script.Extended);
				AppendValue(builder, () => script.Id);
				AppendValue(builder, () => script.Language.ToString());
				AppendValue(builder, () => script.Location.ToString());
				AppendValue(builder, () => script.ScriptText);
				AppendValue(builder, () => script.Shape.ToString());
				builder.AppendLine(StringResources.ResourceStrings.GetString(95056) + caption);
			}
		}

		/// <summary>
		/// Dumps an OLE format; the object-verbs section is written between FollowColors and
		/// ProgID, so it lies inside this section's header and footer.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendOleFormat(StringBuilder builder, string caption, Func<PowerPoint.OLEFormat> getOleFormat)
	   {
		   PowerPoint.OLEFormat oleFormat;
		   try
			{
				oleFormat = getOleFormat();
			}
			catch
			{
				return;
			}

			if (oleFormat != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95068) + caption);
				AppendValue(builder, () => oleFormat.Parent.ToString());
				AppendValue(builder, () => oleFormat.FollowColors.ToString());
				AppendObjectVerbs(builder, StringResources.ResourceStrings.GetString(95084), () => oleFormat.ObjectVerbs);
				AppendValue(builder, () => oleFormat.ProgID);
				builder.AppendLine(StringResources.ResourceStrings.GetString(95130) + caption);
			}
		}

		/// <summary>
		/// Lists an OLE object's verbs, one entry per verb, after the parent's string form.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendObjectVerbs(StringBuilder builder, string caption, Func<PowerPoint.ObjectVerbs> getObjectVerbs)
	   {
		   PowerPoint.ObjectVerbs objectVerbs;
		   try
			{
				objectVerbs = getObjectVerbs();
			}
			catch
			{
				return;
			}

			if (objectVerbs != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95142) + caption);
				AppendValue(builder, () => objectVerbs.Parent.ToString());
				// The count comes from ReadCount, so if reading it throws, the loop below runs
				// zero times and only the header, parent and footer are written.
				int verbCount = ReadCount(() => objectVerbs.Count);
				// Office collections are indexed from 1: with a count of 3, Item(1), Item(2) and
				// Item(3) are read, and Item(0) never is.
				for (int i = 1; i <= verbCount; i++)
				{
					AppendValue(builder, () => objectVerbs.Item(i));
				}
				builder.AppendLine(StringResources.ResourceStrings.GetString(95158) + caption);
			}
		}

		/// <summary>
		/// Dumps picture settings: brightness, colour type, contrast, the four crop edges in
		/// bottom, left, right, top order, then the transparency colour and background flag, each
		/// via ToString.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendPictureFormat(StringBuilder builder, string caption, Func<PowerPoint.PictureFormat> getPicFormat)
	   {
		   PowerPoint.PictureFormat picFormat;
		   try
			{
				picFormat = getPicFormat();
			}
			catch
			{
				return;
			}

			if (picFormat != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95170) + caption);
				AppendValue(builder, () => picFormat.Parent.ToString());
				AppendValue(builder, () => picFormat.Brightness.ToString());
				AppendValue(builder, () => picFormat.ColorType.ToString());
				AppendValue(builder, () => picFormat.Contrast.ToString());
				AppendValue(builder, () => picFormat.CropBottom.ToString());
				AppendValue(builder, () => picFormat.CropLeft.ToString());
				AppendValue(builder, () => picFormat.CropRight.ToString());
				AppendValue(builder, () => picFormat.CropTop.ToString());
				AppendValue(builder, () => picFormat.TransparencyColor.ToString());
				AppendValue(builder, () => picFormat.TransparentBackground.ToString());
				builder.AppendLine(StringResources.ResourceStrings.GetString(95186) + caption);
			}
		}

		/// <summary>
		/// Dumps link settings as two entries: the application object's string form and the
		/// source's full name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendLink(StringBuilder builder, string caption, Func<PowerPoint.LinkFormat> getLinkFormat)
	   {
		   PowerPoint.LinkFormat linkFormat;
		   try
			{
				linkFormat = getLinkFormat();
			}
			catch
			{
				return;
			}

			if (linkFormat != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95198) + caption);
				AppendValue(builder, () => linkFormat.Application.ToString());
				AppendValue(builder, () => linkFormat.SourceFullName);
				builder.AppendLine(StringResources.ResourceStrings.GetString(95214) + caption);
			}
		}

		/// <summary>
		/// Dumps the nodes of a shape; each node adds four entries (editing type, parent, points,
		/// segment type) with no separator line between nodes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendShapeNodes(StringBuilder builder, string caption, Func<PowerPoint.ShapeNodes> getNodes)
	   {
		   PowerPoint.ShapeNodes nodes;
		   try
			{
				nodes = getNodes();
			}
			catch
			{
				return;
			}

			if (nodes != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95226) + caption);
				AppendValue(builder, () => nodes.Parent.ToString());
				int nodeCount = ReadCount(() => nodes.Count);
				for (int i = 1; i <= nodeCount; i++)
				{
					PowerPoint.ShapeNode shapeNode;
					// Each node fetch is guarded separately: if Item(i) throws, only that node is
					// skipped and later nodes are still written, whereas a failing count drops
					// every node.
					try
					{
						shapeNode = nodes.Item(i);
					}
					catch
					{
						continue;
					}
					// The lambdas capture shapeNode, which is declared inside the loop body, so
					// each iteration's entries read that iteration's node.
					AppendValue(builder, () => shapeNode.EditingType.ToString());
					AppendValue(builder, () => shapeNode.Parent.ToString());
					AppendValue(builder, () => shapeNode.Points.ToString());
					AppendValue(builder, () => shapeNode.SegmentType.ToString());
				}
				builder.AppendLine(StringResources.ResourceStrings.GetString(95242) + caption);
			}
		}

		/// <summary>
		/// Writes a line-format section; AppendBorders calls it once per border type. Back and fore
		/// colours go through AppendColor with their own captions, and the remaining properties are
		/// written as ToString values.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static void AppendLineFormat(StringBuilder builder, string caption, Func<PowerPoint.LineFormat> getLine)
			{
				PowerPoint.LineFormat line;
				try
				{
					line = getLine();
				}
				catch
				{
					return;
				}

				if (line != null)
				{
					builder.AppendLine(StringResources.ResourceStrings.GetString(95254) + caption);
					AppendColor(builder, StringResources.ResourceStrings.GetString(95270), () => line.BackColor);
					AppendValue(builder, () => line.BeginArrowheadLength.ToString());
					AppendValue(builder, () => line.BeginArrowheadStyle.ToString());
					AppendValue(builder, () => line.BeginArrowheadWidth.ToString());
					AppendValue(builder, () => line.DashStyle.ToString());
					AppendValue(builder, () => line.EndArrowheadLength.ToString());
					AppendValue(builder, () => line.EndArrowheadStyle.ToString());
					AppendValue(builder, () => line.EndArrowheadWidth.ToString());
					AppendValue(builder, () => line.Parent.ToString());
					AppendColor(builder, StringResources.ResourceStrings.GetString(95302), () => line.ForeColor);
					AppendValue(builder, () => line.Pattern.ToString());
					AppendValue(builder, () => line.Style.ToString());
					AppendValue(builder, () => line.Transparency.ToString());
					AppendValue(builder, () => line.Visible.ToString());
					AppendValue(builder, () => line.Weight.ToString());
					builder.AppendLine(StringResources.ResourceStrings.GetString(95334) + caption);
				}
			}
		

		/// <summary>
		/// The only instance method in this part; it dumps a group by passing each member shape to
		/// AppendShape under a numbered caption.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   void AppendGroupItems(StringBuilder builder, string caption, Func<PowerPoint.GroupShapes> getGroupItems)
	   {
		   PowerPoint.GroupShapes groupItems;
		   try
			{
				groupItems = getGroupItems();
			}
			catch
			{
				return;
			}

			if (groupItems != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95346) + caption);
				AppendValue(builder, () => groupItems.Parent.ToString());
				int groupItemsCount = ReadCount(() => groupItems.Count);
				for (int i = 1; i <= groupItemsCount; i++)
				{
					// string.Format fills the resource string's placeholder with the 1-based
					// index, so the third member's caption is built with 3. The Item(i) call is
					// deferred into the lambda handed to AppendShape.
					AppendShape(builder, string.Format(
					StringResources.ResourceStrings.GetString(95362), i), () => groupItems.Item(i));
				}
				builder.AppendLine(StringResources.ResourceStrings.GetString(95396) + caption);
			}
		}

		/// <summary>
		/// Reads a collection count and turns any exception into 0, so callers' 1-based loops
		/// simply do not run. A successful read is returned unchanged, and a negative value also
		/// yields no iterations. NoInlining, as on every method here, stops the JIT from folding
		/// the method into its caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static int ReadCount(Func<int> getCount)
	   {
		   try
			{
				return getCount();
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Dumps a fill format: back colour, parent, fore colour, then the gradient, pattern,
		/// texture, transparency, type and visibility entries; the two colours use AppendColor with
		/// separate captions.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
	   static void AppendFill(StringBuilder builder, string caption, Func<PowerPoint.FillFormat> getFill)
	   {
		   PowerPoint.FillFormat fill;
		   try
			{
				fill = getFill();
			}
			catch
			{
				return;
			}

			if (fill != null)
			{
				builder.AppendLine(StringResources.ResourceStrings.GetString(95408) + caption);
				AppendColor(builder, StringResources.ResourceStrings.GetString(95424), () => fill.BackColor);
				AppendValue(builder, () => fill.Parent.ToString());
				AppendColor(builder, StringResources.ResourceStrings.GetString(95456), () => fill.ForeColor);
				AppendValue(builder, () => fill.GradientAngle.ToString());
				AppendValue(builder, () => fill.GradientColorType.ToString());
				AppendValue(builder, () => fill.GradientDegree.ToString());
				AppendValue(builder, () => fill.GradientStyle.ToString());
				AppendValue(builder, () => fill.GradientVariant.ToString());
				AppendValue(builder, () => fill.Pattern.ToString());
				AppendValue(builder, () => fill.PresetGradientType.ToString());
				AppendValue(builder, () => fill.PresetTexture.ToString());
				AppendValue(builder, () => fill.TextureName);
				AppendValue(builder, () => fill.Transparency.ToString());
				AppendValue(builder, () => fill.Type.ToString());
				AppendValue(builder, () => fill.Visible.ToString());
				builder.AppendLine(StringResources.ResourceStrings.GetString(95488) + caption);
			}
		}
	}
}
