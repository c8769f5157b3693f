/*
 * Accepts doubles from Min to Max inclusive; the error message is just the range, e.g. "0.001 -
 * 1000".
 */
namespace TORVIFEN.Validation
{
    public class RangeDoubleValidationRule : IValidationRule<double>
    {
        public double Min { get; }
        public double Max { get; }

        public RangeDoubleValidationRule(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public bool Validate(double value) => value >= Min && value <= Max;
        public string ErrorMessage => $"{Min} - {Max}";
    }
}
