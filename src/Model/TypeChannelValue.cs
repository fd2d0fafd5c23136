namespace MCD200Report.Model
{
    /// <summary>
    /// Тип значения канала
    /// </summary>
    public enum TypeChannelValue
    {
        /// <summary>
        /// Copied unchanged into every subchannel and clone.
        /// </summary>
        Float,
        Int
    }
}
