/*
 * Holds one value and raises PropertyChanged for "Value" only when a set really changes it.
 */
using System.ComponentModel;

namespace galverex.DataBinding
{
    public class BindableValue<T> : INotifyPropertyChanged
    {
        private T _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public BindableValue()
        {

        }
        public BindableValue(T value)
        {
            this._value = value;
        }

        /// <summary>
        /// Uses object.Equals, so a type's Equals override decides equality and two nulls count as
        /// equal.
        /// </summary>
        private static bool CompareValues(T storage, T value)
        {
            return Equals(storage, value);
        }

        public T Value
        {
            get => this._value;
            set
            {
                // Setting 5 over 5 stores nothing and notifies no listener.
                if (!CompareValues(this._value, value))
                {
                    this._value = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                }
            }
        }

        /// <summary>
        /// A null wrapper throws NullReferenceException here.
        /// </summary>
        public static implicit operator T(BindableValue<T> v)
        {
            return v.Value;
        }
    }
}
