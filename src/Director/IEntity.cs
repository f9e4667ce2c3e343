namespace SelvaVex.Director;

public interface IEntity
{
    Guid EntityID { get; }

    string Name { get; }
}
