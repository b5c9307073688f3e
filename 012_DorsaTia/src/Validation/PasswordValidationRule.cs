/*
 * WPF validation rule that treats an empty value as valid and otherwise requires at least eight
 * characters.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DorsaTia.Validation
{
    public class PasswordValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            if (string.IsNullOrEmpty((string)value))
            {
                return new ValidationResult(
                  true, DorsaTia.Properties.Resources.Error_PasswordValidation);
            }

            bool passwordValid = false;
            if (value is string)
            {
                // Only the length is checked: a seven-character string fails and an
                // eight-character one passes, whatever characters it contains.
                passwordValid = (value as string).Length >= 8;
            }

            return new ValidationResult(passwordValid, DorsaTia.Properties.Resources.Error_PasswordValidation);
        }
    }
}
