using System.Net.Http;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;

namespace SelvaVex.SignalR;

/// <summary>
/// A hub connection that keeps trying until it is connected, and connects again whenever it is lost.
/// </summary>
public class RetryingHubConnection
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

    private readonly ILogger<RetryingHubConnection>? _logger;
    private Action<HttpClientHandler>? _configureHttpClientHandler;
    private HubConnection? _connection;

    public RetryingHubConnection(ILogger<RetryingHubConnection>? logger)
    {
        _logger = logger;
    }

    public RetryingHubConnection ConfigureHttpClientHandler(Action<HttpClientHandler> configureHttpClientHandler)
    {
        _configureHttpClientHandler = configureHttpClientHandler;
        return this;
    }

    public async Task OnInitializedAsync<T>(Uri hostAddress, string methodName, Action<T> handler, Func<Task<string?>> getAccessToken)
    {
        _connection = new HubConnectionBuilder()
            .WithUrl(hostAddress, options =>
            {
                options.AccessTokenProvider = getAccessToken;
                options.HttpMessageHandlerFactory = innerHandler =>
                {
                    if (innerHandler is HttpClientHandler httpClientHandler)
                    {
                        _configureHttpClientHandler?.Invoke(httpClientHandler);
                    }
                    return innerHandler;
                };
            })
            .WithAutomaticReconnect()
            .Build();

        _connection.On(methodName, handler);
        // Closed is raised once the automatic reconnect gives up; from then on it is retried here
        // until the hub answers again.
        _connection.Closed += async error =>
        {
            _logger?.LogWarning(error, "Connection to {HostAddress} closed", hostAddress);
            await ConnectAsync(_connection, hostAddress);
        };

        await ConnectAsync(_connection, hostAddress);
    }

    private async Task ConnectAsync(HubConnection connection, Uri hostAddress)
    {
        while (true)
        {
            try
            {
                await connection.StartAsync();
                _logger?.LogInformation("Connected to {HostAddress}", hostAddress);
                return;
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "Connecting to {HostAddress} failed, retrying in {RetryDelay}", hostAddress, RetryDelay);
                await Task.Delay(RetryDelay);
            }
        }
    }
}
