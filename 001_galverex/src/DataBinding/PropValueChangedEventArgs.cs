using System.ComponentModel;

namespace galverex.DataBinding
{
    /// <summary>
    /// PropertyChanged data that also carries the old and the new value.
    /// </summary>
    public class PropValueChangedEventArgs : PropertyChangedEventArgs
    {
        public PropValueChangedEventArgs(string propertyName, object oldValue, object newValue) : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
