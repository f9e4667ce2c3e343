namespace SelvaVex.Director.JobParameters;

/// <summary>
/// The setup job that prepares a track for the engine just deployed to it.
/// </summary>
public class TrackSetup : JobParametersBase
{
    public override JobType JobType => JobType.TrackSetup;

    public EngineCode EngineCode { get; set; }
}
