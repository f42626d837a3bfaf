/*
 * Converts between text and int for property editing, with bounds MinValue and MaxValue.
 * Non-numeric input falls back to a value looked up from the context by property name. Output is
 * clamped to the bounds only when this.FillAvailableValues(context) returns true.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Peldatro.TypeConverters
{
    public class AvailableInt32Converter : Int32Converter, IRangeAvailableConverter<int>
    {
        #region IRangeAvailableConverter<int>
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        #endregion

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var convertValue = 0;

            if(!int.TryParse(value.ToString(), out convertValue))
            {
                try
                {
                    // Any failure in the lookup or in Convert.ToInt32, including a null context,
                    // reaches the catch and passes the original value to the base converter.
                    var length = context.GetValueByInfo(context.PropertyDescriptor.Name);
                    convertValue = Convert.ToInt32(length);
                }
                catch
                {
                    return base.ConvertFrom(context, culture, value);
                }
            }

            // The int goes back to the base parser as a string, so "42" yields 42, and unparsable
            // "abc" whose looked-up value is 7 yields 7.
            return base.ConvertFrom(context, culture, convertValue.ToString());
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {

            // Only boxed ints are clamped, so with bounds 0 to 10, 15 becomes 10 and -3 becomes 0.
            // The lower bound is tested first, so if MinValue exceeds MaxValue, a low value
            // returns MinValue.
            if (this.FillAvailableValues(context) && value.GetType() == typeof(int))
            {
                if((int)value < MinValue) {
                    return base.ConvertTo(context, culture, MinValue, destinationType);
                }

                if((int)value > MaxValue)
                {
                    return base.ConvertTo(context, culture, MaxValue, destinationType);
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
