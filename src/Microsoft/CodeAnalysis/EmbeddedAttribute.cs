namespace Microsoft.CodeAnalysis;

/// <summary>
/// Used to indicate that a declared symbol is local to the assembly in which it was declared.
/// </summary>
internal sealed class EmbeddedAttribute : System.Attribute
{
}
