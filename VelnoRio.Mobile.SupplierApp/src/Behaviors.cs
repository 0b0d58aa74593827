/*
 * Two XAML behaviors. One hooks a view's event by name through reflection and forwards it to a
 * bound command; the other scrolls a list view to a bound item, both on attach and whenever the
 * item changes.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// Runs Command when the named event of the view is raised, with the event arguments passed
    /// through EventArgsConverter as parameter.
    /// </summary>
    public class EventToCommandBehavior : BindableBehavior<View>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName { get; set; }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public IValueConverter EventArgsConverter { get; set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // EventName must name a public event of the view's runtime type; otherwise this is
            // null and the next line throws.
            eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            // OnEvent takes (object, EventArgs), so it can be bound to handler types whose
            // arguments derive from EventArgs.
            handler = GetType().GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)).CreateDelegate(eventInfo.EventHandlerType, this);
            // The delegate is kept so the same instance can be removed on detach.
            eventInfo.AddEventHandler(bindable, handler);
        }

        protected override void OnDetachingFrom(View view)
        {
            eventInfo.RemoveEventHandler(view, handler);
            base.OnDetachingFrom(view);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // If the converter returns null, the raw arguments are passed instead; for example,
            // ItemTappedEventArgsConverter turns a tap into its item.
            var parameter = EventArgsConverter?.Convert(e, typeof(object), null, null) ?? e;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }

    /// <summary>
    /// Scrolls the list to InitialItem whenever it changes.
    /// </summary>
    public class ListViewInitialItemBehavior : BindableBehavior<ListView>
    {
        /// <summary>
        /// A change before attach finds no AssociatedObject and does nothing; OnAttachedTo then
        /// does the scroll.
        /// </summary>
        public static readonly BindableProperty InitialItemProperty = BindableProperty.Create(nameof(InitialItem), typeof(object), typeof(ListViewInitialItemBehavior), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ListViewInitialItemBehavior)bindable).ScrollToInitialItem());

        public object InitialItem
        {
            get => GetValue(InitialItemProperty);
            set => SetValue(InitialItemProperty, value);
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            ScrollToInitialItem();
        }

        private void ScrollToInitialItem()
        {
            // Scrolls without animation and puts the item at the top.
            if (AssociatedObject != null && InitialItem != null)
                AssociatedObject.ScrollTo(InitialItem, ScrollToPosition.Start, false);
        }
    }
}
