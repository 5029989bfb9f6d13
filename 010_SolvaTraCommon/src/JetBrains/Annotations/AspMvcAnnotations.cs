namespace JetBrains.Annotations
{
    using System;

    /// <summary>
    /// [ASP.NET MVC] Indicates that a parameter is an MVC partial view. If applied to a method,
    /// the MVC partial view name is calculated implicitly from the context. Use this attribute for
    /// custom wrappers similar to <c>System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(HtmlHelper, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// [ASP.NET MVC] Allows disabling all the ASP.NET MVC inspections for the specified class or method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute
    {
    }

    /// <summary>
    /// [ASP.NET MVC] Indicates that a parameter is an MVC display template. Use this attribute
    /// for custom wrappers similar to <c>System.Web.Mvc.Html.DisplayExtensions.DisplayForModel(HtmlHelper, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute
    {
    }

    ///<summary>
    /// [ASP.NET MVC] Indicates that a parameter is an MVC view. If applied to a method,
    /// the MVC view name is calculated implicitly from the context. Use this attribute for
    /// custom wrappers similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
    ///</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
    }

    /// <summary>
    /// [ASP.NET MVC] Indicates that a parameter is an MVC master. Use this attribute
    /// for custom wrappers similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
    }

    /// <summary>
    /// [ASP.NET MVC] Indicates that a parameter is an MVC model type. Use this attribute
    /// for custom wrappers similar to <c>System.Web.Mvc.Controller.View(String, Object)</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute
    {
    }
}
