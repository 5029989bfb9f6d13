/*
 * A deadline entry whose name also serves as its id, drawn with the deadline glyph in black.
 */
using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevDeadline : ProducteevObjectBase
    {
        public ProducteevDeadline(string name)
        {
            Id = name;
            Name = name;
            Icon = ProducteevFontCharacters.Deadline;
            IconColor = Color.Black;
        }
    }
}
