using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Linq;

namespace GalteLio.Converter
{
    /// <summary>
    /// This converter enables multiple converters on a single source.
    /// The converters are applied in order, each one receiving the result of the previous one.
    /// </summary>
    public class ValueConverterGroup : List<IValueConverter>, IValueConverter  
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Aggregate seeds with the source value, so an empty group returns the value
            // unchanged. Every converter gets the same targetType, parameter and culture, not a
            // per-step type.
            return this.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
