using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// {local:Localize Key}: the text of a resource key in the app's culture.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class LocalizeExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider) => Resources.ResourceManager.GetString(Text, Resources.Culture);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public abstract class OneWayConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Resource key to its text.
    /// </summary>
    public class LocalizeConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value == null ? null : Resources.ResourceManager.GetString(value.ToString(), Resources.Culture);
    }

    public class ItemTappedEventArgsConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as ItemTappedEventArgs)?.Item;
    }

    public class StringIsNotNullOrEmptyConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
    }

    /// <summary>
    /// Formats a date with the format given as parameter and capitalises the first letter.
    /// </summary>
    public class CapitalizeStringFormatConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (value as IFormattable)?.ToString(parameter as string, Resources.Culture) ?? value?.ToString();
            return string.IsNullOrEmpty(text) ? text : char.ToUpper(text[0], Resources.Culture ?? culture) + text.Substring(1);
        }
    }

    /// <summary>
    /// True while a group still holds a task that is neither done nor rejected.
    /// </summary>
    public class TasksDoneConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value as IEnumerable)?.OfType<TaskViewModel>().Any(t => t.TaskStatus != TaskStatus.Done && t.TaskStatus != TaskStatus.Rejected) == true;
    }

    public class EventTaskTypeColorConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            "AdhocEvent".Equals(value as string, StringComparison.CurrentCultureIgnoreCase) ? Color.OrangeRed : Color.Default;
    }

    public class SwitchConverterCase
    {
        public string When { get; set; }

        public object Then { get; set; }
    }

    /// <summary>
    /// Picks the case whose When equals the value's text, else Default. Texts are converted to the
    /// target type, e.g. "true" to bool or "Gray" to Color.
    /// </summary>
    public class SwitchConverter : OneWayConverter
    {
        public object Default { get; set; }

        public IList<SwitchConverterCase> Cases { get; } = new List<SwitchConverterCase>();

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = Cases.FirstOrDefault(c => c.When == value?.ToString())?.Then ?? Default;
            if (!(result is string text) || targetType == typeof(string) || targetType == typeof(object))
                return result;
            return targetType == typeof(Color)
                ? new ColorTypeConverter().ConvertFromInvariantString(text)
                : System.Convert.ChangeType(text, targetType, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A map location to the position of its pin.
    /// </summary>
    public class MapLocationPositionConverter : OneWayConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is IMapLocationViewModel location ? new Position(location.Latitude, location.Longitude) : default(Position);
    }
}
