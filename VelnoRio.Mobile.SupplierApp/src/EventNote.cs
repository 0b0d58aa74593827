/*
 * Two SQLite row types: a note tied to an event by EventId, and the note's images. Each carries an
 * auto-increment LocalId beside a separate Id and a nullable pending-synchronization timestamp.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class EventNote : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public int Id { get; set; }

        public DateTime? PendingSynchonizationTimestamp { get; set; }

        public DateTime CreatedDate { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int EventId { get; set; }
    }

    public class EventNoteImage
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// An image points at its note both by the note's LocalId and by EventNoteId.
        /// </summary>
        public int LocalEventNoteId { get; set; }

        public int EventNoteId { get; set; }

        public string ImageUrl { get; set; }

        public string LocalImagePath { get; set; }

        public DateTime? PendingSynchonizationTimestamp { get; set; }
    }
}
