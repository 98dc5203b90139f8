using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace WpfTools.Binding
{
    /// <summary>
    /// Binding converter from a Boolean to one of two values of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">type of the binding target</typeparam>
    public class BooleanConverter<T> : IValueConverter
    {
        private readonly T trueValue;
        private readonly T falseValue;

        /// <summary>
        /// Creates the converter.
        /// </summary>
        /// <param name="trueValue">value for true</param>
        /// <param name="falseValue">value for false (and for anything that is not a Boolean)</param>
        public BooleanConverter(T trueValue, T falseValue)
        {
            this.trueValue = trueValue;
            this.falseValue = falseValue;
        }

        /// <summary>
        /// Gives the value for true if <paramref name="value"/> is true, else the value for false.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool && (bool)value ? trueValue : falseValue;
        }

        /// <summary>
        /// Gives true if <paramref name="value"/> is the value for true.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T && EqualityComparer<T>.Default.Equals((T)value, trueValue);
        }
    }
}
