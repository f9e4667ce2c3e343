namespace SelvaVex.VsExtension.Cli.Services;

/// <summary>
/// Raised when the sign-in has ended, whether it succeeded or failed.
/// </summary>
public class AuthenticationFinishedArgs : EventArgs
{
}
