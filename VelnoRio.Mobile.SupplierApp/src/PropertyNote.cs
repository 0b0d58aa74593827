/*
 * SQLite row for a property note's date span, keyed by the note's Id and indexed by PropertyId.
 * Equals compares Id, From, PropertyId and To, and GetHashCode uses Id alone, which stays
 * consistent because equal notes share an Id.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyNote
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// The index is not unique, so one property can hold many notes.
        /// </summary>
        [SQLite.Indexed("IX_PropertyNote_PropertyId", 0)]
        public Guid PropertyId { get; set; }

        public DateTime From { get; set; }

        public DateTime? To { get; set; }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public PropertyNote()
        {

        }

        /// <summary>
        /// The property id is passed in rather than read from the note.
        /// </summary>
        public PropertyNote(Guid propertyId, PropertyEventNote propertyEventNote)
        {
            Id = propertyEventNote.Id;
            From = propertyEventNote.From;
            PropertyId = propertyId;
            To = propertyEventNote.To;
        }

        public override bool Equals(object obj)
        {
            if (obj is PropertyNote c)
            {
                if (ReferenceEquals(this, c))
                {
                    return true;
                }

                if (Id == c.Id
                    && From == c.From
                    && PropertyId == c.PropertyId
                    && To == c.To
                    )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
