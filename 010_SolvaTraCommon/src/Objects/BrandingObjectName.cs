namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// The branding images of a provider (see BrandingData).
    /// </summary>
    public enum BrandingObjectName
    {
        Logo,
        DarkIcon,
        Favicon
    }
}
