/*
 * Keeps one property's pictures as ImageViewModel items, plus the selected position. A load
 * empties the collection, then awaits the pictures from DataAccessManager. It wraps each picture
 * in the order received and then resets the position to 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using FreshMvvm;
using VelnoRio.Mobile.SupplierApp.Services;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp
{
    public class ImageGalleryViewModel : BaseViewModel
    {
        /// <summary>
        /// Creates the token source on first read and then reuses it, so every load gets the same
        /// token.
        /// </summary>
        private CancellationToken _cancellationToken
        {
            get
            {
                _cancellationSource = _cancellationSource ?? new CancellationTokenSource();
                return _cancellationSource.Token;
            }
        }

        CancellationTokenSource _cancellationSource;
        private int _currentIndex;

        internal async System.Threading.Tasks.Task LoadPropertyImages(DataAccessManager dataAccessManager, Guid propertyId)
        {
            PropertyImages.Clear();

            var propertyImages = await dataAccessManager.GetPropertyImagesAsync(propertyId, _cancellationToken);

            foreach (var item in propertyImages)
                PropertyImages.Add(new ImageViewModel(item));

            // If the position was already 0, no change is raised, since the setter skips equal
            // values.
            CurrentIndex = 0;
        }

        public int CurrentIndex
        {
            get
            {
                return _currentIndex;
            }

            set
            {
                if (_currentIndex != value)
                {
                    _currentIndex = value;
                    this.RaisePropertyChanged("CurrentIndex");
                }
            }
        }

        public ObservableCollection<ImageViewModel> PropertyImages { get; } = new ObservableCollection<ImageViewModel>();
    }
}
