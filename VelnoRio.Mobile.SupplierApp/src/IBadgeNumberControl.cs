/*
 * Declares one operation that sets a badge number from an integer.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public interface IBadgeNumberControl
    {
        void SetBadgeNumber(int badgeNumber);
    }
}
