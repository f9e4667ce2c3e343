/*
 * Bundles a master connection string, a runtime ID and a download URL, all as strings.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.VS;

public class RuntimeDownloadInfo
{
    public string MasterConnectionString { get; set; } = null!;

    public string RuntimeID { get; set; } = null!;

    public string DownloadUrl { get; set; } = null!;
}
