namespace SelvaVex.Portal.DTO.Director;

public enum ProcessState
{
    Running,
    Stopped,
    Debugging
}
