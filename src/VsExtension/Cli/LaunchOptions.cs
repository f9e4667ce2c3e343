/*
 * Bound from the LaunchOptions configuration section: action, engine ID, build output folder,
 * browser choice and connection options.
 */
namespace SelvaVex.VsExtension.Cli;

public class LaunchOptions
{
    public LaunchAction? Action { get; set; }

    /// <summary>
    /// It has only a getter, so configuration binding never changes it.
    /// </summary>
    public string NativeRedirectUri { get => "migfxvsextensioncli:/callback/login"; }

    public bool UseSystemBrowser { get; set; }

    public Guid EngineID { get; set; }

    public string BuildOutput { get; set; } = null!;

    public ConnectionOptions ConnectionOptions { get; set; } = null!;
}
