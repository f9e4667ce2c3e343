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
    public EmbeddedWebView(
        UriViewModel viewModel,
        OpenIddictClientSystemIntegrationService service)
    {
        InitializeComponent();
        ViewModel = viewModel;
        DataContext = ViewModel;

        Loaded += EmbeddedWebView_Loaded;
    }

    private async void EmbeddedWebView_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // WebView2 data goes to the app data folder rather than beside the executable.
            CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, ApplicationDataFolder.GetFolder());
            await Browser.EnsureCoreWebView2Async(env);
        }
        catch (ArgumentException)
        {
        }
    }

    public UriViewModel ViewModel { get; set; }

    public void NavigateToUri(Uri uri) => Browser.Source = uri;
}
