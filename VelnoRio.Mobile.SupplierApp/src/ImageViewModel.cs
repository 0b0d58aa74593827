/*
 * Wraps one property picture for display. Setting Url maps the address through
 * DevelopmentHelper.ToProductionPath and starts building an ImageSource from it. The constructor
 * copies the picture's Uri into Url, so loading begins at once.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class ImageViewModel : BaseViewModel
    {
        public ImageViewModel(PropertyPicture image)
        {
            Image = image;
            Url = image.Uri;
        }

        public PropertyPicture Image { get; }

        string url;
        public string Url
        {
            get => url;
            set
            {
                url = DevelopmentHelper.ToProductionPath(value);
                // This call is not awaited, so Source is set later, after this setter returns.
                LoadSourceAsync();
                this.RaisePropertyChanged("Url");
            }
        }

        ImageSource source;
        public ImageSource Source
        {
            get => source;
            set
            {
                source = value;
                this.RaisePropertyChanged("Source");
            }
        }

        public async void LoadSourceAsync()
        {
            // A null or relative address leaves uri null, so Source becomes null.
            Uri.TryCreate(Url, UriKind.Absolute, out var uri);
            Source = uri == null ? null : await System.Threading.Tasks.Task.Factory.StartNew(() => ImageSource.FromUri(uri));
            this.RaisePropertyChanged("Url");

        }
    }
}
