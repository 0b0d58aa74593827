/*
 * Base behavior that remembers the element it is attached to and copies that element's
 * BindingContext onto itself, at attach time and on every later change. This lets bindings on a
 * subclass resolve against the page's data.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class BindableBehavior<T> : Behavior<T> where T : BindableObject
    {
        public T AssociatedObject { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            // Copies the context only if one is already set; a later assignment arrives through
            // the event below.
            if (bindable.BindingContext != null)
                BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnDetachingFrom(T view)
        {
            // Unsubscribes so a detached element no longer pushes its context into this behavior.
            view.BindingContextChanged -= OnBindingContextChanged;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
