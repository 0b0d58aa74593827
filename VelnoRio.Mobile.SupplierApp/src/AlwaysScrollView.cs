using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    /// <summary>
    /// A scroll view that a platform renderer lets scroll even when its content fits.
    /// </summary>
    public class AlwaysScrollView : ScrollView
    {
    }
}
