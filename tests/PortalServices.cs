/*
 * Builds a dependency-injection host wired the same way as the app's sign-in and Portal clients,
 * with the Portal's network traffic sent to a handler the test supplies. PortalServices.Create
 * registers both Portal clients over one primary handler. FakePortal is that handler: it logs each
 * request's method, path with query, and body in order, then answers through the test's route
 * function. Tests then read Requests by index and Body<T> to check what the clients sent.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using OpenIddict.Client;
using Polly;
using Polly.Extensions.Http;
using SelvaVex.VsExtension.Cli.Services;

namespace SelvaVex.Tests;

/// <summary>
/// Joins the sign-in and the Portal clients as App does; the Portal's API traffic goes to the
/// handler a test gives.
/// </summary>
public static class PortalServices
{
    public static IHost Create(Uri portalUrl, HttpMessageHandler? portal = null) =>
        Host.CreateDefaultBuilder().ConfigureLogging(logging => logging.ClearProviders()).ConfigureServices(services =>
    {
        // The authentication service is a single shared instance, but a new request handler is
        // created for every client pipeline, because the HTTP client factory builds its handlers
        // per pipeline.
        services.AddSingleton<AuthenticationService>();
        services.AddTransient<AuthenticateRequestMessageHandler>();
        AddPortalClient<ApiClient>();
        AddPortalClient<FileApiClient>();

        services.AddDbContext<DbContext>(options =>
        {
            options.UseSqlite("Data Source=:memory:");
            options.UseOpenIddict();
        });
        services.AddOpenIddict()
            .AddCore(options => options.UseEntityFrameworkCore().UseDbContext<DbContext>())
            .AddClient(options =>
            {
                // The client registration below allows only the authorization-code and
                // refresh-token flows.
                options.AllowAuthorizationCodeFlow().AllowRefreshTokenFlow();
                options.AddEphemeralEncryptionKey().AddEphemeralSigningKey();
                // Polly's HandleTransientHttpError covers network failures, 5xx and 408 responses.
                // Each such failure is retried once after one second.
                options.UseSystemNetHttp(builder => builder.SetHttpErrorPolicy(HttpPolicyExtensions
                    .HandleTransientHttpError()
                    .WaitAndRetryAsync([TimeSpan.FromSeconds(1)])));
                options.UseSystemIntegration();
                options.AddRegistration(new OpenIddictClientRegistration
                {
                    Issuer = portalUrl,
                    ClientId = "SelvaVex.VsExtension.Cli",
                    Scopes = { "SelvaVex.Portal.ServerAPI" },
                    RedirectUri = new Uri("http://localhost/", UriKind.Absolute)
                });
            });

        // The two clients share one primary handler. Given a FakePortal, that same instance serves
        // both clients, so its Requests list holds their calls in one order. The policy is added
        // before the authenticate handler, so it sits outside it and every retry runs through the
        // authenticate handler again.
        void AddPortalClient<TClient>() where TClient : class =>
            services.AddHttpClient<TClient>(client => client.BaseAddress = portalUrl)
                .ConfigurePrimaryHttpMessageHandler(() => portal ?? new HttpClientHandler())
                .AddPolicyHandler((sp, _) => AuthenticateRequestMessageHandler.GetRetryPolicy(sp))
                .AddHttpMessageHandler<AuthenticateRequestMessageHandler>();
    }).Build();

    /// <summary>
    /// A loopback port that nothing listens on.
    /// </summary>
    public static int FreePort()
    {
        // Port 0 lets the operating system pick an unused port. Stopping the listener frees it
        // before the number is returned.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// A fake Portal: answers each request from the test's routes and records what was sent.
/// </summary>
public class FakePortal : HttpMessageHandler
{
    /// <summary>
    /// Requests never reach this host, because this handler answers them itself. The URL only sets
    /// the clients' base address and the issuer.
    /// </summary>
    public static readonly Uri Url = new("https://localhost/");

    private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;

    public FakePortal(Func<HttpRequestMessage, HttpResponseMessage> answer)
    {
        _answer = answer;
    }

    public List<(HttpMethod Method, string PathAndQuery, string? Body)> Requests { get; } = [];

    public static HttpResponseMessage Json(object value) => new(HttpStatusCode.OK) { Content = JsonContent.Create(value) };

    /// <summary>
    /// Index counts requests in the order they were sent. JsonSerializerOptions.Web reads camelCase
    /// names without regard to case.
    /// </summary>
    public T? Body<T>(int index) => System.Text.Json.JsonSerializer.Deserialize<T>(Requests[index].Body!, System.Text.Json.JsonSerializerOptions.Web);

    public IHost Services() => PortalServices.Create(Url, this);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read into a string at send time so tests can inspect it later.
        string? body = request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken);
        Requests.Add((request.Method, request.RequestUri!.PathAndQuery, body));
        return _answer(request);
    }
}
