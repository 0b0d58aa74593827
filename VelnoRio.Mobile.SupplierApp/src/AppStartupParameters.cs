/*
 * Carries the optional push notification type from platform startup into App.Initialize.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class AppStartupParameters
    {
        public AppStartupParameters(PushNotificationType? pushNotificationType)
        {
            PushNotificationType = pushNotificationType;
        }

        public PushNotificationType? PushNotificationType { get; private set; }
    }
}
