/*
 * Loads and shows one property's pictures. Init takes the property's Guid as init data and has the
 * gallery view model fetch its images through the injected DataAccessManager. GoToSketch moves the
 * gallery position to the first picture whose category is "Sketch".
 */
using System;
using System.Linq;
using VelnoRio.Mobile.SupplierApp.Services;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class ImageGalleryPageModel : FreshMvvm.FreshBasePageModel
    {
        private readonly DataAccessManager dataAccessManager;

        private ImageGalleryViewModel _imageGallery = new ImageGalleryViewModel();

        public ImageGalleryPageModel(DataAccessManager dataAccessManager)
        {
            this.dataAccessManager = dataAccessManager;
        }

        public ImageGalleryViewModel ImageGallery
        {
            get => _imageGallery;
            set
            {
                if (_imageGallery != value)
                {
                    _imageGallery = value;
                    this.RaisePropertyChanged("ImageGallery");
                }
            }
        }

        public override async void Init(object initData)
        {
            // initData must be a boxed Guid, or id is null and Value throws.
            var id = initData as Guid?;
            await ImageGallery.LoadPropertyImages(dataAccessManager, id.Value);
        }

        private Command _goToSketch;
        public System.Windows.Input.ICommand GoToSketch => _goToSketch ?? (_goToSketch = new Command(() =>
        {
            // The sketch's Order value is used directly as the position. With no sketch picture,
            // the position falls back to 0.
            ImageGallery.CurrentIndex = ImageGallery.PropertyImages.FirstOrDefault(x => x.Image.Category == "Sketch")?.Image.Order ?? 0;
        }));
    }
}
