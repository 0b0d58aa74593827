/*
 * Runs a repeating fade-out-and-in on a view while the bindable Enabled property is true. It stops
 * the fade and restores full opacity when Enabled turns false, on detach, and on every binding
 * context change.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class FadeInOutAnimationBehavior : BindableBehavior<View>
    {
        /// <summary>
        /// Defaults to false; EnabledChanged starts or stops the animation on each change.
        /// </summary>
        public static readonly BindableProperty EnabledProperty = BindableProperty.Create(nameof(Enabled), typeof(bool), typeof(FadeInOutAnimationBehavior), false, BindingMode.OneWay, null, EnabledChanged);
        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        static void ApplyAnimation(View view, bool enabled)
        {
            if (view != null)
            {
                if (enabled)
                {
                    // The value runs from 0 to 2 over 1500 ms at 16 ms steps. Opacity follows it
                    // up to 1, then falls as 2 minus it: for example 0.5 gives 0.5 and 1.5 gives
                    // 0.5. The repeat callback returns true, so the animation loops until aborted.
                    new Xamarin.Forms.Animation(v => view.Opacity = v <= 1 ? v : 2 - v, 0.0, 2.0)
                        .Commit(view, "FadeInOut", 16, 1500, null, null, () => true);
                }
                else
                {
                    // Aborts by the same name used in Commit, then resets opacity because the
                    // abort can leave it partly faded.
                    view.AbortAnimation("FadeInOut");
                    view.Opacity = 1.0;
                }
            }
        }

        static void EnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = bindable as FadeInOutAnimationBehavior;
            // Before attach AssociatedObject is null, so ApplyAnimation does nothing.
            ApplyAnimation(behavior.AssociatedObject, (bool)newValue);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // Starts at once if Enabled was already true when attached.
            ApplyAnimation(bindable, Enabled);
        }

        protected override void OnDetachingFrom(View view)
        {
            ApplyAnimation(view, false);
            base.OnDetachingFrom(view);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The base call has already copied the new context.
            AssociatedObject.Opacity = 1.0;
        }
    }
}
