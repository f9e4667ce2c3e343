/*
 * Identifies one job instance and its priority by integer IDs.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track.Execution;

public class TrackConcurrentJobRow
{
    public int JobId { get; set; }
    public int JobInstanceId { get; set; }
    public int Priority { get; set; }
}
