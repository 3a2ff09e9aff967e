using System;
// ReSharper disable CheckNamespace because of better understandable namepsaces for the rest of the code

namespace Machinations.Annotations
{
    /// <summary>
    /// Indicates that the marked method raises INotifyPropertyChanged.PropertyChanged for the
    /// property whose name it is given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute() { }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
