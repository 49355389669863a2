/*
 * Marker attribute for methods; it holds no data and applies to overrides too.
 */
using System;

namespace TalnoRex.Annotations
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public sealed class PureAttribute : Attribute
    {
    }
}
