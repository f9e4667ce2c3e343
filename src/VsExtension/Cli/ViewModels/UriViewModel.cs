namespace SelvaVex.VsExtension.Cli.ViewModels;

/// <summary>
/// The data context of the embedded web view, which navigates by itself and binds nothing.
/// </summary>
public class UriViewModel : StatusViewModel
{
}
