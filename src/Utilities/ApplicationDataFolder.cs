using SelvaVex.VsExtension.Cli;

namespace SelvaVex.Utilities;

public static class ApplicationDataFolder
{
    /// <summary>
    /// The folder where the program keeps its local data, the same as <see cref="App.AppDataDir"/>.
    /// </summary>
    public static string GetFolder() => App.AppDataDir;
}
