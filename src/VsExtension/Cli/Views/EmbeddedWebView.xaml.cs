/*
 * Hosts a WebView2 browser for Portal sign-in. Navigations to the native redirect URI are stopped
 * before loading and handed to the OpenIddict client in this process, which completes the login.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using SelvaVex.Utilities;
using SelvaVex.VsExtension.Cli.ViewModels;
using OpenIddict.Client.SystemIntegration;

namespace SelvaVex.VsExtension.Cli.Views;

public partial class EmbeddedWebView : UserControl
{
    private readonly OpenIddictClientSystemIntegrationService _service;
    private readonly LaunchOptions _launchOptions;

    public EmbeddedWebView(
        UriViewModel viewModel,
        OpenIddictClientSystemIntegrationService service,
        LaunchOptions launchOptions)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = ViewModel;
        _service = service;
        _launchOptions = launchOptions;

        Browser.NavigationStarting += Browser_NavigationStarting;
        Loaded += EmbeddedWebView_Loaded;
    }

    // The Portal's redirect after sign-in is handed to the OpenIddict client in this process.
    private async void Browser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        // Prefix match ignoring case, so query strings on the redirect still match.
        if (!e.Uri.StartsWith(_launchOptions.NativeRedirectUri, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Cancelling keeps the browser from trying to load the redirect URI itself.
        e.Cancel = true;
        await _service.HandleProtocolActivationAsync(new OpenIddictClientSystemIntegrationActivation(new Uri(e.Uri)));
    }

    private async void EmbeddedWebView_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The browser's user data lives in the application's own data folder; an
            // ArgumentException during setup is swallowed.
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, ApplicationDataFolder.GetFolder());
            await Browser.EnsureCoreWebView2Async(env);
        }
        catch (ArgumentException)
        {
        }
    }

    public UriViewModel ViewModel { get; set; }

    /// <summary>
    /// Setting Source starts navigation.
    /// </summary>
    public void NavigateToUri(Uri uri) => Browser.Source = uri;
}
