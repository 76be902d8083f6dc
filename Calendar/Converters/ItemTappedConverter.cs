/*
 * Gives the item that a list tap carried, so that a binding receives the item instead of the tap's
 * event args.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Calendar.Converters
{
    /// <summary>
    /// Turns a list's ItemTapped args into the tapped item.
    /// </summary>
    public class ItemTappedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not ItemTappedEventArgs, null included, converts to null instead of
            // throwing.
            return (value as ItemTappedEventArgs)?.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion only runs one way; converting back throws.
            throw new NotImplementedException();
        }
    }
}
