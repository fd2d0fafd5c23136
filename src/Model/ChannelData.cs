/*
 * Holds one channel's identity and its list of readings, and derives from those readings the value
 * type and the minimum and maximum, skipping error and empty entries.
 */
namespace MCD200Report.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ChannelData
    {
        private Type _type;

        public ChannelData()
        {
            this.Values = new List<ChannelValue>();
        }
                
        public string Name { get; set; }
        
        public string Number { get; set; }
        
        public Guid Guid { get; set; }

        /// <summary>
        /// Decided once on first read and then cached: Single if any non-error reading is Single,
        /// otherwise Int32, so readings added later never change it.
        /// </summary>
        public Type Type
        {
            get
            {
                if (_type == null)
                {
                    if (Values.Any(value => !value.IsError && value.ValueType == typeof(Single)))
                    {
                        _type = typeof(Single);
                        return _type;
                    }
                    _type = typeof(Int32);
                }
                return _type;
            }
        }

        public Int32? MaskValue  { get; set; }

        public float MinValue
        {
            get
            {
                try
                {
                    // Errors and null values are dropped; if none remain, Min throws on the empty
                    // sequence and the catch turns that into NaN, as happens for a null or empty
                    // list. For example, readings 3, error, null give 3.
                    return Values == null || Values.Count == 0 ? Single.NaN : Values.Where(v => !v.IsError && v.Value.HasValue).Select(v => v.Value.Value).Min();
                }
                catch (InvalidOperationException)
                {
                    return Single.NaN;
                }
            }
        }

        public float MaxValue
        {
            get
            {
                try
                {
                    // Uses the same filtering and NaN rules as MinValue.
                    return Values == null || Values.Count == 0 ? Single.NaN : Values.Where(v => !v.IsError && v.Value.HasValue).Select(v => v.Value.Value).Max();
                }
                catch(InvalidOperationException)
                {
                    return Single.NaN;
                }
            }
        }

        public bool Ready { get; set; }

        public List<ChannelValue> Values { get; set; }
    }
}
