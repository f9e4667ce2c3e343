using System.Xml.Serialization;

namespace SelvaVex.Director.JobParameters;

public class ImportEntityImport : EntityJobParametersBase
{
    public override JobType JobType => JobType.ImportEntityImport;

    public string Action { get; set; } = null!;

    public string? Key { get; set; }

    public int? Limit { get; set; }

    public bool IncludeDescendants { get; set; }

    public ExportImportMode Mode { get; set; }

    public ProfilingLevel ProfilingLevel { get; set; }

    [XmlElement("Entity")]
    public List<JobEntity> Entities { get; set; } = [];

    [XmlElement("ItemSet")]
    public List<JobItemSet> ItemSets { get; set; } = [];

    public void AddEntity(Guid entityID, string entityName) =>
        Entities.Add(new JobEntity { EntityID = entityID, EntityName = entityName });

    public void AddSet(int setID, string source) =>
        ItemSets.Add(new JobItemSet { SetID = setID, Source = source });
}
