/*
 * Carries the push notification type, if any, into the logged-in message; it is null when none is
 * known.
 */
namespace VelnoRio.Mobile.SupplierApp.Services
{
    public class LoggedInMessageArgs
    {
        public LoggedInMessageArgs(PushNotificationType? startupPushNotificationType)
        {
            StartupPushNotificationType = startupPushNotificationType;
        }

        public PushNotificationType? StartupPushNotificationType { get; }
    }
}
