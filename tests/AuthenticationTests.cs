using Microsoft.Extensions.DependencyInjection;
using SelvaVex.VsExtension.Cli.Services;

namespace SelvaVex.Tests;

public class AuthenticationTests
{
    [Fact]
    public async Task SignInAgainstAnUnreachablePortalEndsNotAuthenticated()
    {
        using var host = PortalServices.Create(new Uri($"https://localhost:{PortalServices.FreePort()}/"));
        var authService = host.Services.GetRequiredService<AuthenticationService>();
        var events = new List<EventArgs>();
        authService.AuthenticationEvent += (_, args) => events.Add(args);

        await authService.AuthenticateAsync();

        Assert.IsType<AuthenticateInteractiveArgs>(events.First());
        Assert.IsType<AuthenticationFinishedArgs>(events.Last());
        Assert.False(authService.Authenticated);
        Assert.Null(authService.GetAccessToken());
    }

    [Fact]
    public async Task PortalRequestsAreRetriedOnTransientErrorsWithoutTokenBeforeSignIn()
    {
        int calls = 0;
        var portal = new FakePortal(_ => ++calls == 1
            ? new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable)
            : FakePortal.Json(Array.Empty<object>()));
        using var host = portal.Services();

        var itemSets = await host.Services.GetRequiredService<ApiClient>().GetItemSetList(Guid.NewGuid());

        Assert.Empty(itemSets);
        Assert.Equal(2, portal.Requests.Count);
    }
}
