/*
 * WPF validation rule that treats an empty value as valid and otherwise accepts only text that
 * System.Net.Mail.MailAddress can parse.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DorsaTia.Validation
{
    public class EmailValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null or empty input counts as valid, so the field is optional; the message is
            // attached even though IsValid is true.
            if (string.IsNullOrEmpty((string)value))
            {
                return new ValidationResult(
                  true, DorsaTia.Properties.Resources.Error_EmailValidation);
            }

            bool emailIsValid = false;
            if (value is string)
            {
                try
                {
                    System.Net.Mail.MailAddress address = new System.Net.Mail.MailAddress(value as string);
                    emailIsValid = true;
                }
                catch
                {
                    // Any exception from the constructor, such as the one for text with no @ sign,
                    // marks the address invalid.
                    emailIsValid = false;
                }
            }

            return new ValidationResult(emailIsValid, DorsaTia.Properties.Resources.Error_EmailValidation);
        }
    }
}
