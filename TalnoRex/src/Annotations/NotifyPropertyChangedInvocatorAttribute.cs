using System;

namespace TalnoRex.Annotations
{
    /// <summary>
    /// Indicates that the method raises PropertyChanged for the property named by its parameter
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
