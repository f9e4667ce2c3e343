/*
 * Describes a server by integer ID, description, machine name and optional process state.
 */
namespace SelvaVex.Portal.DTO.Director;

public class Server
{
    public int ServerId { get; set; }

    public string Description { get; set; } = null!;

    public string MachineName { get; set; } = null!;

    public ProcessState? ProcessState { get; set; }
}
