using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using OpenIddict.Client;
using SelvaVex.VsExtension.Cli.Views;
using static OpenIddict.Client.OpenIddictClientEvents;
using static OpenIddict.Client.SystemIntegration.OpenIddictClientSystemIntegrationHandlers.Authentication;

namespace SelvaVex.VsExtension.Cli.Services;

/// <summary>
/// Opens the authorization request in the window's embedded web view instead of the system browser.
/// </summary>
public class InvokeEmbeddedWebViewHandler : IOpenIddictClientHandler<ApplyAuthorizationRequestContext>
{
    private readonly IServiceProvider _sp;

    public InvokeEmbeddedWebViewHandler(IServiceProvider sp)
    {
        _sp = sp;
    }

    /// <summary>
    /// Runs before the system integration's own handler that launches the system browser.
    /// </summary>
    public static OpenIddictClientHandlerDescriptor Descriptor { get; }
        = OpenIddictClientHandlerDescriptor.CreateBuilder<ApplyAuthorizationRequestContext>()
            .UseSingletonHandler<InvokeEmbeddedWebViewHandler>()
            .SetOrder(LaunchSystemBrowser.Descriptor.Order - 1_000)
            .SetType(OpenIddictClientHandlerType.Custom)
            .Build();

    public async ValueTask HandleAsync(ApplyAuthorizationRequestContext context)
    {
        string query = string.Join("&", context.Request.GetParameters().Select(parameter =>
            $"{Uri.EscapeDataString(parameter.Key)}={Uri.EscapeDataString((string?)parameter.Value ?? string.Empty)}"));
        var uri = new UriBuilder(context.AuthorizationEndpoint!) { Query = query }.Uri;

        await Application.Current.Dispatcher.InvokeAsync(() => _sp.GetRequiredService<EmbeddedWebView>().NavigateToUri(uri));
        context.HandleRequest();
    }
}
