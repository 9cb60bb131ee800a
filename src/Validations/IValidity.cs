/*
 * Declares a settable IsValid flag for objects that track validity.
 */
namespace GarroVia.Core.Validations
{
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
