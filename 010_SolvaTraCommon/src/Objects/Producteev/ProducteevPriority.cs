/*
 * A priority level from 0 to 5, stored in Id as its invariant-culture string. It is shown with the
 * star glyph in a color chosen for each level.
 */
using System;
using System.Globalization;
using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevPriority : ProducteevObjectBase
    {
        /// <summary>
        /// The one-argument form uses the number as the name, so priority 3 gets Name '3'.
        /// </summary>
        public ProducteevPriority(int priority) : this (priority, priority.ToString(CultureInfo.InvariantCulture)) { }

        public ProducteevPriority(int priority, string name)
        {
            Name = name;
            Id = priority.ToString(CultureInfo.InvariantCulture);
            Icon = ProducteevFontCharacters.Star;
            // A priority outside 0 to 5 makes GetPriorityColor throw, so the constructor fails for
            // it.
            IconColor = GetPriorityColor(priority);
        }

        public int Priority
        {
            // Parses Id back into a number. The constructors always store an integer string there.
            get { return Int32.Parse(Id); }
        }

        public static Color GetPriorityColor(int priority)
        {
            // Colors run from light gray at 0 through yellow and orange to dark red at 5; any
            // other value throws ArgumentOutOfRangeException.
            switch (priority)
            {
                case 0:
                    return Color.FromArgb(221, 221, 221);
                case 1:
                    return Color.FromArgb(214, 195, 147);
                case 2:
                    return Color.FromArgb(255, 211, 92);
                case 3:
                    return Color.FromArgb(255, 111, 72);
                case 4:
                    return Color.FromArgb(203, 78, 45);
                case 5:
                    return Color.FromArgb(130, 16, 0);

                default:
                    throw new ArgumentOutOfRangeException("priority", priority, "Unknown priority value");
            }
        }
    }
}
