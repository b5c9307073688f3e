/*
 * WPF validation rule that requires an integer between MinValue and MaxValue, both bounds
 * included. When a check fails, it returns a localized message that names the bounds.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using DorsaTia;


namespace DorsaTia.Validation
{
    public class RangeValidationRule : ValidationRule
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }

        public RangeValidationRule() { }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int result;

            // The bounds text is built from resource strings and the current MinValue and MaxValue
            // before any parsing is done.
            var rangeRules = DorsaTia.Properties.Resources.Text_MustBeBetween + " " + this.MinValue.ToString() + " " + DorsaTia.Properties.Resources.Text_And + " " + this.MaxValue.ToString();

            // The value is turned into text first, so any object is accepted here; "3.5" or "abc"
            // fails to parse and gets the not-an-integer message.
            if (!Int32.TryParse(value.ToString(), out result))
            {
                return new ValidationResult(false, DorsaTia.Properties.Resources.Text_NotAnInteger);
            }

            // With MinValue 1 and MaxValue 10, 0 gets the too-small message, 11 gets the too-large
            // one, and both 1 and 10 pass.
            if (result < this.MinValue)
            {
                return new ValidationResult(false, DorsaTia.Properties.Resources.Text_TooSmall + ": " + rangeRules);
            }
            
            if (result > this.MaxValue)
            {
                return new ValidationResult(false, DorsaTia.Properties.Resources.Text_TooLarge + ": " + rangeRules);
            }
            
            return ValidationResult.ValidResult;
        }
    }
}
