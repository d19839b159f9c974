/*
 * Holds accuracy seconds, milliseconds and microseconds as strings that only code in the same
 * assembly can set.
 */
namespace AppFirmaCYLARIA.TimeStamping
{
    public class TimestampAccuracy
    {
        public string Seconds { get; internal set; }
        public string Milliseconds { get; internal set; }
        public string Microseconds { get; internal set; }
    }
}
