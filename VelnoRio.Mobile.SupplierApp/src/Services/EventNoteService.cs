/*
 * Keeps event notes in local storage and exchanges them with the server during synchronization. A
 * new note is stored with a pending timestamp. Before a sync, HandleRequest uploads each pending
 * note with its images and, on success, stores the server ids and clears the mark. After a sync,
 * HandleResult stores the notes the result contains. Creating a note and storing results both send
 * eventNoteUpdated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// Stores new event notes as pending, uploads them with their images before a sync and stores
    /// the notes a sync brings. Sends "eventNoteUpdated" when the stored notes change.
    /// </summary>
    public class EventNoteService : IService
    {
        public const string EventNoteUpdatedMessage = "eventNoteUpdated";

        private readonly ServiceAgent serviceAgent;
        private readonly EventNoteDataHelper eventNoteDataHelper;
        /// <summary>
        /// Admits one HandleRequest at a time.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public EventNoteService(ServiceAgent serviceAgent, EventNoteDataHelper eventNoteDataHelper)
        {
            this.serviceAgent = serviceAgent;
            this.eventNoteDataHelper = eventNoteDataHelper;
            serviceAgent.Subscribe(this, false);
        }

        public async System.Threading.Tasks.Task CreateEventNote(EventNote eventNote, IEnumerable<EventNoteImage> images)
        {
            // Local time; the same value is used as the pending mark.
            eventNote.CreatedDate = DateTime.Now;
            eventNote.PendingSynchonizationTimestamp = eventNote.CreatedDate;
            await eventNoteDataHelper.InsertOrUpdateEventNote(eventNote, images.ToList());
            MessagingCenter.Send(this, EventNoteUpdatedMessage);
        }

        public async System.Threading.Tasks.Task HandleRequest(CancellationToken token)
        {
            // Overlapping synchronizations wait here, so each pending note is sent once.
            await semaphore.WaitAsync();
            try
            {
                // A null list from the helper is treated as no pending notes.
                foreach (var eventNote in await eventNoteDataHelper.GetPendingEventNotes() ?? new List<EventNote>())
                {
                    // Images whose local file is gone are left out of both the upload and the
                    // update below.
                    var images = (await eventNoteDataHelper.GetEventNoteImages(eventNote)).Where(i => File.Exists(i.LocalImagePath)).ToList();
                    var request = new
                    {
                        eventNote.EventId,
                        eventNote.Title,
                        eventNote.Description,
                        eventNote.CreatedDate,
                        Images = images.Select(i => new EventNoteImageUpdate(File.ReadAllBytes(i.LocalImagePath)) { EventNoteRequest = eventNote.LocalId })
                    };
                    // A null answer counts as a failure: the note keeps its pending mark and is
                    // tried again on the next sync.
                    var result = await serviceAgent.ExchangeWithServer<EventNoteResult>(request, "api/tasks/CreateEventNote/", HttpMethod.Post);
                    if (result == null)
                        continue;

                    eventNote.Id = result.Id;
                    // Clearing the timestamp undoes the mark set in CreateEventNote.
                    eventNote.PendingSynchonizationTimestamp = null;
                    // The server answers the images in the order they were sent.
                    for (var i = 0; i < images.Count && i < (result.Images?.Count ?? 0); i++)
                    {
                        // Pairs images by index up to the shorter list; for example, 3 images sent
                        // and 2 returned update only the first two.
                        images[i].Id = result.Images[i].Id;
                        images[i].EventNoteId = result.Id;
                        images[i].ImageUrl = result.Images[i].ImageUrl;
                    }
                    await eventNoteDataHelper.InsertOrUpdateEventNote(eventNote, images);
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async System.Threading.Tasks.Task HandleResult(object result, SynchronizationDoneMessageArgs args, CancellationToken token)
        {
            // Results of other types, or with no notes, return without storing anything or sending
            // the message.
            var eventNotes = (result as IEventNoteServiceResult)?.EventNotes?.ToList();
            if (eventNotes == null || eventNotes.Count == 0)
                return;

            foreach (var note in eventNotes)
            {
                // Cancellation between notes keeps those already stored and skips the message.
                token.ThrowIfCancellationRequested();
                // Server notes are stored without a pending timestamp; a note with no images
                // passes null.
                await eventNoteDataHelper.InsertOrUpdateEventNote(
                    new EventNote { Id = note.Id, Title = note.Title, Description = note.Description, CreatedDate = note.CreatedDate, EventId = note.EventId },
                    note.Images?.Select(i => new EventNoteImage { Id = i.Id, EventNoteId = i.EventNoteId, ImageUrl = i.ImageUrl }));
            }
            MessagingCenter.Send(this, EventNoteUpdatedMessage);
        }
    }
}
