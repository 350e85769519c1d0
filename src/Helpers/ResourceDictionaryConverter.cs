/*
 * Looks up the bound value, used as a string key, in the ResourceDictionary passed as the
 * converter parameter and returns the stored resource.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ElmeZa.UI.Helpers
{
    public class ResourceDictionaryConverter : IValueConverter
    {
        /// <summary>
        /// The Binding value should be a string key name, and the parameter should be the ResourceDictionary.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var resource = parameter as ResourceDictionary;
            // UnsetValue rather than null lets the binding fall back to its FallbackValue or the
            // property default; it is returned for a missing dictionary, an empty key or a key the
            // dictionary lacks.
            if (resource == null) return DependencyProperty.UnsetValue;

            var key = value?.ToString();
            if (string.IsNullOrEmpty(key)) return DependencyProperty.UnsetValue;
            if (!resource.Contains(key)) return DependencyProperty.UnsetValue;

            return resource[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
