/*
 * Snapshots projects, servers and tracks, together with a pulse interval and a display flag.
 */
using System.Text.Json;

namespace SelvaVex.Portal.DTO.Director;

public class DirectorMasterPulse
{
    public IEnumerable<Project> Projects { get; set; } = null!;

    public IEnumerable<Server> Servers { get; set; } = null!;

    public IEnumerable<Track> Tracks { get; set; } = null!;

    public int PulseInterval { get; set; }

    public bool ServerDescriptionInTrackWindow { get; set; }

    /// <summary>
    /// True for null or when the JSON serializations differ, so any field or ordering change
    /// counts.
    /// </summary>
    public bool IsDifferentThan(DirectorMasterPulse masterPulse)
    {
        return masterPulse == null || JsonSerializer.Serialize(this) != JsonSerializer.Serialize(masterPulse);
    }

    /// <summary>
    /// A track absent from Tracks counts as archived, so any unknown ID returns true; Tracks must
    /// be set first.
    /// </summary>
    public bool IsTrackArchived(Guid trackID)
    {
        return !Tracks.Any(t => t.TrackID == trackID);
    }
}
