namespace SelvaVex.Migration.Shared.DTO.Director;

public enum EventImpact
{
}
