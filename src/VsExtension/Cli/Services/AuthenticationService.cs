using Microsoft.Extensions.Logging;
using OpenIddict.Client;

namespace SelvaVex.VsExtension.Cli.Services;

/// <summary>
/// Signs in to the Portal interactively and keeps the access token that the API clients and hubs send.
/// </summary>
public class AuthenticationService
{
    private readonly OpenIddictClientService _clientService;
    private readonly ILogger<AuthenticationService> _logger;
    private string? _accessToken;

    public AuthenticationService(OpenIddictClientService clientService, ILogger<AuthenticationService> logger)
    {
        _clientService = clientService;
        _logger = logger;
    }

    public event EventHandler? AuthenticationEvent;

    public bool Authenticated { get; private set; }

    public async Task AuthenticateAsync()
    {
        try
        {
            AuthenticationEvent?.Invoke(this, new AuthenticateInteractiveArgs());
            var challenge = await _clientService.ChallengeInteractivelyAsync(new());
            var result = await _clientService.AuthenticateInteractivelyAsync(new() { Nonce = challenge.Nonce });
            _accessToken = result.BackchannelAccessToken;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Authentication failed");
            _accessToken = null;
        }

        Authenticated = !string.IsNullOrEmpty(_accessToken);
        AuthenticationEvent?.Invoke(this, new AuthenticationFinishedArgs());
    }

    public string? GetAccessToken() => _accessToken;
}
