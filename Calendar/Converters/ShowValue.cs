using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Calendar.Converters
{
    /// <summary>
    /// The time of the prayer that the parameter names, from a day's Falje.
    /// </summary>
    public class ShowValue : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IDictionary<string, string>)?.FirstOrDefault(s => s.Key == parameter as string).Value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
