/*
 * Rule that rejects null, empty and whitespace-only strings.
 */
namespace TORVIFEN.Validation
{
    public class NotEmptyValidationRule : IValidationRule<string>
    {
        public bool Validate(string value) => !string.IsNullOrWhiteSpace(value);
        public string ErrorMessage => "Поле не должно быть пустым.";
    }
}
