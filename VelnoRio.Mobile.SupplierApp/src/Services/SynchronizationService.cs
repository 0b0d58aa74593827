/*
 * Takes part in synchronization on both sides of the server call. Before it, HandleRequest sends
 * all pending task status changes with their meter readings in one request. After it, HandleResult
 * writes each property event of the result to local storage in a fixed order: property, pictures,
 * notes, consumptions, then tasks with their steps and readings. It also deletes tasks the server
 * unassigned and records each new, changed and removed item, plus the change sets, in the
 * sync-done arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using VelnoRio.Mobile.SupplierApp.Misc;

namespace VelnoRio.Mobile.SupplierApp.Services
{
    /// <summary>
    /// Sends pending task status changes before a sync and stores the houses, tasks and
    /// unassignments of its result, filling the sync-done arguments with what changed.
    /// </summary>
    public class SynchronizationService : IService
    {
        private readonly ServiceAgent serviceAgent;
        private readonly DataAccessManager dataAccessManager;

        public SynchronizationService(ServiceAgent serviceAgent, DataAccessManager dataAccessManager)
        {
            this.serviceAgent = serviceAgent;
            this.dataAccessManager = dataAccessManager;
            serviceAgent.Subscribe(this, true);
        }

        /// <summary>
        /// The data access manager supplies the pending tasks and their readings, and the token is
        /// passed on to it.
        /// </summary>
        public async System.Threading.Tasks.Task HandleRequest(CancellationToken token)
        {
            // A failed upload throws, which keeps the pending marks for the next sync.
            await dataAccessManager.ProcessPendingTaskUpdatesAsync(async (tasks, readings) =>
            {
                // One request covers every pending task. Each task gets the readings whose
                // TaskLocalId is its local id, dated at its status time or, if that is null, now.
                // For example, task 5 with two readings and status time 10:00 sends both readings
                // dated 10:00.
                var request = new UpdateTasksStatusRequest
                {
                    Tasks = tasks.Select(t => new UpdateTaskStatusRequest
                    {
                        EventId = t.EventId,
                        TaskStatus = t.TaskStatus,
                        TaskStatusDateTime = t.TaskStatusDateTime,
                        Timestamp = t.Timestamp,
                        MeterReadings = readings.Where(r => r.TaskLocalId == t.LocalId).Select(r => new Contracts.TaskConsumptionMeterReading
                        {
                            ConsumptionId = r.ConsumptionId,
                            Reading = r.Reading,
                            ReadingDate = t.TaskStatusDateTime ?? DateTime.Now
                        }).ToList()
                    }).ToArray()
                };
                // Only a null response is checked; the response content is not used.
                if (await serviceAgent.ExchangeWithServer<UpdatedTasksStatusResponse>(request, "api/tasks/UpdateTaskStatus/", HttpMethod.Put) == null)
                    throw new OfflineException();
            }, token);
        }

        public async System.Threading.Tasks.Task HandleResult(object result, SynchronizationDoneMessageArgs args, CancellationToken token)
        {
            // Any other result type is ignored.
            if (!(result is IPropertyEventInformationResult information))
                return;

            // Consumptions are stored before the tasks because meter readings are linked only to
            // consumptions that are already stored.
            foreach (var propertyEvent in information.PropertyEvents ?? Enumerable.Empty<PropertyEventInformation>())
            {
                // The property is built from the event itself and stored first.
                await StorePropertyAsync(new Property(propertyEvent), args, token);
                await StorePicturesNotesAndConsumptionsAsync(propertyEvent, args, token);
                foreach (var taskInformation in propertyEvent.Tasks ?? new List<PropertyEventTaskInformation>())
                    await StoreTaskAsync(taskInformation, args, token);
            }

            // Only the first local task with the event id is removed; an id with no local task is
            // skipped.
            foreach (var eventId in information.UnassignedEvents ?? Enumerable.Empty<int>())
            {
                var task = (await dataAccessManager.SelectTasksAsync(token, t => t.EventId == eventId))?.FirstOrDefault();
                if (task == null)
                    continue;
                // The change set is taken while the task is still stored.
                args.ChangeSets.Add(await DiffHelper.UnassignedTask(task, dataAccessManager, token));
                await dataAccessManager.DeleteAsync(task, token);
                args.UnassignedTasks.Add(task);
            }
        }

        private async System.Threading.Tasks.Task StorePropertyAsync(Property property, SynchronizationDoneMessageArgs args, CancellationToken token)
        {
            // Matched by PropertyId; an equal stored property is left as it is and recorded
            // nowhere.
            var existing = (await dataAccessManager.SelectPropertiesAsync(token, p => p.PropertyId == property.PropertyId))?.FirstOrDefault();
            if (existing == null)
            {
                await dataAccessManager.InsertObjectAsync(property, token);
                args.NewProperties.Add(property);
            }
            else if (!existing.Equals(property))
            {
                // The diff compares the stored and the incoming version before the update
                // overwrites the stored one.
                args.ChangeSets.AddRange(DiffHelper.DiffUpdateProperties(new[] { existing }, new[] { property }));
                await dataAccessManager.UpdatePropertyAsync(property, token);
                args.UpdatedProperties.Add(property);
            }
        }

        private async System.Threading.Tasks.Task StorePicturesNotesAndConsumptionsAsync(PropertyEventInformation propertyEvent, SynchronizationDoneMessageArgs args, CancellationToken token)
        {
            var propertyId = propertyEvent.PropertyId;

            // Pictures and notes are replaced as a whole.
            await dataAccessManager.DeleteAllAsync(await dataAccessManager.SelectAsync<PropertyPicture>(token, p => p.PropertyId == propertyId), token);
            // Each picture is rebuilt with the property id; if the server sends no pictures, none
            // remain stored.
            await dataAccessManager.InsertAllAsync((propertyEvent.PropertyPictures ?? new List<PropertyPicture>()).Select(p => new PropertyPicture(p, propertyId)), token);

            foreach (var note in await dataAccessManager.SelectAsync<PropertyNote>(token, n => n.PropertyId == propertyId))
            {
                // A note's language contents are deleted before the note itself.
                await dataAccessManager.DeleteAllAsync(await dataAccessManager.SelectAsync<LanguageContent>(token, l => l.PropertyNoteId == note.Id), token);
                await dataAccessManager.DeleteAsync(note, token);
            }
            foreach (var note in propertyEvent.InternalServiceNotes ?? new List<PropertyEventNote>())
            {
                await dataAccessManager.InsertObjectAsync(new PropertyNote(propertyId, note), token);
                // Each new note is inserted with its language contents.
                await dataAccessManager.InsertAllAsync((note.LanguageContent ?? new List<PropertyEventNoteLanguageContent>()).Select(l => new LanguageContent(note, l)), token);
            }

            // Consumptions keep their local id, which meter readings refer to.
            foreach (var propertyConsumption in propertyEvent.Consumptions ?? new List<PropertyEventConsumption>())
            {
                var consumption = new Consumption(propertyConsumption, propertyId);
                // Matched on server id and property.
                var existing = (await dataAccessManager.SelectConsumptionsAsync(token, c => c.Id == consumption.Id && c.PropertyId == propertyId))?.FirstOrDefault();
                if (existing == null)
                {
                    await dataAccessManager.InsertObjectAsync(consumption, token);
                    args.NewConsumptions.Add(consumption);
                }
                else if (!existing.Equals(consumption))
                {
                    // Taking the stored local id makes the update hit the existing row.
                    consumption.LocalId = existing.LocalId;
                    await dataAccessManager.UpdateObjectAsync(consumption, token);
                    args.UpdatedConsumptions.Add(consumption);
                }

                // Periods are replaced on every sync, even when the consumption itself did not
                // change.
                await dataAccessManager.DeleteConsumptionPeriodsAsync(consumption.Id, token);
                await dataAccessManager.InsertAllAsync((propertyConsumption.PropertyConsumptionPeriodMeters ?? new List<PropertyConsumptionPeriodMeter>())
                    .Select(m => new ConsumptionPeriod(propertyId, consumption.Id, m)), token);
            }
        }

        private async System.Threading.Tasks.Task StoreTaskAsync(PropertyEventTaskInformation taskInformation, SynchronizationDoneMessageArgs args, CancellationToken token)
        {
            var task = new Task(taskInformation);
            // Tasks are matched by EventId.
            var existing = (await dataAccessManager.SelectTasksAsync(token, t => t.EventId == task.EventId))?.FirstOrDefault();
            if (existing == null)
            {
                await dataAccessManager.InsertObjectAsync(task, token);
                args.NewTasks.Add(task);
                // New tasks get their change set from AddTask.
                args.ChangeSets.Add(await DiffHelper.AddTask(task, dataAccessManager, token));
            }
            else
            {
                // Keeping the local id ties the updated task to its stored steps and readings.
                task.LocalId = existing.LocalId;
                if (!existing.Equals(task))
                {
                    args.ChangeSets.AddRange(await DiffHelper.DiffUpdateTasks(new[] { existing }, new[] { task }, dataAccessManager, token));
                    args.UpdatedTasks.Add(task);
                }
                // Written back even when equal; in that case no change set or UpdatedTasks entry
                // is recorded.
                await dataAccessManager.UpdateTaskAsync(task, token);
            }

            // Steps are replaced only when the server changed them, so ticked steps stay ticked.
            var steps = (taskInformation.TaskSteps ?? Enumerable.Empty<PropertyEventTaskStepInformation>()).Select(s => new TaskStep(s, task.LocalId)).OrderBy(s => s.SortOrder).ToList();
            // Compared in order, so the same steps stored in a different order count as changed
            // and are replaced.
            var existingSteps = await dataAccessManager.SelectTaskStepsAsync(token, s => s.TaskLocalId == task.LocalId) ?? new List<TaskStep>();
            if (!steps.SequenceEqual(existingSteps))
            {
                foreach (var step in existingSteps)
                    await dataAccessManager.DeleteTaskStepAsync(step, token);
                // Incoming steps are inserted sorted by SortOrder.
                await dataAccessManager.InsertAllAsync(steps, token);
            }

            foreach (var reading in taskInformation.MeterReadings ?? Enumerable.Empty<TaskConsumptionMeterReading>())
            {
                // A reading whose consumption is not stored for the task's property is skipped.
                var consumption = (await dataAccessManager.SelectConsumptionsAsync(token, c => c.Id == reading.ConsumptionId && c.PropertyId == task.PropertyId))?.FirstOrDefault();
                if (consumption == null)
                    continue;
                // The server reading is linked to local rows by local ids.
                reading.ConsumptionLocalId = consumption.LocalId;
                reading.TaskLocalId = task.LocalId;
                // Keeps at most one reading per consumption and task: an existing one is updated,
                // otherwise a new one is inserted.
                var stored = (await dataAccessManager.SelectAsync<TaskConsumptionMeterReading>(token, r => r.ConsumptionLocalId == reading.ConsumptionLocalId && r.TaskLocalId == task.LocalId))?.FirstOrDefault();
                if (stored == null)
                    await dataAccessManager.InsertObjectAsync(reading, token);
                else
                {
                    // Its stored local id makes the update overwrite that row.
                    reading.LocalId = stored.LocalId;
                    await dataAccessManager.UpdateObjectAsync(reading, token);
                }
            }
        }
    }
}
