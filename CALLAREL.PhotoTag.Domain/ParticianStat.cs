/*
 * Pairs a Partician number with its photo count.
 */
namespace CALLAREL.PhotoTag.Domain
{
    public class ParticianStat
    {
        public int Partician { get; set; }
        public int PhotoCount { get; set; }
    }
}
