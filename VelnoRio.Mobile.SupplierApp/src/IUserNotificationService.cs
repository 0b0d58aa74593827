/*
 * Shows a short message with an optional action; the duration defaults to 2000.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public interface IUserNotificationService
    {
        void Snack(string message, int duration = 2000, string actionText = null, Action<object> action = null);
    }
}
