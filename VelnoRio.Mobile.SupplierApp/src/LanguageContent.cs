/*
 * SQLite row holding one language's content for a property note. A unique two-column index permits
 * one row per note and language, and Equals and GetHashCode compare by value while ignoring
 * LocalId.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class LanguageContent : IHasAutoIncrementValue
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public string Content { get; set; }

        /// <summary>
        /// Both attributes name the same index, so PropertyNoteId (order 0) and LanguageId (order
        /// 1) form one unique key; inserting a second row for the same pair fails.
        /// </summary>
        [SQLite.Indexed("IX_LanguageContent_PropertyNoteId_LanguageId", 1, Unique = true)]
        public Guid LanguageId { get; set; }

        [SQLite.Indexed("IX_LanguageContent_PropertyNoteId_LanguageId", 0, Unique = true)]
        public Guid PropertyNoteId { get; set; }

        /// <summary>
        /// Hashes the fields Equals compares, so equal objects hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Content, LanguageId, PropertyNoteId).GetHashCode();
        }

        public LanguageContent()
        {

        }

        public LanguageContent(PropertyEventNote propertyEventNote, PropertyEventNoteLanguageContent propertyEventNoteLanguageContent)
        {
            Content = propertyEventNoteLanguageContent.Content;
            LanguageId = propertyEventNoteLanguageContent.LanguageId;
            PropertyNoteId = propertyEventNote.Id;
        }

        /// <summary>
        /// Any argument that is not a LanguageContent, null included, is unequal. LocalId is
        /// skipped, so a stored row equals a newly built copy with the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is LanguageContent c)
            {
                if (ReferenceEquals(this, c))
                {
                    return true;
                }

                if (Content == c.Content
                    && LanguageId == c.LanguageId
                    && PropertyNoteId == c.PropertyNoteId)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
