using System.Text.RegularExpressions;

namespace GarroVia.Core.Validations
{
    public class IsValidEmailRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value) => value is string str && Regex.IsMatch(str, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
