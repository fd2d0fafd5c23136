/*
 * Lists the actions a notification message can name: general refresh, render, add, remove and
 * change events, plus analytics, archive, channel and visible-range changes.
 */
namespace MCD200Report.ViewModel.Notification
{
    /// <summary>
    /// Тип действия сообщения
    /// </summary>
    public enum TypeAction
    {
        Refresh,
        RenderCompleted,
        RenderStarted,
        Add,
        Remove,
        Changed,
        AnalyticsSelectedTabChanged,
        AnalyticsViewStateChanged,
        ProjectArchiveChanged,
        ChannelVisibilityChanged,
        ChannelStyleChanged,
        ChannelAnalyticsChanges,
        VisibleRangeChanged
    }
}
