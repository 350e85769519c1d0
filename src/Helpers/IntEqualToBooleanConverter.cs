using System;
using System.Windows.Data;

namespace ElmeZa.UI.Helpers
{
    public class IntEqualToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Convert source int value to boolean (parameter int == value source)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns false when either side is null.
            if (value == null || parameter == null)
                return false;

            // Both value and parameter must convert to int; a non-numeric string throws
            // FormatException.
            int source = System.Convert.ToInt32(value);
            int target = System.Convert.ToInt32(parameter);
            return source == target;
        }

        /// <summary>
        /// Convert boolean back to int this value when true.
        /// Do nothing when false
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only true writes the parameter back as an int; false leaves the source unchanged,
            // which suits radio-button groups.
            if (parameter == null)
                return Binding.DoNothing;
            else
                return System.Convert.ToBoolean(value) ? System.Convert.ToInt32(parameter) : Binding.DoNothing;
        }
    }
}
