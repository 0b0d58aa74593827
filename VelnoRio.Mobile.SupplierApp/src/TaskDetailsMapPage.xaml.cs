/*
 * Code-behind whose constructor only builds the page from its XAML markup.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public partial class TaskDetailsMapPage : ContentPage
    {
        public TaskDetailsMapPage()
        {
            InitializeComponent();
        }
    }
}
