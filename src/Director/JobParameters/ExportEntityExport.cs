namespace SelvaVex.Director.JobParameters;

public class ExportEntityExport : EntityJobParametersBase
{
    public override JobType JobType => JobType.ExportEntityExport;

    public string Action { get; set; } = null!;

    public Guid EntityID { get; set; }

    public string? EntityName { get; set; }

    public string? Key { get; set; }

    public int? Limit { get; set; }

    public ExportImportMode Mode { get; set; }

    public ProfilingLevel ProfilingLevel { get; set; }

    public bool FastTrack { get; set; }

    public string? Source { get; set; }

    public int SetId { get; set; }
}
