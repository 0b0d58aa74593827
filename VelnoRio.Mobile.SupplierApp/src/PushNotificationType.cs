/*
 * Two push notification kinds, implicitly numbered: TasksChanged is 0 and TasksCommitted is 1.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public enum PushNotificationType
    {
        TasksChanged,
        TasksCommitted,
    }
}
