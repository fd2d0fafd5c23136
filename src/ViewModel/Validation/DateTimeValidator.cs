/*
 * Validates date or time text typed for a boundary. The text must parse with DateTimeFormat, lie
 * between Minimum and Maximum, and stay on the correct side of the opposite boundary, whose label
 * is looked up by index in AnnoLabelConverter. DataResource is a Freezable holding one bindable
 * object.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using MCD200Report.Resources;
using MCD200Report.ViewModel.Converters;

namespace MCD200Report.ViewModel.Validation
{
    public class DateValidator : ValidationRule
    {
        private DateTime _minimum;

        public DateTime Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }

        private DateTime _maximum;

        public DateTime Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }

        private string _linkedValue;

        public string LinkedValue
        {
            get { return _linkedValue; }
            set { _linkedValue = value; }
        }

        public ValueValidationType ValidationType { get; set; }

        /// <summary>
        /// This field is static, so setting Enabled on one validator turns validation on or off for
        /// all of them.
        /// </summary>
        private static bool _enabled = true;

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string DateTimeFormat { get; set; }

        #region Overrides of ValidationRule

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!Enabled) return ValidationResult.ValidResult;
            if (value == null || value == "")
            {
                return new ValidationResult(false, Resource.ValidationRequried);
            }
            DateTime val;
            // Parsing uses the current culture through the null provider. The error text depends
            // on whether the format has a date part, detected by a dot.
            if (!DateTime.TryParseExact(value.ToString(), DateTimeFormat, null, DateTimeStyles.None, out val))
            {
                var res = DateTimeFormat.Contains(".") ? Resource.ValidationDateTimeFormatFull : Resource.ValidationDateTimeFormatShort;
                return new ValidationResult(false, res);
            }

            // Time-only input is placed on Minimum's date, so Minimum's day decides the
            // comparison.
            if (!DateTimeFormat.Contains("."))
                val = new DateTime(Minimum.Year, Minimum.Month, Minimum.Day, val.Hour, val.Minute, val.Second);
            
            // Both limits are inclusive.
            if ( val.CompareTo( Minimum ) < 0 || val.CompareTo( Maximum ) > 0 )
            {
                return new ValidationResult(false, Resource.ValidationDateValueOutOfRange);
            }

	        DateTime valConvert;
            // LinkedValue is the index of the opposite boundary among the formatted x labels. It
            // must be an integer within that list, or the parse or lookup throws. If the format
            // cannot read that label, the value passes.
            if (!DateTime.TryParseExact(AnnoLabelConverter.XValuesFormated[Int32.Parse(LinkedValue)], DateTimeFormat, null, DateTimeStyles.None, out valConvert))
            {
                return ValidationResult.ValidResult;
            }
            if (!DateTimeFormat.Contains("."))
            {
                valConvert = new DateTime(Minimum.Year, Minimum.Month, Minimum.Day, valConvert.Hour, valConvert.Minute, valConvert.Second);
            }
            
            // A Max boundary may not come before the linked one, and a Min boundary may not come
            // after it; equal times pass. With Min type and linked 12:00:10, 12:00:05 passes and
            // 12:00:15 fails.
            if (ValidationType == ValueValidationType.Max && val.CompareTo(valConvert) < 0)
            {
                return new ValidationResult(false, Resource.ValidationDateMustBeAboveLowerBoundary);
            }
            if (ValidationType == ValueValidationType.Min && val.CompareTo(valConvert) > 0)
            {
                return new ValidationResult(false, Resource.ValidationDateMustBeBelowUpperBoundary);
            }
            
            return ValidationResult.ValidResult;
        }

        #endregion
    }

	public class DataResource : Freezable
	{
		#region Overrides of Freezable

		/// <summary>
		/// Activator creates the same runtime type, so derived resources clone as themselves; this
		/// needs a public parameterless constructor.
		/// </summary>
		protected override Freezable CreateInstanceCore() { return (Freezable)Activator.CreateInstance( GetType() ); }

		protected sealed override void CloneCore( Freezable sourceFreezable ) { base.CloneCore( sourceFreezable ); }

		#endregion

		#region Constructors

		public DataResource() { }

		#endregion

		#region Instance Fields

		/// <summary>
		/// Holds any object for bindings to read through the resource.
		/// </summary>
		public static readonly DependencyProperty BindingTargetProperty =
			DependencyProperty.Register( "BindingTarget", typeof( Object ), typeof( DataResource ), new UIPropertyMetadata( null ) );

		#endregion

		#region Instance Properties

		public Object BindingTarget
		{
			get { return GetValue( BindingTargetProperty ); }
			set { SetValue( BindingTargetProperty, value ); }
		}

		#endregion
	}
}
