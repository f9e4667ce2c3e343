/*
 * Names one action on a database object: the object's type, its display name and the action.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track.Administration
{
    public class DatabaseActionRow
    {
        public string ObjectType { get; set; } = null!;

        public string DisplayName { get; set; } = null!;

        public string Action { get; set; } = null!;
    }
}
