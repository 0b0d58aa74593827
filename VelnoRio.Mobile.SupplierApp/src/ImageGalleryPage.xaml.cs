/*
 * Xamarin.Forms page whose layout and controls come entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageGalleryPage : ContentPage
	{
		public ImageGalleryPage ()
		{
			// Builds the XAML-declared controls, so any code using them must come after.
			InitializeComponent ();
		}
	}
}
