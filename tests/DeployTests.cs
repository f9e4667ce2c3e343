/*
 * Exercises the deployment calls and the retrying hub connection. The first test runs engine
 * lookup, zip upload, deploy, stop and start against a fake portal. It checks the exact
 * method-and-path sequence, then reads the upload and deploy bodies by their position in it. The
 * second starts a RetryingHubConnection before any server listens and only afterwards brings up a
 * minimal ASP.NET Core host with PulseHub. It expects the pending connect to finish, a broadcast
 * pulse to reach the handler, and the token to arrive as a bearer header.
 */
using System.IO.Compression;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SelvaVex.Migration.Shared.DTO.Director.Admin;
using SelvaVex.Migration.Shared.DTO.Director.Common;
using SelvaVex.Migration.Shared.DTO.Director.VS;
using SelvaVex.Portal.DTO.Director;
using SelvaVex.SignalR;
using SelvaVex.VsExtension.Cli.Services;

namespace SelvaVex.Tests;

public class DeployTests
{
    [Fact]
    public async Task DeployCallsReachThePortalInDeployViewOrder()
    {
        Guid engineID = Guid.NewGuid(), trackID = Guid.NewGuid();
        // The upload endpoint returns this path as plain text, and the deploy request must echo it
        // back as FilePath.
        const string remoteFile = @"\\portal\uploads\engine.zip";
        var portal = new FakePortal(request => request.RequestUri!.AbsolutePath switch
        {
            "/api/files" => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(remoteFile) },
            var path when path == $"/api/vs/engines/{engineID}" => FakePortal.Json(new EngineDeployment
            {
                Engine = new EngineInfo { ID = engineID, Code = EngineCode.FSM, Name = "Engine", LoadLibrary = "Engine.dll" },
                Tracks = [new TrackInfo { TrackID = trackID, Number = 1 }],
                Settings = []
            }),
            _ => new HttpResponseMessage(HttpStatusCode.OK)
        });
        using var host = portal.Services();
        var apiClient = host.Services.GetRequiredService<ApiClient>();
        var fileApiClient = host.Services.GetRequiredService<FileApiClient>();
        string zipFile = Path.Combine(Path.GetTempPath(), $"SelvaVex.Tests.{Guid.NewGuid():D}.zip");
        // Disposing the archive writes it to disk and closes the file before the upload opens it.
        using (var zip = ZipFile.Open(zipFile, ZipArchiveMode.Create))
        {
            zip.CreateEntry("Engine.dll");
        }

        try
        {
            EngineDeployment deployment = await apiClient.GetDeployedInstancesAsync(engineID);
            string uploaded = await fileApiClient.UploadZipAsync(zipFile, CancellationToken.None);
            await apiClient.DeployEngineFilesAsync(uploaded, engineID, CancellationToken.None);
            await apiClient.RequestStopProcessAsync(trackID, CancellationToken.None);
            await apiClient.RequestStartProcessAsync(trackID, CancellationToken.None);

            Assert.Equal(EngineCode.FSM, deployment.Engine.Code);
            Assert.Equal(trackID, Assert.Single(deployment.Tracks).TrackID);
            Assert.Equal(remoteFile, uploaded);
            // Stop comes before start, so the expected sequence fixes that order as well as the
            // engine, file and track in each path.
            Assert.Equal(
                [$"GET /api/vs/engines/{engineID}", "POST /api/files", $"POST /api/vs/engines/{engineID}/deploy",
                 $"POST /api/tracks/{trackID}/stop", $"POST /api/tracks/{trackID}/start"],
                portal.Requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
            // Request 1 is the upload, whose body must name the local zip file.
            Assert.Contains(Path.GetFileName(zipFile), portal.Requests[1].Body);
            var deployRequest = portal.Body<EngineDeploymentRequest>(2)!;
            Assert.Equal(engineID, deployRequest.Id);
            Assert.Equal(remoteFile, deployRequest.FilePath);
        }
        finally
        {
            File.Delete(zipFile);
        }
    }

    public class PulseHub : Hub
    {
        /// <summary>
        /// Static because the test never gets hold of the hub instance that handled the connection;
        /// it keeps the Authorization header seen on connect and is shared by every instance.
        /// </summary>
        public static string? AccessToken;

        public override Task OnConnectedAsync()
        {
            AccessToken = Context.GetHttpContext()!.Request.Headers.Authorization;
            return base.OnConnectedAsync();
        }
    }

    [Fact]
    public async Task HubConnectionKeepsTryingUntilTheHubIsUpThenDeliversThePulse()
    {
        // The hub is not listening yet, so nothing answers at this address until the app starts
        // below.
        var address = new Uri($"http://localhost:{PortalServices.FreePort()}/");
        var received = new TaskCompletionSource<DirectorMasterPulse>();
        var connection = new RetryingHubConnection(null);
        // The hub is not up yet, so the first attempt fails and the connection retries.
        Task connecting = connection.OnInitializedAsync<DirectorMasterPulse>(
            new Uri(address, "hubs/directorpulse"), "SetMasterPulse",
            pulse => received.TrySetResult(pulse), () => Task.FromResult<string?>("token-1"));

        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(address.ToString());
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR();
        await using var app = builder.Build();
        app.MapHub<PulseHub>("/hubs/directorpulse");
        await app.StartAsync();
        // The connect started earlier must complete within 30 seconds once the hub is listening.
        await connecting.WaitAsync(TimeSpan.FromSeconds(30));

        Guid trackID = Guid.NewGuid();
        // The broadcast uses the same method name the connection subscribed with, so the handler
        // completes received.
        await app.Services.GetRequiredService<IHubContext<PulseHub>>().Clients.All.SendAsync("SetMasterPulse",
            new DirectorMasterPulse { Projects = [], Servers = [], Tracks = [new Track { TrackID = trackID, ProcessState = ProcessState.Stopped }] });
        // TrySetResult in the handler keeps a later pulse from throwing on the already completed
        // source.
        DirectorMasterPulse pulse = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal(ProcessState.Stopped, Assert.Single(pulse.Tracks, t => t.TrackID == trackID).ProcessState);
        // The value from the token provider must reach the hub prefixed with "Bearer ".
        Assert.Equal("Bearer token-1", PulseHub.AccessToken);
    }
}
