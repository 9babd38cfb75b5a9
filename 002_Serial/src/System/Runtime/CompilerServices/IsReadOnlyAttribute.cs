/*
 * Declares an internal, memberless marker attribute for structs, classes and methods, itself
 * marked Embedded; its uses are kept only when its conditional symbol is defined.
 */
namespace System.Runtime.CompilerServices
{
    using global::System;
    using global::System.Diagnostics;
    using Microsoft.CodeAnalysis;

    [Embedded]
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    [Conditional("NO_DEFINE_ISREADONLYATTRIBUTE")]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
