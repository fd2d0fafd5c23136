/*
 * WPF validation rule for numeric input that can also check the value against a linked boundary.
 * Empty input is accepted, and any other text must parse as an invariant-culture double. If
 * LinkedValue also parses, a Max value must be above it and a Min value below it.
 */
using System.Globalization;
using System.Windows.Controls;
using MCD200Report.Resources;

namespace MCD200Report.ViewModel.Validation
{
    public class ValueValidator : ValidationRule
    {
        private double _minimum;
        private double _maximum;
        /// <summary>
        /// Static, so setting Enabled on any instance turns validation on or off for every
        /// ValueValidator at once.
        /// </summary>
        private static bool _enabled = true;
        private string _type;
        private string _linkedValue;
        public double Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;
            }
        }
        public double Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;
            }
        }
        public string LinkedValue
        {
            get
            {
                return _linkedValue;
            }
            set
            {
                _linkedValue = value;
            }
        }
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        public ValueValidationType ValidationType { get; set; }
        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
            }
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!Enabled)
            {
                return ValidationResult.ValidResult;
            }
            // Null input, or the empty string compared by reference, counts as valid.
            if (value == null || value == (object)"")
            {
                return ValidationResult.ValidResult;
            }
            double number;
            // The invariant culture means "1.5" parses but "1,5" does not. NumberStyles.Float also
            // accepts exponent forms such as "1e3".
            if (!double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return new ValidationResult(false, Resource.ValidationWrongType);
            }
            double linkedValue;
            // A null or unparsable LinkedValue skips the boundary check entirely. With
            // ValidationType Max and LinkedValue "10", input 10 fails and 10.5 passes; with Min,
            // 10 fails and 9.9 passes.
            if (double.TryParse(LinkedValue, NumberStyles.Float, CultureInfo.InvariantCulture, out linkedValue))
            {
                if (ValidationType == ValueValidationType.Max && number <= linkedValue)
                {
                    return new ValidationResult(false, Resource.ValidationValueMustBeAboveLowerBoundary);
                }
                if (ValidationType == ValueValidationType.Min && number >= linkedValue)
                {
                    return new ValidationResult(false, Resource.ValidationValueMustBeBelowUpperBoundary);
                }
            }
            return ValidationResult.ValidResult;
        }
    }
}
