/*
 * Holds one job's current state as nullable numeric codes, with its timing, priority and an
 * IsUpdated flag.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track.Execution;

public class JobUpdateRow
{
    public int JobId { get; set; }

    public int LastInstanceId { get; set; }

    public string Name { get; set; } = null!;

    public bool JobTypeCanCancel { get; set; }

    public int? ExecutionStateNum { get; set; }

    public int? JobStateNum { get; set; }

    public int? ResultNum { get; set; }

    public int? PriorityNum { get; set; }

    public DateTime TimeSubmit { get; set; }

    public DateTime? TimeStart { get; set; }

    public DateTime? TimeEnd { get; set; }

    public TimeSpan? Elapsed { get; set; }

    public bool IsUpdated { get; set; }

    /// <summary>
    /// Overwrites this row's states, result, timing, priority, cancel flag and last instance with
    /// the source's values. JobId, Name, TimeSubmit and IsUpdated stay unchanged, so the target
    /// keeps its identity and its own change flag. A null source throws on the first read.
    /// </summary>
    public void CopyFrom(JobUpdateRow source)
    {
        JobStateNum = source.JobStateNum;
        ExecutionStateNum = source.ExecutionStateNum;
        ResultNum = source.ResultNum;
        TimeStart = source.TimeStart;
        TimeEnd = source.TimeEnd;
        Elapsed = source.Elapsed;
        JobTypeCanCancel = source.JobTypeCanCancel;
        PriorityNum = source.PriorityNum;
        LastInstanceId = source.LastInstanceId;
    }
}
