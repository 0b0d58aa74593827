/*
 * Data on one property for an event. It holds address parts, optional coordinates, policy and size
 * strings, a key box code, and lists of consumptions, internal service notes, tasks and pictures.
 */
using System;
using System.Collections.Generic;

namespace VelnoRio.Mobile.SupplierApp
{
    public class PropertyEventInformation
    {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Area { get; set; }
        public string City { get; set; }
        /// <summary>
        /// HomeNo is a nullable number, while StreetNo below is text.
        /// </summary>
        public int? HomeNo { get; set; }
        public string HouseRefNo { get; set; }
        /// <summary>
        /// Latitude and Longitude are nullable, so a property may have no position.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string PropertyAreaString { get; set; }
        public string PropertyPeopleCount { get; set; }
        public string PropertyPetPolicy { get; set; }
        public string PropertySmokingPolicy { get; set; }
        public Guid PropertyId { get; set; }
        public string PropertyPictureUrl { get; set; }
        public bool ReadyForService { get; set; }
        public string StreetNo { get; set; }
        public string Subregion { get; set; }
        public string ZipCode { get; set; }
        public string KeyBoxCode { get; set; }
        public List<PropertyEventConsumption> Consumptions { get; set; }
        public List<PropertyEventNote> InternalServiceNotes { get; set; }
        public List<PropertyEventTaskInformation> Tasks { get; set; }
        public List<PropertyPicture> PropertyPictures { get; set; }
    }
}
