/*
 * Code-behind whose constructor only builds the controls declared in the page's XAML.
 */
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public partial class TaskListMapPage : ContentPage
    {
        public TaskListMapPage()
        {
            InitializeComponent();
        }
    }
}
