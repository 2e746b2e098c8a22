/*
 * Calls Convert directly to pin down how the app's two value converters treat their parameter text
 * and odd input.
 */
using System;
using System.Globalization;
using LineMinderPhoneApp;
using LineMinderPhoneApp.ViewModels;
using Xunit;

namespace LineMinderPhoneApp.Tests
{
    public class ConverterTests
    {
        [Fact]
        public void DefaultBooleanConverterInvertsOnTrueAndFallsBackToFalse()
        {
            var converter = new DefaultBooleanConverter();
            // The value is inverted only when the parameter is the text "True".
            Assert.Equal(false, converter.Convert(true, typeof(bool), "True", CultureInfo.InvariantCulture));
            Assert.Equal(true, converter.Convert(false, typeof(bool), "True", CultureInfo.InvariantCulture));
            // With a null parameter the value passes through unchanged.
            Assert.Equal(true, converter.Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
            // A value that is not a bool gives false, even the string "true".
            Assert.Equal(false, converter.Convert("true", typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(false, converter.Convert(true, typeof(bool), "yes", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void DoubleToIntConverterScalesByTheParameterAndRejectsBadText()
        {
            var converter = new DoubleToIntConverter();
            // 0.456 × 100 = 45.6, which comes out as 46, rounded rather than cut down to 45.
            Assert.Equal(46, converter.Convert(0.456, typeof(string), "100", CultureInfo.InvariantCulture));
            // A parameter that is not a number throws instead of falling back.
            Assert.Throws<FormatException>(() => converter.Convert(0.5, typeof(string), "percent", CultureInfo.InvariantCulture));
        }
    }
}
