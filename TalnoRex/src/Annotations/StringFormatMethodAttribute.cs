using System;

namespace TalnoRex.Annotations
{
    /// <summary>
    /// Indicates that a function is an alternative to <c>string.Format</c>, which 
    /// receives a sequence of format items as its parameters (format, arg0, ..., argN). 2-nd arg and later would be 
    /// treated as arguments of <c>string</c>
    /// </summary>
    /// <example>[StringFormatMethod("format")]</example>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class StringFormatMethodAttribute : Attribute
    {
        /// <summary>
        /// formatParameterName names the parameter that holds the format string. For example, use
        /// "format" on Log(string format, params object[] args).
        /// </summary>
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        /// <summary>
        /// Specifies which parameter of an annotated method should be treated as format-string
        /// </summary>
        public string FormatParameterName { get; private set; }
    }
}
