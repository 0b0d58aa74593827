/*
 * Stores event notes and their images in local storage through the data access manager, and reads
 * them back by event, by note or by pending-sync state. Saving a note first recovers a missing
 * local key from its server Id. It then inserts or updates the note, and only after that writes
 * each image with the note's local key as its link, so the note must be saved before its images.
 * Whether a row is inserted or updated depends only on whether LocalId is nonzero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    public class EventNoteDataHelper
    {
        private readonly DataAccessManager dataAccessManager;

        public EventNoteDataHelper(DataAccessManager dataAccessManager)
        {
            this.dataAccessManager = dataAccessManager;
        }

        public async Task<bool> InsertOrUpdateEventNote(EventNote eventNote, IEnumerable<EventNoteImage> images)
        {
            // A note that has a server Id but no local key is matched to a stored row with the
            // same server Id, so it is updated rather than stored twice.
            if (eventNote.LocalId == 0 && eventNote.Id != 0)
            {
                // This can occur if user adds a note that has been already created on server
                var existingEventNote = await GetEventNote(eventNote.Id);
                if(existingEventNote != null)
                    eventNote.LocalId = existingEventNote.LocalId;
            }

            await InsertOrUpdateObj(eventNote, eventNote.LocalId != 0);

            // Images are written only when the note has a nonzero local key after saving; if the
            // key is still zero, or images is null, they are skipped.
            if (eventNote.LocalId != 0 && images!=null)
            {
                foreach (var image in images)
                {
                    if (image.LocalId == 0 && image.Id != 0)
                    {
                        // This shouldn't occur in the app
                        var existingImage = await GetEventNoteImage(image.Id);
                        if (existingImage != null)
                            image.LocalId = existingImage.LocalId;
                    }
                    // Links the image to its note by local key and overwrites any earlier value.
                    image.LocalEventNoteId = eventNote.LocalId;
                    await InsertOrUpdateObj(image, image.LocalId != 0);
                }
            }
            // Returns true whenever it finishes; a failed lookup or write surfaces as an exception
            // instead.
            return true;
        }

        private async Task<EventNote> GetEventNote(int serverId)
        {
            // Yields null when nothing matches or when the query itself returns null.
            return (await dataAccessManager.SelectObjectAsync<EventNote>(e => e.Id == serverId))?.FirstOrDefault();
        }

        private async Task<EventNoteImage> GetEventNoteImage(int serverId)
        {
            return (await dataAccessManager.SelectObjectAsync<EventNoteImage>(e => e.Id == serverId))?.FirstOrDefault();
        }

        public async Task<IList<EventNote>> GetPendingEventNotes()
        {
            return await dataAccessManager.SelectObjectAsync<EventNote>(e => e.PendingSynchonizationTimestamp != null);
        }

        public async Task<IList<EventNote>> GetEventNotes(int eventId)
        {
            return await dataAccessManager.SelectObjectAsync<EventNote>(eventNote => eventNote.EventId == eventId);
        }

        public async Task<IList<EventNote>> GetEventNotes(Task task)
        {
            var eventNotes = await dataAccessManager.SelectObjectAsync<EventNote>(eventNote => eventNote.EventId == task.EventId);
            // Returns an empty list instead of null, unlike the overload that takes an event id.
            return eventNotes ?? new List<EventNote>();
        }

        public async Task<IList<EventNoteImage>> GetEventNoteImages(int eventNoteId)
        {
            return await dataAccessManager.SelectObjectAsync<EventNoteImage>(eventNoteImage => eventNoteImage.EventNoteId == eventNoteId);
        }

        public async Task<IList<EventNoteImage>> GetEventNoteImages(EventNote eventNote)
        {
            return await dataAccessManager.SelectObjectAsync<EventNoteImage>(eventNoteImage => eventNoteImage.LocalEventNoteId == eventNote.LocalId);
        }

        private async Task<int> InsertOrUpdateObj(object obj, bool isUpdate)
        {

            if (isUpdate)
            {
                return await dataAccessManager.Update(obj);
            }
            else
            {
                return await dataAccessManager.Insert(obj);
            }
        }

        public async Task<Task> GetEvent(int id)
        {
            var tasks = await dataAccessManager.SelectObjectAsync<Task>(task => task.EventId == id);
            return tasks.FirstOrDefault();
        }
    }
}
