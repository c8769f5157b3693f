/*
 * Checks that Validator<int> with a 1–247 range rule parses bound text and gives each case its
 * validity and message.
 */
using TORVIFEN.Validation;
using Xunit;

namespace TORVIFEN.Tests;

public class ValidatorTests
{
    [Theory]
    [InlineData("247", true, "")]
    [InlineData("0", false, "1 - 247")]
    [InlineData("", false, "Поле не может быть пустым")]
    [InlineData("12a", false, "Некорректное значение")]
    public void AddressText_GivesItsMessage(string text, bool isValid, string message)
    {
        var validator = new Validator<int>();
        validator.AddRule(new RangeValidationRule(1, 247));
        // A valid starting value, so each case's result comes from the text alone.
        validator.Value = 5;

        validator.BindableValue = text;

        Assert.Equal((isValid, !isValid, message), (validator.IsValid, validator.IsNotValid, validator.ErrorMessage));
    }
}
