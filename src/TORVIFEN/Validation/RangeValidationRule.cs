/*
 * Integer version of the range rule with inclusive bounds, so with 1 and 10 both ends pass.
 */
namespace TORVIFEN.Validation
{
    public class RangeValidationRule : IValidationRule<int>
    {
        public int Min { get; }
        public int Max { get; }

        public RangeValidationRule(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public bool Validate(int value) => value >= Min && value <= Max;
        public string ErrorMessage => $"{Min} - {Max}";
    }
}
