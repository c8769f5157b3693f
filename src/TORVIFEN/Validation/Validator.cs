/*
 * Keeps a typed value and its text form in step for binding, checks the value against rules and
 * publishes IsValid, IsNotValid and ErrorMessage. Editing the text parses it into the value
 * without raising Value's notification. Rules run in the order added, and the first failure
 * supplies the message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace TORVIFEN.Validation
{
    public class Validator<T> : ObservableObject
    {
        private readonly List<IValidationRule<T>> _rules = new List<IValidationRule<T>>();

        private T _value;
        public T Value
        {
            get => _value;
            set
            {
                SetProperty(ref _value, value);
                // Assigning the text runs ParseAndValidate through the BindableValue setter, so a
                // typed assignment is validated there and again on the next line.
                BindableValue = value?.ToString();
                Validate();
            }
        }

        private string _bindableValue;
        public string BindableValue
        {
            get => _bindableValue;
            set
            {
                if (_bindableValue != value)
                {
                    SetProperty(ref _bindableValue, value);
                    ParseAndValidate();
                }
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        private bool _isValid;
        public bool IsValid
        {
            get => _isValid;
            private set
            {
                SetProperty(ref _isValid, value);
                OnPropertyChanged(nameof(IsNotValid));
            }
        }

        private bool _isUpdating; 
        public bool IsNotValid => !IsValid;

        public void AddRule(IValidationRule<T> rule) => _rules.Add(rule);

        private void ParseAndValidate()
        {
            try
            {
                // Empty text fails before any rule runs and gets a fixed message instead of a
                // rule's message.
                if (string.IsNullOrEmpty(BindableValue))
                {
                    IsValid = false;
                    ErrorMessage = "Поле не может быть пустым";
                    return;
                }


                // Convert.ChangeType uses the current culture, so whether "1,5" or "1.5" parses as
                // a double depends on locale; text that fails to parse lands in the catch and
                // leaves the previous value.
                var parsedValue = (T)Convert.ChangeType(BindableValue, typeof(T));
               
                _value = parsedValue;
                Validate();
            }
            catch
            {
                IsValid = false;
                ErrorMessage = "Некорректное значение";
            }
        }

        public void Validate()
        {
            // With no rules the value is always valid.
            foreach (var rule in _rules)
            {
                if (!rule.Validate(Value))
                {
                    IsValid = false;
                    ErrorMessage = rule.ErrorMessage;
                    return;
                }
            }

            IsValid = true;
            ErrorMessage = string.Empty;
        }
    }
}
