namespace MCD200Report.Model
{
    /// <summary>
    /// Тип линии графика
    /// </summary>
    public enum TypeDashStyle
    {
        /// <summary>
        /// Solid is the first member, so it is the default when no style is set.
        /// </summary>
        Solid,
        Dash,
        DashDot,
        DashDotDot,
        Dot
    }
}
