/*
 * Turns a bound double into an int, scaled by an optional converter parameter and rounded.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LineMinderPhoneApp.ViewModels
{
    public class DoubleToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Value must be a boxed double or the cast throws; 0.374 with parameter "100" gives
            // 37, and halves round to even, so 2.5 becomes 2.
            return (int)Math.Round((double)value * GetParameter(parameter));
        }

        /// <summary>
        /// Null or any other parameter type yields a factor of 1.
        /// </summary>
        private double GetParameter(object parameter)
        {
            if (parameter is double)
                return (double)parameter;

            if (parameter is int)
                return (int)parameter;

            // Parsed with the invariant culture, as XAML writes it ("0.5") whatever the device
            // locale; bad text throws FormatException.
            if (parameter is string)
                return Double.Parse((string)parameter, CultureInfo.InvariantCulture);

            // Default
            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Bindings using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}
