/*
 * Hosts the CLI window. On load it shows a spinner and runs authentication, then reacts to the
 * authentication service's events to pick which injected view to show. An interactive sign-in puts
 * the embedded web view into MainContent unless the system browser is chosen. A successful finish
 * swaps in the deploy or debug view and loads its data, and a failed finish shows a status
 * message.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SelvaVex.VsExtension.Cli.Services;
using SelvaVex.VsExtension.Cli.ViewModels;
using SelvaVex.VsExtension.Cli.Views;

namespace SelvaVex.VsExtension.Cli;

/// <summary>
///     Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    private readonly LaunchOptions _launchOptions;
    private readonly AuthenticationService _authService;
    /// <summary>
    /// Each lookup takes the first view of the wanted type from this list, and First throws if no
    /// view of that type was injected.
    /// </summary>
    private readonly List<UserControl> _views;

    public MainWindow(
        IEnumerable<UserControl> views,
        LaunchOptions launchOptions,
        StatusViewModel viewModel,
        AuthenticationService authService)
    {
        InitializeComponent();
        _launchOptions = launchOptions;
        _authService = authService;
        _views = views.ToList();
        ViewModel = viewModel;
        DataContext = ViewModel;

        // This subscription is made before Loaded can fire, so events raised while LoadAsync
        // awaits AuthenticateAsync are handled.
        _authService.AuthenticationEvent += async (_, args) => await OnAuthenticationEvent(args);
        Loaded += async (_, e) => await LoadAsync();
    }

    public StatusViewModel ViewModel { get; }

    private async Task LoadAsync()
    {
        var storyboard = FindResource("RotateStoryboard") as Storyboard;
        storyboard?.Begin();

        loadingSpinner.Visibility = Visibility.Visible;
        ViewModel.Status = "Authenticating";
        // The spinner stays visible until this await completes, which may take as long as an
        // interactive sign-in.
        await _authService.AuthenticateAsync();

        storyboard?.Stop();
        loadingSpinner.Visibility = Visibility.Collapsed;
    }

    private async Task OnAuthenticationEvent(EventArgs args)
    {
        switch (args)
        {
            case AuthenticateInteractiveArgs:
            {
                if (!_launchOptions.UseSystemBrowser)
                {
                    var view = _views.OfType<EmbeddedWebView>().First();
                    MainContent.Content = view;
                }

                break;
            }
            // This sets the window's whole Content, not MainContent, so the spinner and status
            // area are replaced by the view. An authenticated run with any other action matches no
            // case and leaves the window as it is.
            case AuthenticationFinishedArgs when _authService.Authenticated &&
                                                 _launchOptions.Action == LaunchAction.Deploy:
            {
                var view = _views.OfType<DeployView>().First();
                Title = "Hopp Deploy";
                Content = view;
                await view.LoadDataAsync();
                break;
            }
            case AuthenticationFinishedArgs when _authService.Authenticated &&
                                                 _launchOptions.Action == LaunchAction.Debug:
            {
                var view = _views.OfType<DebugView>().First();
                Content = view;
                Title = "Hopp Local Debug";
                await view.LoadDataAsync();
                break;
            }
            case AuthenticationFinishedArgs when !_authService.Authenticated:
                ViewModel.Status =
                    "Authentication failed. Please verify that you have correctly configured the Portal URL option in" +
                    Environment.NewLine + "'VisualStudio > Tools > Options > Hopp > Connection > Portal URL'";
                // Clearing MainContent removes any embedded web view left from an interactive
                // attempt.
                MainContent.Content = null;
                break;
        }
    }
    
    private void MainWindow_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // This only applies once a view has become the window's Content. The height is fixed by
        // setting min and max to the same value, for example a caption of 23 and a view MaxHeight
        // of 400 give 443.
        if (Content is UserControl usc)
        {
            if (e.HeightChanged)
            {
                var height = SystemParameters.CaptionHeight + usc.MaxHeight + 20; //20 is for borders
                MaxHeight = height;
                MinHeight = height;
                e.Handled = true;
            }

            if (e.WidthChanged)
            {
                MinWidth = usc.MinWidth;
                e.Handled = true;
            }
        }
    }
}
