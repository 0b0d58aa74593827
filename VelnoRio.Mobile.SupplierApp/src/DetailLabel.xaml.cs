/*
 * Row view with two texts. The change callbacks copy LeftText and RightText straight into the
 * leftLabel and rightLabel elements built from its XAML, so setting either property in code or by
 * binding updates the shown text at once.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public partial class DetailLabel : ContentView
    {
        /// <summary>
        /// The callback fires only when the new value differs from the old one. The empty default
        /// is therefore never pushed, and the label keeps its XAML text until a different string
        /// arrives.
        /// </summary>
        public static readonly BindableProperty LeftTextProperty = BindableProperty.Create(nameof(LeftText), typeof(string), typeof(DetailLabel), string.Empty, BindingMode.TwoWay, propertyChanged: (b, oldValue, newValue) => ((DetailLabel)b).leftLabel.Text = (string)newValue);
        public static readonly BindableProperty RightTextProperty = BindableProperty.Create(nameof(RightText), typeof(string), typeof(DetailLabel), string.Empty, BindingMode.TwoWay, propertyChanged: (b, oldValue, newValue) => ((DetailLabel)b).rightLabel.Text = (string)newValue);

        public DetailLabel()
        {
            // This must run first, because the change callbacks write to leftLabel and rightLabel,
            // which are assigned here.
            InitializeComponent();
        }

        public string LeftText
        {
            get
            {
                return (string)GetValue(LeftTextProperty);
            }
            set
            {
                SetValue(LeftTextProperty, value);
            }
        }

        public string RightText
        {
            get
            {
                return (string)GetValue(RightTextProperty);
            }
            set
            {
                SetValue(RightTextProperty, value);
            }
        }


    }
}
