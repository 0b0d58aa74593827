/*
 * A scroll view that drives a bound ParallaxView from its scroll position. Scrolling down shifts
 * the view down by 0.4 of the scroll. Pulling past the top stretches it from its remembered
 * height.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class ParallaxScrollView : AlwaysScrollView
    {
        public static readonly BindableProperty ParallaxViewProperty =
            BindableProperty.Create("ParallaxView", typeof(View), typeof(ParallaxScrollView), null, BindingMode.OneWay);

        private double height;

        public ParallaxScrollView()
        {
            Scrolled += Parallax;
        }

        public View ParallaxView
        {
            get { return (View)GetValue(ParallaxViewProperty); }
            set { SetValue(ParallaxViewProperty, value); }
        }

        private void Parallax(object sender, ScrolledEventArgs e)
        {
            var view = ParallaxView;
            if (view == null)
            {
                return;
            }

            // The height is captured once, when it is first positive, and then kept, so stretching
            // is always measured against the unstretched size.
            if (height <= 0d)
            {
                height = view.Height;
            }

            var offset = ScrollY * 0.4;
            if (offset >= 0d)
            {
                view.Scale = 1d;
                view.TranslationY = offset;
                return;
            }

            // Example: height 200 and ScrollY -50 give 250, so Scale is 1.25 and TranslationY is
            // -25.
            var stretchedHeight = height + ScrollY * -1d;
            view.Scale = stretchedHeight / height;
            view.TranslationY = ScrollY / 2d;
        }
    }
}
