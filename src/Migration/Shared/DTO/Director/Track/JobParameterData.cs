/*
 * Gives a job type ID with an optional header and optional XML parameters.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track;

public class JobParameterData
{
    public int JobTypeID { get; set; }

    public string? Header { get; set; }

    public string? Xml { get; set; }
}
