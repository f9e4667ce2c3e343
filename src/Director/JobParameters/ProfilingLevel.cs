namespace SelvaVex.Director.JobParameters;

public enum ProfilingLevel
{
    Disabled
}
