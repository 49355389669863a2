using System;

namespace TalnoRex.Annotations 
{
    /// <summary>
    /// Indicates that delegate is handled instantly at this argument
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = true)]
    public sealed class InstantHandleAttribute : Attribute 
    {
    }
}
