/*
 * Writes a text report of PowerPoint slide parts into a StringBuilder: fonts, shapes and
 * placeholders, scripts, hyperlinks, headers and footers, the color scheme and the background.
 * Each section writer except WriteColorSchemeEntry receives a delegate, calls it inside a try
 * block, and returns without writing anything if the call throws or yields null, so an unreadable
 * part is left out of the report. The fetched object is kept on a small holder, and its property
 * reads are handed as method-group delegates to shared helpers such as AppendValue, AppendShape
 * and ReadCount. Collections are walked by 1-based index up to a count read once.
 */
namespace IxriVia.Merge.PPT
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Text;

    public partial class SlideInfo
    {
        /// <summary>
        /// Writes one font block between an opening and a closing line that both end with caption,
        /// so nested blocks can be matched in the output. Between them come the font names, the
        /// foreground color through AppendColorFormat, the style flags, spacing, size, baseline
        /// offset, kerning, caps and language. Each value is passed as a FontSnapshot delegate, so
        /// AppendValue decides when it is invoked rather than it being evaluated here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteFontDetails(StringBuilder builder, string caption, Func<PowerPoint.Font> getFont)
        {
            FontSnapshot snapshot = new FontSnapshot();
            try
            {
                // A throwing getter ends the method before the opening line is written, so the
                // report never gets an opening line without its matching closing line.
                snapshot.Font2 = getFont();
            }
            catch
            {
                return;
            }
            if (snapshot.Font2 != null)
            {
                builder.AppendLine(StringResources.ResourceStrings.GetString(92788) + caption);
                SlideInfo.AppendValue(builder, snapshot.GetFontName);
                SlideInfo.AppendValue(builder, snapshot.GetFontNameAscii);
                SlideInfo.AppendValue(builder, snapshot.GetFontNameOther);
                SlideInfo.AppendColorFormat(builder, StringResources.ResourceStrings.GetString(92804), snapshot.GetForeColor);
                SlideInfo.AppendValue(builder, snapshot.GetBold);
                SlideInfo.AppendValue(builder, snapshot.GetItalic);
                SlideInfo.AppendValue(builder, snapshot.GetUnderline);
                SlideInfo.AppendValue(builder, snapshot.GetShadow);
                SlideInfo.AppendValue(builder, snapshot.GetEmboss);
                SlideInfo.AppendValue(builder, snapshot.GetSubscript);
                SlideInfo.AppendValue(builder, snapshot.GetSuperscript);
                SlideInfo.AppendValue(builder, snapshot.GetStrikethrough);
                SlideInfo.AppendValue(builder, snapshot.GetSpacing);
                SlideInfo.AppendValue(builder, snapshot.GetSize);
                SlideInfo.AppendValue(builder, snapshot.GetBaselineOffset);
                SlideInfo.AppendValue(builder, snapshot.GetKerning);
                SlideInfo.AppendValue(builder, snapshot.GetCaps);
                SlideInfo.AppendValue(builder, snapshot.GetLanguage);
                builder.AppendLine(StringResources.ResourceStrings.GetString(92828) + caption);
            }
        }

        /// <summary>
        /// Writes the shape collection in a fixed order: a header, the collection name, the title
        /// shape when the collection reports one, the placeholders, and then every shape by
        /// position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteShapes(StringBuilder builder, Func<PowerPoint.Shapes> getShapes)
        {
            ShapesHolder holder = new ShapesHolder();
            try
            {
                holder.shapes = getShapes();
            }
            catch
            {
                return;
            }
            if (holder.shapes != null)
            {
                ShapesSection section = new ShapesSection();
                section.Owner = holder;
                // The count is read once and stored on section, which also supplies the header
                // delegate; the stored value fixes the loop bound for the walk below.
                section.count = SlideInfo.ReadCount(holder.GetShapeCount);
                SlideInfo.AppendValue(builder, section.GetShapesHeader);
                SlideInfo.AppendValue(builder, holder.GetShapesName);
                // TryEvaluateFlag evaluates the HasShapesTitle delegate, and the title shape is
                // written only when it returns true.
                if (SlideInfo.TryEvaluateFlag(holder.HasShapesTitle))
                {
                    SlideInfo.AppendShape(builder, StringResources.ResourceStrings.GetString(92840), holder.GetTitleShape);
                }
                // Placeholders are written before the numbered shapes. A failure in their getter
                // skips only that section, and the shape loop still runs.
                this.WritePlaceholders(builder, holder.GetPlaceholders);
                ShapeLoop loop = new ShapeLoop();
                loop.Section = section;
                loop.Holder = holder;
                // Index starts at 1 because PowerPoint collections are 1-based. With a count of 3,
                // the loop writes shapes 1, 2 and 3 and stops when Index reaches 4. A count of
                // zero or less writes no shapes. GetShape is a method on the same object whose
                // Index is advanced.
                loop.Index = 1;
                while (loop.Index <= section.count)
                {
                    string title = string.Format(StringResources.ResourceStrings.GetString(92868), loop.Index);
                    SlideInfo.AppendShape(builder, title, loop.GetShape);
                    loop.Index++;
                }
            }
        }

        /// <summary>
        /// Writes a header, then each placeholder under a title formatted with its 1-based
        /// position. Unlike the shape loop, a new PlaceholderLoop is made for each item, and the
        /// placeholder is fetched with Item before AppendShape is called. AppendShape therefore
        /// gets a delegate on an object that already holds that placeholder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WritePlaceholders(StringBuilder builder, Func<PowerPoint.Placeholders> getPlaceholders)
        {
            PlaceholdersHolder holder = new PlaceholdersHolder();
            try
            {
                holder.placeholders = getPlaceholders();
            }
            catch
            {
                return;
            }
            if (holder.placeholders != null)
            {
                PlaceholdersSection section = new PlaceholdersSection();
                section.Owner = holder;
                section.count = SlideInfo.ReadCount(holder.GetPlaceholderCount);
                SlideInfo.AppendValue(builder, section.GetPlaceholdersHeader);
                for (int index = 1; index <= section.count; index++)
                {
                    PlaceholderLoop loop = new PlaceholderLoop();
                    loop.Section = section;
                    loop.Holder = holder;
                    loop.shape = holder.placeholders.Item(index);
                    SlideInfo.AppendShape(builder, string.Format(StringResources.ResourceStrings.GetString(92894), index), loop.GetShape);
                }
            }
        }

        /// <summary>
        /// Appends the GetScriptsHeader and GetScriptsFooter values before any script. It then
        /// writes each script through AppendScript under a title formatted with its 1-based index,
        /// up to a count read once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteScripts(StringBuilder builder, Func<Office.Scripts> getScripts)
        {
            ScriptsHolder holder = new ScriptsHolder();
            try
            {
                holder.scripts = getScripts();
            }
            catch
            {
                return;
            }
            if (holder.scripts != null)
            {
                SlideInfo.AppendValue(builder, holder.GetScriptsHeader);
                SlideInfo.AppendValue(builder, holder.GetScriptsFooter);
                int count = SlideInfo.ReadCount(holder.GetScriptCount);
                ScriptLoop loop = new ScriptLoop();
                loop.Holder = holder;
                loop.Index = 1;
                while (loop.Index <= count)
                {
                    string title = string.Format(StringResources.ResourceStrings.GetString(92932), loop.Index);
                    SlideInfo.AppendScript(builder, title, loop.GetScript);
                    loop.Index++;
                }
            }
        }

        /// <summary>
        /// Follows the WriteScripts pattern without a footer value: one header value, then each
        /// hyperlink passed to AppendHyperlink under a title formatted with its 1-based index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteHyperlinks(StringBuilder builder, Func<PowerPoint.Hyperlinks> getHyperlinks)
        {
            HyperlinksHolder holder = new HyperlinksHolder();
            try
            {
                holder.hyperlinks = getHyperlinks();
            }
            catch
            {
                return;
            }
            if (holder.hyperlinks != null)
            {
                SlideInfo.AppendValue(builder, holder.GetHyperlinksHeader);
                int count = SlideInfo.ReadCount(holder.GetHyperlinkCount);
                HyperlinkLoop loop = new HyperlinkLoop();
                loop.Holder = holder;
                loop.Index = 1;
                while (loop.Index <= count)
                {
                    string title = string.Format(StringResources.ResourceStrings.GetString(92960), loop.Index);
                    SlideInfo.AppendHyperlink(builder, title, loop.GetHyperlink);
                    loop.Index++;
                }
            }
        }

        /// <summary>
        /// Writes four HeaderFooter blocks through WriteHeaderFooter, with the header text value
        /// between the first and the second. Each block fetches its own object, so a block whose
        /// getter throws or returns null is skipped while the others are still written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteHeadersFooters(StringBuilder builder, Func<PowerPoint.HeadersFooters> getHeadersFooters)
        {
            HeadersFootersHolder holder = new HeadersFootersHolder();
            try
            {
                holder.headersFooters = getHeadersFooters();
            }
            catch
            {
                return;
            }
            if (holder.headersFooters != null)
            {
                SlideInfo.WriteHeaderFooter(builder, StringResources.ResourceStrings.GetString(92994), holder.GetFirstSlideHeader);
                SlideInfo.AppendValue(builder, holder.GetHeaderText);
                SlideInfo.WriteHeaderFooter(builder, StringResources.ResourceStrings.GetString(93050), holder.GetFooterHeader);
                SlideInfo.WriteHeaderFooter(builder, StringResources.ResourceStrings.GetString(93096), holder.GetDateHeader);
                SlideInfo.WriteHeaderFooter(builder, StringResources.ResourceStrings.GetString(93142), holder.GetSlideNumberHeader);
            }
        }

        /// <summary>
        /// Writes one header or footer between opening and closing lines ending in caption. Its
        /// visible, text, format and display-on-title values come between those lines, and nothing
        /// is written if the getter fails or returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteHeaderFooter(StringBuilder builder, string caption, Func<PowerPoint.HeaderFooter> getHeaderFooter)
        {
            HeaderFooterHolder holder = new HeaderFooterHolder();
            try
            {
                holder.headerFooter = getHeaderFooter();
            }
            catch
            {
                return;
            }
            if (holder.headerFooter != null)
            {
                builder.AppendLine(StringResources.ResourceStrings.GetString(93198) + caption);
                SlideInfo.AppendValue(builder, holder.GetVisible);
                SlideInfo.AppendValue(builder, holder.GetText);
                SlideInfo.AppendValue(builder, holder.GetFormat);
                SlideInfo.AppendValue(builder, holder.GetDisplayOnTitle);
                builder.AppendLine(StringResources.ResourceStrings.GetString(93214) + caption);
            }
        }

        /// <summary>
        /// Writes the header before any entry, so it appears even when every entry fails. Ten
        /// scheme indexes follow, including ppNotSchemeColor and ppSchemeColorMixed, each in a
        /// separate WriteColorSchemeEntry call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteColorScheme(StringBuilder builder, Func<PowerPoint.ColorScheme> getColorScheme)
        {
            ColorSchemeHolder holder = new ColorSchemeHolder();
            try
            {
                holder.colorScheme = getColorScheme();
            }
            catch
            {
                return;
            }
            if (holder.colorScheme != null)
            {
                SlideInfo.AppendValue(builder, holder.GetColorSchemeHeader);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppAccent1);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppAccent2);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppAccent3);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppBackground);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppFill);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppForeground);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppNotSchemeColor);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppSchemeColorMixed);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppShadow);
                SlideInfo.WriteColorSchemeEntry(builder, holder.colorScheme, PowerPoint.PpColorSchemeIndex.ppTitle);
            }
        }

        /// <summary>
        /// Looks up the color for one scheme index and appends it when it is not null. The empty
        /// catch swallows any exception from the lookup or the append, so a failing index writes
        /// nothing and WriteColorScheme moves on to the next index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteColorSchemeEntry(StringBuilder builder, PowerPoint.ColorScheme colorScheme, PowerPoint.PpColorSchemeIndex index)
        {
            ColorSchemeIndexHolder indexHolder = new ColorSchemeIndexHolder();
            indexHolder.index = index;
            try
            {
                ColorSchemeEntry entry = new ColorSchemeEntry();
                entry.Holder = indexHolder;
                entry.color = colorScheme.Colors(indexHolder.index);
                if (entry.color != null)
                {
                    SlideInfo.AppendValue(builder, entry.GetColorEntry);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes each shape of the background range under a numbered title, then the fill type,
        /// fore and back colors, transparency, pattern, shadow and gradient. The fill values follow
        /// the loop, so in the output they come after all the background shapes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBackground(StringBuilder builder, Func<PowerPoint.ShapeRange> getBackground)
        {
            BackgroundHolder holder = new BackgroundHolder();
            try
            {
                holder.background = getBackground();
            }
            catch
            {
                return;
            }
            if (holder.background != null)
            {
                int count = SlideInfo.ReadCount(holder.GetBackgroundCount);
                BackgroundLoop loop = new BackgroundLoop();
                loop.Holder = holder;
                loop.Index = 1;
                while (loop.Index <= count)
                {
                    string title = string.Format(StringResources.ResourceStrings.GetString(93226), loop.Index);
                    SlideInfo.AppendShape(builder, title, loop.GetShape);
                    loop.Index++;
                }
                SlideInfo.AppendValue(builder, holder.GetFillType);
                SlideInfo.AppendValue(builder, holder.GetFillForeColor);
                SlideInfo.AppendValue(builder, holder.GetFillBackColor);
                SlideInfo.AppendValue(builder, holder.GetFillTransparency);
                SlideInfo.AppendValue(builder, holder.GetFillPattern);
                // The shadow is written through AppendShadow with its own caption instead of
                // through AppendValue.
                SlideInfo.AppendShadow(builder, StringResources.ResourceStrings.GetString(93274), holder.GetShadow);
                SlideInfo.AppendValue(builder, holder.GetFillGradient);
            }
        }
    }
}
