/*
 * Declares marker attributes that static-analysis tooling reads for nullability, format strings,
 * purity and view locations. None of them has runtime behavior. Each either carries no data or
 * stores its constructor arguments in properties that only the constructor can set. AttributeUsage
 * limits which declarations each attribute may decorate.
 */
using System;

namespace TALBEVIA.ActionCenter.Entities.Annotations
{
    /// <summary>
    /// May decorate methods, parameters, properties, delegates, fields and events, the same targets
    /// as NotNull.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class CanBeNullAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute { }

    /// <summary>
    /// Unlike CanBeNull and NotNull, the Item variants cannot decorate events.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Parameter)]
    public sealed class ItemNotNullAttribute : Attribute { }

    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property |
        AttributeTargets.Delegate | AttributeTargets.Parameter)]
    public sealed class ItemCanBeNullAttribute : Attribute { }

    /// <summary>
    /// Allows constructors and properties as well as methods and delegates. The constructor
    /// argument names the parameter that holds the format string, for example "format".
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Method | AttributeTargets.Constructor |
        AttributeTargets.Delegate | AttributeTargets.Property)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        public string FormatParameterName { get; private set; }
    }

    /// <summary>
    /// Name is the only constructor argument and is marked NotNull, so passing null goes against
    /// its own annotation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValueProviderAttribute : Attribute
    {
        public ValueProviderAttribute(string name)
        {
            Name = name;
        }

        [NotNull]
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form chains to the bool constructor with true, so a bare
        /// [LocalizationRequired] means Required is true.
        /// </summary>
        public LocalizationRequiredAttribute()
            : this(true)
        { }

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; private set; }
    }

    /// <summary>
    /// Only types can carry this attribute, not members.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute { }

    /// <summary>
    /// Applies itself to itself, stating that classes it decorates must derive from Attribute.
    /// AllowMultiple lets one attribute class list several required base types.
    /// </summary>
    [BaseTypeRequired(typeof(Attribute))]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// baseType is annotated NotNull and stored in BaseType as given.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull]
        public Type BaseType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InstantHandleAttribute : Attribute { }

    /// <summary>
    /// PureAttribute and SourceTemplateAttribute are method-only markers that carry no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PureAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SourceTemplateAttribute : Attribute { }

    /// <summary>
    /// AllowMultiple permits several Macro entries on one method or parameter, each with its own
    /// settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class MacroAttribute : Attribute
    {
        /// <summary>
        /// Expression and Editable are plain settable properties, unlike the constructor-set
        /// properties elsewhere here, so they are filled through named arguments where the
        /// attribute is applied.
        /// </summary>
        public string Expression { get; set; }
        public int Editable { get; set; }
        /// <summary>
        /// Determines to what the expanded expression is assigned.
        /// </summary>
        public string Target { get; set; }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Allows disable inspection for MVC views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// Every AspMvc location-format attribute targets the assembly, allows multiple copies, and
        /// keeps its format text unchanged in Format.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Allows disable inspection for MVC views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Allows disable inspection for MVC views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Allows disable inspection for MVC views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        public AspMvcMasterLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Allows disable inspection for MVC views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcPartialViewLocationFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }

    /// <summary>
    /// ASP.NET MVC attribute. Allows disable inspection for MVC views.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        public AspMvcViewLocationFormatAttribute(string format)
        {
            Format = format;
        }

        /// <summary>
        /// Format keeps the constructor argument unchanged, and the private setter means it cannot
        /// change after construction.
        /// </summary>
        public string Format { get; private set; }
    }
}
