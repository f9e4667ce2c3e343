/*
 * Returns a batch of updated job rows together with a total count.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track.Execution
{
    public class JobListUpdateResponse
    {
        public IEnumerable<JobUpdateRow> UpdatedJobList { get; set; } = null!;

        public int TotalCount { get; set; }
    }
}
