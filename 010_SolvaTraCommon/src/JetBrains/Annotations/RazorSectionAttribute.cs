#pragma warning disable 1591

namespace JetBrains.Annotations
{
    using System;

    /// <summary>
    /// Razor attribute. Indicates that the marked parameter or method is a Razor section.
    /// Use this attribute for custom wrappers similar to
    /// <c>System.Web.WebPages.WebPageBase.RenderSection(String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute
    {
    }
}
