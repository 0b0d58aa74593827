/*
 * Note text in one language, keyed by LanguageId.
 */
using System;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyEventNoteLanguageContent
    {
        public string Content { get; set; }
        public Guid LanguageId { get; set; }
    }
}
