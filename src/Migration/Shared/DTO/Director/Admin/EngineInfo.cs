/*
 * Holds an engine record: an optional ID, its code, its name and its LoadLibrary value, all
 * settable.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Admin;

public class EngineInfo
{
    public Guid? ID { get; set; }

    public EngineCode Code { get; set; }

    public string Name { get; set; } = null!;

    public string LoadLibrary { get; set; } = null!;
}
