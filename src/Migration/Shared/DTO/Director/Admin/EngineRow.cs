/*
 * Carries one engine record for JSON serialization: an optional GUID identifier, an engine code, a
 * name, a load library and an installation path, with a string view of the identifier.
 */
using SelvaVex.Migration.Shared.DTO.Director.Common;
using System.Text.Json.Serialization;

namespace SelvaVex.Migration.Shared.DTO.Director.Admin;

/// <summary>
/// Data transfer object for the engine library.
/// </summary>
public class EngineRow
{
    public Guid? ID { get; set; }
    public EngineCode Code { get; set; }
    public string? Name { get; set; }
    public string? LoadLibrary { get; set; }
    public string? InstallationPath { get; set; }

    [JsonIgnore]
    public string? IDString
    {
        get => this.ID?.ToString("D");
        // Text that does not parse as a GUID is ignored and leaves the current ID unchanged; a
        // null ID reads back as null.
        set { if ( Guid.TryParse(value, out Guid pkid) ) this.ID = pkid; }
    }
}
