/*
 * Holds the note being created or viewed, its house reference number and the observable list of
 * image wrappers the page binds to. One Initialize overload starts a new editable note for an
 * event id, and the other shows an existing note with edit mode off. LoadPictures or
 * AddEventNoteImage then fill the image list.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using VelnoRio.Mobile.SupplierApp.Services;

namespace VelnoRio.Mobile.SupplierApp
{
    public class EventNoteViewModel : BaseViewModel
    {
        int currentIndex;
        bool isEditMode;

        public EventNote EventNote { get; private set; }

        public string HouseRefNo { get; private set; }

        public void Initialize(string houseRefNo, int eventId)
        {
            IsEditMode = true;
            EventNote = new EventNote();
            EventNote.EventId = eventId;
            HouseRefNo = houseRefNo;
        }

        public void Initialize(string houseRefNo, EventNote eventNote)
        {
            IsEditMode = false;
            EventNote = eventNote;
            HouseRefNo = houseRefNo;
        }

        public int AddEventNoteImage(string localPath)
        {
            // New images are linked through the note's LocalId, so Initialize must have set
            // EventNote first.
            EventNoteImageViewModel eventNoteImage = new EventNoteImageViewModel(new EventNoteImage { LocalEventNoteId = EventNote.LocalId, LocalImagePath = localPath });
            EventNoteImages.Add(eventNoteImage);
            // The wrapper is a new instance and Add appends it, so the returned index is always
            // the last position, Count minus one.
            return EventNoteImages.IndexOf(eventNoteImage);
        }

        public async System.Threading.Tasks.Task LoadPictures(EventNoteDataHelper dataHelper)
        {
            // The list is emptied first so a repeated call replaces the pictures rather than
            // duplicating them.
            EventNoteImages.Clear();
            IEnumerable<EventNoteImage> eventNoteImages = await dataHelper.GetEventNoteImages(EventNote);

            foreach (EventNoteImage eventNoteImage in eventNoteImages) {
                EventNoteImages.Add(new EventNoteImageViewModel(eventNoteImage));
            }
        }

        public int CurrentIndex
        {
            get => currentIndex;
            set
            {
                // A notification is raised on every assignment, even when the value is unchanged.
                currentIndex = value;
                RaisePropertyChanged();
            }
        }

        public bool IsEditMode
        {
            get => isEditMode;
            set
            {
                isEditMode = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<EventNoteImageViewModel> EventNoteImages { get; } = new ObservableCollection<EventNoteImageViewModel>();
    }
}
