/*
 * A content view with a bindable float CornerRadius, one-way, defaulting to 5, stored through the
 * bindable-property system.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class RoundedCornersView : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create("CornerRadius", typeof(float), typeof(ContentView), 5f, BindingMode.OneWay);

        public RoundedCornersView() { }

        public float CornerRadius
        {
            get { return (float)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
