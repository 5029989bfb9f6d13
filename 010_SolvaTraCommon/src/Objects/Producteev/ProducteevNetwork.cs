/*
 * A network entry whose id and name must both be non-null and non-empty. The id is exposed twice,
 * as Id and as NetworkId, which matches the NetworkId that ProducteevProject carries.
 */
using System.Drawing;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevNetwork : ProducteevObjectBase
    {
        public ProducteevNetwork(string id, string name)
        {   
            ArgChecker.AssertArgNotNullOrEmpty(id, "id");
            ArgChecker.AssertArgNotNullOrEmpty(name, "name");

            Id = id;
            Icon = ProducteevFontCharacters.Network;
            Name = name;
            IconColor = Color.Black;
            NetworkId = id;
        }

        public string NetworkId { get; private set; }

        public override bool IsNetwork
        {
            get { return true; }
        }
    }
}
