/*
 * Describes an item set: numeric ID, type, source, item count, order date and a Ready flag.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track.Execution
{

    public class ItemSetRow
    {
        public int SetID { get; set; }

        public string Type { get; set; } = null!;

        public string Source { get; set; } = null!;

        public int ItemCount { get; set; }

        public DateTime OrderDate { get; set; }

        public bool Ready { get; set; }
    }
}
