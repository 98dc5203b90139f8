/*
 * Pairs an integer start time with an integer duration.
 */
namespace SmartBRANELORInterface
{
    public class Marker
    {
        public int StartTime { get; set; }
        public int Duration { get; set; }
    }
}
