/*
 * Declares an internal, memberless marker attribute that can be placed once on types, modules,
 * events or fields.
 */
namespace Microsoft.CodeAnalysis
{
    using global::System;
    using global::System.Diagnostics;

    /// <summary>
    /// Uses of this attribute reach compiled metadata only when this conditional symbol is defined;
    /// otherwise the compiler drops each use.
    /// </summary>
    [Conditional("NO_DEFINE_EMBEDDED_ATTRIBUTE")]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Module | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate | AttributeTargets.Event | AttributeTargets.Field, AllowMultiple = false)]
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
