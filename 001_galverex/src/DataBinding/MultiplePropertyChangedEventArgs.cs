using System.Collections.Generic;
using System.ComponentModel;

namespace galverex.DataBinding
{
    /// <summary>
    /// One PropertyChanged for several properties; PropertyName is "" (never null, as handlers key on it).
    /// </summary>
    public class MultiplePropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public MultiplePropertyChangedEventArgs(List<string> propertyNames) : base(string.Empty)
        {
            PropertyNames = propertyNames;
        }

        public List<string> PropertyNames { get; }
    }
}
