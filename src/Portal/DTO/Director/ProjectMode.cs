namespace SelvaVex.Portal.DTO.Director;

public enum ProjectMode
{
}
