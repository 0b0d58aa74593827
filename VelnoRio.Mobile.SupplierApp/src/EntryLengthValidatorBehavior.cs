/*
 * Limits an Entry's text length by undoing any edit that would make the text longer than
 * MaxLength.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        public int MaxLength { get; set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Null text compares as false, so it is kept. With MaxLength 5, typing a sixth
            // character restores the previous five. With the default of 0, any non-empty text is
            // undone.
            if (entry.Text?.Length > MaxLength)
            {
                // Detaches while restoring the text, so the assignment does not re-enter this
                // handler.
                entry.TextChanged -= OnEntryTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += OnEntryTextChanged;
            }
        }
    }
}
