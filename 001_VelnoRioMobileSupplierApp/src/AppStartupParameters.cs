namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// Carries start-up data from the platform. The push notification type may be null.
    /// </summary>
    public class AppStartupParameters
    {
        public AppStartupParameters(PushNotificationType? pushNotificationType)
        {
            PushNotifiationType = pushNotificationType;
        }

        public PushNotificationType? PushNotifiationType { get; private set; }
    }
}
