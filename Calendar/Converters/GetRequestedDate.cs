using System;
using System.Globalization;
using Xamarin.Forms;

namespace Calendar.Converters
{
    /// <summary>
    /// The shown date moved by the parameter's number of days, for GetRequestedDateCommand.
    /// </summary>
    public class GetRequestedDate : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A page model that shows no day yet has a default date, with no day before it.
            return value is DateTime date && date != default(DateTime) ? date.AddDays(System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture)) : (object)null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
