/*
 * Binding converter that turns a TaskDetailsViewModel into "length day-word / persons person-word"
 * booking text. It uses the singular resource only for a count of exactly 1. Any other value
 * passes through unchanged, and converting back throws.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using System;
    using System.Globalization;

    using Xamarin.Forms;

    public class TaskBookingInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var taskViewModel = value as TaskDetailsViewModel;
            if (taskViewModel == null)
            {
                return value;
            }

            var personsText = taskViewModel.BookingPersons == 1 ? Resources.BookingPersonText : Resources.BookingPersonsText;
            var dayText = taskViewModel.BookingLength == 1 ? Resources.BookingDayText : Resources.BookingLengthText;
            // Example: length 3 and 1 person give "3 " + BookingLengthText + " / 1 " +
            // BookingPersonText.
            return $"{taskViewModel.BookingLength} {dayText} / {taskViewModel.BookingPersons} {personsText}"; // "Length / Persons"
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
