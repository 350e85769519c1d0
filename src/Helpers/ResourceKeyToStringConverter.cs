using System;
using System.Windows;
using System.Windows.Data;

namespace ElmeZa.UI.Helpers
{
    /// <summary>
    /// Resolves a string key to an application resource value.
    /// Returns the original key if the resource is not found.
    /// </summary>
    public class ResourceKeyToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string key)
            {
                // Looks up through application resources only; a value that is not a string passes
                // through unchanged.
                var resource = Application.Current.TryFindResource(key);
                return resource ?? key;
            }
            return value;
        }

        /// <summary>
        /// One-way only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
