using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Creates a new AboutPage instance
        /// </summary>
        public AboutPage()
        {
            // Loads the XAML layout; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
