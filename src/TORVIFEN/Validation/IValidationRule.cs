/*
 * A generic check on a value, paired with its error message text.
 */
namespace TORVIFEN.Validation;

public interface IValidationRule<T>
{
    bool Validate(T value);
    string ErrorMessage { get; }
}
