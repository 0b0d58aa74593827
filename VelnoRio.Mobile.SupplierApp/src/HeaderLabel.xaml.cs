/*
 * Header row view that exposes left and right texts, an image, and a command with a parameter for
 * its right button, all as bindable properties. Unlike DetailLabel, none of them has a change
 * callback, so this code-behind never copies values into child views; they stay in the bindable
 * store for whatever binds to this view. Every property binds TwoWay by default.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public partial class HeaderLabel : ContentView
    {
        public static readonly BindableProperty LeftTextProperty = BindableProperty.Create(nameof(LeftText), typeof(string), typeof(HeaderLabel), string.Empty, BindingMode.TwoWay);
        /// <summary>
        /// The command and its parameter are separate properties, so either can be set first. Both
        /// default to null, so there is no command until one is set or bound.
        /// </summary>
        public static readonly BindableProperty RightButtonCommandParameterProperty = BindableProperty.Create(nameof(RightButtonCommandParameter), typeof(object), typeof(HeaderLabel), null, BindingMode.TwoWay);
        public static readonly BindableProperty RightButtonCommandProperty = BindableProperty.Create(nameof(RightButtonCommand), typeof(ICommand), typeof(HeaderLabel), null, BindingMode.TwoWay);
        public static readonly BindableProperty RightButtonImageProperty = BindableProperty.Create(nameof(RightButtonImage), typeof(ImageSource), typeof(HeaderLabel), null, BindingMode.TwoWay);
        public static readonly BindableProperty RightTextProperty = BindableProperty.Create(nameof(RightText), typeof(string), typeof(HeaderLabel), string.Empty, BindingMode.TwoWay);
        /// <summary>
        /// Unlike the text properties, which start as string.Empty, this one has a non-empty
        /// default, so reading it before any set returns "Location".
        /// </summary>
        public static readonly BindableProperty ImageBindingIdProperty = BindableProperty.Create(nameof(ImageBindingId), typeof(string), typeof(HeaderLabel), "Location", BindingMode.TwoWay);

        public HeaderLabel()
        {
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

        public object RightButtonCommandParameter
        {
            get
            {
                // The value is returned as a plain object with no cast, so any value can travel to
                // the command.
                return GetValue(RightButtonCommandParameterProperty);
            }
            set
            {
                SetValue(RightButtonCommandParameterProperty, value);
            }
        }

        public ICommand RightButtonCommand
        {
            get
            {
                return (ICommand)GetValue(RightButtonCommandProperty);
            }
            set
            {
                SetValue(RightButtonCommandProperty, value);
            }
        }

        public ImageSource RightButtonImage
        {
            get
            {
                return (ImageSource)GetValue(RightButtonImageProperty);
            }
            set
            {
                SetValue(RightButtonImageProperty, value);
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

        public string ImageBindingId
        {
            get
            {
                return (string)GetValue(ImageBindingIdProperty);
            }
            set
            {
                SetValue(ImageBindingIdProperty, value);
            }
        }
    }
}
