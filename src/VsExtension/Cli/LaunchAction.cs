namespace SelvaVex.VsExtension.Cli;

public enum LaunchAction
{
    Deploy,
    Debug
}
