/*
 * Groups an engine's info with the tracks and setting rows that go with it in one deployment.
 */
using SelvaVex.Migration.Shared.DTO.Director.Admin;

namespace SelvaVex.Migration.Shared.DTO.Director.VS;

public class EngineDeployment
{
    public EngineInfo Engine { get; set; } = null!;

    public IEnumerable<TrackInfo> Tracks { get; set; } = null!;

    public IEnumerable<SettingRow> Settings { get; set; } = null!;
}
