using System;

namespace TalnoRex.Annotations
{
    /// <summary>
    /// Indicates that a parameter is a path to a file or a folder; the base of the ASP.NET MVC
    /// view attributes
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Method)]
    public class PathReferenceAttribute : Attribute
    {
    }
}
