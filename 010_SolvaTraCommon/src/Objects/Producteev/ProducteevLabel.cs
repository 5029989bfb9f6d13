/*
 * A colored label. Its icon is the label glyph tinted with the background color, and the
 * foreground and background colors are also kept as separate properties.
 */
using System.Drawing;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevLabel : ProducteevObjectBase
    {
        public ProducteevLabel(string id, string name, Color foreColor, Color backColor)
        {
            Id = id;
            ForegroundColor = foreColor;
            BackgroundColor = backColor;
            Name = name;
            Icon = ProducteevFontCharacters.Label;
            // The icon uses the background color, not the foreground color.
            IconColor = backColor;
        }

        public Color ForegroundColor { get; private set; }
        public Color BackgroundColor { get; private set; }

        public override bool IsLabel
        {
            get { return true; }
        }
    }
}
