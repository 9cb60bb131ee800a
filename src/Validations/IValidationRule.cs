/*
 * Declares a rule that checks a T value and carries its message.
 */
namespace GarroVia.Core.Validations
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
