namespace SelvaVex.VsExtension.Cli.Services;

/// <summary>
/// Raised when the interactive part of the sign-in begins.
/// </summary>
public class AuthenticateInteractiveArgs : EventArgs
{
}
