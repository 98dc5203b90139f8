using System.ComponentModel;

namespace WelraTra.WpfHelper
{
    /// <summary>
    /// A property change that carries the old and the new value of the property.
    /// </summary>
    public class PropertyChangedEventArgsWithValues : PropertyChangedEventArgs
    {
        /// <summary>
        /// Either value may be null. The constructor is the only place shown that assigns them.
        /// </summary>
        public PropertyChangedEventArgsWithValues(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
