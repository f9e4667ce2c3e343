/*
 * Describes a track by GUID and number, with its project's ID and name, its usage and its server.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.VS;

public class TrackInfo
{
    public Guid TrackID { get; set; }

    public int Number { get; set; }

    public Guid ProjectID { get; set; }

    public string ProjectName { get; set; } = null!;

    public string Usage { get; set; } = null!;

    public string Server { get; set; } = null!;
}
