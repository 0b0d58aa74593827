/*
 * Event-argument types that each carry one value, set once in the constructor.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public class PushNotificationReceivedEventArgs : EventArgs
    {
        public PushNotificationReceivedEventArgs(PushNotificationType? pushNotificationType)
        {
            PushNotificationType = pushNotificationType;
        }

        /// <summary>
        /// Null when the type is not known; the Android push receiver always passes null.
        /// </summary>
        public PushNotificationType? PushNotificationType { get; }
    }

    public class MenuItemSelectedEventArgs : EventArgs
    {
        public MenuItemSelectedEventArgs(string title)
        {
            Title = title;
        }

        /// <summary>
        /// Read as the key of the detail page to show.
        /// </summary>
        public string Title { get; }
    }
}
