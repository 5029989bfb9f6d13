namespace JetBrains.Annotations
{
    // ReSharper disable UnusedParameter.Local

    using System;

    /// <summary>
    /// Indicates that marked element should be localized or not.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Required also has a public setter, so a named argument on the attribute can replace the
        /// value given here.
        /// </summary>
        public LocalizationRequiredAttribute(bool required)
        {
            this.Required = required;
        }

        /// <summary>
        /// Gets a value indicating whether localization is required.
        /// </summary>
        /// <value>
        ///  Value <c>true</c> if localization is required
        /// </value>
        [UsedImplicitly]
        public bool Required { get; set; }

        /// <summary>
        /// Determines whether the object is a <see cref="LocalizationRequiredAttribute"/> with the same <see cref="Required"/> value
        /// </summary>
        /// <param name="obj">The object to compare</param>
        /// <returns><c>true</c> if the objects are the same, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var attribute = obj as LocalizationRequiredAttribute;
            // Only Required is compared; null or any other type compares unequal.
            return attribute != null && attribute.Required == this.Required;
        }

        /// <summary>
        /// Gets the hash code of the <see cref="T:System.Object" />.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Attribute's own hash is built from the instance's field values, so two instances
            // with the same Required hash alike, matching Equals.
            return base.GetHashCode();
        }
    }

    // ReSharper restore UnusedParameter.Local

    /// <summary>
    /// Indicates that method is supposed to considered as formatting.
    /// Use it to apply the formatting to string when passing it as an argument to method.
    /// E.g. Debug.WriteLine("{0} {1}", 42, "bingo");
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            // Holds the name of the parameter that carries the format string, not the format
            // itself, e.g. "format" for Log(string format, params object[] args).
            this.FormatParameterName = formatParameterName;
        }

        [UsedImplicitly]
        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked parameter receives the name of one of the parameters of the calling method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method is an assertion method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates the condition parameter of the assertion method. The method itself should be marked by [AssertionMethod] attribute.
    /// The attribute is used to provide the analysis quality purposes, so that ReSharper knows what to assume after assertion method call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public sealed class AssertionConditionAttribute : Attribute
    {
        /// <summary>
        /// The attribute only records the condition kind; it performs no check of its own.
        /// </summary>
        public AssertionConditionAttribute(AssertionConditionType conditionType)
        {
            this.ConditionType = conditionType;
        }

        public AssertionConditionType ConditionType { get; private set; }
    }

    /// <summary>
    /// Indicates that the marked method unconditionally terminates control flow execution.
    /// For example, it could unconditionally throw exception
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class TerminatesProgramAttribute : Attribute
    {
    }

    /// <summary>
    /// Specifies the base type that the types marked with the attribute must derive from.
    /// </summary>
    /// <example>
    /// <code>
    /// [BaseTypeRequired(typeof(IComponent))] // Error: Type does not implement interface
    /// class ComponentProvider { }
    ///
    /// [BaseTypeRequired(typeof(IComponent))] // OK
    /// class MyComponent : IComponent { }
    /// </code>
    /// </example>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        public BaseTypeRequiredAttribute(Type baseType)
        {
            // Each attribute instance carries exactly one type in a one-element array;
            // AllowMultiple lets a class be marked several times to require more than one base
            // type.
            this.BaseTypes = new[] { baseType };
        }

        public Type[] BaseTypes { get; private set; }
    }

    /// <summary>
    /// Indicates that marked element is intentionally unused in the code.
    /// ReSharper will not show "unused" warnings for such code elements.
    /// Use this attribute to mark public API which should not be used inside solution.
    /// </summary>
    [MeansImplicitUse]
    public sealed class PublicAPIAttribute : Attribute
    {
        public PublicAPIAttribute()
        {
        }

        /// <summary>
        /// The comment is accepted but never stored; it only documents the marked API in source.
        /// </summary>
        public PublicAPIAttribute(string comment)
        {
        }
    }

    /// <summary>
    /// Indicates that a delegate passed as the marked parameter is invoked before the method returns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute
    {
    }

    /// <summary>
    /// Indicates that the marked method has no side effects.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {
    }
}
