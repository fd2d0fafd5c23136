/*
 * Holds the out-of-range bounds of one channel as text, together with a list of OutOfRange entries
 * and a show-on-graph flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MCD200Report.ViewModel.Utils
{
	public class OutOfRangeChannelSetting
	{
		#region Fields
		private string _min;
		private string _max;
		private List<OutOfRange> _ranges = new List<OutOfRange>();

		#endregion

		#region Properties

		public string Min
		{
			get { return _min; }
			set
			{
				double res;
				// Only empty text, or a number in invariant-culture float form, is stored. Any
				// other text is ignored and the previous value stays, so "1,5" is dropped while
				// "1.5" is kept.
				if ( String.IsNullOrEmpty( value ) || Double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out res ) )
				{
					_min = value;
				}
			}
		}

		public string Max
		{
			get { return _max; }
			set
			{
				double res;
				if ( String.IsNullOrEmpty( value ) || Double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out res ) )
				{
					_max = value;
				}
			}
		}

		public Boolean ShowOnGraph { get; set; }

		public List<OutOfRange> Ranges
		{
			get { return _ranges; }
			set { _ranges = value; }
		}

		public Boolean Calculated
		{
			get
			{
				// True as soon as either bound is set.
				return !String.IsNullOrEmpty( Min ) || !String.IsNullOrEmpty( Max );
			}
		}

		#endregion

	}

    public class yValue
    {
        public double yMinValue { get; set; }

        public double yMaxValue { get; set; }
    }
}
