/*
 * Code-behind for a Xamarin.Forms page; InitializeComponent loads its XAML layout.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelnoRio.Mobile.SupplierApp
{
	public partial class EventNotePage : ContentPage
	{
		public EventNotePage()
		{
			InitializeComponent();
		}
	}
}
