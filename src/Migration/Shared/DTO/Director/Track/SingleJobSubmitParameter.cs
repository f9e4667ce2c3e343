/*
 * Flattens one job submission: track, job type, optional header and XML, and a WaitForDebug flag.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track;

public class SingleJobSubmitParameter
{
    public Guid TrackID { get; set; }
    public string? Header { get; set; }
    public int JobTypeID { get; set; }
    public string? JobParameterXml { get; set; }
    public bool WaitForDebug { get; set; }
}
