/*
 * Checks a required y bound against the opposite bound, which is given as text in LinkedValue;
 * both are parsed as invariant-culture floats.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using MCD200Report.Resources;

namespace MCD200Report.ViewModel.Validation
{
	public class YValidator : ValidationRule
	{
		#region Properties

		private string _linkedValue;
		public string LinkedValue
		{
			get { return _linkedValue; }
			set { _linkedValue = value; }
		}

		public ValueValidationType ValidationType { get; set; }
		#endregion

		#region Overrides of ValidationRule

		public override ValidationResult Validate( object value, CultureInfo cultureInfo )
		{
			if (value == null || value == "")
			{
				return new ValidationResult(false, Resource.ValidationRequried);
			}
			float v;
			if (!float.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
			{
				return new ValidationResult(false, Resource.ValidationYAllowsOnlyNumeric);
			}
			float lv;
			// An empty or non-numeric linked value skips the comparison, and the input passes.
			if (!float.TryParse(LinkedValue, NumberStyles.Float, CultureInfo.InvariantCulture, out lv))
			{
				return ValidationResult.ValidResult;
			}

			// A Max bound below the linked value fails, as does a Min bound above it; equal values
			// pass. With linked "5", a Max of "4.9" fails and "5" passes.
			if (ValidationType == ValueValidationType.Max && v.CompareTo(lv) < 0 ) { return new ValidationResult(false, Resource.ValidationYMustBeAboveLowerBoundary); } 
			if (ValidationType == ValueValidationType.Min && v.CompareTo(lv) > 0 ) { return new ValidationResult(false, Resource.ValidationYMustBeBelowUpperBoundary); }

			return ValidationResult.ValidResult;
		}

		#endregion
	}
}
