/*
 * Validation rule for bindings that fails with the required-field message when the value is null,
 * empty or only whitespace after ToString.
 */
using System.Globalization;
using System.Windows.Controls;
using Ixdalin.MapView.Core.Desktop.Properties;

namespace Ixdalin.MapView.Core.Desktop.Common.Validations
{
    public class NotEmptyValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return !string.IsNullOrWhiteSpace((value ?? "").ToString()) ? ValidationResult.ValidResult : new ValidationResult(false, Resources.MsgFieldIsRequired);
        }
    }
}
