namespace MCD200Report.ViewModel.Base
{
    /// <summary>
    /// Интерфейс, определяющий методы обновления представлений
    /// </summary>
    public interface IRefreshView
    {
        /// <summary>
        /// Takes no arguments; the implementer reads again whatever state it shows.
        /// </summary>
        void Refresh();
    }
}
