using SelvaVex.Migration.Shared.DTO.Director.Track;

namespace SelvaVex.VsExtension.Cli.ViewModels;

public class ViewModelBusinessObject
{
    public ViewModelBusinessObject(Entity entity)
    {
        EntityID = entity.EntityID;
        Name = entity.Name;
    }

    public Guid EntityID { get; }

    public string Name { get; }

    public override string ToString() => Name;
}
