/*
 * A project inside a network, shown with the project glyph in black and carrying its network's id.
 * Unlike ProducteevNetwork, it does not check its arguments.
 */
using System.Drawing;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevProject : ProducteevObjectBase
    {
        public ProducteevProject(string id, string name, string networkId)
        {
            Id = id;
            Icon = ProducteevFontCharacters.Project;
            Name = name;
            IconColor = Color.Black;
            NetworkId = networkId;
        }

        public string NetworkId { get; private set; }

        public override bool IsProject
        {
            get { return true; }
        }
    }
}
