/*
 * Defines attribute classes and two flag enums that carry no behaviour. The attributes only mark
 * constructors, methods, parameters, properties, fields, delegates, classes or assemblies. Some
 * keep their constructor argument in a property that only the constructor sets, some discard it,
 * and most have no members at all. The missing-XML-documentation warning is turned off because
 * most public types here have no doc comments.
 */
#pragma warning disable 1591

using System;

namespace SyncApi.Annotations
{
    // ReSharper disable UnusedMember.Local
    // ReSharper disable MemberCanBePrivate.Local

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method,
        AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// Stores the name exactly as given; nothing checks that it is non-null or matches a real
        /// parameter of the marked method.
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// The private setter means only the constructor assigns this, so the value is fixed once
        /// the attribute is built.
        /// </summary>
        public string FormatParameterName { get; private set; }
    }

    // ReSharper restore MemberCanBePrivate.Local
    [AttributeUsage(AttributeTargets.Parameter,
        AllowMultiple = false, Inherited = true)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        public InvokerParameterNameAttribute() {}
    }

    /// <summary>
    /// AllowMultiple is false, so a target can carry this attribute once, with one Required value.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Chains to the bool overload with true, so the bare attribute means Required is true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) {}

        public LocalizationRequiredAttribute(bool required)
        {
            Required = required;
        }

        public bool Required { get; private set; }
    }

    /// <summary>
    /// AllowMultiple is true, so a class may name several required base types. The class carries
    /// this attribute itself, with typeof(Attribute).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    [BaseTypeRequired(typeof (Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// The NotNull mark on the parameter adds no runtime check; a null argument is stored as
        /// is.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        [NotNull] public Type BaseType { get; private set; }
    }

    // ReSharper restore UnusedMember.Local
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute
    {
        /// <summary>
        /// Has no state, so every instance is the same and only its presence on a parameter counts.
        /// </summary>
        public InstantHandleAttribute() {}
    }

    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {
        /// <summary>
        /// Allowed on methods only and has no settings.
        /// </summary>
        public PureAttribute() {}
    }

    /// <summary>
    /// Targets the assembly with AllowMultiple true, so one assembly can list several formats. The
    /// same pattern repeats for the five classes below.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaMasterLocationFormatAttribute : Attribute
    {
        /// <summary>
        /// The format argument is accepted but not kept in any property. It can be read back only
        /// through the attribute's constructor data, not from the instance.
        /// </summary>
        public AspMvcAreaMasterLocationFormatAttribute(string format) {}
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaPartialViewLocationFormatAttribute(string format) {}
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcAreaViewLocationFormatAttribute : Attribute
    {
        public AspMvcAreaViewLocationFormatAttribute(string format) {}
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcMasterLocationFormatAttribute : Attribute
    {
        public AspMvcMasterLocationFormatAttribute(string format) {}
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcPartialViewLocationFormatAttribute : Attribute
    {
        public AspMvcPartialViewLocationFormatAttribute(string format) {}
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class AspMvcViewLocationFormatAttribute : Attribute
    {
        public AspMvcViewLocationFormatAttribute(string format) {}
    }

    // ASP.NET MVC attributes for specific action parameters
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute {}

    /// <summary>
    /// A marker with no members, like the other parameter-only attributes that follow.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcModelTypeAttribute : Attribute {}

    // Razor attributes for various situations
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute {}

    /// <summary>
    /// Unlike its neighbours, this one targets classes and methods, not parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class AspMvcSupressViewErrorAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcDisplayTemplateAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcEditorTemplateAttribute : Attribute {}

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute {}

    /// <summary>
    /// Derives from PathReferenceAttribute, which is left unsealed so that this class and
    /// AspMvcPartialViewAttribute can derive from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute {}

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class AspMvcActionSelectorAttribute : Attribute {}

    /// <summary>
    /// Inherited is true, so a method override keeps the mark from the base method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
    public sealed class RazorSectionAttribute : Attribute {}

    /// <summary>
    /// The marked value is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class NotNullAttribute : Attribute {}

    /// <summary>
    /// The marked parameter or method names a path; the base of the ASP.NET MVC view attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
    public class PathReferenceAttribute : Attribute {}

    /// <summary>
    /// Flags enum, so values combine bitwise.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 1 | 2 | 4 = 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// Value 8 is the one bit left out of Default, so it must be added explicitly.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself (1). WithMembers is 1 | 2 = 3.
        /// </summary>
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
