using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using SelvaVex.VsExtension.Cli.ViewModels;
using SelvaVex.VsExtension.Cli.Views;

namespace SelvaVex.VsExtension.Cli.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers each view once, under its own type and as one of the UserControls that MainWindow
    /// picks from, so every caller reaches the instance the window shows.
    /// </summary>
    public static IServiceCollection AddUserControls(this IServiceCollection services)
    {
        services.AddSingleton<EmbeddedWebView>();
        services.AddSingleton<DeployView>();
        services.AddSingleton<DebugView>();
        services.AddSingleton<UserControl>(sp => sp.GetRequiredService<EmbeddedWebView>());
        services.AddSingleton<UserControl>(sp => sp.GetRequiredService<DeployView>());
        services.AddSingleton<UserControl>(sp => sp.GetRequiredService<DebugView>());
        return services;
    }

    public static IServiceCollection AddViewModels(this IServiceCollection services)
    {
        services.AddTransient<StatusViewModel>();
        services.AddTransient<UriViewModel>();
        services.AddTransient<ViewModelEngineDeployment>();
        services.AddTransient<ViewModelEngineDebug>();
        services.AddTransient<ViewModelSetup>();
        return services;
    }
}
