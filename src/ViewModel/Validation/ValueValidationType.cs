namespace MCD200Report.ViewModel.Validation
{
    /// <summary>
    /// Тип проверяемого значения
    /// </summary>
    public enum ValueValidationType
    {
        /// <summary>
        /// Tells whether a checked value is treated as the lower or the upper bound.
        /// </summary>
        Min, //минимальное
        Max  //максимальное
    }
}
