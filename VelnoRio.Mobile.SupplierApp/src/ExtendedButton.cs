/*
 * Button that carries two extra bindable colors for its disabled state, defaulting to a white
 * background and gray text. The class only stores these colors, and nothing in it reads them when
 * IsEnabled changes.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class ExtendedButton : Button
    {

        /// <summary>
        /// Both properties bind TwoWay by default, so a binding with no explicit mode also writes
        /// changes back to its source.
        /// </summary>
        public static readonly BindableProperty DisabledBackgroundColorProperty = BindableProperty.Create(nameof(DisabledBackgroundColor), typeof(Color), typeof(ExtendedButton), Color.White, BindingMode.TwoWay, null, null);
        public static readonly BindableProperty DisabledTextColorProperty = BindableProperty.Create(nameof(DisabledTextColor), typeof(Color), typeof(ExtendedButton), Color.Gray, BindingMode.TwoWay, null, null);

        public ExtendedButton()
        {
        }

        public Color DisabledBackgroundColor
        {
            get
            {
                return (Color)GetValue(DisabledBackgroundColorProperty);

            }
            set
            {
                SetValue(DisabledBackgroundColorProperty, value);
            }
        }

        public Color DisabledTextColor
        {
            get
            {
                return (Color)GetValue(DisabledTextColorProperty);

            }
            set
            {
                SetValue(DisabledTextColorProperty, value);
            }
        }
    }
}
