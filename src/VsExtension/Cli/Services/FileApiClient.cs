using System.Net.Http;

namespace SelvaVex.VsExtension.Cli.Services;

/// <summary>
/// Moves files to and from the Portal; its HttpClient has no timeout, since a transfer may be long.
/// </summary>
public class FileApiClient
{
    private readonly HttpClient _httpClient;

    public FileApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Uploads the zip and returns the path the Portal stored it under.
    /// </summary>
    public async Task<string> UploadZipAsync(string zipFile, CancellationToken cancellationToken)
    {
        await using var stream = File.OpenRead(zipFile);
        using var content = new MultipartFormDataContent
        {
            { new StreamContent(stream), "file", Path.GetFileName(zipFile) }
        };
        using var response = await _httpClient.PostAsync("api/files", content, cancellationToken);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync(cancellationToken);
    }

    public async Task DownloadZipFileAsync(string localZip, string downloadUrl)
    {
        using var response = await _httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        await using var file = File.Create(localZip);
        await response.Content.CopyToAsync(file);
    }
}
