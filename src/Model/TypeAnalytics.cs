namespace MCD200Report.Model
{
    /// <summary>
    /// Тип аналитического сигнала
    /// </summary>
    public enum TypeAnalytics
    {
        /// <summary>
        /// Matches the two reports in IDataService: extremes over a setpoint and values beyond
        /// limits.
        /// </summary>
        Extremum,
        Limit
    }
}
