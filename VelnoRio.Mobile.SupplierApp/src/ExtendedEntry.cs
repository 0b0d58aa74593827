/*
 * Entry with a bindable HideBorder flag that is false by default. The class stores the flag but
 * does not act on it itself.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class ExtendedEntry : Entry
    {
        public static readonly BindableProperty HideBorderProperty = BindableProperty.Create(nameof(HideBorder), typeof(bool), typeof(ExtendedButton), false, BindingMode.TwoWay, null, null);


        public bool HideBorder
        {
            get
            {
                // The unboxing cast relies on the property's bool type and false default, so the
                // stored value is never null.
                return (bool)GetValue(HideBorderProperty);

            }
            set
            {
                SetValue(HideBorderProperty, value);
            }
        }

        public ExtendedEntry()
        {
        }
    }
}
