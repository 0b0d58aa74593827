
/*
 * Wraps one EventNoteImage for display, using its local file path when one is set and its ImageUrl
 * otherwise, so images with or without a local file bind to the same property.
 */
namespace VelnoRio.Mobile.SupplierApp
{
    public class EventNoteImageViewModel : BaseViewModel
    {
        string localImagePath;

        public EventNoteImage Image { get; }

        public EventNoteImageViewModel(EventNoteImage image)
        {
            Image = image;

            // A path of only whitespace counts as missing, so ImageUrl is used in that case too.
            if (string.IsNullOrWhiteSpace(image.LocalImagePath))
            {
                LocalImagePath = image.ImageUrl;
            }
            else
            {
                LocalImagePath = image.LocalImagePath;
            }
        }

        public string LocalImagePath
        {
            get => localImagePath;
            set
            {
                localImagePath = value;
                RaisePropertyChanged();
            }
        }
    }
}
