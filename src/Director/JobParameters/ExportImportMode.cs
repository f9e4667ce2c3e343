namespace SelvaVex.Director.JobParameters;

public enum ExportImportMode
{
    ReadOnly
}
