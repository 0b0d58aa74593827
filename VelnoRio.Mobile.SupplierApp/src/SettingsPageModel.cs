/*
 * Page model with no members beyond FreshBasePageModel.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    using FreshMvvm;

    using Xamarin.Forms;

    public class SettingsPageModel : FreshBasePageModel
    {
    }
}
