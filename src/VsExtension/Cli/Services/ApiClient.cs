using System.Net.Http;
using System.Net.Http.Json;
using SelvaVex.Director.JobParameters;
using SelvaVex.Migration.Shared.DTO.Director.Track;
using SelvaVex.Migration.Shared.DTO.Director.Track.Administration;
using SelvaVex.Migration.Shared.DTO.Director.Track.Execution;
using SelvaVex.Migration.Shared.DTO.Director.VS;

namespace SelvaVex.VsExtension.Cli.Services;

/// <summary>
/// The Portal's API, with the Portal URL as base address. Every route the program calls is here.
/// </summary>
public class ApiClient
{
    private readonly HttpClient _httpClient;

    public ApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<EngineDeployment> GetDeployedInstancesAsync(Guid engineID) =>
        (await _httpClient.GetFromJsonAsync<EngineDeployment>($"api/vs/engines/{engineID}"))!;

    public async Task DeployEngineFilesAsync(string remoteFile, Guid engineID, CancellationToken cancellationToken)
    {
        var request = new EngineDeploymentRequest { Id = engineID, FilePath = remoteFile };
        using var response = await _httpClient.PostAsJsonAsync($"api/vs/engines/{engineID}/deploy", request, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    public Task RequestStopProcessAsync(Guid trackID, CancellationToken cancellationToken) =>
        PostAsync($"api/tracks/{trackID}/stop", cancellationToken);

    public Task RequestStartProcessAsync(Guid trackID, CancellationToken cancellationToken) =>
        PostAsync($"api/tracks/{trackID}/start", cancellationToken);

    public async Task<IEnumerable<ActionRow>> GetSourceEngineSetupPreview(Guid trackID) =>
        (await _httpClient.GetFromJsonAsync<IEnumerable<ActionRow>>($"api/tracks/{trackID}/setup/source"))!;

    public async Task<IEnumerable<DatabaseActionRow>> GetDataServicesSetupPreview(Guid trackID, bool isExport, bool isImport) =>
        (await _httpClient.GetFromJsonAsync<IEnumerable<DatabaseActionRow>>(
            $"api/tracks/{trackID}/setup/dataservices?isExport={isExport}&isImport={isImport}"))!;

    public async Task SubmitSetupJobAsync(Guid trackID, EngineCode engineCode, bool waitForDebug, CancellationToken cancellationToken)
    {
        var setup = new TrackSetup { EngineCode = engineCode };
        var parameters = new JobSubmitParameters
        {
            TrackID = trackID,
            JobParameterDataList = [new JobParameterData { JobTypeID = (int)setup.JobType, Header = $"{engineCode} setup", Xml = setup.ToXml() }],
            WaitForDebug = waitForDebug
        };
        using var response = await _httpClient.PostAsJsonAsync($"api/tracks/{trackID}/jobs", parameters, cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    public async Task<IEnumerable<Entity>> GetExportEntityList(Guid trackID) =>
        (await _httpClient.GetFromJsonAsync<IEnumerable<Entity>>($"api/tracks/{trackID}/entities"))!;

    public async Task<IEnumerable<EventRow>> GetEventsList(Guid trackID, bool isSource) =>
        (await _httpClient.GetFromJsonAsync<IEnumerable<EventRow>>($"api/tracks/{trackID}/events?isSource={isSource}"))!;

    public async Task<IEnumerable<ItemSetRow>> GetItemSetList(Guid trackID) =>
        (await _httpClient.GetFromJsonAsync<IEnumerable<ItemSetRow>>($"api/tracks/{trackID}/itemsets"))!;

    /// <summary>
    /// Asks for the Director runtime, sending the cached version if there is one. The answer has an
    /// empty RuntimeID when that version is current; it is null when the Portal could not serve it.
    /// </summary>
    public async Task<RuntimeDownloadInfo?> RetrieveRuntimeAsync(string? version, CancellationToken cancellationToken)
    {
        string uri = version == null ? "api/vs/runtime" : $"api/vs/runtime?version={Uri.EscapeDataString(version)}";
        using var response = await _httpClient.GetAsync(uri, cancellationToken);
        return response.IsSuccessStatusCode
            ? await response.Content.ReadFromJsonAsync<RuntimeDownloadInfo>(cancellationToken)
            : null;
    }

    /// <summary>
    /// Creates a job that waits for the local debugger and returns its job instance id.
    /// </summary>
    public async Task<int> CreateDebugJobAsync(Guid trackID, JobParametersBase jobParameters, string header, CancellationToken cancellationToken)
    {
        var parameter = new SingleJobSubmitParameter
        {
            TrackID = trackID,
            Header = header,
            JobTypeID = (int)jobParameters.JobType,
            JobParameterXml = jobParameters.ToXml(),
            WaitForDebug = true
        };
        using var response = await _httpClient.PostAsJsonAsync($"api/tracks/{trackID}/jobs/debug", parameter, cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<int>(cancellationToken);
    }

    private async Task PostAsync(string uri, CancellationToken cancellationToken)
    {
        using var response = await _httpClient.PostAsync(uri, null, cancellationToken);
        response.EnsureSuccessStatusCode();
    }
}
