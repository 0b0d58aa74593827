/*
 * SQLite row recording one synchronization change for an object, with a dictionary from field name
 * to value kept as text.
 */
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class SynchronizationHistory : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public string ObjectId { get; set; }

        public string PropertyRef { get; set; }

        public string Description { get; set; }

        public string TaskDescription { get; set; }

        /// <summary>
        /// TextBlob serializes ChangeLog into the ChangeLogBlobbed string column, and the
        /// SQLiteNetExtensions read and write methods fill and store it.
        /// </summary>
        [TextBlob(nameof(ChangeLogBlobbed))]
        public Dictionary<string, string> ChangeLog { get; set; }

        public string ChangeLogBlobbed { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
