/*
 * Builds a generic host for a WPF client that signs in to the portal through OpenIddict and then
 * calls it over HTTP. The constructor binds LaunchOptions from configuration and registers two
 * typed HTTP clients, a hub connection, windows, view models, a SQLite-backed OpenIddict store and
 * a hosted Worker. All of their HTTP handlers share one certificate-validation callback. OnStartup
 * starts the host and shows MainWindow, and OnExit deletes the build output after a deploy before
 * it stops and disposes the host. Unhandled dispatcher errors are logged and swallowed, and they
 * end the app only if no main window is visible.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Polly;
using Polly.Extensions.Http;
using Serilog;
using SelvaVex.VsExtension.Cli.Services;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SelvaVex.VsExtension.Cli.Views;
using SelvaVex.VsExtension.Cli.Extensions;
using OpenIddict.Client;
using OpenIddict.Client.SystemNetHttp;
using System.Windows;
using System.Windows.Threading;
using System.IO;
using SelvaVex.SignalR;
using OpenIddict.Client.SystemIntegration;
using static OpenIddict.Abstractions.OpenIddictConstants;

namespace SelvaVex.VsExtension.Cli
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Built in the constructor, so OnStartup and OnExit can use it; it is static so code
        /// outside the container can resolve services.
        /// </summary>
        public static IHost? AppHost { get; private set; }

        /// <summary>
        /// Per-user roaming folder that holds the SQLite file app.db used for OpenIddict storage.
        /// </summary>
        public static string AppDataDir => 
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), 
                "SelvaVex", 
                "VsExtension");
  
        /// <summary>
        /// Assigned inside the ConfigureServices callback, which runs during Build in the
        /// constructor, so it is set before OnStartup.
        /// </summary>
        LaunchOptions? _launchOptions;
        /// <summary>
        /// Resolved in OnStartup and stays null until then.
        /// </summary>
        ILogger<App>? _logger;

        public App()
        {
            // The default builder adds command-line arguments as configuration, so a value such as
            // --LaunchOptions:UseSystemBrowser=true overrides the settings files.
            AppHost = Host.CreateDefaultBuilder(Environment.GetCommandLineArgs())
                .ConfigureServices((hostContext, services) =>
                {
                    var config = hostContext.Configuration;
                    // Requires a LaunchOptions section, because Get returns null without one and
                    // every later use dereferences this value.
                    _launchOptions = config
                        .GetSection(nameof(LaunchOptions))
                        .Get<LaunchOptions>()!;
                    // Registered as this very instance, so consumers see the same object that the
                    // lambdas below read.
                    services.AddSingleton(_launchOptions);
                    // Services
                    services.AddMemoryCache();
                    services.AddSingleton<AuthenticationService>();
                    services.AddSingleton<InvokeEmbeddedWebViewHandler>();

                    // HttpClient w/ integration w/ Portal
                    // Used to send requests to the Director worker nodes
                    services.AddTransient<AuthenticateRequestMessageHandler>();
                    // A certificate passes when AcceptUntrustedCertificates is true or there are
                    // no SSL policy errors. The flag is read at each handshake, not at
                    // registration. Both HTTP clients, the hub connection and the OpenIddict
                    // backchannel share this rule.
                    Action<HttpClientHandler> configureCertificateValidation = (HttpClientHandler handler) =>
                        handler.ServerCertificateCustomValidationCallback = (_, _, _, sslErrors)
                            => _launchOptions.ConnectionOptions.AcceptUntrustedCertificates
                            || sslErrors == SslPolicyErrors.None;

                    // Returns a new handler on each call, so each handler pipeline the factory
                    // builds gets its own instance.
                    var handlerFactory = () =>
                    {
                        var handler = new HttpClientHandler();
                        configureCertificateValidation(handler);
                        return handler;
                    };

                    // Relative request paths resolve under PortalUrl, and the trailing slash that
                    // ConnectionOptions guarantees keeps its base path. The policy handler is
                    // added before the authentication handler, so it is the outer one, and each
                    // retry passes through AuthenticateRequestMessageHandler again.
                    services.AddHttpClient<ApiClient>(client =>
                    {
                        client.BaseAddress = _launchOptions.ConnectionOptions.PortalUrl;
                    })
                    .ConfigurePrimaryHttpMessageHandler(handlerFactory)
                    .AddPolicyHandler((sp, _) => AuthenticateRequestMessageHandler.GetRetryPolicy(sp))
                    .AddHttpMessageHandler<AuthenticateRequestMessageHandler>();
                    // Used for long running requests (ie. copying engines to worker server)
                    services.AddHttpClient<FileApiClient>(client =>
                    {
                        client.BaseAddress = _launchOptions.ConnectionOptions.PortalUrl;
                        // No client-side timeout, so HttpClient never cuts off a long copy; only
                        // cancellation or the server ends it.
                        client.Timeout = Timeout.InfiniteTimeSpan;
                    })
                    .ConfigurePrimaryHttpMessageHandler(handlerFactory)
                    .AddPolicyHandler((sp, _) => AuthenticateRequestMessageHandler.GetRetryPolicy(sp))
                    .AddHttpMessageHandler<AuthenticateRequestMessageHandler>();

                    // Transient, so each resolve gets a fresh connection with the same certificate
                    // rule; the logger may be null if none is registered.
                    services.AddTransient(sp =>
                    {
                        var logger = sp.GetService<ILogger<RetryingHubConnection>>();
                        return new RetryingHubConnection(logger)
                            .ConfigureHttpClientHandler(configureCertificateValidation);
                    });
                    // Each resolve builds a new window, and OnStartup resolves MainWindow exactly
                    // once.
                    services.AddTransient<MainWindow>();

                    services.AddTransient<SetupWindow>();



                    services.AddUserControls();

                    // ViewModels - Used to manage/present data in the UI
                    services.AddViewModels();

                    // EntityFramework + Sqlite + OpenIddict - Used to manage the grants of the OAuth tokens
                    services.AddDbContext<DbContext>(options =>
                    {
                        // The file sits under AppDataDir, and UseOpenIddict adds OpenIddict's
                        // entity sets to this plain DbContext.
                        options.UseSqlite($"Data Source={Path.Combine(AppDataDir, "app.db")}");
                        options.UseOpenIddict();
                    });
                    // Core stores application and token data through the EF context above, and the
                    // client part runs the sign-in flows.
                    services.AddOpenIddict()
                    .AddCore(options =>
                    {
                        options.UseEntityFrameworkCore()
                            .UseDbContext<DbContext>();
                    })
                    .AddClient(options =>
                    {
                        // Allow the client to use the authorization code flow and the refresh token flow
                        options.AllowAuthorizationCodeFlow()
                            .AllowRefreshTokenFlow();

                        // Register the signing and encryption credentials.
                        options.AddEphemeralEncryptionKey()
                            .AddEphemeralSigningKey();

                        // Use the well-supported System.Net.Http library to handle the protocol requests.
                        options.UseSystemNetHttp(builder =>
                        {
                            // Token and discovery requests use the shared certificate rule and
                            // retry a transient failure (5xx, 408 or a network error) once, after
                            // one second.
                            builder.ConfigureHttpClientHandler(configureCertificateValidation)
                            .SetHttpErrorPolicy(HttpPolicyExtensions
                                .HandleTransientHttpError()
                                .WaitAndRetryAsync(new[]
                                {
                                    TimeSpan.FromSeconds(1)
                                }));
                        });

                        OpenIddictClientRegistration registration = new()
                        {
                            Issuer = new Uri(_launchOptions.ConnectionOptions.PortalUrl.OriginalString.ToLower().TrimEnd('/')),
                            ClientId = "SelvaVex.VsExtension.Cli",
                            Scopes = {
                                "SelvaVex.Portal.ServerAPI"
                                , Scopes.OpenId
                                , Scopes.Profile
                                , Scopes.OfflineAccess
                            },
                            RedirectUri = new Uri("http://localhost/", UriKind.Absolute)
                        };

                        // Use System.Diagnostics.Process to open the system browser during interactive authentication flows.
                        if (_launchOptions.UseSystemBrowser)
                        {
                            options.UseSystemIntegration()
                                .Configure(o => o.AuthenticationMode = OpenIddictClientSystemIntegrationAuthenticationMode.SystemBrowser)
                                .SetAllowedEmbeddedWebServerPorts();
                        }
                        else
                        {
                            // Otherwise an embedded web view runs the flow through
                            // InvokeEmbeddedWebViewHandler's descriptor, and the redirect switches
                            // to NativeRedirectUri.
                            options.UseSystemIntegration();
                            options.AddEventHandler(InvokeEmbeddedWebViewHandler.Descriptor);
                            registration.RedirectUri = new Uri(_launchOptions.NativeRedirectUri);                          
                        }

                        // Added after the branch, so it carries whichever redirect URI was chosen
                        // there.
                        options.AddRegistration(registration);
                    });


                    // HostedServices
                    services.AddHostedService<Worker>();

                }).UseSerilog((hostContext, configuration) =>
                {
                    // Warning is the default and drops to Debug only in Development, so the
                    // Information logs in OnStartup appear only there.
                    configuration.MinimumLevel.Warning();
                    configuration.Enrich.FromLogContext()
                    .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}");

                    if (hostContext.HostingEnvironment.IsDevelopment())
                    {
                        configuration.MinimumLevel.Debug();
                    }
                }, writeToProviders: false, preserveStaticLogger: false)
                        .Build();
        }

        /// <summary>
        /// As an async void override, any exception it throws is posted to the dispatcher and
        /// reaches the handler hooked below.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // Closing windows never ends the app in this mode; only an explicit Shutdown call
            // does.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            base.OnStartup(e);
            // Hooked before the host starts, so failures in StartAsync are handled too.
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            _logger = AppHost.Services.GetRequiredService<ILogger<App>>();
            // The @ operator makes Serilog destructure the options into structured properties.
            _logger.LogInformation("Launched with options {@_launchOptions}", _launchOptions);

            // Starts hosted services such as Worker before any window exists.
            await AppHost.StartAsync();

            _logger.LogInformation("Displaying MainWindow");
            // Resolved from the container so its dependencies are injected, and assigned to
            // MainWindow so the exception handler can check whether it is visible.
            var mainWindow = AppHost.Services.GetRequiredService<MainWindow>();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                // The build output folder is removed recursively, and only after a Deploy launch.
                if (_launchOptions.Action is LaunchAction.Deploy
                && Directory.Exists(_launchOptions.BuildOutput))
                {
                    Directory.Delete(_launchOptions.BuildOutput, true);
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown, so the finally block still stops the host.
                _logger.LogError(ex, "Failed to delete directory");
            }
            finally
            {
                // Blocks because OnExit cannot await; stopping runs the hosted services' shutdown
                // before the host is disposed.
                AppHost!.StopAsync().GetAwaiter().GetResult();
                AppHost.Dispose();
                base.OnExit(e);
            }
        }

        /// <summary>
        /// Runs on the UI thread for exceptions raised through the dispatcher, including those from
        /// the async OnStartup.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Log the exception
            _logger.LogError(e.Exception, "An unhandled error occurred");
            // Prevent the application from crashing; an error before MainWindow is shown ends the
            // application instead, as explicit shutdown mode would leave it running with no window.
            e.Handled = true;
            if (MainWindow?.IsVisible != true)
            {
                Shutdown(1);
            }
        }
    }
}
