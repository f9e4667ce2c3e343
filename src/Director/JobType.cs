namespace SelvaVex.Director;

/// <summary>
/// The Director job types this program submits; each job parameters class runs as one of them.
/// </summary>
public enum JobType
{
    ExportEntityExport = 1,
    ImportEntityImport = 2,
    TrackSetup = 3
}
