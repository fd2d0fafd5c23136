/*
 * Lists the sources a notification message can come from: two lists, a report and four display
 * areas.
 */
namespace MCD200Report.ViewModel.Notification
{
    /// <summary>
    /// Типа источника сообщения
    /// </summary>
    public enum TypeSender
    {
        ArchiveList,
        ChannelList,
        AnalyticsReport,

        GridArea,
        ChartArea,
        AnalyticsArea,
        OutOfRangeArea
    }
}
