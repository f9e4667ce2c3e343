namespace SelvaVex.Director;

/// <summary>
/// The final states of a job, as the job list reports them in JobStateNum. Zero is left to the
/// states before the end, so an unset number never reads as finished.
/// </summary>
public enum JobStateCode
{
    Completed = 1,
    Failed = 2
}
