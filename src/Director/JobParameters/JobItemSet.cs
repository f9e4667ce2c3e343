namespace SelvaVex.Director.JobParameters;

public class JobItemSet
{
    public int SetID { get; set; }

    public string Source { get; set; } = null!;
}
