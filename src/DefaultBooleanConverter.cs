/*
 * Xamarin.Forms value converter that turns a bound value into a bool. Any input that is not a bool
 * gives false, and a converter parameter that parses as true inverts the result. ConvertBack
 * passes bools through without inverting them and maps anything else to false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace LineMinderPhoneApp
{
    public class DefaultBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool retVal = false;

            try
            {
                if (value is bool)
                {
                    var val = System.Convert.ToBoolean(value);

                    // The parameter must be a string that parses as a bool. Any other parameter
                    // throws, and the catch then returns false. For example, value true with
                    // "True" gives false, and value true with "abc" also gives false.
                    if (parameter != null && bool.Parse((string)parameter))
                        val = !val;

                    if (val)
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }
                }
            }
            catch (Exception)
            {
                // this is best a default behavior
            }

            return retVal;
        }



        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            bool retVal = false;

            try
            {
                if (value is bool)
                {
                    
                    // Ignores the parameter.
                    if ((bool)value)
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }

                }
            }
            catch (Exception)
            {
                // this is best a default behavior
            }

            return retVal;
        }


    }
}
