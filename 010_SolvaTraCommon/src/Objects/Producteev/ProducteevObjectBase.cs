/*
 * The common shape of the task objects: an id, a display name, an icon glyph with its color, and
 * four kind flags that are false by default. Subclasses fill the protected setters in their
 * constructors. Contacts, labels, networks and projects each override their own flag.
 */
using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    public abstract class ProducteevObjectBase
    {
        public string Id { get; protected set; }
        public string Name { get; protected set; }
        public char Icon { get; protected set; }
        public Color IconColor { get; protected set; }

        public virtual bool IsNetwork
        {
            get { return false; }
        }
        
        public virtual bool IsProject
        {
            get { return false; }
        }

        public virtual bool IsLabel
        {
            get { return false; }
        }

        public virtual bool IsContact
        {
            get { return false; }
        }
    }
}
