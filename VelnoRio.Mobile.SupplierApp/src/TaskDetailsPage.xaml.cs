/*
 * Code-behind that only builds the page from its XAML, which is compiled at build time instead of
 * parsed at run time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskDetailsPage : ContentPage
    {
        public TaskDetailsPage()
        {
            InitializeComponent();
        }
    }
}
