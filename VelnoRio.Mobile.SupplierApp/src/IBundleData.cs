/*
 * Exposes an app version name and a version code, both as strings.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public interface IBundleData
    {
        string GetVersionName();
        string GetVersionCode();
    }
}
