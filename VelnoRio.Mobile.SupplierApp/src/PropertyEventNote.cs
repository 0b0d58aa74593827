/*
 * Note valid from a date to an optional end date, with content per language.
 */
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyEventNote
    {
        public Guid Id { get; set; }
        public DateTime From { get; set; }
        public DateTime? To { get; set; }
        public List<PropertyEventNoteLanguageContent> LanguageContent { get; set; }
    }
}
