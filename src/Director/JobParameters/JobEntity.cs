namespace SelvaVex.Director.JobParameters;

public class JobEntity
{
    public Guid EntityID { get; set; }

    public string EntityName { get; set; } = null!;
}
