/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time; the constructor only
 * builds the controls declared in that markup.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
#pragma warning disable XF0006 // Experimental Warning
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskHistoryPage : ContentPage
    {
        public TaskHistoryPage()
        {
            InitializeComponent();
        }
    }
}
