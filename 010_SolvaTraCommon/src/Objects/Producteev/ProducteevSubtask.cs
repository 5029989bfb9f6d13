/*
 * A subtask with a numeric status where 0 counts as done. The status picks either a green checked
 * glyph or a gray unchecked glyph.
 */
using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevSubtask : ProducteevObjectBase
    {
        public ProducteevSubtask(string id, string name, int status)
        {
            Id = id;
            Name = name;
            Status = status;
            // Status has to be assigned before this line, because Done reads it.
            Icon = Done ? ProducteevFontCharacters.Checked : ProducteevFontCharacters.Unchecked;
            IconColor = Done ? Color.FromArgb(92, 167, 124) : Color.FromArgb(102, 102, 102);
        }

        public bool Done
        {
            get { return Status == 0; }
        }

        public int Status { get; private set; }
    }
}
