namespace SelvaVex.Migration.Shared.DTO.Director.Common;

public enum EngineCode
{
    Source,
    FSM,
    SUO
}
