/*
 * Per-channel display and report switches for extremums and limit lines, plus the low and high
 * limit values.
 */
namespace MCD200Report.Model
{
    public class ChannelAnalytics
    {
        public bool VisibleExtremum { get; set; }
        public bool VisibleLimit { get; set; }
        public float LowLevelLimit { get; set; }
        public float HightLevelLimit { get; set; }

        public bool EnabledReportExtremum { get; set; }
        public bool EnabledReportLimit { get; set; }

    }
}
