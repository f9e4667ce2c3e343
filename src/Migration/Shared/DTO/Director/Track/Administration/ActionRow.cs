/*
 * Extends a database action row with the name of its project.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track.Administration
{
    public class ActionRow : DatabaseActionRow
    {
        public string Project { get; set; } = null!;
    }
}
