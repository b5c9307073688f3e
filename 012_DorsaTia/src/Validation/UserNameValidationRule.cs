/*
 * WPF validation rule that treats an empty value as valid and otherwise requires a string of at
 * least eight characters.
 */
using System.Globalization;
using System.Windows.Controls;
using DorsaTia;


namespace DorsaTia.Validation
{
    public class UserNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (string.IsNullOrEmpty((string)value))
            {
                return new ValidationResult(
                  true, DorsaTia.Properties.Resources.Error_UserNameVaildation);
            }

            // The negated less-than test means a length of 8 passes and a length of 7 fails.
            return new ValidationResult(value is string && !((value as string).Length < 8), DorsaTia.Properties.Resources.Error_UserNameVaildation);
        }
    }
}
