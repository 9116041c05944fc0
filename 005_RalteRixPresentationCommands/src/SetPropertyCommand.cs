/*
 * Writes Value into the named public property of TargetObject through reflection, after converting
 * it to that property's type; it can always execute, and it does nothing when the target, the name
 * or a writable property is missing.
 */
using System;
using System.Reflection;
using System.Windows.Input;

namespace RalteRix.Presentation.Commands
{
    public class SetPropertyCommand : ICommand
    {
        public object TargetObject { get; set; }
        public string PropertyName { get; set; }
        public object Value { get; set; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (TargetObject == null || string.IsNullOrEmpty(PropertyName)) return;

            var type = TargetObject.GetType();
            var property = type.GetProperty(PropertyName);

            if (property != null && property.CanWrite)
            {
                // A failed conversion throws out of Execute, for example a null Value for a
                // value-type property, or a Value that is not IConvertible and does not already
                // match the property type.
                object convertedValue = Convert.ChangeType(Value, property.PropertyType);
                property.SetValue(TargetObject, convertedValue);
            }
        }
    }
}
