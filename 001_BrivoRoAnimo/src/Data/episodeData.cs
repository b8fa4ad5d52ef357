/*
 * Per-episode step count, total reward and occurrence counts by index.
 */
namespace BrivoRo.Animo.Data
{
    public class EpisodeData
    {
        public int StepCount { get; set; }
        public float TotalReward { get; set; }

        public int[] OccurrencesByIndex { get; set; }
    }
}
