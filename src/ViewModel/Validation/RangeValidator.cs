/*
 * Checks optional numeric input against an inclusive integer range. Empty or null input passes,
 * and other text is parsed as an invariant-culture float. Values outside Minimum..Maximum fail
 * with the grid-line count message, so with limits 1 and 10, "10" passes and "10.5" fails.
 */
using System.Globalization;
using System.Windows.Controls;
using MCD200Report.Resources;

namespace MCD200Report.ViewModel.Validation
{
	public class RangeValidator : ValidationRule
	{
		#region Properties

		private int _minimum;
		public int Minimum
		{
			get { return _minimum; }
			set { _minimum = value; }
		}

		private int _maximum;
		public int Maximum
		{
			get { return _maximum; }
			set { _maximum = value; }
		}
		#endregion

		#region Overrides of ValidationRule

		public override ValidationResult Validate( object value, CultureInfo cultureInfo )
		{
			if (value == null || value == "")
			{
				return ValidationResult.ValidResult;
			}
			float v;
			if ( !float.TryParse( value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out v ) )
			{
				return new ValidationResult( false, Resource.ValidationYAllowsOnlyNumeric );
			}
			if ( v.CompareTo( Minimum ) < 0 || v.CompareTo( Maximum ) > 0 )
			{
				return new ValidationResult( false, Resource.ValidationNumberGridLines );
			}
			return ValidationResult.ValidResult;
		}

		#endregion


	}
}
