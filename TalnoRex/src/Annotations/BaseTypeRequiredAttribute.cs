using System;

namespace TalnoRex.Annotations 
{
    /// <summary>
    /// When applied to target attribute, annotates the min required type
    /// </summary>
    [BaseTypeRequired(typeof(Attribute))]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// Attributes marked with this one may only be applied to types that derive from baseType.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            BaseType = baseType;
        }

        /// <summary>
        /// Types of member items
        /// </summary>
        [NotNull]
        public Type BaseType { get; private set; }
    }
}
