namespace SelvaVex.VsExtension.Cli.ViewModels;

/// <summary>
/// How a debug job picks the items of the chosen business object.
/// </summary>
public enum BusinessObjectMode
{
    Any,
    Specific,
    Event
}
