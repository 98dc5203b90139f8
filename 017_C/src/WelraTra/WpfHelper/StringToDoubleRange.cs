/*
 * Type converter that lets a DoubleRange be written as a string such as '3.232, 10.234', accepting
 * only string sources.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using WelraTra.Plots.Numerics;

namespace WelraTra.WpfHelper
{
    public class StringToDoubleRangeTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // A null value yields null rather than an exception.
            if (value == null)
                return null;
            
            if (!this.CanConvertFrom(context, value.GetType()))
                throw new FormatException(String.Format("Not possible to convert the object type {0} into a DoubleRange - use the format '3.232, 10.234'", value.GetType()));

            string valueStr = (string)value;
            try
            {
                // Text before the first comma becomes the first value and the rest the second,
                // parsed invariantly, so '1.5, 2' gives 1.5 and 2 in any locale.
                var index = valueStr.IndexOf(',');
                return new DoubleRange(double.Parse(valueStr.Substring(0, index), CultureInfo.InvariantCulture),
                                        double.Parse(valueStr.Substring(index + 1, valueStr.Length - index - 1), CultureInfo.InvariantCulture));
            }
            catch(Exception)
            {
                // A missing comma (index -1 breaks Substring) or an unparsable number both end
                // here as a FormatException.
                throw new FormatException("Not possible to convert the object type {0} into a DoubleRange - use the format '3.232, 10.234'");
            }
        }
    }
}
