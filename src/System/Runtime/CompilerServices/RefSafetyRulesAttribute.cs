/*
 * Marks a module, once and without inheritance, with an integer version fixed at construction.
 */
using System;
namespace System.Runtime.CompilerServices;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class RefSafetyRulesAttribute : Attribute
{
    public readonly Int32 Version;

    public RefSafetyRulesAttribute(Int32 version)
        => Version = version;
}
