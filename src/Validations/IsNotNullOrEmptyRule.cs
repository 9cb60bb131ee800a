/*
 * Validation rule that fails on null and on any value that is not a string with at least one
 * non-blank character, so non-string values always fail.
 */
namespace GarroVia.Core.Validations
{
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            if (value == null)
                return false;

            var str = value as string;
            return !string.IsNullOrWhiteSpace(str);
        }
    }
}
