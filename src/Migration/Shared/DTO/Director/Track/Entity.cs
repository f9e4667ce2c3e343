/*
 * Implements IEntity as a plain pair of a GUID identifier and a name.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track
{
    public class Entity : SelvaVex.Director.IEntity
    {
        public Guid EntityID { get; set; }

        public string Name { get; set; } = null!;
    }
}
