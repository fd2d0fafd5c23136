/*
 * One timestamped reading of a channel, holding a nullable value, its source type, error details
 * and a gap flag.
 */
namespace MCD200Report.Model
{
    using System;

    public class ChannelValue : ICloneable
    {
        public DateTime? TimeStamp { get; set; }

        public float? Value { get; set; }

        public Type ValueType { get; set; }
        
        public bool IsError { get; set; }

        public byte ErrorCode { get; set; }

        public string ErrorDescription { get; set; }

        public bool IsGap { get; set; }

        /// <summary>
        /// Copies all seven properties one by one; the Type and string references are shared and
        /// the rest are value copies, so the clone's properties can be reassigned without affecting
        /// the original.
        /// </summary>
        public object Clone()
        {
            return new ChannelValue
                       {
                           TimeStamp = this.TimeStamp,
                           Value = this.Value,
                           ValueType = this.ValueType,
                           IsError = this.IsError,
                           ErrorCode = this.ErrorCode,
                           ErrorDescription = this.ErrorDescription,
                           IsGap = this.IsGap
                       };
        }
    }
}
