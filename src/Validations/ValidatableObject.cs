/*
 * Wraps a bindable value together with a list of rules. Validate runs every rule against the
 * current Value, puts the messages of the rules that failed into Errors and sets IsValid when
 * there are none. Each setter raises change notification so bound views update. Setting Value does
 * not validate by itself, so callers must call Validate.
 */
using GarroVia.Core.ViewModels.Base;
using System.Collections.Generic;
using System.Linq;

namespace GarroVia.Core.Validations
{
    public class ValidatableObject<T> : ExtendedBindableObject, IValidity
    {
        private readonly List<IValidationRule<T>> _validations;
        private List<string> _errors;
        private T _value;
        private bool _isValid;

        public List<IValidationRule<T>> Validations => _validations;

        public List<string> Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }

        public ValidatableObject()
        {
            // Starts valid with empty lists, so before the first Validate the object reports
            // IsValid true and no errors.
            _isValid = true;
            _errors = new List<string>();
            _validations = new List<IValidationRule<T>>();
        }

        public bool Validate()
        {
            // Errors is replaced with a new list, which goes through the setter and notifies the
            // view; with three rules of which one fails, Errors holds that one message and IsValid
            // becomes false.
            Errors = _validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage).ToList();
            IsValid = !Errors.Any();
            return IsValid;
        }
    }
}
