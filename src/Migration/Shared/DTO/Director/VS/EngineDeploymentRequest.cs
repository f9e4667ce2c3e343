/*
 * Pairs a GUID with a file path for an engine deployment.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.VS;

public class EngineDeploymentRequest
{
    public Guid Id { get; set; }

    public string FilePath { get; set; } = null!;
}
