namespace MCD200Report.ViewModel.Utils
{
    /// <summary>
    /// Тип выхода за установленные пределы
    /// </summary>
    public enum OutOfRangeType
    {
        /// <summary>
        /// Tells which limit was crossed: the high or the low level in ChannelAnalytics.
        /// </summary>
        Above, //выход значения сигнала за верхнюю границу
        Below  //выход значения сигнала за нижнюю границу
    }
}
