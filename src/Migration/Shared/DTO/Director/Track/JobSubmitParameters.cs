/*
 * Bundles several job parameter sets for one track with a WaitForDebug flag.
 */
namespace SelvaVex.Migration.Shared.DTO.Director.Track
{
    public class JobSubmitParameters
    {
        public Guid TrackID { get; set; }

        public IEnumerable<JobParameterData> JobParameterDataList { get; set; } = null!;

        public bool WaitForDebug { get; set; }
    }
}
