namespace SolvaTra.Common.Licensing
{
    /// <summary>Product (feature) names that licences are checked for.</summary>
    public static class Products
    {
        public const string GoogleSites = "Google Sites";
    }
}
